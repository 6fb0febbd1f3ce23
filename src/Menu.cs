using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    /// <summary>
    /// Menu presents a container for storing various menu item (buttons, sliders etc.)
    /// that are controlling the program. Same interface as in MenuItem base class
    /// is exposed for managing the property of the menu.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// translationAnim runs from 0, fully shown, to 1, fully hidden. IN moves it toward 0 and
        /// OUT toward 1.
        /// </summary>
        public enum TranslationDir
        {
            NONE, IN, OUT
        }

        public Dictionary<string, MenuItem> menuItems;
        public MenuItem selectedItem;
        public Vector2  origin;
        public Vector2  size;
        /// <summary>
        /// Only an active menu handles mouse input. Inactive menus still animate and draw.
        /// </summary>
        public bool     isActive; // Derived class must set this.
        public byte menuAlpha;
        /// <summary>
        /// MenuItem.ParentMenu copies this reference, so it must be set before any item is added.
        /// </summary>
        public readonly Game                game;
        public readonly MenuComponent       parentComponent;
        public float        translationAnim;
        public TranslationDir translationDir;
        private float       waveAnim;

        public Menu(MenuComponent parent, Game game, Vector2 origin, Vector2 size)
        {
            this.game = game;
            this.parentComponent = parent;
            menuItems = new Dictionary<string, MenuItem>(5);
            selectedItem = null;
            translationAnim = 1.0f; // Start offscreen
            translationDir = TranslationDir.NONE;
            this.origin = origin;
            this.size = size;
            isActive = false;
            menuAlpha = 196;
        }

        public void AddItem(MenuItem item)
        {
            item.ParentMenu = this;
            // Dictionary.Add throws on a duplicate Id. Enumeration order decides which overlapping
            // item wins selection and also sets the wave phase.
            menuItems.Add(item.Id, item);
        }

        /// <summary>
        /// Handles updating of the individual menu items. This method should be called
        /// as in independent menu item updating functions are not provided.
        /// </summary>
        /// <param name="mousePos">mouse position in game screen space</param>
        /// <param name="gameTime">frame time argument</param>
        /// <param name="mouseClicked">true if player pressed the mouse button</param>
        public void Update(Vector2 mousePos, GameTime gameTime, bool mouseClicked)
        {
            // Handle the various translation states
            if (translationDir == TranslationDir.IN)
            {
                // Multiplying by 2 makes a full slide take half a second. The clamp stops the
                // value overshooting on a long frame.
                translationAnim = MathHelper.Clamp(translationAnim - (float)gameTime.ElapsedGameTime.TotalSeconds * 2, 0.0f, 1.0f);
                if (translationAnim <= 0.0f) translationDir = TranslationDir.NONE;
            }
            else if (translationDir == TranslationDir.OUT)
            {
                translationAnim = MathHelper.Clamp(translationAnim + (float)gameTime.ElapsedGameTime.TotalSeconds * 2, 0.0f, 1.0f);
                if (translationAnim >= 1.0f) translationDir = TranslationDir.NONE;
            }

            // Separate timer for the wave effect
            waveAnim += (float)gameTime.ElapsedGameTime.TotalSeconds * 5.5f;

            if (!isActive) return;

            // Selection is rebuilt every frame from hover alone. If items overlap, the last one in
            // the dictionary wins.
            selectedItem = null;
            foreach (KeyValuePair<string, MenuItem> menuItem in menuItems)
            {
                // Test whether the mouse position is inside the menu item's area: 
                if (menuItem.Value.IsMouseInside(mousePos - origin))
                    selectedItem = menuItem.Value;

                // Call menu item's update function:
                menuItem.Value.Update(mousePos - origin, gameTime, mouseClicked && (selectedItem == menuItem.Value));
            }
        }


        /// <summary>
        /// Draws the menu with all sub controls on top of it. Virtual drawing functions of the menu items
        /// are called.
        /// </summary>
        /// <param name="spriteBatch">sprite batch to draw to, should already have been initialized</param>
        /// <param name="transOffset">translation offset to draw the menu off of the screen area</param>
        public void Draw(SpriteBatch spriteBatch, Vector2 transOffset)
        {
            // The threshold is just below 1, so a menu that has almost finished hiding is skipped.
            if (this.translationAnim >= 0.999f) return; // Don't draw if animation position far off to the hidden position

            // SmoothStep eases the slide in and out. At an animation value of 0.5 the menu is
            // halfway along transOffset.
            Vector2 tempOrigin = origin + transOffset * MathHelper.SmoothStep(0.0f, 1.0f, translationAnim);

            // Draw the menu's background box:
            Color blockColor;
            if (isActive)
                blockColor = new Color(game.BorderColor.R, game.BorderColor.G, game.BorderColor.B, menuAlpha);
            else
                blockColor = new Color(game.BorderColor.R, game.BorderColor.G, game.BorderColor.B, (byte)(menuAlpha * 3 / 4));
            game.DrawRoundedBox(new Rectangle((int)tempOrigin.X, (int)tempOrigin.Y, (int)size.X, (int)size.Y),
                blockColor);

            // Define text colors
            Color hilightTextColor = (isActive) ? new Color(255, 255, 255, 255) : new Color(255, 255, 255, 64);
            Color borderTextColor =  (isActive) ? game.BorderColor : new Color(game.BorderColor.R, game.BorderColor.G, game.BorderColor.B, (byte)128);

            // Iterate over all the menu item controls and draw them:
            int itemCount = 0; // Used to offset the text wave effect
            foreach (KeyValuePair<string, MenuItem> p in menuItems)
            {
                bool isSelected = (selectedItem == p.Value);

                if (p.Value.OwnerDraw)
                {
                    // Call virtual drawing method of the derived control class.
                    p.Value.Draw(spriteBatch, tempOrigin, isSelected);
                    // Owner-drawn items still advance itemCount, so the wave phase of the plain
                    // buttons after them stays spaced consistently.
                    itemCount++;
                }
                else
                {
                    Rectangle drawRect = new Rectangle();
                    Vector2 p2 = (tempOrigin + p.Value.TopLeft);

                    // Create the drawing rectangle:
                    drawRect.X = (int)p2.X;
                    drawRect.Y = (int)p2.Y;
                    drawRect.Width = (int)p.Value.Size.X;     // Preserve the exact size specified.
                    drawRect.Height = (int)p.Value.Size.Y;

                    // Draw the control's base:
                    if (!isSelected)
                    {
                        game.DrawRoundedBox(drawRect, borderTextColor);
                    }
                    else
                    {
                        game.DrawRoundedBoxHilight(drawRect, Color.White);
                    }

                    // Draw caption text. Center it in the box:
                    Vector2 v = game.NormalFont.MeasureString(p.Value.Caption);
                    // Each button is 1.25 radians out of phase with the previous one. The selected
                    // button's wave is three times larger, ±3 pixels instead of ±1.
                    Vector2 waveOffset = new Vector2(0.0f, (float)Math.Sin(waveAnim + itemCount * 1.25));
                    if (isSelected) waveOffset = new Vector2(0.0f, 3.0f * (float)Math.Sin(waveAnim + itemCount * 1.25));

                    game.DrawOutlinedText(spriteBatch, game.NormalFont, p.Value.Caption, p2 + p.Value.Size / 2 - v / 2 + waveOffset,
                        isSelected ? hilightTextColor : borderTextColor,
                        isActive ? new Color(0,0,0,64) : new Color(0, 0, 0, 32), 2);

                    itemCount++;
                }
            }
        }

    }   // end class Menu
}
