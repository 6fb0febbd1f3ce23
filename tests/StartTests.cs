/*
 * Starts a game through GameDriver and checks that both a key press and a mouse click leave the
 * title screen for play.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Jewels.Tests
{
    public class StartTests
    {
        [Fact]
        public void TitleScreenThenEnterStartsPlay()
        {
            using (GameDriver driver = new GameDriver())
            {
                Assert.Equal(Game.GameState.STATE_TITLESCREEN, driver.Game.CurrentGameState);
                // The game must begin on the title screen and be active before any input is sent.
                Assert.True(driver.Game.IsActive);
                driver.Press(Keys.Enter);
                Assert.Equal(Game.GameState.STATE_INGAME, driver.Game.CurrentGameState);
                // A positive MovesLeft shows the new board has playable moves.
                Assert.True(driver.Game.PlayBoard.MovesLeft > 0);
            }
        }

        [Fact]
        public void ClickStartsPlay()
        {
            using (GameDriver driver = new GameDriver())
            {
                // A single click, with no key pressed, must also start play.
                driver.Click(400, 300);
                Assert.Equal(Game.GameState.STATE_INGAME, driver.Game.CurrentGameState);
            }
        }
    }
}
