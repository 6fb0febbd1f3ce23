/*
 * Plays through the menu with keys and with mouse clicks at fixed points of the 800x550 virtual
 * screen. It then checks the game state, the dialogs, the high-score table's file and the
 * jewels.cfg written to the driver's folder. Menu items are clicked at MainMenuX and MainMenuY,
 * and dialog buttons through GameDriver.ClickDialogButton, so a layout change in the menu or
 * dialog needs matching changes here.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Jewels.Tests
{
    /// <summary>
    /// The menu and its dialogs, the settings, the exit through the credits.
    /// </summary>
    public class MenuTests
    {
        // Centres of the menu items on the 800x550 screen, as MenuComponent lays them out.
        const float MainMenuX = 530 + 15 + 115;
        /// <summary>
        /// Item 0 is centred at y = 257 and each following item is 76 lower, so item 3 is at 485; x
        /// is 660 for all items.
        /// </summary>
        static float MainMenuY(int item) { return 210 + 15 + item * 76 + 32; }

        /// <summary>
        /// The exact lines, in order, that a Game writes to jewels.cfg when the folder has none.
        /// </summary>
        static readonly string[] defaults =
        {
            "resolution=800x550", "fullscreen=False", "volume=1", "hintDelay=10",
            "bloom=True", "water=True", "showFPS=False", "useSystemCursor=False"
        };

        [Fact]
        public void EscapeOpensTheMenuAndNewGameCanBeCancelled()
        {
            using (GameDriver driver = new GameDriver())
            {
                Board board = driver.StartPlay();
                driver.Press(Keys.Escape);
                // The first Escape opens the menu and deactivates the board; the second returns to
                // play.
                Assert.Equal(Game.GameState.STATE_MENU, driver.Game.CurrentGameState);
                Assert.False(board.IsActive);
                driver.Press(Keys.Escape);
                Assert.Equal(Game.GameState.STATE_INGAME, driver.Game.CurrentGameState);

                // The top-left jewel object is kept so that a board rebuilt by a new game would
                // show up as a different object.
                Jewel corner = driver.Field<Jewel[,]>(board, "jewelMap")[0, 0];
                driver.Press(Keys.Escape);
                driver.Click(MainMenuX, MainMenuY(0));
                MessageDialog dialog = driver.Game.GameMessageDialog;
                Assert.True(dialog.Visible);
                // Menu item 0 asks which mode to start, with Cancel as the third button.
                Assert.Equal(new[] { "Play NORMAL", "Play TIMED", "Cancel" }, driver.Field<List<string>>(dialog, "buttons"));

                driver.ClickDialogButton(2);
                Assert.False(dialog.Visible);
                Assert.Equal(Game.GameState.STATE_INGAME, driver.Game.CurrentGameState);
                // The same object means cancelling left the board untouched.
                Assert.Same(corner, driver.Field<Jewel[,]>(board, "jewelMap")[0, 0]);
            }
        }

        [Fact]
        public void HighScoresFromTheMenuSwitchTablesOnlyUntilClosed()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartPlay();
                driver.Press(Keys.Escape);
                driver.Click(MainMenuX, MainMenuY(2));
                HighscoreTable table = driver.Field<HighscoreTable>(driver.Game, "hiscoreTable");
                // Waits for the table to finish sliding in, so the click lands where the control
                // rests.
                driver.StepUntil(() => table.OffsetY == 0);
                driver.Click(400, 510);
                // The click at 400, 510 changes the table to the second mode's file.
                Assert.Equal(HighscoreManager.HISCORE_FILES[1], driver.Game.HiscoreManager.CurrentFile);

                driver.Press(Keys.Enter);
                driver.StepUntil(() => !table.Visible);
                driver.Click(400, 510);
                // After Enter has hidden the table, a click at the same point leaves the file
                // unchanged, so the hidden table no longer takes clicks.
                Assert.Equal(HighscoreManager.HISCORE_FILES[1], driver.Game.HiscoreManager.CurrentFile);
            }
        }

        [Fact]
        public void GameConstructorWritesTheDefaultSettings()
        {
            using (GameDriver driver = new GameDriver())
            {
                // The folder is new, so this file can only come from the Game constructor.
                string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(driver.Folder, "jewels.cfg"));
                Assert.Equal(defaults, lines);
            }
        }

        [Fact]
        public void SaveKeepsAChangedSettingAndCancelUndoesOne()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartPlay();
                driver.Press(Keys.Escape);
                driver.Click(MainMenuX, MainMenuY(1));
                // Unchecking the box takes effect at once, before anything is saved.
                driver.Click(20 + 23 + 24, 210 + 23 + 152 + 24);    // Bloom Effect
                Assert.False(driver.Game.Bloom.Visible);
                driver.Click(20 + 515 + 115, MainMenuY(0));          // Save Changes

                // A separate ConfigManager reading the file shows the change reached the disk, not
                // just memory.
                ConfigManager saved = new ConfigManager();
                saved.Load("jewels.cfg");
                Assert.False(saved.GetBooleanValue("bloom"));

                // Settings are opened again from menu item 1 for the second change.
                driver.Click(MainMenuX, MainMenuY(1));
                driver.Click(20 + 23 + 260 + 24, 210 + 23 + 152 + 24); // Water Waves
                Assert.False(driver.Field<bool>(driver.Game, "useWaterEffect"));
                driver.Click(20 + 515 + 115, MainMenuY(1));          // Cancel

                // Cancel restores water both in the game and in its config, while bloom keeps its
                // saved value.
                Assert.True(driver.Field<bool>(driver.Game, "useWaterEffect"));
                Assert.True(driver.Game.ConfigManager.GetBooleanValue("water"));
                Assert.False(driver.Game.ConfigManager.GetBooleanValue("bloom"));
            }
        }

        [Fact]
        public void ApplyChangesTheResolution()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartPlay();
                driver.Press(Keys.Escape);
                driver.Click(MainMenuX, MainMenuY(1));
                // The arrow steps the resolution list once. Apply then asks for confirmation, and
                // dialog button 0 accepts it.
                driver.Click(20 + 23 + 215, 210 + 23 + 32);           // right arrow: 800x600
                driver.Click(20 + 23 + 240 + 50, 210 + 23 + 32);      // Apply
                driver.ClickDialogButton(0);

                Assert.Equal(800, driver.Game.ViewportWidth);
                Assert.Equal(600, driver.Game.ViewportHeight);
            }
        }

        [Fact]
        public void ExitShowsTheCreditsThenAKeyEndsTheGameSavingTheWindowSize()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartPlay();
                // The resize goes through the X server, and the game sees the new size only on a
                // later frame, hence the wait.
                driver.ResizeWindow(900, 600);
                driver.StepUntil(() => driver.Game.ViewportWidth == 900);

                driver.Press(Keys.Escape);
                // Item 3, confirmed with button 0, shows the credits instead of ending at once.
                driver.Click(MainMenuX, MainMenuY(3));
                driver.ClickDialogButton(0);
                Credits credits = driver.Field<Credits>(driver.Game, "credits");
                Assert.True(credits.Visible);
                driver.MoveToWindow(-50, -50);
                // Ten frames without input must not end the game.
                driver.Step(10, 10);
                Assert.False(driver.Ended);

                // A key press during the credits ends the game. The config written on the way out
                // holds the user's 900x600 window, not the 800x550 default.
                driver.Press(Keys.Enter);
                Assert.True(driver.Ended);
                ConfigManager saved = new ConfigManager();
                saved.Load("jewels.cfg");
                int w, h;
                saved.ParseResolution("resolution", out w, out h);
                Assert.Equal(900, w);
                Assert.Equal(600, h);
            }
        }
    }
}
