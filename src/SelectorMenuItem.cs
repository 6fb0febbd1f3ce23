using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    /// <summary>
    /// A simple class that encapsulates a control a draws a
    /// rectangle with a caption where you can select a value 
    /// from a list by pressing the right or left arrows. You can
    /// also listen to the event where item's string value changes.
    /// </summary>
    public class SelectorMenuItem : MenuItem
    {
        /// <summary>
        /// values must not be empty and selectedIndex must be a valid index. Both Update and Draw
        /// index into values directly.
        /// </summary>
        public string[]         values;
        public int              currentValueIndex;

        public SelectorMenuItem(string id, string[] values, int selectedIndex,
                                Vector2 topleft, Vector2 size, ValueChangedEvent eventHandler)
            : base(id, "", topleft, size)
        {
            this.values = values;
            currentValueIndex = selectedIndex;
            OwnerDraw = true;
            NeedClickHandling = false;
            valueChanged = eventHandler;
        }

        public override void Update(Vector2 mousePos, GameTime gameTime, bool mouseClicked)
        {
            if (mouseClicked)
            {
                // Calculate percentage that is relative to the whole size of the control,
                // and clamp the percentage to range [0.0, 1.0]
                float percent = (mousePos.X - topLeft.X) / size.X;
                // Only the outer quarters act as arrows. A click in the middle half still fires
                // the callback with the unchanged index.
                percent = MathHelper.Clamp(percent, 0.0f, 1.0f);

                // If player clicked the left side of the control, move to the previous
                // item in the list:
                if (percent <= 0.25f)
                {
                    // Stepping left from index 0 wraps to the last entry. Stepping right past the
                    // end wraps to 0.
                    currentValueIndex--;

                    // Wrap around:
                    if (currentValueIndex < 0)
                        currentValueIndex = values.Length-1;
                }
                // If player clicked the right side of the control, move to the next
                //  item in the list:
                else if (percent >= 0.75f)
                {
                    currentValueIndex++;

                    // Wrap around:
                    if (currentValueIndex > values.Length-1)
                        currentValueIndex = 0;
                }

                // Fire the event handler callback!
                valueChanged(values[currentValueIndex], id, currentValueIndex);
                game.PlaySound("menuselect");
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 origin, bool isSelected)
        {
            Color borderColor = game.BorderColor;

            Rectangle drawRect = new Rectangle(); // Where on the screen to draw the control..
            Vector2 p = (origin+topLeft);
            drawRect.X = (int)p.X;
            drawRect.Y = (int)p.Y;
            drawRect.Width = (int)size.X;     // Preserve the exact size specified.
            drawRect.Height = (int)size.Y;    //   .. this is a GUI, not a texture artist..

            // Draw the initial rounded rectangle..
            if (!isSelected)
            {
                game.DrawRoundedBox(drawRect, borderColor);
            }
            else
            {
                game.DrawRoundedBoxHilight(drawRect, Color.White);
            }

            // Draw the left and right arrows of the control
            Rectangle sourceRect; // From what part of the xna texture to draw from..
            sourceRect = new Rectangle();                   // Arrow texture is 17 pixels wide and 22 pixels high
            sourceRect.X = 0;
            sourceRect.Y = 102;
            sourceRect.Width = 17;
            sourceRect.Height = 22;
            drawRect.X = (int)p.X+15;
            drawRect.Y = (int)p.Y+20;
            drawRect.Width = sourceRect.Width;
            drawRect.Height = sourceRect.Height;

            // Left arrow
            spriteBatch.Draw(parentMenu.parentComponent.OptionsTexture, drawRect, sourceRect,
                isSelected ? Color.White : borderColor);

            // Right arrow:
            sourceRect.X += 17;

            // The right arrow is mirrored 15 pixels in from the right edge, matching the left
            // arrow's 15-pixel inset.
            drawRect.X = (int)(p.X + size.X - drawRect.Width - 15);

            spriteBatch.Draw(parentMenu.parentComponent.OptionsTexture, drawRect, sourceRect,
                isSelected ? Color.White : borderColor);

            // Draw caption text
            caption = values[currentValueIndex];

            Vector2 offset = game.NormalFont.MeasureString(caption);
            game.DrawOutlinedText(spriteBatch, game.NormalFont, caption, p + size / 2 - offset / 2,
                                    isSelected ? Color.White : borderColor,
                parentMenu.isActive ? new Color(0, 0, 0, 64) : new Color(0, 0, 0, 32), 2);

        }

    }   // end class SelectorMenuItem
}
