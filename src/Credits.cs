/*
 * Shows an animated credits screen that scrolls upward and exits the game on input. Update
 * advances a scroll offset, an effect phase and two logo timers by elapsed seconds, and calls
 * game.Exit on a new key press, the Back button or a mouse click. Draw builds each frame in
 * layers: it copies the back buffer into resolveTarget and redraws it through a distortion effect,
 * adds a spinning faint logo, copies again to draw a blur, then draws logos and outlined text
 * shifted by the scroll. Show must run before Draw because it supplies spriteBatch, and
 * LoadContent sizes resolveTarget to the back buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Jewels {
    public class Credits : DrawableGameComponent {

        private SpriteBatch spriteBatch;
        private Game game;
        private ContentManager content;

        /// <summary>
        /// Vertical offset added to every logo and text position; it starts at 600 and decreases
        /// over time, so the block moves up.
        /// </summary>
        private float scrollAmount;
        private Effect effect;
        private float effectPhase;
        private Texture2D distortion;
        private ResolveTexture2D resolveTarget;
        private Texture2D telroVexLogo;
        /// <summary>
        /// Two separate timers so the logo's rotation and its scale cycle at different rates.
        /// </summary>
        private float[] logoSpinAmount = new float[2];
        /// <summary>
        /// Starts false and is set true at most once, after a frame with the mouse button up and no
        /// fresh Enter, Escape or Space press. Nothing sets it back to false, so a button still
        /// held does not exit the screen at once.
        /// </summary>
        private bool canTakeInput;
        private KeyboardState keyState;
        private KeyboardState oldKeyState;

        public Credits(Game game, ContentManager content) : base(game){
            this.game = game;
            this.content = content;
        }
        public override void Initialize() {
            scrollAmount = 600;
            logoSpinAmount[0] = 0.0f;
            logoSpinAmount[1] = 0.0f;
            base.Initialize();
        }

        public void Show() {
            spriteBatch = game.GameSpriteBatch;
            Visible = true;
            Enabled = true;
        }

        protected override void LoadContent() {
            effect = content.Load<Effect>("credits");
            distortion = content.Load<Texture2D>("creditsbump");
            telroVexLogo = content.Load<Texture2D>("telrovex");
            PrepareDisplay();
            base.LoadContent();
        }

        public void PrepareDisplay() {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            // Matches the back buffer's size and format so ResolveBackBuffer can copy the whole
            // frame into it.
            resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, format);
        }

        protected override void UnloadContent() {
            resolveTarget.Dispose();
            base.UnloadContent();
        }

        private bool KeyPressed(Keys key) {
            // True only on the first frame a key goes down, so holding a key counts once.
            return (!oldKeyState.IsKeyDown(key) && keyState.IsKeyDown(key));
        }

        public override void Update(GameTime gameTime) {
            keyState = Keyboard.GetState();
            MouseState mouseStatus = Mouse.GetState();
            if (mouseStatus.LeftButton == ButtonState.Released && !KeyPressed(Keys.Enter) && !KeyPressed(Keys.Escape) && !KeyPressed(Keys.Space)) {
                canTakeInput = true;
            }

            scrollAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds * 25.0f;

            // The scroll runs at 25 units per second, so one full cycle from 600 down past -750
            // takes about 54 seconds; after that it wraps to 570, just below the 550-high logical
            // screen, so the credits re-enter from the bottom.
            if (scrollAmount < -750) {
                scrollAmount = 570;
            }

            // Grows without bound; it drives both the drift and the sine wobble of the distortion.
            effectPhase += (float)gameTime.ElapsedGameTime.TotalSeconds;

            logoSpinAmount[0] += (float)gameTime.ElapsedGameTime.TotalSeconds;
            logoSpinAmount[1] += (float)gameTime.ElapsedGameTime.TotalSeconds * 1.30f;
            
            if (canTakeInput) {
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || KeyPressed(Keys.Enter) || KeyPressed(Keys.Escape) || KeyPressed(Keys.Space) || Mouse.GetState().LeftButton == ButtonState.Pressed) {
                    game.Exit();
                }
            }

            base.Update(gameTime);
            // Stored after every check so the next frame's KeyPressed compares against this frame.
            oldKeyState = keyState;
        }

        public override void Draw(GameTime gameTime) {
            Matrix TempSpriteScale = game.SpriteScale;

            // draw background
            GraphicsDevice.ResolveBackBuffer(resolveTarget);
            // After the copy the screen is cleared and the saved image is drawn back full-screen
            // with no blending, through the effect.
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            // Puts the distortion texture in slot 1, so slot 0 stays free for the sprite being
            // drawn.
            GraphicsDevice.Textures[1] = distortion;
            // The x term drifts steadily at -0.1 per second, while the y term swings between -0.12
            // and 0.12.
            effect.Parameters["Phase"].SetValue(new Vector2(-effectPhase * 0.1f, (float)Math.Sin(effectPhase) * 0.12f));
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            spriteBatch.Draw(resolveTarget, new Rectangle(0, 0, game.ViewportWidth, game.ViewportHeight), Color.White);
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
            spriteBatch.End();

            // draw logo
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None, TempSpriteScale);
            // Rotation is PiOver4 times cos(0.75t), so it swings between -45 and 45 degrees about
            // every 8.4 seconds. Scale is 0.75 + 0.25 sin(1.3t), between 0.5 and 1.0, and alpha 32
            // keeps the additive logo faint.
            spriteBatch.Draw(game.LogoTexture, new Vector2(400, 137), null, new Color(255, 255, 255, 32), (MathHelper.PiOver4) * (float)Math.Cos(logoSpinAmount[0] * 0.75f), new Vector2(game.LogoTexture.Width / 2, game.LogoTexture.Height / 2), 0.75f + (float)Math.Sin(logoSpinAmount[1]) * 0.25f, SpriteEffects.None, 0.0f);
            spriteBatch.End();

            // draw blur
            GraphicsDevice.ResolveBackBuffer(resolveTarget);
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
            Rectangle blurRectangle = new Rectangle(0, 0, game.ViewportWidth, game.ViewportHeight);
            // Inflate changes blurRectangle in place, so the growth adds up. At a width of 800,
            // amount is 4 and copy i grows each side by 2i more, reaching 90 pixels per side at
            // the tenth copy. Each copy is drawn additively at alpha 32, which spreads a glow
            // outward.
            int amount = blurRectangle.Width / 200;
            for (int i = 0; i < 10; i++) {
                blurRectangle.Inflate((amount * i) / 2, (amount * i) / 2);
                spriteBatch.Draw(resolveTarget, blurRectangle, new Color(255, 255, 255, 32));
            }

            // draw logo and text
            spriteBatch.End();
            // Unlike the blur pass, logos and text use the scale matrix, so x = 400 is their
            // horizontal center in scaled coordinates.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, TempSpriteScale);
            spriteBatch.Draw(game.LogoTexture, new Vector2(400 - (game.LogoTexture.Width / 2), scrollAmount), Color.White);
            spriteBatch.Draw(telroVexLogo, new Vector2(400 - (telroVexLogo.Width / 2), 370 + scrollAmount), Color.White);

            // draw text
            SpriteFont font = game.NormalFont;
            string str = "Created by";
            // Subtracting half the measured size centers the string on the point. With
            // scrollAmount at 600, this line is centered at y = 830 before scaling.
            Vector2 position = (new Vector2(400, 230) + new Vector2(0, scrollAmount)) - (font.MeasureString(str) / 2);
            game.DrawOutlinedText(spriteBatch, font, str, position, Color.LightSteelBlue, new Color(0, 0, 0, 32), 2);

            str = "Jane Example";
            position = (new Vector2(400, 260) + new Vector2(0, scrollAmount)) - (font.MeasureString(str) / 2);
            game.DrawOutlinedText(spriteBatch, font, str, position, Color.LightYellow, new Color(0, 0, 0, 32), 2);

            font = game.BigFont;
            str = "Thank you for playing!";
            // Each line sits at a fixed y offset from the scroll, so the layout moves as one
            // block.
            position = (new Vector2(400, 560) + new Vector2(0, scrollAmount)) - (font.MeasureString(str) / 2);
            game.DrawOutlinedText(spriteBatch, font, str, position, Color.White, new Color(0, 0, 0, 32), 3);

            font = game.SmallFont;
            str = "Check out following websites for more:";
            position = (new Vector2(400, 680) + new Vector2(0, scrollAmount)) - (font.MeasureString(str) / 2);
            game.DrawOutlinedText(spriteBatch, font, str, position, Color.Wheat, new Color(0, 0, 0, 128), 2);

            font = game.NormalFont;
            str = "http://www.telrovex.example";
            position = (new Vector2(400, 710) + new Vector2(0, scrollAmount)) - (font.MeasureString(str) / 2);
            game.DrawOutlinedText(spriteBatch, font, str, position, Color.LightGreen, new Color(0, 0, 0, 128), 2);

            str = "http://www.jewels-game.example";
            position = (new Vector2(400, 735) + new Vector2(0, scrollAmount)) - (font.MeasureString(str) / 2);
            game.DrawOutlinedText(spriteBatch, font, str, position, Color.LightGreen, new Color(0, 0, 0, 128), 2);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
