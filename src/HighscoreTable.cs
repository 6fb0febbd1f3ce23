/*
 * Slides a high-score table in from below the screen and back out, collects a name for a newly
 * earned place, and switches the table between two score files. AddNewRecord starts name entry;
 * Update then builds the name from keyboard state, using a delay timer for key repeat. Enter
 * writes the name into the record, saves it and calls ScrollIntoScreen, which waits for Enter,
 * Space or a click; that input calls ScrollOutOfScreen. scrollAmount runs from 0 (on screen) to 1
 * (fully below) and is mapped into offset.Y, which Draw adds to the sprite transform.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Jewels
{
  public class HighscoreTable : DrawableGameComponent
  {
    #region --- Constants ---
    /// <summary>
    /// Widest name allowed, measured with NormalFont in unscaled screen units; a typed character
    /// that would push the name past this is dropped.
    /// </summary>
    public const int MAX_NAME_LENGTH_IN_PIX = 460;
    /// <summary>
    /// Seconds between repeated characters once a key has been held past the longer 0.45 second
    /// first delay.
    /// </summary>
    private const float repeatDelay = 0.15f;
    #endregion
    #region --- Enums ---
    public enum ScrollDirection
    {
      SCROLL_INTO_SCREEN = -1,
      DONT_SCROLL = 0,
      SCROLL_OUT_OF_SCREEN = 1
    }
    #endregion
    #region --- Members ---
    Game game;
    SpriteBatch spriteBatch;
    /// <summary>
    /// Index of the record being entered or highlighted; -1 matches no row, so nothing is
    /// highlighted.
    /// </summary>
    int selection;
    /// <summary>
    /// True when the table was opened from the menu: enables the mode button and skips ResetGame on
    /// dismiss.
    /// </summary>
    bool viewingScores;
    bool mouseOnButton;
    Rectangle buttonRect;

    bool acceptingInput;
    string newName;
    string lastName;
    /// <summary>
    /// Opacity of the name entry panel, rising to 1 over one second while typing and falling back
    /// afterwards.
    /// </summary>
    float newNameAlpha;
    KeyboardState keyState, oldKeyState;
    /// <summary>
    /// Seconds left before KeyPressed reports keys again; at or below zero input is read.
    /// </summary>
    float delay;

    Vector2 offset;
    ScrollDirection scrolling;
    /// <summary>
    /// Slide progress, 0 = fully on screen, 1 = fully below; Update maps it to offset.Y with
    /// SmoothStep.
    /// </summary>
    float scrollAmount;
    /// <summary>
    /// lastTyped is the last key KeyPressed reported; lastKey is the key from the previous accepted
    /// input, or None when nothing is held, which selects the longer first repeat delay.
    /// </summary>
    Keys lastTyped, lastKey;

    /// <summary>
    /// mouseLeftDown latches a left press so a later release counts as a click; waitingForKeypress
    /// is true while the shown table waits to be dismissed.
    /// </summary>
    bool mouseLeftDown, waitingForKeypress;
    #endregion
    #region --- Constructor ---
    public HighscoreTable(Game game)
      : base(game)
    {
      this.game = game;
      this.selection = -1;
    }
    #endregion
    #region --- Initialize ---
    public override void Initialize()
    {
      scrollAmount = 1.0f;
      // Start fully off screen: scrollAmount 1 and offset one scaled screen height down, read from
      // SpriteScale at this time.
      offset.Y = Jewels.Game.SCREEN_H * game.SpriteScale.M22;
      scrolling = ScrollDirection.DONT_SCROLL;
      acceptingInput = false;
      lastName = "";
      viewingScores = false;
      mouseOnButton = false;
      buttonRect = new Rectangle();
      buttonRect.Width = 130;
      buttonRect.Height = 60;
      // Button centred at (400, 510): X = 400 - 65 = 335, Y = 510 - 30 = 480, in unscaled screen
      // units.
      buttonRect.X = 400 - (buttonRect.Width / 2);
      buttonRect.Y = 510 - (buttonRect.Height / 2);

      base.Initialize();
    }
    #endregion
    #region --- ScrollIntoScreen ---
    /// <summary>
    /// Slides the table in as the post-game results view: clears viewingScores so dismissing resets
    /// the game, and arms waitingForKeypress.
    /// </summary>
    public void ScrollIntoScreen()
    {
      Enabled = true;
      Visible = true;
      scrolling = ScrollDirection.SCROLL_INTO_SCREEN;

      waitingForKeypress = true;
      viewingScores = false;
      mouseLeftDown = false;
    }
    #endregion
    #region --- ScrollIntoScreen ---
    /// <summary>
    /// Scrolls into the screen. If called from the menu, shows the existing
    /// high scores.
    /// </summary>
    /// <param name="fromMenu">True when opened from the menu.</param>
    public void ScrollIntoScreen(bool fromMenu)
    {
      // The plain overload clears viewingScores, so it is set only after that call.
      ScrollIntoScreen();
      if (fromMenu)
        viewingScores = true;
    }
    #endregion
    #region --- ScrollOutOfScreen ---
    /// <summary>
    /// Enabled and Visible are forced on so Update keeps running until the slide-out finishes and
    /// hides the component.
    /// </summary>
    public void ScrollOutOfScreen()
    {
      game.PlaySound("menuselect");
      Enabled = true;
      Visible = true;
      scrolling = ScrollDirection.SCROLL_OUT_OF_SCREEN;
    }
    #endregion
    #region --- AddNewRecord ---
    /// <summary>
    /// Starts name entry for the record at place, pre-filled with the last name entered. The place
    /// must index HiscoreManager.records, since Enter writes to that slot. Scrolling is left
    /// unchanged.
    /// </summary>
    public void AddNewRecord(int place)
    {
      acceptingInput = true;
      newName = lastName;
      selection = place;
      newNameAlpha = 0.0f;
      delay = repeatDelay;
      Enabled = true;
      Visible = true;
    }
    #endregion
    #region --- KeyPressed ---
    /// <summary>
    /// True only if the repeat delay has run out and key is down in this frame's keyState. Several
    /// keys can pass in one frame, so lastTyped ends as the last match in Update's check order.
    /// </summary>
    public bool KeyPressed(Keys key)
    {
      if (delay <= 0)
      {
        if (keyState.IsKeyDown(key))
        {
          lastTyped = key;
          return true;
        }
      }
      return false;
    }
    #endregion
    #region --- Update ---
    public override void Update(GameTime gameTime)
    {
      // Read once per frame; every KeyPressed call and the edge checks against oldKeyState use
      // this snapshot.
      keyState = Keyboard.GetState();

      // Input is handled whenever the results view is up, even mid-slide, but when viewing from
      // the menu only after the slide-in has stopped.
      if ((scrolling == ScrollDirection.DONT_SCROLL && (viewingScores)) ||
        viewingScores == false)
      {
        if (acceptingInput == true)
        {
          if (newNameAlpha < 1)
            newNameAlpha = MathHelper.Clamp(
              newNameAlpha + (float)gameTime.ElapsedGameTime.TotalSeconds,
              0.0f, 1.0f);
          if (delay > 0)
            delay -= (float)gameTime.ElapsedGameTime.TotalSeconds;

          // OK stays true only when a printable character was typed and neither Backspace nor
          // Enter took the frame.
          bool OK = true;
          // Collects every printable key held this frame in the fixed order below, so two keys
          // held together are appended in that order.
          String newAddition = "";
          if (KeyPressed(Keys.A))
            newAddition += 'a';
          if (KeyPressed(Keys.B))
            newAddition += 'b';
          if (KeyPressed(Keys.C))
            newAddition += 'c';
          if (KeyPressed(Keys.D))
            newAddition += 'd';
          if (KeyPressed(Keys.E))
            newAddition += 'e';
          if (KeyPressed(Keys.F))
            newAddition += 'f';
          if (KeyPressed(Keys.G))
            newAddition += 'g';
          if (KeyPressed(Keys.H))
            newAddition += 'h';
          if (KeyPressed(Keys.I))
            newAddition += 'i';
          if (KeyPressed(Keys.J))
            newAddition += 'j';
          if (KeyPressed(Keys.K))
            newAddition += 'k';
          if (KeyPressed(Keys.L))
            newAddition += 'l';
          if (KeyPressed(Keys.M))
            newAddition += 'm';
          if (KeyPressed(Keys.N))
            newAddition += 'n';
          if (KeyPressed(Keys.O))
            newAddition += 'o';
          if (KeyPressed(Keys.P))
            newAddition += 'p';
          if (KeyPressed(Keys.Q))
            newAddition += 'q';
          if (KeyPressed(Keys.R))
            newAddition += 'r';
          if (KeyPressed(Keys.S))
            newAddition += 's';
          if (KeyPressed(Keys.T))
            newAddition += 't';
          if (KeyPressed(Keys.U))
            newAddition += 'u';
          if (KeyPressed(Keys.V))
            newAddition += 'v';
          if (KeyPressed(Keys.W))
            newAddition += 'w';
          if (KeyPressed(Keys.X))
            newAddition += 'x';
          if (KeyPressed(Keys.Y))
            newAddition += 'y';
          if (KeyPressed(Keys.Z))
            newAddition += 'z';

          if (KeyPressed(Keys.D0))
            newAddition += '0';
          if (KeyPressed(Keys.D1))
            newAddition += '1';
          if (KeyPressed(Keys.D2))
            newAddition += '2';
          if (KeyPressed(Keys.D3))
            newAddition += '3';
          if (KeyPressed(Keys.D4))
            newAddition += '4';
          if (KeyPressed(Keys.D5))
            newAddition += '5';
          if (KeyPressed(Keys.D6))
            newAddition += '6';
          if (KeyPressed(Keys.D7))
            newAddition += '7';
          if (KeyPressed(Keys.D8))
            newAddition += '8';
          if (KeyPressed(Keys.D9))
            newAddition += '9';
          if (KeyPressed(Keys.Space))
            newAddition += ' ';
          if (KeyPressed(Keys.OemPeriod))
            newAddition += '.';
          if (KeyPressed(Keys.OemComma))
            newAddition += ',';
          if (KeyPressed(Keys.OemQuestion))
            newAddition += '?';
          if (KeyPressed(Keys.OemQuotes))
            newAddition += '"';
          if (KeyPressed(Keys.OemSemicolon))
            newAddition += ';';
          if (KeyPressed(Keys.OemPlus))
            newAddition += '+';
          if (KeyPressed(Keys.OemMinus))
            newAddition += '-';
          if (KeyPressed(Keys.Multiply))
            newAddition += '*';
          if (KeyPressed(Keys.OemBackslash))
            newAddition += '\\';
          if (KeyPressed(Keys.OemOpenBrackets))
            newAddition += '(';
          if (KeyPressed(Keys.OemCloseBrackets))
            newAddition += ')';

          // backspace
          if (KeyPressed(Keys.Back))
          {
            OK = false;
            // First press waits 0.45 s, then each repeat 0.15 s while held: holding Back deletes
            // one character, another after 0.45 s, then one every 0.15 s.
            delay = lastKey == Keys.None ? 0.45f : repeatDelay;
            lastKey = lastTyped;
            if (newName.Length > 0)
            {
              newName = newName.Substring(0, newName.Length - 1);
            }
            game.PlaySound("typing");
          }
          // done typing new name
          if (KeyPressed(Keys.Enter))
          {
            // Writes the name into the chosen slot, saves the file, and switches to the results
            // view with the board inactive.
            HighscoreRecord record = game.HiscoreManager.records[selection];
            record.Name = newName;
            game.HiscoreManager.UpdateRecord(selection, record);
            game.FadeSaturation = false;

            acceptingInput = false;
            lastName = newName;
            game.HiscoreManager.Save();
            game.PlayBoard.IsActive = false;
            ScrollIntoScreen();
            // The early return skips the oldKeyState update at the end of Update; without this,
            // the Enter still held next frame would look newly pressed and dismiss the results at
            // once.
            oldKeyState = keyState;
            game.PlaySound("typing");
            return;
          }
          // if nothing was typed, don't do anything
          if (newAddition.Length == 0)
            OK = false;
          // Releasing the key last typed clears the delay, so the next key registers immediately
          // instead of waiting out the repeat delay.
          if (!keyState.IsKeyDown(lastTyped))
            delay = 0.0f;

          // if no key is held, reset the repeat state
          int numKeys = keyState.GetPressedKeys().Length;
          // With nothing held, lastKey becomes None, so the next press gets the long first delay
          // again.
          if (numKeys == 0)
            lastKey = Keys.None;

          // if enough time has passed, add typed letters
          if (OK)
          {
            // Shift uppercases the whole batch typed this frame; digits and symbols are unchanged
            // by ToUpper.
            if (keyState.IsKeyDown(Keys.LeftShift) ||
              keyState.IsKeyDown(Keys.RightShift))
            {
              newAddition = newAddition.ToUpper();
            }

            String tempName = newName + newAddition;
            // Over-long additions are dropped, but the delay and sound below still run, so the key
            // still seems accepted.
            if (game.NormalFont.MeasureString(tempName).X <= MAX_NAME_LENGTH_IN_PIX)
              newName = tempName;
            delay = lastKey == Keys.None ? 0.45f : repeatDelay;
            lastKey = lastTyped;
            game.PlaySound("typing");
          }
        }
        else
        {
          if (newNameAlpha > 0)
            newNameAlpha = MathHelper.Clamp(
              newNameAlpha - (float)gameTime.ElapsedGameTime.TotalSeconds,
              0.0f, 1.0f);

          // The press is latched here; the release that completes a click is detected later in
          // this frame or a following one.
          MouseState mouseState = Mouse.GetState();
          if (mouseState.LeftButton == ButtonState.Pressed)
            mouseLeftDown = true;

          if (viewingScores == true)
          {
            // determine mouse location relevant to table
            MouseState currentState = Mouse.GetState();
            // Converts window pixels into unscaled screen units: with scale 2 and no translation,
            // mouse X 800 becomes 400.
            float mouseX = (currentState.X - game.SpriteScale.Translation.X) /
              game.SpriteScale.M11;
            float mouseY = (currentState.Y - game.SpriteScale.Translation.Y) /
              game.SpriteScale.M22;

            if (mouseX >= buttonRect.X &&
                mouseX <= buttonRect.X + buttonRect.Width &&
                mouseY >= buttonRect.Y &&
                mouseY <= buttonRect.Y + buttonRect.Height)
            {
              mouseOnButton = true;
              if (mouseLeftDown)
              {
                currentState = Mouse.GetState();
                if (currentState.LeftButton == ButtonState.Released)
                {
                  // Clearing the latch before the dismiss check below stops a click on the button
                  // from also closing the table.
                  mouseLeftDown = false;
                  game.PlaySound("menuselect");
                  // Toggles between the two score files: from file 0 to file 1, and from any other
                  // file back to file 0.
                  if (game.HiscoreManager.CurrentFile ==
                    HighscoreManager.HISCORE_FILES[0])
                  {
                    game.HiscoreManager.Load(HighscoreManager.HISCORE_FILES[1]);
                  }
                  else
                  {
                    game.HiscoreManager.Load(HighscoreManager.HISCORE_FILES[0]);
                  }
                }
              }
            }
            else
            {
              mouseOnButton = false;
            }
          }
          else
          {
            mouseOnButton = false;
          }

          if (waitingForKeypress)
          {
            // Enter and Space count only on the frame they go down; a click counts on release
            // after a latched press, anywhere not consumed by the button.
            if ((oldKeyState.IsKeyDown(Keys.Enter) == false &&
              keyState.IsKeyDown(Keys.Enter) == true) ||
              (oldKeyState.IsKeyDown(Keys.Space) == false &&
              keyState.IsKeyDown(Keys.Space) == true) ||
              (Mouse.GetState().LeftButton == ButtonState.Released &&
              mouseLeftDown == true))
            {
              // Only the post-game results view resets the game; the menu view just closes.
              if (viewingScores == false)
              {
                game.ResetGame();
                game.CanQuit = false;
              }
              game.PlayBoard.IsActive = true;
              ScrollOutOfScreen();
              waitingForKeypress = false;
            }
          }
          // Clears the latch once the button is up, so a later release cannot trigger a stale
          // click.
          if (Mouse.GetState().LeftButton == ButtonState.Released)
            mouseLeftDown = false;
        }
      }
      // scroll table into view
      if (scrolling == ScrollDirection.SCROLL_INTO_SCREEN)
      {
        // Slide-in takes one second, from scrollAmount 1 down to 0, eased by SmoothStep.
        scrollAmount -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (scrollAmount < 0.0f)
        {
          scrollAmount = 0.0f;
          scrolling = ScrollDirection.DONT_SCROLL;
        }
        // offset.Y is in window pixels, hence the multiplication by the vertical scale M22.
        offset.Y = MathHelper.SmoothStep(0.0f, Jewels.Game.SCREEN_H * game.SpriteScale.M22,
          scrollAmount);
      }
      // scroll table out of view
      else if (scrolling == ScrollDirection.SCROLL_OUT_OF_SCREEN)
      {
        // Slide-out runs 1.5 times faster, about 0.67 seconds from 0 to 1.
        scrollAmount += ((float)gameTime.ElapsedGameTime.TotalSeconds * 1.5f);
        if (scrollAmount > 1.0f)
        {
          scrollAmount = 1.0f;
          // Only the slide-out hides the component, and disables it so a click where the button
          // was does nothing.
          Visible = false;
          Enabled = false;
          scrolling = ScrollDirection.DONT_SCROLL;
        }
        offset.Y = MathHelper.SmoothStep(0.0f, Jewels.Game.SCREEN_H * game.SpriteScale.M22,
          scrollAmount);
      }
      // Kept for next frame's edge detection of Enter and Space.
      oldKeyState = keyState;
      base.Update(gameTime);
    }
    #endregion
    #region --- Draw ---
    public override void Draw(GameTime gameTime)
    {
      // Nothing is drawn when the table is fully below the screen, unless the name entry panel is
      // showing.
      if (offset.Y >= Jewels.Game.SCREEN_H * game.SpriteScale.M22 &&
        acceptingInput == false)
        return;

      spriteBatch = game.GameSpriteBatch;
      Matrix scale = game.SpriteScale;

      Color borderColor;
      Vector2 pos;
      int count;
      borderColor = game.BorderColor;

      // draw background
      if (offset.Y < Jewels.Game.SCREEN_H * game.SpriteScale.M22)
      {
        // The transform's translation is replaced by the slide offset plus the letterbox margin on
        // the letterboxed axis; any translation already in SpriteScale is not kept.
        if (game.IsLetterBoxed == Jewels.Game.LetterBox.VERTICAL)
          scale.Translation = new Vector3(offset.X, offset.Y +
            game.LetterBoxSize, 0.0f);
        else
          scale.Translation = new Vector3(offset.X +
            game.LetterBoxSize, offset.Y, 0.0f);
        // Logo, border and title use alpha blending; the batch is restarted in additive mode for
        // the row text.
        spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
          SpriteSortMode.Deferred, SaveStateMode.None, scale);
        // draw logo
        spriteBatch.Draw(game.LogoTexture, new Vector2(
          Jewels.Game.SCREEN_W / 2 - game.LogoTexture.Width / 2,
          Jewels.Game.SCREEN_H / 2 - game.LogoTexture.Height / 2), new Color(128, 128,
          128, 90));
        // draw outer border
        game.DrawRoundedBox(new Rectangle(30, 30, 740, 500), borderColor);
        // draw title text
        pos = new Vector2(400, 40) - game.BigFont.MeasureString("High Scores") / 2;
        game.DrawOutlinedText(spriteBatch, game.BigFont, "High Scores", pos,
          game.BorderColor, new Color(0, 0, 0, 16), 4);
        spriteBatch.End();
        spriteBatch.Begin(SpriteBlendMode.Additive,
          SpriteSortMode.Deferred, SaveStateMode.None, scale);
        {
          // draw column headers
          spriteBatch.DrawString(game.SmallFont,
            game.HiscoreManager.CurrentFile == HighscoreManager.HISCORE_FILES[0] ?
            "Viewing NORMAL playmode" : "Viewing TIMED playmode",
            new Vector2(55, 40), new Color(128, 128, 128));
          spriteBatch.DrawString(game.SmallFont,
            "Bonus     Jewels             Score",
            new Vector2(555, 40), new Color(128, 128, 128));

          // Rows start at y 63 and are 28 units apart.
          for (count = 0; count < HighscoreManager.NUMBER_OF_RECORDS; count++)
          {
            HighscoreRecord record = game.HiscoreManager.records[count];
            // draw record
            Vector2 drawPos = new Vector2(45, 63 + count * 28);

            // draw stripe on every other line
            if (count % 2 == 0 && selection != count)
            {
              spriteBatch.Draw(game.FillTexture,
                new Rectangle((int)drawPos.X - 12, (int)drawPos.Y - 2, 734, 30),
                new Rectangle(32, 16, 64, 64), new Color(255, 255, 255, 8));
            }
            // The highlight appears only while the shown file matches the current play mode, with
            // CurrentPlayMode cast to an index into HISCORE_FILES.
            if (selection == count &&
               game.HiscoreManager.CurrentFile ==
            HighscoreManager.HISCORE_FILES[(int)game.CurrentPlayMode])
            {
              spriteBatch.Draw(game.FillTexture,
                new Rectangle((int)drawPos.X - 12, (int)drawPos.Y - 2, 734, 30),
                new Rectangle(32, 16, 64, 64), new Color(borderColor.R, borderColor.G,
                  borderColor.B, (byte)100));
            }

            // draw number
            String place = String.Format("{0,2}.", count + 1);
            spriteBatch.DrawString(game.MonoFont, place, drawPos,
              new Color(255, 255, 255, 64));

            // draw name
            byte colorComponent = (byte)(255 - ((float)count / HighscoreManager.NUMBER_OF_RECORDS * 128));
            Color borderColor2 = new Color(colorComponent, colorComponent,
              colorComponent);

            spriteBatch.DrawString(game.NormalFont, record.Name,
              drawPos + new Vector2(35, 0), borderColor2);

            // draw score
            Vector2 scorePos = drawPos + new Vector2(620, -3);

            // The score is drawn twice at one spot: zero-padded and faint, then space-padded and
            // bright, so leading zeros show only as a dim backdrop.
            string scoreStr = String.Format("{0,7}", record.Score);
            string scoreStr2 = String.Format("{0:0000000}", record.Score);
            game.DrawScore(spriteBatch, scoreStr2, scorePos,
              new Color(190, 255, 200, 64), Vector2.One, 1);
            game.DrawScore(spriteBatch, scoreStr, scorePos,
              new Color(200, 255, 160), Vector2.One, 1);

            // draw 'jewels removed'
            string jewelsStr = String.Format("{0,6}", record.JewelsRemoved);
            spriteBatch.DrawString(game.MonoFont, jewelsStr,
              drawPos + new Vector2(550, 0),
              new Color(255, 255, 180));

            // draw 'level number'
            string levelStr = String.Format("{0,2}x", record.LevelNumber);
            spriteBatch.DrawString(game.MonoFont, levelStr,
              drawPos + new Vector2(510, 0),
              Color.YellowGreen);
          }
        }
        spriteBatch.End();

        // The mode button is drawn only in the menu view; its label names the file not shown.
        if (viewingScores == true)
        {
          spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
            SpriteSortMode.Deferred, SaveStateMode.None, scale);

          if (!mouseOnButton)
            game.DrawRoundedBox(buttonRect,
              new Color(borderColor.R, borderColor.G, borderColor.B, (byte)200));
          else
            game.DrawRoundedBoxHilight(buttonRect, Color.White);

          String text;
          if (game.HiscoreManager.CurrentFile == HighscoreManager.HISCORE_FILES[0])
            text = "View\nTIMED";
          else
            text = "  View\nNORMAL";
          Vector2 size = game.SmallFont.MeasureString(text);
          game.DrawOutlinedText(spriteBatch,
            game.SmallFont,
            text,
            new Vector2(buttonRect.X + (buttonRect.Width / 2) - (size.X / 2),
              buttonRect.Y + (buttonRect.Height / 2) - (size.Y / 2)),
              mouseOnButton ? Color.White : borderColor, Color.Black, 1);

          spriteBatch.End();
        }
      }
      #region --- draw or edit new high score name ---
      if (acceptingInput == true)
      {
        // The entry panel uses the letterbox translation without the slide offset, so it stays
        // fixed while the table moves.
        if (game.IsLetterBoxed == Jewels.Game.LetterBox.VERTICAL)
          scale.Translation = new Vector3(0, game.LetterBoxSize, 0.0f);
        else
          scale.Translation = new Vector3(game.LetterBoxSize, 0, 0.0f);
        spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
          SpriteSortMode.Deferred, SaveStateMode.None, scale);
        String text = "You've made a new High Score, Congratulations!";
        Vector2 topPos = new Vector2(400, 375);
        Vector2 textSize = game.NormalFont.MeasureString(text);
        // Every part of the panel shares this alpha, so it fades in with newNameAlpha.
        byte colorComponent = (byte)(255 * newNameAlpha);

        // draw the blurb
        Rectangle alphaRect = Rectangle.Empty;
        alphaRect.X = (int)topPos.X - 275;
        alphaRect.Y = (int)topPos.Y - 100;
        alphaRect.Width = 550;
        alphaRect.Height = 200;
        game.DrawRoundedBox(alphaRect, new Color(borderColor.R, borderColor.G,
          borderColor.B, colorComponent));

        game.DrawOutlinedText(spriteBatch, game.NormalFont, text,
          topPos + new Vector2(-textSize.X / 2, -90),
          new Color(borderColor.R, borderColor.G,
            borderColor.B, colorComponent),
            new Color(0, 0, 0, (int)((float)colorComponent / 4)), 1);

        text = "Please enter your name";
        textSize = game.BigFont.MeasureString(text);
        game.DrawOutlinedText(spriteBatch, game.BigFont, text,
          topPos + new Vector2(-textSize.X / 2, -60),
          new Color(borderColor.R, borderColor.G,
            borderColor.B, colorComponent),
            new Color(0, 0, 0, (int)((float)colorComponent / 8)), 3);

        // draw the name and editing area
        alphaRect = Rectangle.Empty;
        alphaRect.X = (int)topPos.X - 265;
        alphaRect.Y = (int)topPos.Y + 10;
        alphaRect.Width = 530;
        alphaRect.Height = 50;
        // The input field is 530 units wide, enough for a name up to MAX_NAME_LENGTH_IN_PIX
        // starting 230 left of centre.
        game.DrawRoundedBox(alphaRect, new Color(255, 255, 255, (int)colorComponent));
        spriteBatch.DrawString(game.NormalFont, newName,
          topPos + new Vector2(-230, 28),
          new Color(255, 255, 255, (int)colorComponent));
        // The block cursor sits 2 units after the measured end of the name.
        float nameWidth = game.NormalFont.MeasureString(newName).X;
        spriteBatch.Draw(game.FillTexture,
          new Rectangle((int)(topPos.X - 230 + nameWidth + 2),
          (int)topPos.Y + 28, 10, 28), new Color(255, 255, 255, (int)colorComponent));
        spriteBatch.End();
      }
      #endregion
      base.Draw(gameTime);
    }
    #endregion
    #region --- properties ---
    /// <summary>
    /// True once at least one scaled screen row of the table is inside the window and the component
    /// is visible.
    /// </summary>
    public bool TableVisible
    {
      get
      {
        return offset.Y < (Jewels.Game.SCREEN_H - 1) * game.SpriteScale.M22 &&
          Visible;
      }
    }
    /// <summary>
    /// No range check: a value outside the record indices makes Enter fail and highlights no row.
    /// </summary>
    public int Selection
    {
      get { return selection; }
      set
      {
        selection = value;
      }
    }
    /// <summary>
    /// True if accepting input, that is, typing name. When accepting input
    /// game is paused and nothing can be clicked on.
    /// </summary>
    public bool AcceptingInput
    {
      get { return acceptingInput; }
    }

    /// <summary>
    /// True if game is waiting for player to continue (after a game over)
    /// </summary>
    public bool WaitingForKeyPress
    {
      get { return waitingForKeypress; }
    }

    /// <summary>
    /// A value set here holds only until the next scrolling Update recomputes offset.Y.
    /// </summary>
    public float OffsetY
    {
      get { return offset.Y; }
      set { offset.Y = value; }
    }
    #endregion
  }
}
