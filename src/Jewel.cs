using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{	
	public class Jewel
	{		
		//Position of our jewel on the screen - measured from the
		//upper left corner of the board as jewel_coord * jewel_size
		private Vector2 position;

		//Our jewel type - never changes
		private JewelTypes type;

		//This jewel's parent board
		private Board parentBoard;

		//Jewel moving logic
		private bool moving;
		private int movedSlots;
		private bool reportedMove;
		private Direction movingDir;
		private float movingCounter;
		private Vector2 targetPosition;
		private Vector2 startPosition;
		private Vector2 moveDirVector;
		private float movingAccel;

		//After landing - should we play a sound?
		private string playSoundWhenDropped;

		//Jewel sparkle logic
		private float[] starRotation = new float[2]; //In rads
		private float[] starRotSpeed = new float[2];
		private Vector2 starPosition;
		private float starSize;
		private float starLife;
		private const float starMaxLife = 1.25f; //1.25 seconds
		private bool starVisible;

		//Jewel dead logic
		private bool isDying;
		private float deathCounter;
		private bool readyToGo;
				
		//Constructor
		public Jewel(Board parent)
		{
			//By default, no position and yellow
			position = Vector2.Zero ;
			type = JewelTypes.YELLOW;
			moving = false;
			movedSlots = 0;
			parentBoard = parent;
			reportedMove = false;
			deathCounter = 0.0f;
			isDying = false;
			readyToGo = false;
			starVisible = false;
		}
		
		//Constructor #2
		public Jewel(Board parent, int x, int y, JewelTypes type)
			: this(parent)
		{			
			// Positions are in board pixels, one slot per TileSize; slot (2,3) with a 64 tile sits
			// at (128,192).
			this.position.X = (x * parent.TileSize);
			this.position.Y = (y * parent.TileSize);
			this.type = type;
		}
		
		//Call this when jewel needs to move
		public void StartMoving(Direction dir, int howManySlots)
		{
			//Clear any move sound to play
			playSoundWhenDropped = "";

			//Add slots to be moved for this move
			movedSlots += howManySlots;			

			//Please don't move
			if (dir == Direction.NONE)
				return;

			//We're moving now
			moving = true;
			
			//Caters for slow-down if acceleration should occur
			movingAccel = 0.0f;

			//This the how far along the path we're at - you can use the gametime
			//to update it here, or you can override it completely in another real-time engine
			movingCounter = 0.0f;

			//Starting coords are the coords we start from; a move restarted before landing
			//keeps the coords it first set out from
			if (!reportedMove)
				startPosition = position;

			//Remember which way we're going
			movingDir = dir;

			//Et voila - work out our destination vector
			switch (dir)
			{
				case Direction.UP:
					// movedSlots holds the total slots, so a move restarted before landing covers
					// the summed distance from where it set out.
					moveDirVector = new Vector2(0.0f, -(parentBoard.TileSize * movedSlots));
					break;
				case Direction.DOWN:
					moveDirVector = new Vector2(0.0f, parentBoard.TileSize * movedSlots);
					break;
				case Direction.LEFT:
					moveDirVector = new Vector2(-(parentBoard.TileSize * movedSlots), 0.0f);
					break;
				case Direction.RIGHT:
					moveDirVector = new Vector2(parentBoard.TileSize * movedSlots, 0.0f);
					break;
			}			

			//The target goes in the direction of moveDirVector
			targetPosition = startPosition + moveDirVector;			

			//Increment board moving jewels counter - but only report once per move
			if (reportedMove == false)
			{
				// The board count rises once per move, however many times StartMoving is called
				// before landing, and falls once on arrival.
				parentBoard.CurrentlyMovingJewels++;
				reportedMove = true;
			}
		}

		//Call this when jewel needs to move a single slot
		public void StartMoving(Direction dir)
		{
			this.StartMoving(dir, 1);
		}

		//Goodbye jewel!
		public void Die()
		{
			if (isDying)
				return; //Cant kill a dead jewel

			//Al's dead baby. Al's dead.
			isDying = true;
			deathCounter = 0.0f;
			readyToGo = false;			
		}

		//Call this when jewels update
		public void Update(GameTime gametime)
		{
			if (readyToGo)
				return; //Jewel is dead - nobody cares anymore

			//This jewel is called to move...
			if (moving)
			{
				//Increment our slow-down-speed-up counter
				movingAccel += (float)gametime.ElapsedGameTime.TotalSeconds * 0.2f;
				// Speed grows each frame, so the move eases in; the counter is clamped by snapping
				// to the target once it reaches 1.
				movingCounter += movingAccel;

				//check to see if we're done...
				if (movingCounter >= 1.0f)
				{
					position = targetPosition; //We got where we wanted to be
					moving = false;
					
					//Don't count our slots anymore
					movedSlots = 0;
					// Clearing these lets the next move start its slot count and board report
					// again from zero.
					reportedMove = false;

					//Decrement our board counter
					if (parentBoard.CurrentlyMovingJewels > 0)
						parentBoard.CurrentlyMovingJewels--;

					//Play a sound - if we have to
					if (playSoundWhenDropped.Length > 0)
						parentBoard.ParentGame.PlaySound(playSoundWhenDropped);					
				}
				else
				{
					//do da vector stuffs to work out our position between 
					//the start and finish
					position = startPosition + (moveDirVector * movingCounter);
				}
			}

			//This jewel is dead - just update it's moving counter....
			//This process is the opposite to the game falling process
			//The jewels don't actually get removed, they simply explode
			//and then slowly disappear
			if (isDying)
			{
				// Death runs at 1.5 per second, so a jewel fades and shrinks over about two thirds
				// of a second and then stops updating and drawing.
				deathCounter += (float)gametime.ElapsedGameTime.TotalSeconds * 1.5f;

				//dead?
				if (deathCounter >= 1.0f)
				{
					deathCounter = 1.0f;
					readyToGo = true;
				}
			}

			//Jewel is sparkling - do something really clever
			if (starVisible == true)
			{
				//Increment star life
				starLife += (float)gametime.ElapsedGameTime.TotalSeconds;

				//When it gets to its max
				if (starLife >= starMaxLife)
					starLife = starMaxLife;

				//Rotation
				starRotation[0] += starRotSpeed[0] * (float)gametime.ElapsedGameTime.TotalSeconds;
				starRotation[1] += starRotSpeed[1] * (float)gametime.ElapsedGameTime.TotalSeconds;			
				
				//Increment star scale based off of life
				//Rises in the first half of the life, and falls in the rest
				if ((starLife / starMaxLife) < 0.5f)
					starSize += 3.0f * (float)gametime.ElapsedGameTime.TotalSeconds;					
				else
				{
					starSize -= 2.0f * (float)gametime.ElapsedGameTime.TotalSeconds;

					//Below 0 is not allowed
					if (starSize < 0.0f)
					{
						starSize = 0.0f;
						starVisible = false; //Done sparkling
					}
				}
			}
		}

		//Draw - this puts our actual tile in a specified location on the gameboard
		public void Draw(SpriteBatch spriteBatch, Color color, Texture2D texture, bool drawShadow)
		{
			if (readyToGo)
				return; //Dead as a dove

			//Cache our top-left offset
			Vector2 tl = parentBoard.TopLeft;
			int ts = parentBoard.TileSize;

			//Jewel position is relative to the top left of the board
			int x = (int)(tl.X + position.X);
			int y = (int)(tl.Y + position.Y);
			
			//This is the normal, undressed source rectangle
			Rectangle normalRect = new Rectangle(x, y, ts, ts);

			//Dieing - shrink by the death counter before drawing
			if (isDying)
			{
				//Fade out
				color = new Color(color.R, color.G, color.B, (byte)(255 - (int)(255 * deathCounter * deathCounter)));
				
				//Update rect
				int br = (int)(16.0f * deathCounter);
				// Shrinks by up to 16 pixels on each side while alpha drops with the square of the
				// counter, so the fade speeds up near the end.
				normalRect.X += br;
				normalRect.Y += br;
				
				//Go postal on width/height
				normalRect.Width -= (br * 2);
				normalRect.Height -= (br * 2);
			}

			// The shadow uses the unshrunk rect, so it stays full size while the jewel dies.
			if (drawShadow)
			{
				//Draw our shadow 4 pixels to the right and 5 pixels down...
				//Don't shrink the shadow when dieing
				spriteBatch.Draw(
					texture,
					new Rectangle(x + 4, y + 5, ts, ts),
					new Rectangle(((int)type) * 128, 0, 128, 128),
					new Color((byte)0, (byte)0, (byte)0, (byte)96));
			}
			
			//Draw our jewel
			spriteBatch.Draw(
				texture,
				normalRect,
				new Rectangle(((int)type) * 128, 0, 128, 128),
				color);

			//Jewel is sparkling - do something really clever
			if (starVisible == true)
			{
				//Draw the sparkle star pieces - they is part of the particle sheet
				spriteBatch.Draw(parentBoard.ParticleTexture,
					parentBoard.TopLeft + position + starPosition,
					new Rectangle(32, 0, 32, 32),
					Color.White,
					starRotation[1],
					new Vector2(16.0f, 16.0f),
					starSize, SpriteEffects.None, 1.0f);

				// Two star pieces share one centre but spin at separate speeds; both are scaled by
				// starSize from their 16,16 centre.
				spriteBatch.Draw(parentBoard.ParticleTexture,
					parentBoard.TopLeft + position + starPosition,
					new Rectangle(0, 0, 32, 32),
					Color.White,
					starRotation[0],
					new Vector2(16.0f, 16.0f),
					starSize, SpriteEffects.None, 1.0f);
			}
		}

		//Draw with shadow overload
		public void Draw(SpriteBatch spriteBatch, Color color, Texture2D texture)
		{
			this.Draw(spriteBatch, color, texture, true);
		}

		//Let this jewel perform something clever
		public void Sparkle(System.Random rand)
		{
			if (starVisible == true)
				return; //Hello, I'm already sparkling

			// A second Sparkle while one is showing is ignored, so a star always runs its full
			// life.
			starSize = 0.0f;
			starVisible = true; //Sparkle is on

			//Where is our sparkle?
			starPosition = new Vector2(32.0f, 32.0f) + new Vector2(rand.Next(-parentBoard.TileSize / 4, 0), rand.Next(-parentBoard.TileSize / 4, 0));

			starLife = 0.0f; //We're a new sparkle, taa daa...			
			starRotation[0] = starRotation[1] = 0.0f;
			// Speeds fall in -5 to 5 rad/s; same-sign pairs get one flipped so the stars turn
			// opposite ways, though a zero speed is left as is.
			starRotSpeed[0] = -5.0f + ((float)rand.NextDouble()) * 10.0f;
			starRotSpeed[1] = -5.0f + ((float)rand.NextDouble()) * 10.0f;

			//Make sure sparkle stars are doing diff things..
			if (starRotSpeed[0] > 0.0f && starRotSpeed[1] > 0.0f)
				starRotSpeed[1] = -starRotSpeed[1];
			else if (starRotSpeed[0] < 0.0f && starRotSpeed[1] < 0.0)
				starRotSpeed[1] = -starRotSpeed[1];
		}

		//Get a random type
		public static JewelTypes GetRandomJewel(System.Random rand)
		{
			// The upper bound is exclusive, so this yields types 0 to 6.
			return (JewelTypes)rand.Next(0, 7);
		}

		//Get moving status
		public bool Moving
		{
			get { return moving; }
		}

		//Accessors
		public JewelTypes Type
		{
			get { return type; }
			set { type = value; }
		}

		public Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}

		public bool ReadyToGo
		{
			get { return readyToGo; }
		}

		public string PlaySoundWhenDropped
		{
			get { return playSoundWhenDropped; }
			set { playSoundWhenDropped = value; }
		}
	}
}
