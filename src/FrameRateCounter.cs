/*
 * Counts frames drawn per second and shows the count near the right edge of the screen. Draw
 * increments a counter once per frame. Update adds up game time and, once more than a second has
 * passed, publishes that counter as the rate and resets it. The value shown therefore lags by up
 * to a second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    public class FrameRateCounter : DrawableGameComponent
    {
        private ContentManager content;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;

        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        private Game parentGame;

        public FrameRateCounter(Game game)
            : base(game)
        {
            parentGame = game;
            // Unloading this separate manager in UnloadContent releases only this component's
            // font.
            content = new ContentManager(game.Services, Jewels.Game.CONTENT_DIR);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            spriteFont = content.Load<SpriteFont>("fpsfont");
        }

        protected override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                // Subtracting one second instead of zeroing keeps the leftover time, e.g. 1.02 s
                // leaves 0.02 s toward the next window.
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;

            string fps = string.Format("FPS: {0}", frameRate);

            Vector2 pos = new Vector2(parentGame.ViewportWidth - 100, parentGame.ViewportHeight/2);

            spriteBatch.Begin();
            // A black copy one pixel down and right forms a shadow behind the white text.
            spriteBatch.DrawString(spriteFont, fps, new Vector2(pos.X + 1, pos.Y + 1), Color.Black);
            spriteBatch.DrawString(spriteFont, fps, pos, Color.White);
            spriteBatch.End();
        }
    }
}
