using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    /// <summary>
    /// A simple check mark menu item implementation that draws a base box with text and a
    /// check box that tells the value of the mark.
    /// </summary>
    public class CheckMenuItem : MenuItem
    {
        public bool isChecked;
        
        public CheckMenuItem(string id, string caption, bool isChecked, 
                             Vector2 topleft, ValueChangedEvent eventHandler)
                : base(id, caption, topleft, new Vector2(48, 48))
        {
            OwnerDraw = true;
            NeedClickHandling = false;
            this.isChecked = isChecked;
            valueChanged = eventHandler;
        }

        public override void Update(Vector2 mousePos, GameTime gameTime, bool mouseClicked)
        {
            if (mouseClicked)
            {
                // Toggle boolean value:
                isChecked = !isChecked;
                // The sound plays before the callback here, unlike the slider.
                game.PlaySound("menuselect");

                // Precalculate a float value to represent the bool, i.e. 0 == false and 1 == true:
                // Fire the event handler callback!
                valueChanged(caption, id, isChecked ? 1.0f : 0.0f);
            }

        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 origin, bool isSelected)
        {
            Color borderColor = game.BorderColor;

            // Source rectangle of the check box icon in the options texture:
            Rectangle sourceRect = new Rectangle(0, 0, 63, 64);

            // Draw the unselected state icon instead of the selected icon if not checked:
            if (!isChecked)
                sourceRect.X += 65;
            // The 63×64 icon is scaled down to the fixed 48×48 hit area set in the constructor.
            Rectangle drawRect = new Rectangle((int)(origin.X + topLeft.X), (int)(origin.Y + topLeft.Y), 48, 48);

            spriteBatch.Draw(parentMenu.parentComponent.OptionsTexture, drawRect, sourceRect,
                                isSelected ? Color.White : borderColor);


            // Draw the text of the control
            game.DrawOutlinedText(spriteBatch, game.NormalFont, caption, origin + topLeft + new Vector2(58, 10),
                isSelected ? Color.White : borderColor,
                parentMenu.isActive ? new Color(0, 0, 0, 64) : new Color(0, 0, 0, 32), 2);
        }

    }   // end class CheckMenuItem
}
