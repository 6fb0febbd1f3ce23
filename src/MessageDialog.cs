using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Jewels
{
	public class MessageDialog : DrawableGameComponent
	{
		//Delegates
		public delegate void DialogClosedEvent(string buttonText, int buttonIndex);
		
		//Constants
		private const int buttonHeight = 60;

		private Game parentGame;
		private string message;
		private List<string> buttons;
		private int selectedButton;
		private int totalButtonWidth;
		private List<int> buttonWidths;
		private int buttonSpacing;
		private DialogClosedEvent closeEvent;
		private DialogType type;		
		private Rectangle dialogRect;
		private SpriteBatch spriteBatch;
		private Matrix scaleMat;
		private bool mouseLeftDown;

		//Types of dialog boxes
		public enum DialogType
		{
			GENERIC,
			SELECT_PLAYMODE,
			CONFIRM_EXIT,
			CONFIRM_RESOLUTION
		}

		//Accessors 
		public DialogClosedEvent CloseEvent 
		{
			get { return closeEvent; }
			set { closeEvent = value; }
		}

		public DialogType Type
		{
			get { return type; }
			set { type = value; }
		}

		public Rectangle DialogRect
		{
			get { return dialogRect; }
			set { dialogRect = value; }
		}
		
		//Constructor
		public MessageDialog(Game game) : base(game) 
		{
			parentGame = game;
			message = "";

			//Initialize buttons		
			buttons = new List<string>();
			buttonWidths = new List<int>();
			totalButtonWidth = 0;			

             
			//No event
			closeEvent = null;

			//Let's give our dialog some default values
			dialogRect = new Rectangle(100, 100, 100, 100);		
		}

		//Methods
		public void Show(string message, bool centerToScreen)
		{
			this.message = message;
			
			//Store stuff from our parent game
			spriteBatch = parentGame.GameSpriteBatch;
			scaleMat = parentGame.SpriteScale;
             
			//Show/enable dialog
			this.Visible = true;
			this.Enabled = true;

			//Reset internal variables
			mouseLeftDown = false;

			//Measure the message
			Vector2 msgSize = parentGame.NormalFont.MeasureString(message);		

			//Resize based on messages size
			//Only change width of dialog if button total width is wider then the message
			int newWidth = Math.Max((int)msgSize.X, totalButtonWidth) + 40;
			// The dialog only ever grows here; a rect already wider than message or buttons keeps
			// its width across Show calls.
			if (dialogRect.Width < newWidth)
				dialogRect.Width = newWidth;			

			//Only change height if message is taller than message area
			if (dialogRect.Height - (buttonHeight + 20) - 30 < msgSize.Y)
				dialogRect.Height = (int)(msgSize.Y + buttonHeight + 30 + 20);

			//Center on screen	
			if (centerToScreen)
			{
				// Centres in a fixed 800x550 virtual space, matching the scaled sprite batch
				// rather than the real window size.
				dialogRect.X = (Jewels.Game.SCREEN_W / 2) - (dialogRect.Width / 2);
				dialogRect.Y = (Jewels.Game.SCREEN_H / 2) - (dialogRect.Height / 2);
			}
		}

		public void Hide()
		{
			//Hide dialog
			this.Visible = false;
			this.Enabled = false;
		}

		/// <summary>
		/// Replaces all buttons; an empty array leaves a dialog with no buttons and a zero total
		/// width.
		/// </summary>
		public void SetButtons(string[] buttonTitles)
		{
			//Clear our previous buttons
			buttons.Clear();

			//Setup our buttons
			foreach (string str in buttonTitles)
				buttons.Add(str);

			// Widths depend on the font, so buttons must be set after NormalFont is loaded and
			// before Show sizes the dialog.
			UpdateButtons(10);
		}

		private void UpdateButtons(int spacing)
		{
			//Recalculate widths
			totalButtonWidth = 0;
			buttonSpacing = spacing;
			buttonWidths.Clear();
			foreach (string str in buttons)
			{
				//Measure each message
				Vector2 msgSize = parentGame.NormalFont.MeasureString(str);

				//Add padding to button width
				int fullW = (int)msgSize.X + 30; 

				//No button should be too narrow
				if (fullW < 80)
					fullW = 80;

				//Add to width and store button width
				buttonWidths.Add(fullW);
				// Spacing is added after every button, including the last, so the row is centred
				// as if one extra gap trails it; with two 80-wide buttons at spacing 10 the total
				// is 180.
				totalButtonWidth += fullW + spacing;
			}
		}
		
		//Update
		public override void  Update(GameTime gameTime)
		{             
			//Get the real mouse position in our sprite batch coordinates,
			//because the window can be stretched to any size
			  
			float xx, yy, butY, butX;

			MouseState ms = Mouse.GetState();
			// Mouse coordinates are mapped back through the sprite scale matrix so hit tests run
			// in the same virtual space as drawing; this assumes scaleMat holds only scale and
			// translation.
			xx = (ms.X - scaleMat.Translation.X) / scaleMat.M11;


			yy = (ms.Y - scaleMat.Translation.Y) / scaleMat.M22;
				

			//Unselect all buttons
			selectedButton = -1;
			
			//Get upper-left coordinate of the buttons
			butY = dialogRect.Y + dialogRect.Height - (buttonHeight + 20);
			// Button X layout must match Draw exactly, or the highlighted button and the clicked
			// one would differ.
			butX = dialogRect.X + ((dialogRect.Width / 2) - (totalButtonWidth / 2));

			//Mouse events
			//Loop through each button
			for (int i = 0; i < buttons.Count; i++)
			{				
				//Check for x/y to see if mouse is over button
				if (xx >= butX && xx < butX + buttonWidths[i] && yy >= butY && yy <= butY + buttonHeight)
				{
					selectedButton = i;
				}
				butX += buttonWidths[i] + buttonSpacing;
			}

			//If the mouse left button was held down earlier, check
			//for mouse left button up event
			if (mouseLeftDown)
			{
				// A click fires on release, not press, so the press must have been seen in an
				// earlier Update; releasing over a button fires the close event with its text and
				// index.
				ms = Mouse.GetState();

				//Mouse released
				if (ms.LeftButton == ButtonState.Released)
				{
					//Test if mouse is still over eligible area...
					if (selectedButton != -1)
					{
						//Send off event
						if (closeEvent != null)
						{
							//Pass on event to whoever wants it...
							closeEvent(buttons[selectedButton], selectedButton);
							mouseLeftDown = false;
							
							//Cue up a little menu select
							parentGame.PlaySound("menuselect");
						}
					}
					else //Mouse released outside usable area
					{
						// Releasing off every button cancels the pending click so a later hover
						// cannot fire it.
						mouseLeftDown = false;
						return;
					}
				}
			}

			//Check for mouse left button click event
			if (Mouse.GetState().LeftButton == ButtonState.Pressed)			
				mouseLeftDown = true;			
		}

		//Draw
		public override void  Draw(GameTime gameTime)
		{
			//Cache our X/Y
			Vector2 textLoc = new Vector2(dialogRect.X, dialogRect.Y);

			//Store the scale
			scaleMat = parentGame.SpriteScale;

			//Once again we draw over the whole screen, so we do
			//not need to use an alternate sprite batch			
			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, scaleMat);
			
			//Draw the dialog box
			parentGame.DrawRoundedBox(dialogRect, parentGame.BorderColor);
				
			//Draw our message
			parentGame.DrawOutlinedText(spriteBatch, 
				parentGame.NormalFont, message, 
				textLoc + new Vector2(20, 20), 
				Color.White, Color.Black, 2);
		  
			//Draw buttons
			if (buttons.Count > 0)
			{
				//Cache our X/Y
				float butY = dialogRect.Y + dialogRect.Height - (buttonHeight + (20));
				// Uses the same centring formula as Update so drawn and hit-tested buttons line
				// up.
				float butX = textLoc.X + ((dialogRect.Width / 2) - (totalButtonWidth / 2));
				
				//Loop through each button
				for (int i = 0; i < buttons.Count; i++)
				{
					//BTW. We use the same sprite batch as we do across the whole screen				

					string str = buttons[i];
					
					//Measure message size
					Vector2 msgSize = parentGame.NormalFont.MeasureString(str);
					
					//Setup rect
					Rectangle butRect = new Rectangle();			
					butRect.X = (int)butX;
					butRect.Y = (int)butY;
					butRect.Width = buttonWidths[i];
					butRect.Height = buttonHeight;
					
					//Draw a box around the button
					if (selectedButton != i)					
						parentGame.DrawRoundedBox(butRect, 
							new Color(parentGame.BorderColor.R, parentGame.BorderColor.G, parentGame.BorderColor.B, (byte)128));					
					else
						parentGame.DrawRoundedBoxHilight(butRect, Color.White);

					//Pick the text color
					Color textCol;					
					// The hovered button is drawn in white; the rest take the border colour.
					if (selectedButton == i)					
						textCol = Color.White;					
					else				
						textCol = parentGame.BorderColor;

					//Draw text
					parentGame.DrawOutlinedText(spriteBatch, 
						parentGame.NormalFont, 
						str, 
						new Vector2(
							butRect.X + (butRect.Width / 2) - (msgSize.X / 2), 
							butRect.Y + (butRect.Height / 2) - (msgSize.Y * 0.4f)), 
						textCol, Color.Black, 1);

					//Move to next button position
					butX += butRect.Width + buttonSpacing;	
				}	
			}

			//We done here
			spriteBatch.End();
		}
	}
}
