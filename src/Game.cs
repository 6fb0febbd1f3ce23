#region File Description
//-----------------------------------------------------------------------------
// Game.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Jewels
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Update dispatches on this state to UpdateTitleScreen, UpdateGame or UpdateMenu. Draw
        /// draws the title screen for STATE_TITLESCREEN and calls DrawGame for both STATE_INGAME
        /// and STATE_MENU, so the board stays visible behind the menu.
        /// </summary>
        public enum GameState
        {
            STATE_TITLESCREEN,
            STATE_INGAME,
            STATE_MENU
        }

        /// <summary>
        /// The integer value of the mode indexes HighscoreManager.HISCORE_FILES in GameOver. It
        /// also selects the end-of-game text in DrawGame, where timed mode shows gameMessages[1].
        /// </summary>
        public enum PlayMode
        {
            PLAYMODE_NORMAL,
            PLAYMODE_TIMED
        }

        /// <summary>
        /// Names the sides that get black bars. VERTICAL puts bars above and below, for a window
        /// taller than the 800x550 shape. HORIZONTAL puts bars left and right, for a window that is
        /// wider.
        /// </summary>
        public enum LetterBox
        {
            NONE,
            VERTICAL,
            HORIZONTAL
        }


        /// <summary>
        /// Virtual screen size. Sprites drawn with spriteScale use coordinates in this 800x550
        /// space, and the matrix maps them to window pixels.
        /// </summary>
        public const int SCREEN_W = 800;
        public const int SCREEN_H = 550;

        public static string VERSION_STRING = "v1.0";

        GraphicsDeviceManager graphics;
        ContentManager content;

        /// <summary>
        /// Relative path, so the config is read and written in the process working directory.
        /// </summary>
        public static string CONFIG_FILE = "jewels.cfg";
        public static string CONTENT_DIR = "Content";

        ConfigManager configManager;
        HighscoreManager hiscoreManager;

        /// <summary>
        /// Backgrounds load as bground1 to bground4. Code elsewhere wraps currentBackground with
        /// the literal 3, so that code depends on this count staying at 4.
        /// </summary>
        private const int NUM_BACKGROUNDS = 4;

        Texture2D[] background = new Texture2D[NUM_BACKGROUNDS];

        /// <summary>
        /// Width divided by height of the virtual screen, 800/550. PrepareLetterBox multiplies the
        /// window height by it to get the width that keeps this shape.
        /// </summary>
        public const float defaultAspect = 1.4545455f;

        HighscoreTable hiscoreTable;

        Credits credits;

        /// <summary>
        /// Window size restored by ToggleFullScreen when leaving full screen. It is captured when
        /// entering full screen, and ApplyConfiguration resets it to 800x550.
        /// </summary>
        int previousWindowWidth = SCREEN_W;
        int previousWindowHeight = SCREEN_H;


        MenuComponent menuComponent;
        MessageDialog messageDialog;

        GameState gameState;
        PlayMode playMode;

        BloomComponent bloom;

        bool useWaterEffect;
        Effect waterEffect;
        Texture2D waterTexture;
        float waterScroll;
        Vector2 waterDirection;

        /// <summary>
        /// While true, UpdateGame drains bloom saturation toward 0.1 to grey out the game over
        /// screen. While false, it raises saturation back toward 1.
        /// </summary>
        bool fadeSaturation = false;

        /// <summary>
        /// Both fields are set by PrepareLetterBox. letterBoxSize is the thickness in window pixels
        /// of each of the two bars.
        /// </summary>
        LetterBox isLetterboxed;
        int letterBoxSize;

        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;

        /// <summary>
        /// Playing cues are held here until UpdateSounds sees them stopped and removes them.
        /// </summary>
        List<Cue> playingSounds = new List<Cue>();

        Board board;
        /// <summary>
        /// Board position in virtual coordinates when gameplay is fully shown. UpdateUIPositions
        /// slides the board left from here as gamePlayFade rises.
        /// </summary>
        Vector2 boardInitialPos = new Vector2(10, 0);

        KeyboardState keyState;

        bool useSystemCursor;

        /// <summary>
        /// Latch for Alt+Enter, so holding the keys toggles full screen only once. Update clears it
        /// when Enter is released.
        /// </summary>
        bool justWentFullScreen = false;

        /// <summary>
        /// totalScore is the real score. rollingScore is the displayed value, which UpdateGame
        /// counts up toward totalScore a few points per frame.
        /// </summary>
        long totalScore = 0;
        long rollingScore = 0;

        List<ScorePopup> scorePopups;

        Texture2D logoTexture;
        Texture2D islandsTexture;

        /// <summary>
        /// One frame tint per background image, read through BorderColor using currentBackground as
        /// the index.
        /// </summary>
        public readonly Color[] borderColors = new Color[4];

        /// <summary>
        /// currentBackground runs from 0 to 3. previousChange holds the BonusLevel minus one value
        /// that last advanced the background, so each bonus level advances it only once.
        /// </summary>
        int currentBackground;
        int previousChange;

        /// <summary>
        /// logoAnim is the logo's alpha from 0 to 1. logoPos eases toward logoDestination each
        /// frame in UpdateLogo.
        /// </summary>
        float logoAnim = 0f;
        Vector2 logoPos;
        Vector2 logoDestination;

        /// <summary>
        /// Progress from 0 to 1 of the cross-fade from the previous background to the current one.
        /// crossFading is cleared when it reaches 1.
        /// </summary>
        float backgroundFade = 0f;
        bool crossFading;

        float helpAlpha = 1f;

        SpriteBatch spriteBatch;
        /// <summary>
        /// Maps virtual 800x550 coordinates to window pixels, including the letterbox offset.
        /// Batches that draw in virtual space are begun with it, and the custom cursor inverts it.
        /// </summary>
        Matrix spriteScale;

        SpriteFont normalFont;
        SpriteFont bigFont;
        SpriteFont smallFont;
        SpriteFont monoFont;

        /// <summary>
        /// Bitmap digit sheets: index 0 is the large set and index 1 the small set. Their glyph
        /// cell sizes sit at the same index in charWidth, charHeight and charAdvance.
        /// </summary>
        Texture2D[] scoreFontTexture = new Texture2D[2];
        Texture2D fillTexture;
        Texture2D mouseCursor;
        Texture2D borderTexture;
        Texture2D borderTextureHilight;

        Random rand = new Random();

        /// <summary>
        /// Index 0 is shown when a normal game runs out of moves, and index 1 when a timed game
        /// ends.
        /// </summary>
        string[] gameMessages = { "No More Moves", "Time Out" };

        /// <summary>
        /// Per font set, the glyph cell width and height in the sheet and the horizontal step
        /// between characters. The step is smaller than the cell width, so glyph cells overlap when
        /// drawn.
        /// </summary>
        int[] charWidth = new int[2] { 64, 16 };
        int[] charHeight = new int[2] { 128, 32 };
        int[] charAdvance = new int[2] { 48, 12 };

        /// <summary>
        /// Set by GameOver when the score does not qualify. UpdateGame then returns to the main
        /// menu once desaturation finishes, instead of waiting for name entry.
        /// </summary>
        bool noHighScore = false;

        float noMovesAlpha = 0f;

        protected bool F1down = false;

        /// <summary>
        /// Escape must be seen released before it can act again. Without this, one held press would
        /// open the menu in UpdateGame and close it again in UpdateMenu on the following frames.
        /// </summary>
        bool canQuit;

        /// <summary>
        /// Loads the config or writes defaults, creates the graphics device at the saved
        /// resolution, and registers components. Within base.Draw, components with a higher
        /// DrawOrder draw later, so the high score table is at 3, credits at 6, the dialog at 9 and
        /// bloom at 10.
        /// </summary>
        public Game()
        {
            configManager = new ConfigManager();
            // When loading fails, the defaults are written back at once, so the next start finds a
            // complete file.
            if (!configManager.Load(CONFIG_FILE))
            {
                configManager.SetValue("resolution", string.Format("{0}x{1}", SCREEN_W, SCREEN_H));
                configManager.SetValue("fullscreen", false);
                configManager.SetValue("volume", 1.0);
                configManager.SetValue("hintDelay", 10);
                configManager.SetValue("bloom", true);
                configManager.SetValue("water", true);
                configManager.SetValue("showFPS", false);
                configManager.SetValue("useSystemCursor", false);
                configManager.Save(CONFIG_FILE);
            }
            int viewportWidth, viewportHeight;
            // Reads the "WxH" string stored under "resolution" into the two sizes.
            configManager.ParseResolution("resolution", out viewportWidth, out viewportHeight);
            // With a variable time step, Update runs once per frame. All animation here multiplies
            // by ElapsedGameTime so rates are per second.
            IsFixedTimeStep = false;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = viewportWidth;
            graphics.PreferredBackBufferHeight = viewportHeight;
            graphics.IsFullScreen = configManager.GetBooleanValue("fullscreen");
            graphics.ApplyChanges();
            // Each resize raises ClientSizeChanged, which reruns PrepareDisplay through
            // WindowResized to recompute the scale and letterbox.
            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += new EventHandler<EventArgs>(WindowResized);

            // Dedicated content manager rooted at Content, shared with the board, menu and credits
            // and emptied in UnloadContent.
            content = new ContentManager(Services, CONTENT_DIR);

            bloom = new BloomComponent(this);
            bloom.Visible = configManager.GetBooleanValue("bloom");
            bloom.DrawOrder = 10;

            Components.Add(bloom);

            useWaterEffect = configManager.GetBooleanValue("water");

            // The frame counter is only added at construction. ApplyConfiguration does not read
            // showFPS, so changing it takes effect on the next start.
            if (configManager.GetBooleanValue("showFPS"))
            {
                FrameRateCounter frameRate = new FrameRateCounter(this);
                frameRate.DrawOrder = 20;
                Components.Add(frameRate);
            }

            // The table starts disabled and hidden. GameOver and the VIEW_HIGHSCORES menu action
            // bring it in later.
            hiscoreTable = new HighscoreTable(this);
            hiscoreTable.Enabled = false;
            hiscoreTable.Visible = false;
            hiscoreTable.DrawOrder = 3;
            Components.Add(hiscoreTable);

            credits = new Credits(this, content);
            credits.Enabled = false;
            credits.Visible = false;
            credits.DrawOrder = 6;
            Components.Add(credits);

            menuComponent = new MenuComponent(this);
            menuComponent.Enabled = true;
            menuComponent.Visible = true;
            menuComponent.DrawOrder = 1;
            Components.Add(menuComponent);

            messageDialog = new MessageDialog(this);
            messageDialog.Enabled = true;
            messageDialog.Visible = false;
            messageDialog.DrawOrder = 9;
            // Every dialog dismissal goes to MessageDialogClosed, which reads messageDialog.Type
            // to decide what the pressed button means.
            messageDialog.CloseEvent = new MessageDialog.DialogClosedEvent(MessageDialogClosed);
            Components.Add(messageDialog);

            useSystemCursor = configManager.GetBooleanValue("useSystemCursor");
            IsMouseVisible = useSystemCursor;
        }

        /// <summary>
        /// Save configuration settings
        /// </summary>
        protected override void EndRun()
        {
            // Stores the live viewport size rather than the configured one, so a window resized by
            // dragging reopens at that size.
            string r = string.Format("{0}x{1}", ViewportWidth, ViewportHeight);
            configManager.SetValue("resolution", r);
            configManager.SetValue("fullscreen", graphics.IsFullScreen);
            configManager.Save(CONFIG_FILE);

            base.EndRun();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // One tint per background, in the same order as currentBackground: day, sunset, night,
            // morning.
            borderColors[0] = new Color(190, 245, 255);
            borderColors[1] = new Color(255, 137, 22);
            borderColors[2] = new Color(0, 149, 255);
            borderColors[3] = new Color(187, 121, 255);         

            // The manager is reloaded from the mode's file on each GameOver, so creating it here
            // needs no file.
            hiscoreManager = new HighscoreManager();

            // The board must exist before ResetGame, which calls board.Reset and sets its
            // position.
            board = new Board(this, rand, boardInitialPos);
            
            ResetGame();

            // ResetGame does not touch this list. Popups from a previous game stay until they
            // expire on their own.
            scorePopups = new List<ScorePopup>(10);

            // XACT project, wave bank and sound bank are loaded from Content\Audio. Cues are later
            // looked up by name in the sound bank.
            audioEngine = new AudioEngine(CONTENT_DIR + "\\Audio\\jewels.xgs");
            waveBank = new WaveBank(audioEngine, CONTENT_DIR + "\\Audio\\WaveBank.xwb");
            soundBank = new SoundBank(audioEngine, CONTENT_DIR + "\\Audio\\SoundBank.xsb");

            // Every cue plays in the "Default" category, so this one volume, from 0.0 to 1.0,
            // scales all sound.
            AudioCategory cat = audioEngine.GetCategory("Default");
            cat.SetVolume((float)configManager.GetDoubleValue("volume"));

            gameState = GameState.STATE_TITLESCREEN;

            logoAnim = 0f;

            helpAlpha = 1f;

            fadeSaturation = false;

            // Uses the local clock hour. For example 03:00 matches no earlier range and falls to
            // the night image, index 2.
            DateTime now = DateTime.Now;

            // Select a suitable background image based on current time
            // Morning (4-8)
            if (now.Hour >= 4 && now.Hour < 8)
                currentBackground = 3;
            // Day (8-18)
            else if ((now.Hour >= 8 && now.Hour < 18))
                currentBackground = 0;
            // Sunset (18-22)
            else if (now.Hour >= 18 && now.Hour < 22)
                currentBackground = 1;
            // Night (22-24 and 0-4)
            else
                currentBackground = 2;

            // base.Initialize initializes the registered components and then calls LoadContent,
            // which depends on the board created above.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // All fonts and textures come from the shared content manager and stay loaded until
            // UnloadContent.
            normalFont = content.Load<SpriteFont>("normalfont");
            bigFont = content.Load<SpriteFont>("bigfont");
            smallFont = content.Load<SpriteFont>("smallfont");
            monoFont = content.Load<SpriteFont>("monofont");
            scoreFontTexture[0] = content.Load<Texture2D>("scorefont");
            scoreFontTexture[1] = content.Load<Texture2D>("small_scorefont");
            fillTexture = content.Load<Texture2D>("fill");
            mouseCursor = content.Load<Texture2D>("mouse");

            waterEffect = content.Load<Effect>("water");
            waterTexture = content.Load<Texture2D>("waterbump");

            borderTexture = content.Load<Texture2D>("borders");
            borderTextureHilight = content.Load<Texture2D>("borders_hilight");

            // The board and the menu load their own assets from the same manager.
            board.LoadContent(content);
            menuComponent.LoadContent(content);
            
            for (int i = 0; i < NUM_BACKGROUNDS; ++i)
                background[i] = content.Load<Texture2D>("bground" + (i + 1));

            islandsTexture = content.Load<Texture2D>("islands");

            logoTexture = content.Load<Texture2D>("logo");
            
            // Gives every fully transparent pixel black color values while keeping alpha at 0.
            // When these textures are filtered, edge samples blend toward black instead of
            // whatever color the transparent pixels held.
            FixTransparentColor(islandsTexture, Color.Black);
            FixTransparentColor(logoTexture, Color.Black);

            // Must follow the logo load, because PrepareDisplay places the logo from its texture
            // size.
            PrepareDisplay();
        }

        /// <summary>
        /// Fits the 800x550 virtual screen into the window for one bar orientation. It also sets
        /// spriteScale, isLetterboxed and board.SpriteScale, then returns the bar size. The
        /// vertical case takes height as width times 0.6875, which is 550/800. For a 1024x768
        /// window that is 704, giving scale 1.28 in both axes and bars of (768-704)/2 = 32 pixels.
        /// </summary>
        private int PrepareLetterBox(LetterBox type)
        {
            int boxSize = 0;

            // Vertical box
            if (type == LetterBox.VERTICAL)
            {
                // Fit the game to desired aspect ratio
                float newHeight = ViewportWidth * 0.6875f;
                // If the window is wider than 800:550, the height is clamped to the window, so the
                // bar size becomes 0. The picture is then stretched sideways in this trial.
                if (newHeight > ViewportHeight)
                    newHeight = ViewportHeight;

                float newWidthScale = ViewportWidth / (float)SCREEN_W;
                float newHeightScale = newHeight / SCREEN_H;

                // The cast applies to the difference before the integer halving. 768 - 704 = 64
                // gives 32, and an odd difference drops one pixel.
                boxSize = (int)(ViewportHeight - newHeight) / 2;

                // A zero-sized bar records NONE, so Draw then uses the horizontal-style rectangle
                // with a zero offset, covering the whole window.
                isLetterboxed = boxSize > 0 ? LetterBox.VERTICAL : LetterBox.NONE;

                spriteScale = Matrix.CreateScale(newWidthScale, newHeightScale, 1);
                // Translate sprites to the middle of the window.
                spriteScale.Translation = new Vector3(0, boxSize, 0);
                board.SpriteScale = spriteScale;
            }
            // Horizontal box
            else
            {
                // Fit the game to desired aspect ratio
                float newWidth = ViewportHeight * defaultAspect;
                // Same clamp for the other axis. For 1024x768 the wanted width is 768*1.4545455 ≈
                // 1117, which is clamped to 1024. The bar is 0 and the scale becomes 1.28 by
                // 1.396, so this trial loses to the vertical one.
                if (newWidth > ViewportWidth)
                    newWidth = ViewportWidth;

                float newWidthScale = newWidth / SCREEN_W;
                float newHeightScale = ViewportHeight / (float)SCREEN_H;

                boxSize = (int)(ViewportWidth - newWidth) / 2;

                isLetterboxed = boxSize > 0 ? LetterBox.HORIZONTAL : LetterBox.NONE;

                spriteScale = Matrix.CreateScale(newWidthScale, newHeightScale, 1);
                // Translate sprites to the middle of the window.
                spriteScale.Translation = new Vector3(boxSize, 0, 0);
                board.SpriteScale = spriteScale;
            }

            return boxSize;
        }

        /// <summary>
        /// Tries both orientations and keeps the one with the larger bar. A winning call must run
        /// again, because each trial overwrites spriteScale, isLetterboxed and board.SpriteScale,
        /// and the horizontal trial always runs last. When both bars are 0, the horizontal fit is
        /// the one kept.
        /// </summary>
        private void PrepareDisplay()
        {
            int vBoxSize = PrepareLetterBox(LetterBox.VERTICAL);
            int hBoxSize = PrepareLetterBox(LetterBox.HORIZONTAL);

            if (vBoxSize > hBoxSize)
                letterBoxSize = PrepareLetterBox(LetterBox.VERTICAL);
            else
                letterBoxSize = PrepareLetterBox(LetterBox.HORIZONTAL);

            // While the table is not in use, it is parked just below the visible area in window
            // pixels, so a resize keeps it off screen. During name entry its position is left
            // alone.
            if (hiscoreTable.AcceptingInput == false && hiscoreTable.WaitingForKeyPress == false)
                hiscoreTable.OffsetY = SCREEN_H * spriteScale.M22;

            // Centers the logo on x = 400, half of SCREEN_W, starting just above the screen and
            // easing down to y = 75. A resize therefore restarts the logo's drop.
            logoPos = new Vector2(400 - logoTexture.Width / 2, -logoTexture.Height);
            logoDestination = new Vector2(logoPos.X, 75);

            // Bloom and credits recompute their own screen-size data after each resize or mode
            // change.
            bloom.PrepareDisplay();
            credits.PrepareDisplay();

        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            content.Unload();
        }

        /// <summary>
        /// Handler for Window.ClientSizeChanged, registered in the constructor.
        /// </summary>
        void WindowResized(object sender, EventArgs e)
        {
            PrepareDisplay();
        }

        /// <summary>
        /// Starts a fresh game with gamePlayFade at 1, which places the board at x = -520, off
        /// screen, and shifts the score 240 to the right. UpdateGame then lowers gamePlayFade to 0
        /// and slides both into view.
        /// </summary>
        public void ResetGame()
        {
            board.Reset();

            board.TopLeft = boardInitialPos;
            // Only X is driven by UpdateUIPositions, so this sets the score's vertical offset to 0
            // for the whole game.
            scorePos = new Vector2(0, 0);
            gamePlayFade = 1.0f;
            UpdateUIPositions();
           
            // Resetting previousChange to 0 lets the next game change the background again,
            // starting from bonus level 2.
            previousChange = 0;
            backgroundFade = 0f;
            noMovesAlpha = 0f;
            crossFading = false;


            totalScore = 0;
            rollingScore = 0;                

            // Each component is uniform in [-1, 1) and then doubled, so the water scrolls at up to
            // 2 units per waterScroll unit in each axis.
            waterDirection = new Vector2((-1 + 2 * (float)rand.NextDouble()), 
                                         (-1 + 2 * (float)rand.NextDouble())) * 2f;
        }

        /// <summary>
        /// Loads the high score file for the current play mode. If the score qualifies, it inserts
        /// an entry with an empty name and hands the table the new row index. Otherwise noHighScore
        /// stays true, and UpdateGame returns to the menu after the fade to grey.
        /// </summary>
        public void GameOver()
        {
            PlaySound("gameover");
            fadeSaturation = true;
            
            noHighScore = true;
            hiscoreManager.Load(HighscoreManager.HISCORE_FILES[(int)CurrentPlayMode]);
            if (hiscoreManager.IsGoodEnough(totalScore))
            {
                int index = hiscoreManager.AddEntry("", totalScore, board.TotalRemovedJewels, board.BonusLevel, board.LongestChain);
                hiscoreTable.AddNewRecord(index);
                noHighScore = false;
            }
        }



        /// <summary>
        /// Phase accumulator for the logo's wobble, advanced by 4 radians per second in UpdateLogo.
        /// </summary>
        double logoMovement = 0;

        /// <summary>
        /// The title screen starts on a mouse release only after a press has been seen, so a click
        /// must go down and up.
        /// </summary>
        bool mouseLeftDown = false;

   
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values</param>
        protected override void Update(GameTime gameTime)
        {
            // The previous frame's key state is read before it is replaced. This makes a
            // screenshot fire on the PrintScreen down edge.
            bool printScreenWasDown = keyState.IsKeyDown(Keys.PrintScreen);
            keyState = Keyboard.GetState();
            // While the window is inactive nothing advances: no game logic, component update,
            // water scroll or audio update. Draw shows a pause overlay in that time.
            if (!IsActive)
                return;

            // One screenshot per press, however long the key is held.
            if (keyState.IsKeyDown(Keys.PrintScreen) && !printScreenWasDown)
                SaveScreenshot();

            // A visible dialog is modal. State updates stop, but base.Update below still runs the
            // components, so the dialog keeps receiving input.
            if (!messageDialog.Visible)
            {
                // Alt+Enter is ignored during name entry, so Enter reaches the high score table.
                if (!hiscoreTable.AcceptingInput)
                {
                    if (keyState.IsKeyDown(Keys.RightAlt) || keyState.IsKeyDown(Keys.LeftAlt))
                    {
                        if (keyState.IsKeyDown(Keys.Enter) && justWentFullScreen == false)
                        {
                            ToggleFullScreen();
                            justWentFullScreen = true;
                        }
                    }

                    if (keyState.IsKeyUp(Keys.Enter))
                        justWentFullScreen = false;
                }

                switch (gameState)
                {
                    case GameState.STATE_TITLESCREEN:
                        UpdateTitleScreen(gameTime);
                        break;

                    case GameState.STATE_INGAME:
                        UpdateGame(gameTime);
                        break;

                    case GameState.STATE_MENU:
                        UpdateMenu(gameTime);
                        break;
                }
            }
            // Scroll advances 0.03 units per second. Draw multiplies it by waterDirection to get
            // the effect's texture offset.
            waterScroll += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.03f;
            base.Update(gameTime);
            // Stopped cues are pruned after components have had a chance to start new ones. The
            // XACT engine needs Update every frame to advance playback.
            UpdateSounds();
            audioEngine.Update();
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Draws in layers: background through the optional water shader in window pixels,
            // islands in virtual space, then the state's content and components. Letterbox bars,
            // the cursor and the pause overlay come last, so they cover everything.
            graphics.GraphicsDevice.Clear(Color.Black);

            // This batch has no transform. Background rectangles are computed directly in window
            // pixels, filling the area between the bars.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // The bump texture goes on sampler 1 and the pass is begun before the batch ends. A
            // deferred batch submits its sprites at End, so the background is drawn while the
            // water pass is active.
            if (useWaterEffect)
            {
                graphics.GraphicsDevice.Textures[1] = waterTexture;
                waterEffect.Parameters["WaterScroll"].SetValue(new Vector2(waterScroll * waterDirection.X, waterScroll * waterDirection.Y));
                waterEffect.Begin();
                waterEffect.CurrentTechnique.Passes[0].Begin();
            }

            // Draw background image...
            if (isLetterboxed == LetterBox.VERTICAL)
                spriteBatch.Draw(background[currentBackground], new Rectangle(0, letterBoxSize, 
                ViewportWidth, ViewportHeight - letterBoxSize * 2), Color.White);
            else
                spriteBatch.Draw(background[currentBackground], new Rectangle(letterBoxSize, 0, 
                ViewportWidth - letterBoxSize * 2, ViewportHeight), Color.White);

            // The new image is drawn fully and the previous one on top with alpha 1 -
            // backgroundFade, so the old image fades out. The previous index is current minus 1,
            // wrapping 0 to 3, which matches the increment in UpdateGame.
            if (crossFading && backgroundFade < 1.0f)
            {
                int backgroundPrev = currentBackground - 1;
                if (backgroundPrev < 0)
                    backgroundPrev = 3;
                if (isLetterboxed == LetterBox.VERTICAL)
                    spriteBatch.Draw(background[backgroundPrev], 
                    new Rectangle(0, letterBoxSize, ViewportWidth, ViewportHeight - letterBoxSize * 2),
                    new Color(new Vector4(1f, 1f, 1f, 1f - backgroundFade)));
                else
                    spriteBatch.Draw(background[backgroundPrev], 
                    new Rectangle(letterBoxSize, 0, ViewportWidth - letterBoxSize * 2, ViewportHeight),
                    new Color(new Vector4(1f, 1f, 1f, 1f - backgroundFade)));
            }
            spriteBatch.End();

            if (useWaterEffect)
            {
                waterEffect.CurrentTechnique.Passes[0].End();
                waterEffect.End();
            }

            // From here, positions are in virtual 800x550 coordinates.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);
            Vector2 islandPos;

            // The islands sit at a slightly different spot when the water effect is on.
            if(useWaterEffect)
                islandPos = new Vector2(484, 378);
            else
                islandPos = new Vector2(471, 368);

            // The islands sheet holds one 192x192 frame per background side by side. Background 2
            // reads source x = 384.
            spriteBatch.Draw(islandsTexture, islandPos, new Rectangle(currentBackground * 192, 0, 192, 192), Color.White);

            if (crossFading && backgroundFade < 1.0f)
            {
                int backgroundPrev = currentBackground - 1;
                if (backgroundPrev < 0)
                    backgroundPrev = 3;

                spriteBatch.Draw(islandsTexture, islandPos, new Rectangle(backgroundPrev * 192, 0, 192, 192),
                    new Color(new Vector4(1f, 1f, 1f, 1f - backgroundFade)));
            }
            spriteBatch.End();

            // Component drawing happens through base.Draw inside DrawTitleScreen and DrawGame.
            // This places components above the scene but below the bars and cursor drawn next.
            switch (gameState)
            {
                case GameState.STATE_TITLESCREEN:
                    DrawTitleScreen(gameTime);
                    break;

                case GameState.STATE_INGAME:
                case GameState.STATE_MENU:
                    DrawGame(gameTime);
                    break;
            }

            // Draw letter box (if needed)
            if (isLetterboxed == LetterBox.VERTICAL)
            {
                // Opaque black bars drawn after everything else hide anything drawn past the
                // fitted area.
                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                spriteBatch.Draw(fillTexture, new Rectangle(0, 0, ViewportWidth, letterBoxSize), Color.Black);
                spriteBatch.Draw(fillTexture, new Rectangle(0, ViewportHeight - letterBoxSize, ViewportWidth, letterBoxSize),
                    new Rectangle(0, 0, fillTexture.Width, fillTexture.Height), Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.5f);
                spriteBatch.End();
            }
            else if (isLetterboxed == LetterBox.HORIZONTAL)
            {
                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                spriteBatch.Draw(fillTexture, new Rectangle(0, 0, letterBoxSize, ViewportHeight), Color.Black);
                spriteBatch.Draw(fillTexture, new Rectangle(ViewportWidth - letterBoxSize, 0, letterBoxSize, ViewportHeight),
                    new Rectangle(0, 0, fillTexture.Width, fillTexture.Height), Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.5f);

                spriteBatch.End();
            }

            // The custom cursor is drawn inside the spriteScale batch. The mouse position is
            // therefore converted back to virtual coordinates by subtracting the translation and
            // dividing by the scale. With a 1024x768 window and 32-pixel bars, mouse (512, 416)
            // maps to (400, 300).
            if (!useSystemCursor)
            {

                float mouseX, mouseY;
                
                MouseState mouseState = Mouse.GetState();


                mouseX = (mouseState.X - spriteScale.Translation.X) / spriteScale.M11;

                mouseY = (Mouse.GetState().Y - spriteScale.Translation.Y) / spriteScale.M22;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);
                // The cursor is drawn at half its texture size in virtual units, so it scales with
                // the window like the rest of the game.
                spriteBatch.Draw(mouseCursor, new Rectangle((int)mouseX, (int)mouseY,
                    mouseCursor.Width / 2, mouseCursor.Height / 2), Color.White);
                spriteBatch.End();
            }

            // Update stops while inactive, so this half-transparent black layer and text cover a
            // frozen frame.
            if (!IsActive)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);
                spriteBatch.Draw(fillTexture, new Rectangle(0, 0, SCREEN_W, SCREEN_H), new Color(0, 0, 0, 128));
                DrawOutlinedText(spriteBatch, bigFont, "Game Paused", new Vector2(50, 50), Color.White, Color.Black, 2);
                spriteBatch.End();
            }
               
        }

        /// <summary>
        /// Fades logoAnim in at 0.75 per second on the title screen and out at the same rate
        /// elsewhere, so a full fade takes about 1.33 seconds. The target wobbles by sines of
        /// logoMovement, and logoPos closes 1.5 times elapsed seconds of the remaining gap each
        /// frame. At 60 frames per second that is 2.5% per frame, an exponential ease.
        /// </summary>
        private void UpdateLogo(GameTime gameTime)
        {
            logoAnim = MathHelper.Clamp(logoAnim + (float)gameTime.ElapsedGameTime.TotalSeconds *
              (gameState == GameState.STATE_TITLESCREEN ? 0.75f : -0.75f), 0, 1);

            logoMovement += gameTime.ElapsedGameTime.TotalSeconds * 4;

            logoDestination.Y += (float)Math.Sin(logoMovement);
            logoDestination.X += (float)Math.Sin(logoMovement * 1.5);

            Vector2 move = logoDestination - logoPos;
            logoPos += move * (float)gameTime.ElapsedGameTime.TotalSeconds * 1.5f;
        }

        /// <summary>
        /// Any of Enter, Space or Escape, or a completed mouse click, switches to play. The logo is
        /// sent above the screen, and UpdateGame keeps animating it until it is gone.
        /// </summary>
        private void UpdateTitleScreen(GameTime gameTime)
        {
            UpdateLogo(gameTime);
            MouseState mouseState = Mouse.GetState();

            if (mouseState.LeftButton == ButtonState.Pressed)
                mouseLeftDown = true;

            if (keyState.IsKeyDown(Keys.Enter) || keyState.IsKeyDown(Keys.Space) || keyState.IsKeyDown(Keys.Escape)
                || (Mouse.GetState().LeftButton == ButtonState.Released && mouseLeftDown))
            {
                gameState = GameState.STATE_INGAME;
                logoDestination.Y = -logoTexture.Height - 50;
                PlaySound("nextlevel");
            }

            // Cleared after the check, so the release frame that starts the game also resets the
            // click latch.
            if (Mouse.GetState().LeftButton == ButtonState.Released)
                mouseLeftDown = false;
        }

        private void DrawLogo()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);
            spriteBatch.Draw(logoTexture, logoPos, new Color(new Vector4(1f, 1f, 1f, logoAnim)));
            spriteBatch.End();
        }

        /// <summary>
        /// The prompt box and text take their alpha from logoAnim, so they fade with the logo.
        /// base.Draw is called here to draw the components on the title screen.
        /// </summary>
        private void DrawTitleScreen(GameTime gameTime)
        {
            // Centers "Click To Begin" on (400, 332) by subtracting half its measured size.
            Vector2 pos = new Vector2(400, 332) - bigFont.MeasureString("Click To Begin") / 2;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);
            // DrawRoundedBox draws through the shared spriteBatch, so it must be called between
            // Begin and End as it is here.
            DrawRoundedBox(new Rectangle(200, 282, 400, 90), new Color(BorderColor.R, BorderColor.G, BorderColor.B, (byte)(64 * logoAnim)));

            DrawOutlinedText(spriteBatch, bigFont, "Click To Begin", pos, new Color(240, 250, 255, (int)(255 * logoAnim)),
                new Color(0, 0, 0, (int)(64 * logoAnim)), 4);

            DrawOutlinedText(spriteBatch, smallFont, "http://www.gamestudio.example", new Vector2(10, 500), new Color(255, 255, 200), new Color(0, 0, 0, 64), 2);
            DrawOutlinedText(spriteBatch, smallFont, "Copyright © 2007, 2008, Jane Doe", new Vector2(10, 525), new Color(200, 230, 255), new Color(0, 0, 0, 64), 2);


            DrawOutlinedText(spriteBatch, smallFont, VERSION_STRING, new Vector2(750, 525), new Color(200, 230, 255), new Color(0, 0, 0, 64), 2);

            spriteBatch.End();


            DrawLogo();

            base.Draw(gameTime);
        }


        /// <summary>
        /// Pushes every stored setting onto live objects. The graphics device is rebuilt only when
        /// resolution or full screen differ from the current state. In that case the saved window
        /// size is reset to 800x550 and the display is refitted.
        /// </summary>
        private void ApplyConfiguration()
        {
            useSystemCursor = configManager.GetBooleanValue("useSystemCursor");
            IsMouseVisible = useSystemCursor;

            bloom.Visible = configManager.GetBooleanValue("bloom");

            useWaterEffect = configManager.GetBooleanValue("water");

            AudioCategory cat = audioEngine.GetCategory("Default");
            cat.SetVolume((float)configManager.GetDoubleValue("volume"));

            board.HintDelay = configManager.GetIntValue("hintDelay");

            int viewportWidth, viewportHeight;
            configManager.ParseResolution("resolution", out viewportWidth, out viewportHeight);
            if (viewportWidth != ViewportWidth || viewportHeight != ViewportHeight
                || graphics.IsFullScreen != configManager.GetBooleanValue("fullscreen"))
            {
                previousWindowWidth = SCREEN_W;
                previousWindowHeight = SCREEN_H;

                graphics.PreferredBackBufferWidth = viewportWidth;
                graphics.PreferredBackBufferHeight = viewportHeight;
                graphics.IsFullScreen = configManager.GetBooleanValue("fullscreen");
                graphics.ApplyChanges();

                PrepareDisplay();
            }
        }

        /// <summary>
        /// Every button first hides the dialog and resumes play. The dialog type then adds to that.
        /// The buttons were set in UpdateMenu as: mode select 0 normal, 1 timed, 2 cancel; exit 0
        /// exit, 1 back; resolution 0 apply, 1 cancel.
        /// </summary>
        private void MessageDialogClosed(string buttonTitle, int buttonIndex)
        {
            messageDialog.Hide();
            gameState = GameState.STATE_INGAME;
            board.IsActive = true;

            if (messageDialog.Type == MessageDialog.DialogType.SELECT_PLAYMODE)
            {
                // Restores color even on Cancel, so a greyed-out game returns to full saturation
                // when play resumes.
                fadeSaturation = false;
                if (buttonIndex != 2) // Not Cancelled
                {
                    // The mode is set after ResetGame, so the board reset runs before the new mode
                    // is recorded.
                    ResetGame();
                    CurrentPlayMode = buttonIndex == 0 ? PlayMode.PLAYMODE_NORMAL : PlayMode.PLAYMODE_TIMED;
                }
            }
            else if (messageDialog.Type == MessageDialog.DialogType.CONFIRM_EXIT)
            {
                if (buttonIndex == 0) // OK - Quit
                {
                    PlaySound("gameover");
                    credits.Show();
                }
            }
            else if (messageDialog.Type == MessageDialog.DialogType.CONFIRM_RESOLUTION)
            {
                // Both resolution buttons return to the options menu rather than to the game,
                // undoing the in-game default set above.
                gameState = GameState.STATE_MENU;
                board.IsActive = false;
                menuComponent.optionsMenu.isActive = true;
                if (buttonIndex == 0) // OK - Apply resolution
                { 
                    // Reads the selected "WxH" string from the selector, stores it, and lets
                    // ApplyConfiguration parse it and rebuild the device.
                    SelectorMenuItem resItem = menuComponent.optionsMenu.menuItems["RESOLUTION"] as SelectorMenuItem;
                    string val = resItem.values[resItem.currentValueIndex];
                    configManager.SetValue("resolution", val);
                    ApplyConfiguration();
                }
            }
        }

        /// <summary>
        /// Receives changes from menu controls. For checkboxes, any value above 0 counts as
        /// checked. The windowed checkbox is stored inverted, and it only takes effect when
        /// ApplyConfiguration runs. Volume arrives as 0 to 100, so 75 becomes 0.75 both in the
        /// config and on the audio category.
        /// </summary>
        public void SettingsEventHandler(string caption, string id, float newValue)
        {
            bool bNewValue = newValue > 0;
            switch (id)
            {
                case "CHECK_WINDOWED":
                    configManager.SetValue("fullscreen", !bNewValue);
                    break;
                case "CHECK_SYSTEMCURSOR":
                    configManager.SetValue("useSystemCursor", bNewValue);
                    useSystemCursor = bNewValue;
                    IsMouseVisible = useSystemCursor;
                    break;
                case "CHECK_BLOOM":
                    configManager.SetValue("bloom", bNewValue);
                    bloom.Visible = bNewValue;
                    break;
                case "CHECK_WATER":
                    configManager.SetValue("water", bNewValue);
                    useWaterEffect = bNewValue;
                    break;
                case "SLIDER_VOLUME":
                    configManager.SetValue("volume", (double)(newValue / 100.0f));
                    AudioCategory cat = audioEngine.GetCategory("Default");
                    cat.SetVolume(newValue / 100.0f);
                    break;
                case "SLIDER_HINT_DELAY":
                    configManager.SetValue("hintDelay", (int)newValue);
                    board.HintDelay = newValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Holds last frame's mouse state. A menu click counts on the frame the left button goes
        /// from pressed to released.
        /// </summary>
        MouseState oldMouseState;

        private void UpdateMenu(GameTime gameTime)
        {
            MouseState mouseState = Mouse.GetState();

            if (mouseState.LeftButton == ButtonState.Released &&
                oldMouseState.LeftButton == ButtonState.Pressed)
            {
                // HandleClick returns an action id string. Ids not listed below fall through to
                // default and do nothing.
                string retValue = menuComponent.HandleClick(mouseState);
                switch (retValue)
                {
                    case "NEW_GAME":
                        PlaySound("menuselect");
                        messageDialog.SetButtons(new string[] { "Play NORMAL", "Play TIMED", "Cancel" });
                        messageDialog.Type = MessageDialog.DialogType.SELECT_PLAYMODE;
                        messageDialog.Show("Do you want to play in normal mode\nor in timed mode?", true);
                        menuComponent.HideMenu();
                        break;

                    case "GAME_SETTINGS":
                        PlaySound("menuselect");
                        // Saving before opening the options means CANCEL_SETTINGS can reload the
                        // file and restore the values from when the menu was opened.
                        configManager.Save(CONFIG_FILE);
                        menuComponent.UpdateSettingsMenu(configManager, ViewportWidth, ViewportHeight);
                        menuComponent.HideMenu();
                        menuComponent.ShowMenu(menuComponent.optionsMenu);
                        break;

                    case "SAVE_SETTINGS":
                        PlaySound("menuselect");
                        menuComponent.HideMenu();
                        menuComponent.ShowMenu(menuComponent.mainMenu);
                        configManager.Save(CONFIG_FILE);
                        break;

                    case "CANCEL_SETTINGS":
                        PlaySound("menuselect");
                        menuComponent.HideMenu();
                        menuComponent.ShowMenu(menuComponent.mainMenu);
                        configManager.Load(CONFIG_FILE);
                        ApplyConfiguration();
                        break;

                    case "APPLY_RESOLUTION":
                        PlaySound("menuselect");
                        menuComponent.optionsMenu.isActive = false;
                        messageDialog.SetButtons(new string[] { "Apply", "Cancel" });
                        messageDialog.Type = MessageDialog.DialogType.CONFIRM_RESOLUTION;
                        messageDialog.Show("Are you sure you want to apply\nthe selected resolution?", true);
                        // After Show, the dialog rectangle is moved 100 pixels down from where it
                        // was placed.
                        messageDialog.DialogRect = new Rectangle(messageDialog.DialogRect.X, messageDialog.DialogRect.Y + 100, 
                            messageDialog.DialogRect.Width, messageDialog.DialogRect.Height);
                        break;
                    
                    case "VIEW_HIGHSCORES":
                        PlaySound("menuselect");
                        // Switching to in-game state lets UpdateGame slide the board out while the
                        // table is visible. The board stays inactive because the menu had disabled
                        // it.
                        gameState = GameState.STATE_INGAME;
                        hiscoreTable.ScrollIntoScreen(true);
                        menuComponent.HideMenu();
                        break;

                    case "EXIT_GAME":
                        {
                            PlaySound("menuselect");

                            messageDialog.SetButtons(new string[] { "Exit", "Back" });
                            messageDialog.Type = MessageDialog.DialogType.CONFIRM_EXIT;
                            messageDialog.Show("Are you sure you want to exit Jewels?", true);
                            menuComponent.HideMenu();
                        }
                        break;

                    default:
                        break;
                }
            }

            if (keyState.IsKeyDown(Keys.Escape) == false)
                canQuit = true;

            if (canQuit)
            {
                // Escape leaves the menu only while the board still has moves, so a finished game
                // cannot be resumed this way.
                if (board.MovesLeft > 0 && (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || keyState.IsKeyDown(Keys.Escape)))
                {
                    gameState = GameState.STATE_INGAME;
                    board.IsActive = true;
                    menuComponent.HideMenu();
                    canQuit = false;
                    PlaySound("menuselect2");
                }
            }

            oldMouseState = mouseState;
        }

        /// <summary>
        /// gamePlayFade 0 puts the board at its initial position and the score offset at 0. At 1
        /// the board is at x = -520, off the left edge, and the score is 240 to the right.
        /// SmoothStep eases between these, so 0.5 gives board X = -255 and score offset 120.
        /// </summary>
        private void UpdateUIPositions()
        {
            board.TopLeft = new Vector2(MathHelper.SmoothStep(boardInitialPos.X, -520, gamePlayFade), boardInitialPos.Y);
            scorePos.X = MathHelper.SmoothStep(0, 240, gamePlayFade);
        }


        float gamePlayFade = 1.0f;
        Vector2 scorePos;

        /// <summary>
        /// Per-frame game logic. It handles menu entry, board update, UI slides, background
        /// changes, desaturation on game over, score rolling and the fading help text.
        /// </summary>
        private void UpdateGame(GameTime gameTime)
        {
            if (keyState.IsKeyDown(Keys.Escape) == false)
                canQuit = true;

            // Escape is ignored during name entry, so typing a name cannot open the menu.
            if (canQuit && !hiscoreTable.AcceptingInput)
            {
                if(GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || keyState.IsKeyDown(Keys.Escape))
                {
                    PlaySound("menuselect2");
                    board.IsActive = false;
                    menuComponent.ShowMenu(menuComponent.mainMenu);
                    gameState = GameState.STATE_MENU;
                    canQuit = false;
                }
            }

            // Keeps the logo moving after the title screen until it has left the top edge.
            if (logoPos.Y > -logoTexture.Height)
                UpdateLogo(gameTime);

            // The board is frozen while credits are shown. Score popups keep updating.
            if (!credits.Visible)
                board.Update(gameTime);
            UpdateScores(gameTime);


            // Slides gameplay out at 0.75 per second while the table or credits are up, and back
            // in at 1.0 per second once the table is gone. After each step UpdateUIPositions
            // recomputes the positions.
            if ((hiscoreTable.TableVisible || credits.Visible) && gamePlayFade < 1.0f)
            {
                gamePlayFade = MathHelper.Clamp(gamePlayFade + (float)gameTime.ElapsedGameTime.TotalSeconds * 0.75f, 0, 1);
                UpdateUIPositions();
            }
            else
            {
                if (!hiscoreTable.TableVisible && gamePlayFade > 0)
                {
                    gamePlayFade = MathHelper.Clamp(gamePlayFade - (float)gameTime.ElapsedGameTime.TotalSeconds * 1.0f, 0, 1);
                    UpdateUIPositions();
                }
            }

            // Advances the background when BonusLevel - 1 exceeds previousChange by exactly 1.
            // With previousChange 0, bonus level 2 triggers and stores 1, and the next change
            // comes at level 3. The cross-fade is started and a new water direction is chosen.
            if (board.BonusLevel - 1 - previousChange == 1)
            {
                currentBackground++;
                if (currentBackground > 3)
                    currentBackground = 0;

                previousChange = board.BonusLevel - 1;
                backgroundFade = 0f;
                crossFading = true;
                waterDirection = new Vector2((-1 + 2 * (float)rand.NextDouble()),
                                             (-1 + 2 * (float)rand.NextDouble())) * 2f;
            }

            if (crossFading == true && backgroundFade < 1.0f)
            {
                // Cross-fade advances at 0.25 per second, so it lasts 4 seconds.
                backgroundFade += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.25f;
                if (backgroundFade >= 1.0f)
                {
                    backgroundFade = 1.0f;
                    crossFading = false;
                }
            }

            // At 0.15 per second, going from saturation 1.0 to 0.1 takes about 6 seconds. When no
            // high score was set, reaching 0.1 opens the main menu and clears both flags. With a
            // high score, the grey screen stays for name entry.
            if (fadeSaturation && bloom.Settings.BaseSaturation > 0.1f)
            {
                bloom.Settings.BaseSaturation -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.15f;
                bloom.Settings.BloomSaturation -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.15f;

                if (noHighScore == true && bloom.Settings.BaseSaturation <= 0.1f)
                {
                    PlaySound("menuselect2");
                    board.IsActive = false;
                    menuComponent.ShowMenu(menuComponent.mainMenu);
                    gameState = GameState.STATE_MENU;
                    canQuit = false;
                    noHighScore = false;
                    fadeSaturation = false;
                }
            }

            else if (!fadeSaturation && bloom.Settings.BaseSaturation < 1.0f)
            {
                // Color returns at 0.2 per second, clamped to 1, once fadeSaturation is cleared.
                bloom.Settings.BaseSaturation = MathHelper.Clamp((bloom.Settings.BaseSaturation + (float)gameTime.ElapsedGameTime.TotalSeconds * 0.2f), 0, 1);
                bloom.Settings.BloomSaturation = MathHelper.Clamp((bloom.Settings.BloomSaturation + (float)gameTime.ElapsedGameTime.TotalSeconds * 0.2f), 0, 1);
            }


            // The out-of-moves message fades in over 4 seconds, but only while the screen still
            // has color.
            if (board.MovesLeft == 0 && bloom.Settings.BaseSaturation > 0.1f)
                noMovesAlpha = MathHelper.Clamp(noMovesAlpha + (float)gameTime.ElapsedGameTime.TotalSeconds * 0.25f, 0, 1);

            // The displayed score climbs 0.25 points per millisecond while more than 150 behind,
            // and 0.15 otherwise. At 60 frames per second the int cast gives 4 or 2 points per
            // frame. The clamp stops overshoot.
            if (rollingScore < totalScore)
            {
                if (totalScore - rollingScore > 150)
                    rollingScore += (int)(gameTime.ElapsedGameTime.TotalMilliseconds * 0.25f);
                else
                    rollingScore += (int)(gameTime.ElapsedGameTime.TotalMilliseconds * 0.15f);

                if (rollingScore > totalScore)
                    rollingScore = totalScore;
            }

            // The Escape hint fades out over 4 seconds of play and is not shown again until a new
            // run.
            if (helpAlpha > 0f)
            {
                helpAlpha = MathHelper.Clamp(helpAlpha - (float)gameTime.ElapsedGameTime.TotalSeconds * 0.25f, 0, 1);
            }
        }

        /// <summary>
        /// The board is skipped once fully slid out at x = -520. For the score, "0000000" at half
        /// scale measures 48*7*0.5 = 168 wide, and bounds is 10 + 512 = 522. So the score is drawn
        /// at x = 522 + 42 = 564, plus the slide offset, and y = 15.
        /// </summary>
        private void DrawGame(GameTime gameTime)
        {
            if(board.TopLeft.X > -519)
                board.Draw(spriteBatch);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);

            foreach (ScorePopup sp in scorePopups)
                sp.Draw(spriteBatch);

            spriteBatch.End();

            // Components are drawn here, between the score popups and the score panel.
            base.Draw(gameTime);

            Vector2 scale = new Vector2(0.5f, 0.5f);
            float scoreLen = GetScoreExtents("0000000", Vector2.Zero, scale, 0).Width;
            int bounds = (int)boardInitialPos.X + 512;
            Vector2 scoreDrawPos = scorePos + new Vector2(SCREEN_W - (SCREEN_W - bounds) + scoreLen / 4.0f, 15);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale);
            // A faint zero-padded copy is drawn first, then the real value right-aligned with
            // spaces. DrawScore skips spaces but still advances per index, so the real digits
            // cover the matching ghost zeros.
            DrawScore(spriteBatch, string.Format("{0:0000000}", rollingScore), scoreDrawPos, new Color(190, 255, 200, 64), scale, 0);
            DrawScore(spriteBatch, string.Format("{0,7}", rollingScore), scoreDrawPos, Color.White, scale, 0);
            // Draws the multiplier icon from a 110x62 region at the bottom-right corner of the
            // large score sheet, scaled to 82x45.
            spriteBatch.Draw(scoreFontTexture[0], new Rectangle(610 + (int)scorePos.X, 90, 82, 45), new Rectangle(scoreFontTexture[0].Width - 110, scoreFontTexture[0].Height - 62, 110, 62), Color.White);
            // The trailing "x" is drawn from its own glyph cell by DrawScore.
            DrawScore(spriteBatch, string.Format("{0}x", board.BonusLevel), new Vector2(690 + (int)scorePos.X, 85), Color.YellowGreen, new Vector2(0.4f, 0.4f), 0);
            
            // Longest chain
            scoreLen = normalFont.MeasureString("Longest chain:").X;
            DrawOutlinedText(spriteBatch, normalFont, "Longest chain:", new Vector2(580 + (int)scorePos.X, 140), Color.White, new Color(0, 0, 0, 128), 2);
            DrawOutlinedText(spriteBatch, normalFont, string.Format("{0}", board.LongestChain), new Vector2(580 + scoreLen + 10 + (int)scorePos.X, 140), Color.YellowGreen, new Color(0, 0, 0, 128), 2);

            if (helpAlpha > 0f)
                DrawOutlinedText(spriteBatch, normalFont, @"Press ESCAPE for menu.", new Vector2(550, 450),
                    new Color(new Vector4(1f, 1f, 1f, helpAlpha)), new Color(new Vector4(0f, 0f, 0f, helpAlpha * 0.25f)), 2);

            if (board.MovesLeft == 0)
            {
                int index = 0;
                if (CurrentPlayMode == PlayMode.PLAYMODE_TIMED)
                    index = 1;
                DrawBoxedMessage(gameMessages[index], noMovesAlpha, Color.FloralWhite);
            }

            // Separate from the end-of-game message, this uses the board's own alpha while it
            // refills with new jewels.
            if (board.IsPopulatingWithNewJewels && board.NoMovesAlpha > 0f)
                DrawBoxedMessage(gameMessages[0], board.NoMovesAlpha, Color.LightGreen);

            spriteBatch.End();

            if(logoPos.Y > -logoTexture.Height)
                DrawLogo();
        }

        /// <summary>
        /// Centers the message on a point offset (256, 156) from the board's top-left, so it moves
        /// with the board slide. The backing box extends 20 pixels left and 10 up and is drawn at
        /// 75% of the given alpha.
        /// </summary>
        private void DrawBoxedMessage(string str, float alpha, Color color)
        {
            Vector2 drawPos = board.TopLeft + new Vector2(256, 156);
            Vector2 scoreLen = bigFont.MeasureString(str);
            Vector4 colVec = color.ToVector4(); 
            drawPos -= scoreLen * 0.5f;

            DrawRoundedBox(new Rectangle((int)(drawPos.X - 20), (int)(drawPos.Y - 10), (int)scoreLen.X + 40, (int)scoreLen.Y + 15),
                new Color((byte)0, (byte)0, (byte)0, (byte)(255 * alpha * 0.75f)));

            DrawOutlinedText(spriteBatch, bigFont, str, drawPos, new Color(new Vector4(colVec.X, colVec.Y, colVec.Z, alpha)),
               new Color(new Vector4(0f, 0f, 0f, alpha * 0.05f)), 3);
        }

        /// <summary>
        /// Stopped popups are collected and removed in a second loop, because removing from a List
        /// during foreach throws InvalidOperationException.
        /// </summary>
        private void UpdateScores(GameTime gameTime)
        {
            List<ScorePopup> pops = new List<ScorePopup>();
            foreach (ScorePopup sp in scorePopups)
            {
                sp.Update(gameTime);
                if (sp.Visible == false)
                    pops.Add(sp);
            }

            foreach (ScorePopup sp in pops)
                scorePopups.Remove(sp);

            pops.Clear();
        }

        /// <summary>
        /// Popups are updated by UpdateScores and drawn in DrawGame until they set Visible to
        /// false.
        /// </summary>
        public void AddScorePopup(int score, Vector2 position, Color col)
        {
            ScorePopup popup = new ScorePopup(this, position, score, col);
            scorePopups.Add(popup);
        }


        /// <summary>
        /// Draws the text in outlineColor at every offset in a square of radius thickness, then
        /// once in textColor on top. Thickness 2 means 25 outline draws per call. The caller must
        /// have begun the batch.
        /// </summary>
        public void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color textColor, Color outlineColor, int thickness)
        {
            float x = position.X;
            float y = position.Y;

            for (float i = y - thickness; i <= y + thickness; i++)
            {
                for (float j = x - thickness; j <= x + thickness; j++)
                {
                    spriteBatch.DrawString(font, text, new Vector2(j, i), outlineColor);
                }
            }

            spriteBatch.DrawString(font, text, position, textColor);
        }

        /// <summary>
        /// The digit sheet is a grid eight cells wide: digits 0 to 7 fill row 0, 8 and 9 start row
        /// 1, and 'x' is row 1, column 2. For '9', sm = 9, shift = 1, source is (64, 128) in the
        /// large set. The pen position comes from the character index, so skipped characters such
        /// as spaces still take up their width.
        /// </summary>
        public void DrawScore(SpriteBatch spriteBatch, string score, Vector2 position, Color color, Vector2 scale, int fontSet)
        {
            Rectangle source = new Rectangle();
            source.Width = charWidth[fontSet];
            source.Height = charHeight[fontSet];

            Rectangle dest = new Rectangle();
            dest.Width = (int)(charWidth[fontSet] * scale.X);
            dest.Height = (int)(charHeight[fontSet] * scale.Y);
            dest.Y = (int)(position.Y);

            for (int i = 0; i < score.Length; i++)
            {
                char s = score[i];
                if (s >= '0' && s <= '9')
                {
                    // Subtracting 48, the code of '0', turns the digit character into its value.
                    int sm = s - 48;
                    int shift = sm > 7 ? 1 : 0;
                    source.X = (sm % 8) * charWidth[fontSet];
                    source.Y = shift * charHeight[fontSet];
                    dest.X = (int)(position.X + i * charAdvance[fontSet] * scale.X);

                    spriteBatch.Draw(scoreFontTexture[fontSet], dest, source, color);
                }
                else if (s == 'x')
                {
                    source.X = 2 * charWidth[fontSet];
                    source.Y = charHeight[fontSet];
                    dest.X = (int)(position.X + i * charAdvance[fontSet] * scale.X);
                    spriteBatch.Draw(scoreFontTexture[fontSet], dest, source, color);
                }

            }
        }

        /// <summary>
        /// The width is the advance step times the character count times the scale, with no
        /// allowance for the last glyph being wider than one step. Large set, 7 characters at 0.5
        /// gives 168.
        /// </summary>
        public Rectangle GetScoreExtents(string score, Vector2 position, Vector2 scale, int fontSet)
        {
            Rectangle rect = new Rectangle();
            rect.Width = (int)(charAdvance[fontSet] * score.Length * scale.X);
            rect.Height = (int)(charHeight[fontSet] * scale.Y);
            rect.X = (int)position.X;
            rect.Y = (int)position.Y;
            return rect;
        }

        /// <summary>
        /// Reads the current state from the device's presentation parameters. Entering full screen
        /// saves the window size and uses the desktop display mode. Leaving restores the saved
        /// size. The display is refitted afterward.
        /// </summary>
        private void ToggleFullScreen()
        {
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;

            if (pp.IsFullScreen)
            {
                graphics.PreferredBackBufferWidth = previousWindowWidth;
                graphics.PreferredBackBufferHeight = previousWindowHeight;
                Window.AllowUserResizing = true;
            }
            else
            {
                previousWindowWidth = graphics.GraphicsDevice.Viewport.Width;
                previousWindowHeight = graphics.GraphicsDevice.Viewport.Height;

                GraphicsAdapter ga = graphics.GraphicsDevice.Adapter;

                graphics.PreferredBackBufferWidth = ga.CurrentDisplayMode.Width;
                graphics.PreferredBackBufferHeight = ga.CurrentDisplayMode.Height;

            }

            graphics.ToggleFullScreen();

            PrepareDisplay();
        }


        /// <summary>
        /// Picks the first unused name, starting at screenshot00.png. The counter is padded to at
        /// least two digits.
        /// </summary>
        public void SaveScreenshot()
        {
            int i = 0;
            string fname = string.Format("screenshot{0:00}.png", i);
            while (File.Exists(fname))
                fname = string.Format("screenshot{0:00}.png", ++i);

            GraphicsDevice gd = graphics.GraphicsDevice;
            int w = gd.PresentationParameters.BackBufferWidth;
            int h = gd.PresentationParameters.BackBufferHeight;

            // The back buffer is copied into a texture, every pixel's alpha is forced to 255 so
            // the PNG is opaque, and the result is written beside the executable's working
            // directory.
            using (ResolveTexture2D screenshot = new ResolveTexture2D(gd, w, h, 1, SurfaceFormat.Color))
            {
                gd.ResolveBackBuffer(screenshot);

                Color[] data = new Color[screenshot.Width * screenshot.Height];
                screenshot.GetData(data);
                int k = 0;
                foreach (Color c in data)
                    data[k++] = new Color(c.R, c.G, c.B, (byte)255);

                screenshot.SetData(data);
                screenshot.Save(fname, ImageFileFormat.Png);
            }
        }

        /// <summary>
        /// An index counter is kept beside the foreach. Writing into an array element while
        /// enumerating that same array with foreach is allowed.
        /// </summary>
        public static void FixTransparentColor(Texture2D texture, Color newColor)
        {
            Color[] pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
            int i = 0;
            foreach(Color c in pixels)
            {
                if(c.A == 0)
                    pixels[i] = new Color(newColor.R , newColor.G, newColor.B, c.A);
                i++;
            }

            texture.SetData(pixels);
        }

        /// <summary>
        /// Nine-slice drawing from a 128x128 border texture: 32-pixel corners are drawn as-is, and
        /// the 64-pixel edges and center are stretched. Sizes under 64 are raised to 64 so the
        /// corners never overlap. For 400x90 the stretched middle is 336 by 26. The caller must
        /// have begun spriteBatch.
        /// </summary>
        public void DrawRoundedBox(Rectangle rect, Color borderColor, Texture2D texture)
        {
            if (rect.Width < 64)
                rect.Width = 64;
            if (rect.Height < 64)
                rect.Height = 64;

            int width = rect.Width - 64;
            int height = rect.Height - 64;
            // Top row
            // Left edge
            spriteBatch.Draw(texture, new Rectangle(rect.X, rect.Y, 32, 32), new Rectangle(0, 0, 32, 32), borderColor);
            // Top edge
            spriteBatch.Draw(texture, new Rectangle(rect.X + 32, rect.Y, width, 32), new Rectangle(32, 0, 64, 32), borderColor);
            // Right edge
            spriteBatch.Draw(texture, new Rectangle(rect.X + rect.Width - 32, rect.Y, 32, 32), new Rectangle(96, 0, 32, 32), borderColor);
            // Draw in-between line 
            // Left edge
            spriteBatch.Draw(texture, new Rectangle(rect.X, rect.Y + 32, 32, height), new Rectangle(0, 32, 32, 64), borderColor);
            // Middle part
            spriteBatch.Draw(texture, new Rectangle(rect.X + 32, rect.Y + 32, width, height), new Rectangle(32, 32, 64, 64), borderColor);
            // Right edge
            spriteBatch.Draw(texture, new Rectangle(rect.X + rect.Width - 32, rect.Y + 32, 32, height), new Rectangle(96, 32, 32, 64), borderColor);
            // Bottom row
            // Left edge
            spriteBatch.Draw(texture, new Rectangle(rect.X, rect.Y + rect.Height - 32, 32, 32), new Rectangle(0, 96, 32, 32), borderColor);
            // Bottom edge
            spriteBatch.Draw(texture, new Rectangle(rect.X + 32, rect.Y + rect.Height - 32, width, 32), new Rectangle(32, 96, 64, 32), borderColor);
            // Right edge
            spriteBatch.Draw(texture, new Rectangle(rect.X + rect.Width - 32, rect.Y + rect.Height - 32, 32, 32), new Rectangle(96, 96, 32, 32), borderColor);
        }

        public void DrawRoundedBox(Rectangle rect, Color borderColor)
        {
            DrawRoundedBox(rect, borderColor, borderTexture);
        }

        public void DrawRoundedBoxHilight(Rectangle rect, Color borderColor)
        {
            DrawRoundedBox(rect, borderColor, borderTextureHilight);
        }

        public bool CanQuit
        {
            get { return canQuit; }
            set { canQuit = value; }
        }



        /// <summary>
        /// With volume at 0 or below, no cue is created at all. Cues that do play are tracked until
        /// UpdateSounds sees them stopped.
        /// </summary>
        public void PlaySound(string sound)
        {
            if (configManager.GetDoubleValue("volume") <= 0)
                return;

            Cue cue = soundBank.GetCue(sound);
            cue.Play();
            playingSounds.Add(cue);
        }

        /// <summary>
        /// Same as PlaySound, but sets the cue's "Pitch" variable before playing.
        /// </summary>
        public void PlaySound(string sound, float pitch)
        {
            if (configManager.GetDoubleValue("volume") <= 0)
                return;

            Cue cue = soundBank.GetCue(sound);
            cue.SetVariable("Pitch", pitch);
            cue.Play();
            playingSounds.Add(cue);
        }

        /// <summary>
        /// Stopped cues are collected first and removed in a second pass, so the list is not
        /// changed while it is being enumerated.
        /// </summary>
        private void UpdateSounds()
        {
            List<Cue> removeSounds = new List<Cue>();
            foreach (Cue snd in playingSounds)
            {
                if (snd.IsStopped)
                    removeSounds.Add(snd);
            }
            foreach (Cue snd in removeSounds)
                playingSounds.Remove(snd);

            removeSounds.Clear();
        }

        public Board PlayBoard
        {
            get { return board; }
        }

        /// <summary>
        /// Window size in pixels, read from the device viewport, not the 800x550 virtual size.
        /// </summary>
        public int ViewportWidth
        {
            get { return graphics.GraphicsDevice.Viewport.Width; }
        }

        public int ViewportHeight
        {
            get { return graphics.GraphicsDevice.Viewport.Height; }
        }

        public Matrix SpriteScale
        {
            get { return spriteScale; }
        }
        
        public int LetterBoxSize
        {
            get { return letterBoxSize; }
        }

        public LetterBox IsLetterBoxed
        {
            get { return isLetterboxed; }
        }

        public SpriteFont NormalFont
        {
            get { return normalFont; }
        }

        public SpriteFont BigFont
        {
            get { return bigFont; }
        }

        public SpriteFont SmallFont
        {
            get { return smallFont; }
        }

        public SpriteFont MonoFont
        {
            get { return monoFont; }
        }

        public long TotalScore
        {
            get { return totalScore; }
            set { totalScore = value; }
        }


        public BloomComponent Bloom
        {
            get { return bloom; }
        }

        public GameState CurrentGameState
        {
            get { return gameState; }
        }

        public PlayMode CurrentPlayMode
        {
            get { return playMode; }
            set { playMode = value; }
        }

        /// <summary>
        /// Follows the current background, so frames and boxes change tint when the background
        /// advances.
        /// </summary>
        public Color BorderColor
        {
            get { return borderColors[currentBackground]; }
        }

        public Texture2D BorderTexture
        {
            get { return borderTexture; }
        }

        public Texture2D FillTexture
        {
            get { return fillTexture; }
        }

        public Texture2D LogoTexture
        {
            get { return logoTexture; }
        }

        public ConfigManager ConfigManager
        {
            get { return configManager; }
        }

        public HighscoreManager HiscoreManager
        {
            get { return hiscoreManager; }
        }

        public SpriteBatch GameSpriteBatch
        {
            get { return spriteBatch; }
        }

        public bool FadeSaturation
        {
            get { return fadeSaturation; }
            set { fadeSaturation = value; }
        }

        public Random Rand
        {
            get { return rand; }
        }

        public MessageDialog GameMessageDialog
        {
            get { return messageDialog; }
        }
    }
}
