using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    /// <summary>
    /// A slider menu item is a control that has a caption and a slider bar with 
    /// a thumb in it. Moving the thumb changes the item value which can be retrieved from the event handler provided as construction time.
    /// </summary>
    public class SliderMenuItem : MenuItem
    {
        /// <summary>
        /// The thumb is drawn at 0% unless min is less than max. If max equals min, Draw divides by
        /// zero.
        /// </summary>
        public int minValue;
        public int maxValue;
        public int currentValue;

        public SliderMenuItem(string id, string caption, int min, int max, int value,
                                Vector2 topleft, ValueChangedEvent eventHandler)
            : base(id, caption, topleft, new Vector2(170, 24))
        {
            minValue = min;
            maxValue = max;
            currentValue = value;
            OwnerDraw = true;
            NeedClickHandling = false;
            valueChanged = eventHandler;
        }

        public override void Update(Vector2 mousePos, GameTime gameTime, bool mouseClicked)
        {
            if (mouseClicked)
            {
                // Calculate percentage that is relative to the whole size of the control
                // and clamp the result to range [0.0, 1.0]
                float percent = (mousePos.X - topLeft.X) / size.X;
                percent = MathHelper.Clamp(percent, 0.0f, 1.0f);

                // Calculate control's value to be the corresponding value in range
                // minValue ... maxValue
                currentValue = (int) (minValue + (maxValue - minValue) * percent + 0.5f);

                // Fire the event handler callback!
                valueChanged(caption, id, currentValue);
                // The sound plays after the handler, so a handler that throws also stops the
                // sound.
                game.PlaySound("menuselect");
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 origin, bool isSelected)
        {
            Color borderColor = game.BorderColor;

            // Start with the base control texture
            Rectangle sourceRect = new Rectangle(2, 63, 113, 23);

            // draw the caption of the control
            game.DrawOutlinedText(spriteBatch, game.NormalFont, string.Format(caption, currentValue), origin + topLeft + new Vector2(5, -30),
                isSelected ? Color.White : borderColor,
                parentMenu.isActive ? new Color(0,0,0,64) : new Color(0,0,0,32), 2);

            // draw the maximum width control:
            Rectangle drawRect = new Rectangle((int)(origin.X+topLeft.X), (int)(origin.Y + topLeft.Y), (int)(sourceRect.Width  * 1.5f), (int)size.Y);
            // The 113-pixel source strip is stretched by 1.5, to about 169 pixels, which roughly
            // fills the 170-pixel hit width.
            spriteBatch.Draw(parentMenu.parentComponent.OptionsTexture, drawRect, sourceRect, borderColor);
            
            // then draw the 'thumb' part on top of the base control
            float value = MathHelper.Clamp(currentValue, minValue, maxValue);
            // The value is clamped first, so an out-of-range currentValue cannot make the thumb
            // wider than the bar.
            float percent = (value - minValue) / (maxValue - minValue);

            // The thumb strip sits directly below the 23-pixel-high bar in the options texture.
            // Its width is cut to the fill fraction before both are scaled by 1.5.
            sourceRect.Y += 23; // go to the thumb part
            drawRect.Y += 2;
            sourceRect.Width = (int)(113 * percent);
            sourceRect.Height -= 6;
            drawRect.Width = (int) (sourceRect.Width * 1.5f);
            drawRect.Height -= 6;

            spriteBatch.Draw(parentMenu.parentComponent.OptionsTexture, drawRect, sourceRect,
                                isSelected ? Color.White : borderColor);
        }

    }   // end class SliderMenuItem
}
