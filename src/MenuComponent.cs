/*
 * Builds a main menu and an options menu, feeds both the mouse position and click state each
 * frame, and draws them in one sprite batch. Mouse coordinates are mapped back through the game's
 * sprite scale matrix so they line up with where the items are drawn. Game code asks HandleClick
 * for the id of the selected item and switches menus with ShowMenu and HideMenu. Initialize must
 * run before any other member, since it creates both menus and sets the current one.
 * UpdateSettingsMenu copies stored config values into the option controls and rebuilds the
 * resolution list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Jewels
{
    public class MenuComponent : DrawableGameComponent
    {
        public Menu mainMenu;
        public Menu optionsMenu;
        private Menu currentMenu;
        private Texture2D optionsTexture;
        MouseState oldMouseState;
        Game game;
        public Texture2D OptionsTexture { get { return optionsTexture; } }

        public MenuComponent(Game game)
            : base(game)
        {
            this.game = game;
        }

        /// <summary>
        /// The old menu is marked inactive and sliding out before the swap. If the given menu is
        /// already current, it ends up active and sliding in, because the second pair of
        /// assignments wins.
        /// </summary>
        public void ShowMenu(Menu menu)
        {
            currentMenu.isActive = false;
            currentMenu.translationDir = Menu.TranslationDir.OUT;
            currentMenu = menu;
            currentMenu.isActive = true;
            currentMenu.translationDir = Menu.TranslationDir.IN;
        }

        /// <summary>
        /// The current menu reference is left unchanged, so HandleClick still reads the hidden
        /// menu's selected item.
        /// </summary>
        public void HideMenu()
        {
            currentMenu.isActive = false;
            currentMenu.translationDir = Menu.TranslationDir.OUT;
        }
        
        public override void Initialize()
        {
            // Main menu items stack downward in 76-pixel steps, at Y of 15, 91, 167 and 243.
            Vector2 textPosition = new Vector2(15, 15);
            Vector2 itemSize = new Vector2(230, 64);
            mainMenu = new Menu(this, game, 
                new Vector2(530, 210), 
                new Vector2(440 - 120 - 60, 330));
            mainMenu.AddItem(new MenuItem("NEW_GAME", "Start a new game", 
                textPosition, 
                itemSize));
            textPosition.Y += 76;
            mainMenu.AddItem(new MenuItem("GAME_SETTINGS", "Game Settings", 
                textPosition, 
                itemSize));
            textPosition.Y += 76;
            mainMenu.AddItem(new MenuItem("VIEW_HIGHSCORES", "View High Scores", 
                textPosition, 
                itemSize));
            textPosition.Y += 76;
            mainMenu.AddItem(new MenuItem("EXIT_GAME", "Exit Jewels", 
                textPosition, 
                itemSize));
            textPosition.Y += 76;

            textPosition.Y = 15;
            // The two options-menu buttons sit in a right-hand column at X 515, again 76 apart.
            textPosition.X = 530 - 15;

            optionsMenu = new Menu(this, game, 
                new Vector2(20, 210), 
                new Vector2(760, 330));
            optionsMenu.menuAlpha = 255;
            optionsMenu.AddItem(new MenuItem("SAVE_SETTINGS", "Save Changes", textPosition, itemSize));
            textPosition.Y += 76;
            optionsMenu.AddItem(new MenuItem("CANCEL_SETTINGS", "Cancel", textPosition, itemSize));
            textPosition.Y += 76;

            // Resets to the top-left of the options menu for the left-hand column of controls.
            textPosition.X = textPosition.Y = 23;
            optionsMenu.AddItem(new SelectorMenuItem("RESOLUTION", new string[] { "800x550" }, 0, textPosition, itemSize, new ValueChangedEvent(game.SettingsEventHandler) ));
            // The Apply button goes 240 pixels right of the selector (item width 230 plus a
            // 10-pixel gap). The next line moves back to the left column.
            textPosition.X += itemSize.X + 10;
            optionsMenu.AddItem(new MenuItem("APPLY_RESOLUTION", "Apply", textPosition, new Vector2(100, itemSize.Y)) );
            textPosition.X -= itemSize.X + 10;
            textPosition.Y += 76;

            optionsMenu.AddItem(new CheckMenuItem("CHECK_WINDOWED", "Windowed mode", true, textPosition, new ValueChangedEvent(game.SettingsEventHandler)));
            // Check boxes pair up side by side, 260 pixels apart (230 plus 30).
            textPosition.X += itemSize.X + 30;
            optionsMenu.AddItem(new CheckMenuItem("CHECK_SYSTEMCURSOR", "System Cursor", false, textPosition, new ValueChangedEvent(game.SettingsEventHandler)));
            textPosition.X -= itemSize.X + 30;
            textPosition.Y += 76;

            optionsMenu.AddItem(new CheckMenuItem("CHECK_BLOOM", "Bloom Effect", true, textPosition, new ValueChangedEvent(game.SettingsEventHandler)));
            textPosition.X += itemSize.X + 30;
            optionsMenu.AddItem(new CheckMenuItem("CHECK_WATER", "Water Waves", true, textPosition, new ValueChangedEvent(game.SettingsEventHandler)));
            textPosition.X -= itemSize.X + 30;            
            // The slider row drops 102.6 pixels instead of the usual 76.
            textPosition.Y += 76 + 26.6f;

            optionsMenu.AddItem(new SliderMenuItem("SLIDER_VOLUME", "Sound Volume: {0}%", 0, 200, 100, textPosition, new ValueChangedEvent(game.SettingsEventHandler)));
            textPosition.X += itemSize.X + 30;
            optionsMenu.AddItem(new SliderMenuItem("SLIDER_HINT_DELAY", "Hint Delay: {0} sec", 5, 30, 10, textPosition, new ValueChangedEvent(game.SettingsEventHandler)));
            
            // The main menu starts as current. ShowMenu and HideMenu would fail on a null
            // reference without this.
            currentMenu = mainMenu;

            base.Initialize();
        }

        public void LoadContent(ContentManager content)
        {
            optionsTexture = content.Load<Texture2D>("options");
            Jewels.Game.FixTransparentColor(optionsTexture, Color.Black);
        }

        /// <summary>
        /// Each window coordinate is mapped into unscaled sprite space by undoing the matrix
        /// translation and axis scale. For example, with translation X 40 and M11 1.5, a mouse X of
        /// 340 gives (340 - 40) / 1.5 = 200.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Matrix scale = game.SpriteScale;
            MouseState mouseState = Mouse.GetState();
            float x = (mouseState.X - scale.Translation.X) / scale.M11;
            float y = (mouseState.Y - scale.Translation.Y) / scale.M22;
            Vector2 mousePos = new Vector2(x,y);

            bool click = false;
            // A click counts only on the frame the left button goes from pressed to released.
            // Holding the button down never repeats it.
            if (mouseState.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed)
            {
                click = true;
            }

            // Both menus get the same input every frame, not only the current one.
            mainMenu.Update(mousePos, gameTime, click);
            optionsMenu.Update(mousePos, gameTime, click);

            base.Update(gameTime);

            // This is saved after the menus update so the next frame can detect the release.
            // Before the first frame it holds default values, with the button released.
            oldMouseState = mouseState;
        }


        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.GameSpriteBatch;
            // The same SpriteScale matrix used to invert the mouse position is applied here, so
            // drawn items and hit-tested positions agree.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.SpriteScale);
            mainMenu.Draw(spriteBatch, new Vector2(270, 0));
            optionsMenu.Draw(spriteBatch, new Vector2(0, 350));
            
            spriteBatch.End();
        }

        /// <summary>
        /// Returns the selected item's id only when that item asks for click handling. Otherwise it
        /// returns "NONE".
        /// </summary>
        internal string HandleClick(MouseState ms)
        {
            if(currentMenu.selectedItem != null && currentMenu.selectedItem.NeedClickHandling)
                return currentMenu.selectedItem.Id;
            return "NONE";
        }

        /// <summary>
        /// Windowed is the inverse of the stored fullscreen flag. Volume is stored as a fraction
        /// and shown in percent, rounded to nearest: 0.756 gives 76.1, which becomes 76.
        /// </summary>
        public void UpdateSettingsMenu(ConfigManager config, int currentW, int currentH)
        {
            (optionsMenu.menuItems["CHECK_WINDOWED"] as CheckMenuItem).isChecked = !config.GetBooleanValue("fullscreen");
            (optionsMenu.menuItems["CHECK_SYSTEMCURSOR"] as CheckMenuItem).isChecked = config.GetBooleanValue("useSystemCursor");
            (optionsMenu.menuItems["CHECK_BLOOM"] as CheckMenuItem).isChecked = config.GetBooleanValue("bloom");
            (optionsMenu.menuItems["CHECK_WATER"] as CheckMenuItem).isChecked = config.GetBooleanValue("water");
            (optionsMenu.menuItems["SLIDER_VOLUME"] as SliderMenuItem).currentValue = (int)(config.GetDoubleValue("volume") * 100.0 + 0.5);
            (optionsMenu.menuItems["SLIDER_HINT_DELAY"] as SliderMenuItem).currentValue = config.GetIntValue("hintDelay");
            
            // The table is keyed by its "WxH" text, so a current resolution that matches a preset
            // replaces that entry instead of adding a duplicate. At 800x600 there stay six
            // entries; at 1920x1080 there are seven.
            var resolutionsD = new Dictionary<string, Resolution>();
            resolutionsD["640x480"] = new Resolution(640,480);
            resolutionsD["800x550"] = new Resolution(800,550);
            resolutionsD["800x600"] = new Resolution(800,600);
            resolutionsD["1024x768"] = new Resolution(1024,768);
            resolutionsD["1280x960"] = new Resolution(1280,960);
            resolutionsD["1280x1024"] = new Resolution(1280,1024);
            string currentRes = string.Format("{0}x{1}", currentW, currentH);
            resolutionsD[currentRes] = new Resolution(currentW, currentH);
            
            Resolution[] resolutions = new Resolution[resolutionsD.Values.Count];
            resolutionsD.Values.CopyTo(resolutions, 0);
            
                        
            // Sorts by pixel area using Resolution.CompareTo.
            Array.Sort(resolutions);
            var names = new string[resolutionsD.Keys.Count];
            // The current size was always added to the table, so the loop always finds a match for
            // it.
            int currentIdx = 0;
            for (int i = 0; i < resolutions.Length; i++)
            {
                names[i] = resolutions[i].ToString();
                if (resolutions[i].width == currentW && resolutions[i].height == currentH)
                    currentIdx = i;
            }
            (optionsMenu.menuItems["RESOLUTION"] as SelectorMenuItem).values = names;
            (optionsMenu.menuItems["RESOLUTION"] as SelectorMenuItem).currentValueIndex = currentIdx;
            
        }
    }

    /// <summary>
    /// Compares screen sizes by total pixel count. The text it produces matches the table keys.
    /// </summary>
    internal class Resolution : IComparable
    {
        public int width, height;
        public Resolution(int w, int h) 
        {
            width = w;
            height = h;
        }

        /// <summary>
        /// Negative when this resolution has fewer pixels than the other. For example, 800x550
        /// (440000) against 800x600 (480000) gives -40000. Passing anything that is not a
        /// Resolution fails with a null reference.
        /// </summary>
        public int CompareTo(object obj)
        {
            Resolution other = obj as Resolution;
            return width * height - other.width * other.height;
        }

        public override string ToString()
        {
            return String.Format("{0}x{1}", width, height);
        }
    }
}
