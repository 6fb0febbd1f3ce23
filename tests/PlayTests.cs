/*
 * Makes real swaps with mouse clicks on a live board and checks scoring, the swap back, the end of
 * timed mode and the high-score entry at game over. FindSwap picks its target from the board's
 * current layout. It tries each horizontal swap on the jewel types in place and asks the board to
 * count lines, so the tests work on any starting board.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Jewels.Tests
{
    /// <summary>
    /// Playing with the mouse, in normal and in timed mode, and the high score that follows.
    /// </summary>
    public class PlayTests
    {
        /// <summary>Finds two neighbours across whose swap does or does not make a line.</summary>
        static (int x, int y) FindSwap(Board board, Jewel[,] map, bool makesLine)
        {
            // Rows are scanned top to bottom and pairs left to right, and the first match's left
            // cell is returned. Only horizontal pairs are tried.
            for (int y = 0; y < Board.BOARD_SIZE; y++)
                for (int x = 0; x < Board.BOARD_SIZE - 1; x++)
                {
                    JewelTypes a = map[x, y].Type, b = map[x + 1, y].Type;
                    // Only the Type fields are swapped, not the Jewel objects, and they are put
                    // back before the result is used, so the board is unchanged when the method
                    // returns.
                    map[x, y].Type = b;
                    map[x + 1, y].Type = a;
                    bool line = board.CountTriplets() > 0;
                    map[x, y].Type = a;
                    map[x + 1, y].Type = b;
                    // Pairs of the same type are skipped, since swapping them changes nothing.
                    if (line == makesLine && a != b)
                        return (x, y);
                }
            // A board with no swap of the wanted kind fails the test here rather than letting it
            // click at random.
            throw new InvalidOperationException("no such swap on this board");
        }

        [Fact]
        public void LegalSwapScoresAndRefillsTheBoard()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.StartPlay();
                Jewel[,] map = driver.Field<Jewel[,]>(board, "jewelMap");
                var (x, y) = FindSwap(board, map, true);

                driver.ClickSwap(board, x, y, x + 1, y);
                // First waits for the score to rise. It then waits up to 1200 frames for the board
                // to accept swaps again with no jewel moving, which covers the removal, the falls
                // and any cascades.
                driver.StepUntil(() => driver.Game.TotalScore > 0);
                driver.StepUntil(() => driver.Field<bool>(board, "canSwap") && board.CurrentlyMovingJewels == 0, 1200);

                Assert.True(board.TotalRemovedJewels >= 3);
                for (int j = 0; j < Board.BOARD_SIZE; j++)
                    for (int i = 0; i < Board.BOARD_SIZE; i++)
                        Assert.Equal(new Microsoft.Xna.Framework.Vector2(i * 64, j * 64), map[i, j].Position);
            }
        }

        [Fact]
        public void IllegalSwapSwapsBack()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.StartPlay();
                Jewel[,] map = driver.Field<Jewel[,]>(board, "jewelMap");
                var (x, y) = FindSwap(board, map, false);
                Jewel a = map[x, y], b = map[x + 1, y];

                driver.ClickSwap(board, x, y, x + 1, y);
                // The first wait sees the swap reach the map. The second waits for the pair to
                // return with all movement stopped; waiting on the final state alone would pass
                // before the swap began.
                driver.StepUntil(() => map[x, y] == b);
                driver.StepUntil(() => map[x, y] == a && board.CurrentlyMovingJewels == 0);

                Assert.Same(b, map[x + 1, y]);
                // A failed swap scores nothing.
                Assert.Equal(0, driver.Game.TotalScore);
            }
        }

        [Fact]
        public void TimedModeEndsWhenTheTimeRunsOut()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.StartPlay();
                driver.Game.CurrentPlayMode = Game.PlayMode.PLAYMODE_TIMED;
                // Setting the private timer to 0.3 seconds makes the time run out within a few
                // frames.
                driver.SetField(board, "timeLeft", 0.3f);

                driver.StepUntil(() => board.MovesLeft == 0);

                Assert.False(board.IsActive);
                Assert.True(driver.Game.FadeSaturation);
                // Ending a timed game selects the timed score file.
                Assert.Equal("jewels-timed.scores", driver.Game.HiscoreManager.CurrentFile);
            }
        }

        [Fact]
        public void GoodScoreAtGameOverSavesTheTypedName()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.StartPlay();
                // A board with no move left ends a normal game.
                BoardRulesTests.Tile(driver, board);
                // 1000 beats the top default of 160, so the score qualifies and the table takes a
                // name.
                driver.Game.TotalScore = 1000;
                board.CheckForCascades();

                HighscoreTable table = driver.Field<HighscoreTable>(driver.Game, "hiscoreTable");
                Assert.True(table.AcceptingInput);
                driver.Step(30, 10);
                // Press holds each key for a single frame so each letter is typed once; Enter then
                // confirms the name.
                driver.Press(Keys.A);
                driver.Press(Keys.N);
                driver.Press(Keys.N);
                driver.Press(Keys.Enter);

                Assert.False(table.AcceptingInput);
                HighscoreManager saved = new HighscoreManager();
                // The entry is saved at the top of the default file, while the second mode's file
                // still holds its defaults.
                Assert.Equal("ann", saved.records[0].Name);
                Assert.Equal(1000, saved.records[0].Score);
                saved.Load(HighscoreManager.HISCORE_FILES[1]);
                Assert.Equal(160, saved.records[0].Score);
            }
        }
    }
}
