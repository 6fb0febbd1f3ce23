/*
 * Shows a score number that starts centred on a point, drifts upward while slowing, fades out and
 * then hides itself. The owner calls Update and Draw each frame and reads Visible to know when the
 * popup has finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    class ScorePopup
    {        
        String scoreText;
        Vector2 position;
        Vector2 speed;
        Color color;
        float life;
        bool visible;        
        Game parentGame;
        static float maxLife = 1.5f;
        static Vector2 initialScale = new Vector2(0.333f, 0.333f);

        /// <summary>
        /// Shifts the position up and left by half the text size so the number centres on pos. The
        /// half sizes use integer division.
        /// </summary>
        public ScorePopup(Game game, Vector2 pos, int score, Color col)
        {
            parentGame = game;
            scoreText = String.Format("{0}", score);
            position = pos;
            speed = new Vector2(0, -100);
            life = 0;
            color = col;
            visible = true;
            Rectangle extents = parentGame.GetScoreExtents(scoreText, pos, initialScale, 0);
            position.X -= extents.Width / 2;
            position.Y -= extents.Height / 2;
            
        }

        public void Update(GameTime gameTime)
        {
            life += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (life >= maxLife)
            {
                visible = false;
                return;
            }

            // The speed decays per call, not per second. At 60 updates a second it falls from 100
            // to about 16 after one second.
            speed *= 0.97f;
            position += speed * (float)gameTime.ElapsedGameTime.TotalSeconds;

            
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!visible)
                return;

            // Alpha falls with the square of elapsed life. At 0.75 seconds the ratio is 0.5, so
            // alpha is 255 × 0.75 = 191.
            byte alpha = (byte)(255 * (1.0f - (life/maxLife) * (life/maxLife) ));
            Color col = new Color(color.R, color.G, color.B, alpha);
            parentGame.DrawScore(spriteBatch, scoreText, position, col, initialScale, 0);
        }

        public bool Visible { get { return visible; } }
    }
}
