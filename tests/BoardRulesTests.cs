/*
 * Checks the board's rules on hand-built boards inside a running game that each test creates
 * through GameDriver and disposes at its end. Tile fills the board's private jewelMap, reached by
 * reflection, with a pattern that has no line and no move. The tests then retype a few jewels, or
 * set private fields, and check line counting, the moves left, legal swaps, the movement of a
 * falling jewel and triplet scoring.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Jewels.Tests
{
    /// <summary>
    /// The board's rules on boards laid out by hand, inside a running game.
    /// </summary>
    public class BoardRulesTests
    {
        // A 2x2 tiling of four kinds: no line anywhere, and no swap that makes one.
        static readonly JewelTypes[] tiling = { JewelTypes.YELLOW, JewelTypes.BLUE, JewelTypes.CYAN, JewelTypes.GREEN };

        /// <summary>
        /// Replaces every cell with a new jewel whose type comes from x % 2 + 2 * (y % 2); for
        /// example, cell (3, 2) gets index 1 + 0, BLUE. The map is returned so that tests can
        /// retype cells in place.
        /// </summary>
        internal static Jewel[,] Tile(GameDriver driver, Board board)
        {
            Jewel[,] map = driver.Field<Jewel[,]>(board, "jewelMap");
            for (int y = 0; y < Board.BOARD_SIZE; y++)
                for (int x = 0; x < Board.BOARD_SIZE; x++)
                    map[x, y] = new Jewel(board, x, y, tiling[x % 2 + 2 * (y % 2)]);
            return map;
        }

        [Fact]
        public void LinesOfThreeOrMoreCountOnceEach()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.Game.PlayBoard;
                Jewel[,] map = Tile(driver, board);
                Assert.Equal(0, board.CountTriplets());

                for (int x = 0; x < 3; x++)
                    map[x, 0].Type = JewelTypes.RED;
                Assert.Equal(1, board.CountTriplets());

                // Stretching the red line to five cells, x = 0 to 4, still counts as a single
                // line.
                for (int x = 3; x < 5; x++)
                    map[x, 0].Type = JewelTypes.RED;
                Assert.Equal(1, board.CountTriplets());

                // A vertical white line in column 7, rows 3 to 5, is a second, separate line.
                for (int y = 3; y < 6; y++)
                    map[7, y].Type = JewelTypes.WHITE;
                Assert.Equal(2, board.CountTriplets());
            }
        }

        [Fact]
        public void BoardWithNoSwapThatMakesALineHasNoMovesLeft()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.Game.PlayBoard;
                Jewel[,] map = Tile(driver, board);
                Assert.Equal(0, board.HowManyMovesLeft());

                // Column 2 then holds yellows in rows 1, 2 and 4: swapping rows 3 and 4 lines
                // up three.
                map[2, 1].Type = JewelTypes.YELLOW;
                Assert.True(board.HowManyMovesLeft() > 0);
            }
        }

        [Fact]
        public void JewelPushedFurtherWhileFallingLandsOnItsSlot()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.Game.PlayBoard;
                Jewel jewel = new Jewel(board, 2, 1, JewelTypes.RED);
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                // The jewel starts in row 1 and is sent two rows down; ten 16 ms frames do not
                // finish that move.
                jewel.StartMoving(Direction.DOWN, 2);
                for (int i = 0; i < 10; i++)
                    jewel.Update(frame);
                Assert.True(jewel.Moving);

                // A second push while it is still falling adds one more row, so the test expects
                // it to stop in row 1 + 2 + 1 = 4, at a whole multiple of the tile size.
                jewel.StartMoving(Direction.DOWN, 1);
                while (jewel.Moving)
                    jewel.Update(frame);
                Assert.Equal(new Vector2(2, 4) * board.TileSize, jewel.Position);
            }
        }

        [Fact]
        public void OnlyNeighboursAcrossOrDownAreLegalSwaps()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.Game.PlayBoard;
                Tile(driver, board);
                // From (3, 3), the cells one step away across or up are legal; a diagonal cell, a
                // cell two steps away and the same cell are not.
                Assert.True(Swap(driver, board, 3, 3, 4, 3));
                Assert.True(Swap(driver, board, 3, 3, 3, 2));
                Assert.False(Swap(driver, board, 3, 3, 4, 4));
                Assert.False(Swap(driver, board, 3, 3, 5, 3));
                Assert.False(Swap(driver, board, 3, 3, 3, 3));
            }
        }

        static bool Swap(GameDriver driver, Board board, int ax, int ay, int bx, int by)
        {
            object info = driver.Field<object>(board, "swappingInfo");
            driver.SetField(info, "jewelAx", ax);
            driver.SetField(info, "jewelAy", ay);
            driver.SetField(info, "jewelBx", bx);
            driver.SetField(info, "jewelBy", by);
            // Writes the changed info back, so the board sees the new cells even if swappingInfo
            // is held by copy.
            driver.SetField(board, "swappingInfo", info);
            return board.IsLegalSwap();
        }

        [Fact]
        public void TripletScoreGrowsWithLengthChainAndLevel()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.Game.PlayBoard;
                Jewel[,] map = Tile(driver, board);
                for (int x = 0; x < 4; x++)
                    map[x, 2].Type = JewelTypes.RED;

                // The second triplet of a cascade, of four jewels, at level 2:
                // (2 * 10 + 30) * 2.
                driver.SetField(board, "bonusLevel", 2);
                // One triplet already counted makes this one the second of the cascade.
                driver.SetField(board, "totalTriplets", 1);
                driver.Game.TotalScore = 0;
                // RemoveTriplets is not public, so it is called through reflection.
                typeof(Board).GetMethod("RemoveTriplets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(board, null);

                Assert.Equal(100, driver.Game.TotalScore);
                Assert.Equal(2, board.LongestChain);
                // Each scored jewel leaves an empty cell behind.
                for (int x = 0; x < 4; x++)
                    Assert.Null(map[x, 2]);
            }
        }
    }
}
