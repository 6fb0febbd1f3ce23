/*
 * Drives the real game through GameDriver and checks what reaches the screen or the disk:
 * letterbox bars and mouse mapping, numbered PNG screenshots, the FPS counter's count per second,
 * and the bloom, water and credits effects read back from the back buffer. Tests that need other
 * settings have Settings write a jewels.cfg into the driver's fresh folder before the Game is
 * built. The other tests use the defaults the Game writes itself. Pixel checks sample fixed
 * patches of the 800x550 virtual screen, so they depend on the title and play screens keeping
 * their layout.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Jewels.Tests
{
    /// <summary>
    /// What reaches the screen: letterboxing, screenshots, the effects and the FPS counter.
    /// </summary>
    public class DisplayTests
    {
        /// <summary>
        /// Returns the callback that GameDriver runs on its new folder before it constructs the
        /// Game, so the game loads these eight lines instead of writing its defaults; only
        /// resolution and showFPS vary.
        /// </summary>
        static Action<string> Settings(string resolution, bool showFPS)
        {
            return folder => File.WriteAllLines(Path.Combine(folder, "jewels.cfg"), new[]
            {
                "resolution=" + resolution, "fullscreen=False", "volume=1", "hintDelay=10",
                "bloom=True", "water=True", "showFPS=" + showFPS, "useSystemCursor=False"
            });
        }

        [Fact]
        public void WiderWindowIsLetterboxedAndTheMouseFindsTheRightCell()
        {
            using (GameDriver driver = new GameDriver(Settings("1000x550", false)))
            {
                // A 1000x550 window against the 800x550 virtual screen has the same height but 200
                // spare columns, so the picture is centred with a 100-pixel bar on each side.
                Assert.Equal(Game.LetterBox.HORIZONTAL, driver.Game.IsLetterBoxed);
                Assert.Equal(100, driver.Game.LetterBoxSize);
                Board board = driver.StartPlay();

                // Cell (3, 5) of the board at (10, 0), shifted right by the 100-pixel bar.
                driver.MoveToWindow(100 + 10 + 3 * 64 + 32, 5 * 64 + 32);
                // The pointer sits at 334, 352, the centre of a 64-pixel cell. If the game ignored
                // the bar, 334 - 10 = 324 would land in column 5, so this check catches a missing
                // offset.
                Assert.Equal(3, driver.Field<int>(board, "mouseTileX"));
                Assert.Equal(5, driver.Field<int>(board, "mouseTileY"));
            }
        }

        [Fact]
        public void PrintScreenSavesNumberedScreenshots()
        {
            using (GameDriver driver = new GameDriver())
            {
                // Each pass holds PrintScreen for one frame and releases it for the next, giving
                // two separate key-down edges.
                for (int i = 0; i < 2; i++)
                {
                    driver.Hold(Keys.PrintScreen);
                    driver.Step();
                    driver.Release(Keys.PrintScreen);
                    driver.Step();
                }

                // Files are read from the current folder, which GameDriver set to its new temp
                // folder, so numbering starts at 00. A third file would mean one press was counted
                // twice.
                Assert.False(File.Exists("screenshot02.png"));
                foreach (string file in new[] { "screenshot00.png", "screenshot01.png" })
                {
                    byte[] png = File.ReadAllBytes(file);
                    // A PNG starts with byte 0x89 and the letters PNG. Width and height follow as
                    // big-endian 32-bit numbers at offsets 16 and 20; only their low two bytes are
                    // read, which is enough for values under 65536.
                    Assert.Equal(0x89, png[0]);
                    Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
                    // The image has the 800x550 size of the default resolution.
                    Assert.Equal(800, png[18] << 8 | png[19]);
                    Assert.Equal(550, png[22] << 8 | png[23]);
                }
            }
        }

        [Fact]
        public void FrameRateCounterCountsTheFramesOfASecond()
        {
            using (GameDriver driver = new GameDriver(Settings("800x550", true)))
            {
                // Keeps the last FrameRateCounter found among the game's components; the assertion
                // fails if there is none.
                FrameRateCounter counter = null;
                foreach (IGameComponent component in driver.Game.Components)
                    counter = component as FrameRateCounter ?? counter;
                Assert.NotNull(counter);

                // The start-up second is slow and machine-bound, so the second window is checked:
                // its rate must equal the frames drawn in it. StepUntil checks once per frame it
                // runs and twice at the end, and the window also holds the frame run by Step.
                driver.StepUntil(() => driver.Field<int>(counter, "frameRate") > 0, 200, 20);
                driver.Step(1, 20);
                int checks = 0;
                // frameCounter reads 1 just after a new second begins, so the loop stops on the
                // first frame of the next window.
                driver.StepUntil(() => { checks++; return driver.Field<int>(counter, "frameCounter") == 1; }, 200, 20);
                Assert.Equal(checks - 1, driver.Field<int>(counter, "frameRate"));
            }
        }

        // A patch of sea on the title screen, clear of text, logo and island.
        static readonly Rectangle sea = new Rectangle(300, 400, 160, 90);
        // A patch of bright sky.
        static readonly Rectangle sky = new Rectangle(620, 180, 160, 60);

        /// <summary>
        /// Averages the red, green and blue channels over all pixels, on a 0 to 255 scale; an empty
        /// array divides zero by zero and gives NaN.
        /// </summary>
        static double Brightness(Color[] pixels)
        {
            double sum = 0;
            foreach (Color c in pixels)
                sum += c.R + c.G + c.B;
            return sum / pixels.Length / 3;
        }

        /// <summary>
        /// Returns the largest gap between red and blue in any single pixel. For example, a pixel
        /// with R=20 and B=150 gives 130, while a grey pixel gives about 0.
        /// </summary>
        static int MostColour(Color[] pixels)
        {
            int most = 0;
            foreach (Color c in pixels)
                most = Math.Max(most, Math.Abs(c.R - c.B));
            return most;
        }

        [Fact]
        public void BloomGlowsAndItsSaturationDrainsToGrey()
        {
            using (GameDriver driver = new GameDriver())
            {
                // Moves the pointer above and left of the client area so the cursor is not drawn
                // over the sampled patches.
                driver.MoveToWindow(-50, -50);
                double withBloom = Brightness(driver.Pixels(sky));
                // With bloom on at default saturation, some sea pixel has red and blue more than
                // 80 apart.
                Assert.True(MostColour(driver.Pixels(sea)) > 80);

                // Lowering both saturations to 0.1 drains colour from the combined image. The one
                // Step that follows draws a frame with the new values before the sea is read
                // again.
                driver.Game.Bloom.Settings.BaseSaturation = 0.1f;
                driver.Game.Bloom.Settings.BloomSaturation = 0.1f;
                driver.Step();
                Assert.True(MostColour(driver.Pixels(sea)) < 30);

                // The default config has bloom on, so this toggle turns it off. The sky must then
                // be more than 5 levels darker on average than with the glow.
                driver.Game.SettingsEventHandler("", "CHECK_BLOOM", 0);
                driver.Step();
                Assert.True(withBloom - Brightness(driver.Pixels(sky)) > 5);
            }
        }

        [Fact]
        public void CreditsDistortTheScreenAsThePhaseMoves()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.StartPlay();
                driver.MoveToWindow(-50, -50);
                // Water starts on, so this turns it off. The sea then stays still, and any later
                // change comes from the credits.
                driver.Game.SettingsEventHandler("", "CHECK_WATER", 0);
                // Waits for the help overlay to fade out fully so it cannot alter the patch
                // between samples.
                driver.StepUntil(() => driver.Field<float>(driver.Game, "helpAlpha") == 0, 200, 30);

                // Sea beside the island, clear of the spinning logo and of the scrolling text.
                Rectangle patch = new Rectangle(640, 380, 140, 110);
                Color[] still = driver.Pixels(patch);
                driver.Step(3, 100);
                // Three 100 ms frames with nothing moving leave the patch identical, so the later
                // difference can only come from the credits.
                Assert.Equal(still, driver.Pixels(patch));

                // Show is called directly on the private credits object, and one Step lets the
                // effect start before the baseline is taken.
                driver.Field<Credits>(driver.Game, "credits").Show();
                driver.Step();
                Color[] before = driver.Pixels(patch);
                driver.Step(3, 100);
                Assert.NotEqual(before, driver.Pixels(patch));
            }
        }

        [Fact]
        public void EffectsExposeEveryParameterTheCodeSets()
        {
            using (GameDriver driver = new GameDriver())
            {
                BloomComponent bloom = driver.Game.Bloom;
                // Pairs each effect, read from private fields, with the parameter names the game
                // sets on it.
                var expected = new (Microsoft.Xna.Framework.Graphics.Effect effect, string[] names)[]
                {
                    (driver.Field<Microsoft.Xna.Framework.Graphics.Effect>(driver.Game, "waterEffect"), new[] { "WaterScroll" }),
                    (driver.Field<Microsoft.Xna.Framework.Graphics.Effect>(driver.Field<Credits>(driver.Game, "credits"), "effect"), new[] { "Phase" }),
                    (driver.Field<Microsoft.Xna.Framework.Graphics.Effect>(bloom, "bloomExtractEffect"), new[] { "BloomThreshold" }),
                    (driver.Field<Microsoft.Xna.Framework.Graphics.Effect>(bloom, "gaussianBlurEffect"), new[] { "SampleWeights", "SampleOffsets" }),
                    (driver.Field<Microsoft.Xna.Framework.Graphics.Effect>(bloom, "bloomCombineEffect"),
                        new[] { "BloomIntensity", "BaseIntensity", "BloomSaturation", "BaseSaturation", "BaseTexture" }),
                };
                // MonoGame's parameter collection returns null for a name the shader does not
                // declare, so a renamed parameter fails here.
                foreach (var (effect, names) in expected)
                    foreach (string name in names)
                        Assert.NotNull(effect.Parameters[name]);
            }
        }

        [Fact]
        public void WaterMovesTheSeaOnlyWhenOn()
        {
            using (GameDriver driver = new GameDriver())
            {
                driver.MoveToWindow(-50, -50);
                // With water on, five 100 ms frames must change some sea pixel.
                Color[] before = driver.Pixels(sea);
                driver.Step(5, 100);
                Assert.NotEqual(before, driver.Pixels(sea));

                // Toggles water off. The Step before sampling draws a frame without the effect, so
                // the baseline is already still.
                driver.Game.SettingsEventHandler("", "CHECK_WATER", 0);
                driver.Step();
                before = driver.Pixels(sea);
                driver.Step(5, 100);
                Assert.Equal(before, driver.Pixels(sea));
            }
        }
    }
}
