using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Jewels
{
    public class Board
    {
        /// <summary>
        ///  Used to define the possible states of the board during the game.
        /// </summary>
        public enum BoardState
        {
            INTERACTIVE,
            FALLING_JEWELS,
            SWAPPING_JEWELS
        }

        /// <summary>
        ///  Used to store information about which tiles are about to be swapped
        /// </summary>
        struct SwapInfo
        {
            public int jewelAx;
            public int jewelAy;
            public int jewelBx;
            public int jewelBy;

            public bool isActive;
            public bool twoClickMode;

            public void Init( )
            {
                jewelAx = jewelAy = -1;
                jewelBx = jewelBy = -1;

                isActive = false;
                twoClickMode = false;
            }

            public bool IsSameCoord( )
            {
                return ( jewelAx == jewelBx && jewelAy == jewelBy );
            }
        }

        // Dimensions of the board.  It's basically a square.
        public const int BOARD_SIZE = 8;

        // State of the board, see BoardState above for possible values.
        protected BoardState boardState = BoardState.INTERACTIVE;

        // True if gameplay can occur on the board (well, you know, you should check isActive during gameplay!).
        protected bool isActive = false;

        // True if the player can swap on the board.
        protected bool canSwap = false;

        // Reference to the main game object.
        protected Game parentGame = null;

        // In pixel coordinates, the top-left corner of the game board.  This will let us render
        // the board anywhere on the screen, not just in the top-left corner.
        protected Vector2 topLeft = Vector2.Zero;

        // Size of a single tile, there are 8x8 tiles on the board.
        protected int tileSize = 64;

        // This stores the information about a swap in progress.  Passed around amongst the various
        // parts of Board.
        private SwapInfo swappingInfo = new SwapInfo( );

        // If true, the player swapped jewels so we need to take a look at the board for
        // straight lines.  False otherwise.
        private bool validateSwap = false;

        // Texture that is drawn for the board (ie, the background).
        protected Texture2D boardTexture = null;

        // Texture that contains the shiny, new jewels!  Used to draw the board on the screen.
        protected Texture2D jewelSet = null;

        // Shiny, new jewels that are highlighted (meaning the mouse is hovering over it).
        protected Texture2D jewelSetHilight = null;

        // Shiny, new jewels that are dying (meaning they've been removed from the board).
        protected Texture2D jewelSetDeath = null;

        // Slightly red overlay for a selected jewel.
        protected Texture2D selectionTexture = null;

        // Just the colored bar at the bottom of the board (when applicable).
        protected Texture2D bonusBarTexture = null;

        // Particle system texture.  This of course gets used by the Board as well.
        protected Texture2D particleTexture = null;        

        // This will convert any transformations from the resolution of the content and the resolution
        // we're actually running the game in.
        protected Matrix spriteScale;

        // 8x8 2D "map" of the jewels - no data about what jewels are currently removed, falling, or
        // being swapped will be found here.  This is used to keep track of what jewels are where
        // so the player can select them.
        //
        // NOTE: Jewels _have_ to be backrefed to this map when they have stopped moving.  Otherwise
        //       things will not work very well!
        protected Jewel[,] jewelMap = null;

        protected int mouseTileX = -1;
        protected int mouseTileY = -1;

        // Pointer to the jewel we're hilighting (ie, the mouse is hovering over it).
        protected Jewel hilightedJewel = null;

        // Used to pulse the hilight of the hovered jewel.
        private float hilightAlpha = 0.0f;

        // Number of jewels currently moving.  If 0, then no jewels are moving and we can take
        // actions on the board.
        protected int currentlyMovingJewels = 0;
        
        // Random number generator.
        //
        // Use this any time you need a random number, or you may get the same sequence of numbers
        // over and over :)
        private Random rand = null;

        // List of dying jewels and their state.
        private List<Jewel> jewelRemains;

        // Removed jewels don't get removed arbitrarily - they need a slight delay between them
        // so we can get some falling jewels as well as just showing the player that they removed
        // jewels and some score!
        private float delayDrop = 0.0f;

        // Used to time the swap animations.
        float swapAlpha = 0.0f;

        // If true, the board needs to "drop" the jewels in a slight delay - AFTER we're done swapping
        // jewels, which takes priority.
        private bool needToDropJewels = false;

        // List of jewels to hint on if the player has to wait a while to swap.
        List<Jewel> hintJewels = null;

        // Time the player has to wait for a hint.
        float hintTimer = 0.0f;

        // How long the player can go without a swap before the game gives him a hint.
        float hintDelay = 0.0f;


        // How many points to score - each level provides bonus increases in a triplet as well.
        private int baseScore = 10;

        // Used threshold to calculate how many points to give player when they remove a triplet.
        // Higher levels means more points.
        private int bonusLevel = 1;

        // How many jewels the player has removed - used to determine if the next level should
        // start or not.
        private int removedJewels = 0;

        // This is kind of a hack, but we want the number to tumble into the higher number, rather
        // than just instantly be set to it.  ("drive up score")  This keeps track of a ticker so we can
        // count up nicely with no hassles of having a timer call.
        float removedJewelsCounter = 0.0f;

        // Once a player hits this number, we change the level.
        private int nextLevelLimit = 80;

        // This is used to get the level itself.
        private int totalRemovedJewels = 0;

        // If true, then the player is on the next level.
        private bool aboutToChangeLevel = false;

        // Used to make the scoreboard "flash" if they're entering the next level.
        private float bloomFlash = 0.0f;


        // This how many moves the player has at the moment.
        private int movesLeft = 0;

        // Longest chain of triples for this game.
        private int longestChain = 0;

        // The screen flashes when the player gets a bonus (multiple jewels at once) jewel.
        private float bonusFlashAlpha = 0.0f;

        // Max time the player can have left: 60 seconds.
        const float maxTimeLeft = 60.0f;
        
        // 1.85 seconds per jewel, which is 1.75 seconds of time reduction.
        const float timePerJewel = 1.85f;

        // Time the player has left in timed mode.
        float timeLeft = 0.0f;

        // How fast does time go down?  Based on level.
        private float timeReductionSpeed = 1.0f;

        // a "counter" to make the time left decrease over time.
        float timeLeftCounter = 0.0f;

        // Shows "No moves!" message to the player.
        float noMovesAlpha = 0.0f;

        // When true, the board is adding more jewels to tbe board!
        private bool populatingJewels = false;

        // This is a cursor of sorts of deciding which spaces on the board can be used
        // to populate jewels during a board reset (when the player, for example, has no available moves).
        // Recalling making a cursor just like this back in the 1980s.
        int populateJewelsCursorX = 0;
        int populateJewelsCursorY = 0;
        int populateJewelsCursorDir = 1;

        // This is used to stagger the dropping of jewels when we populate with new ones.
        float delayPerJewel = 0;

        // Keeps track of the left mouse button.
        bool mouseLeftDown = false;

        // If true, check for cascades.
        bool needToCheckCascades = false;

        // How many triplets the player has, for awarding extra points.
        int totalTriplets = 0;
       
        public Board(Game game, Random rand)
        {
            parentGame = game;

            topLeft = Vector2.Zero;
            tileSize = 64;

            boardTexture = null;
            jewelSet = null;
            jewelSetHilight = null;
            jewelSetDeath = null;            
            hilightedJewel = null;
            selectionTexture = null;
            bonusBarTexture = null;

            hilightAlpha = 0;
            this.rand = rand;

            mouseTileX = mouseTileY = -1;
            jewelMap = new Jewel[BOARD_SIZE, BOARD_SIZE];
        }

        public Board(Game game, Random rand, Vector2 topLeft)
            : this( game, rand )
        {
            this.topLeft = topLeft;
        }

        public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // Load gfx assets
            boardTexture = content.Load<Texture2D>( "board" );
            // The board texture covers 8 tiles, so its width sets the tile size used for layout
            // and mouse picking.
            tileSize = boardTexture.Width / BOARD_SIZE;

            jewelSet = content.Load<Texture2D>( "jewels" );
            jewelSetHilight = content.Load<Texture2D>( "jewels_hilight" );
            jewelSetDeath = content.Load<Texture2D>( "jewels_flash" );
            selectionTexture = content.Load<Texture2D>( "selection" );
            bonusBarTexture = content.Load<Texture2D>( "bonusbar" );
            particleTexture = content.Load<Texture2D>( "particles" );

            // Fix some textures: They appear distorted if they aren't black backgrounds.
            Game.FixTransparentColor( jewelSet, Color.Black );
            Game.FixTransparentColor( jewelSetHilight, Color.Black );
            Game.FixTransparentColor( jewelSetDeath, Color.Black );
            Game.FixTransparentColor( selectionTexture, Color.Black );
            Game.FixTransparentColor( bonusBarTexture, Color.Black );
        }

        private void ResetJewels( )
        {
            // Nulluate all the jewels, just to be safe.
            for ( int y = 0; y < BOARD_SIZE; ++y )
            {
                for ( int x = 0; x < BOARD_SIZE; ++x )
                {
                    jewelMap[ x, y ] = null;
                }
            }

            // Go through every column and every row.
            for ( int y = 0; y < BOARD_SIZE; ++y )
            {
                for ( int x = 0; x < BOARD_SIZE; ++x )
                {
                    // Create a random jewel at this location.
                    JewelTypes type = Jewel.GetRandomJewel( rand );
                    jewelMap[ x, y ] = new Jewel( this, x, y, type );

                    // Keep on trying to create random jewels until we 
                    // don't have any triples on the player's board.
                    while ( CountTriplets( ) != 0 )
                    {
                        type = Jewel.GetRandomJewel( rand );
                        jewelMap[ x, y ].Type = type;
                    }
                }
            }
        }

        public void Reset( )
        {
            // Nothing should be selected, and we have no jewels moving around.
            hilightedJewel = null;
            currentlyMovingJewels = 0;

            // Setup anything on the board that could have JUST BEEN manipulated by the player.
            boardState = BoardState.INTERACTIVE;
            needToDropJewels = false;
            isActive = true;            
            canSwap = true;
            bonusFlashAlpha = 0;
            noMovesAlpha = 0;

            // Setup the jewel removal pieces.
            jewelRemains = new List<Jewel>( 16 );
            hintJewels = new List<Jewel>( 16 );
            hintTimer = 0;
            // hintDelay comes from configuration in seconds. It is compared against hintTimer,
            // which counts seconds in Update.
            hintDelay = parentGame.ConfigManager.GetIntValue( "hintDelay" );

            // Nulluate and reset the jewels.
            do
            {
                // A random board with no triples can still have no legal moves. It is rebuilt
                // until at least one move exists, because a dead start would end the game at once.
                ResetJewels();

                // If the user has no moves on the map, reset them again!
                movesLeft = HowManyMovesLeft();

            } while(movesLeft == 0);
           

            // Reset some of the score variables.
            parentGame.TotalScore = 0;
            baseScore = 10;
            bonusLevel = 1;

            // Bonus moves / time to timebonus for the next level.
            removedJewels = 0;
            removedJewelsCounter = 0;
            totalRemovedJewels = 0;
            nextLevelLimit = 80;
            aboutToChangeLevel = false;
            bloomFlash = 1;
            longestChain = 0;

            // Time left: Ignored in playmode 0, crucial in other playmodes.
            timeLeft = 30.0f;
            timeReductionSpeed = 1.0f;
            timeLeftCounter = 0;

            // Not adding more jewels.
            populatingJewels = false;

            // Start off the bloom.
            parentGame.Bloom.Settings.BloomIntensity = bloomFlash;
            parentGame.Bloom.Settings.BaseSaturation = 1.0f;
            parentGame.Bloom.Settings.BloomSaturation = 1.0f;
        }

        private void PopulateWithNewJewels( )
        {
            // Stop all interactivity - the player should be pretty stupefied right about now ;)
            hilightedJewel = null;
            currentlyMovingJewels = 0;
            boardState = BoardState.INTERACTIVE;
            needToDropJewels = false;
            canSwap = true;

            // We need to remove all the current jewels on the board
            for ( int y = 0; y < BOARD_SIZE; ++y )
            {
                for ( int x = 0; x < BOARD_SIZE; ++x )
                {
                    if ( IsJewelAt( x, y ) )
                    {
                        Jewel j = jewelMap[ x, y ];
                        jewelMap[ x, y ] = null;
                        // Old jewels go to jewelRemains so their death animation still plays while
                        // the new set falls in.
                        j.Die( );
                        
                        jewelRemains.Add( j );
                    }
                }
            }

            // Create new jewels
            do
            {
                ResetJewels();

                // If the user has no moves on the map, reset them again!
                movesLeft = HowManyMovesLeft();

            } while ( movesLeft == 0 );

            // Move the jewels off the screen, but in sequence
            for ( int y = 0; y < BOARD_SIZE; ++y )
            {
                for ( int x = 0; x < BOARD_SIZE; ++x )
                {
                    Jewel j = jewelMap[ x, y ];
                    // Row y is lifted by y+1 tiles, so every jewel sits at least one tile above
                    // the board. Later each one falls back by that same number of rows.
                    j.Position = new Vector2( j.Position.X , j.Position.Y - (y+1) * tileSize);
                }
            }

            // Needed to start the cursor to control the new jewels.
            populateJewelsCursorX = 0;
            // The refill cursor starts in the bottom row, so the lowest jewels drop first and the
            // upper rows come in over them.
            populateJewelsCursorY = 7;
            populateJewelsCursorDir = 1;

            // This will help stack the new jewels one-by-one on the board.
            delayPerJewel = 0.5f;

            bonusFlashAlpha = 1.0f;
            noMovesAlpha = 1.0f;

            // Start the whole loop-de-loop
            populatingJewels = true;
            currentlyMovingJewels = 0;

            // Make an interesting sound.
            parentGame.PlaySound( "nextlevel" );
        }

        public void Update(GameTime gameTime)
        {
            // Rotate the hilight the selected jewel.  Makes a nice pulse.
            hilightAlpha += (float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f;

            // Decay the bloom in the scoreboard.
            if ( bloomFlash > 1 )
            {
                bloomFlash -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.25f;

                if ( bloomFlash < 1 )
                {
                    bloomFlash = 1;
                }

                parentGame.Bloom.Settings.BloomIntensity = bloomFlash;
            }

            // Decay the screen

            if ( bonusFlashAlpha > 0 )
            {
                bonusFlashAlpha -= (float)gameTime.ElapsedGameTime.TotalSeconds * 1.25f;
            }

            if ( noMovesAlpha > 0 )
            {
                noMovesAlpha -= (float)gameTime.ElapsedGameTime.TotalSeconds * 0.25f;
            }

            // Count up to the next level.  (To make sure its "filling up", in other words)
            if ( removedJewelsCounter < removedJewels && parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_NORMAL )
            {
                removedJewelsCounter += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 100.0f);

                if ( removedJewelsCounter > removedJewels )
                {
                    removedJewelsCounter = removedJewels;
                }
            }

            // Update all the falling jewels, because they need to ignore some things :)
            UpdateJewelRemains( gameTime );

            // None of the rest of the code should be run if we're not active...
            if ( !isActive ) return;

            // Add new jewels? Only if we're not in the middle of a long update already!
            if ( populatingJewels )
            {
                delayPerJewel -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if ( delayPerJewel <= 0.0f )
                {
                    // The gap between drops grows with the row. Example: row 7 waits 0.02 + 0.0525
                    // = 0.0725 s, row 0 waits 0.02 s.
                    delayPerJewel = 0.02f + ( 0.0075f * populateJewelsCursorY );

                    // Move a jewel down from the top row
                    Jewel j = jewelMap[ populateJewelsCursorX, populateJewelsCursorY ];

                    if ( j != null )
                    {
                        j.StartMoving( Direction.DOWN, populateJewelsCursorY + 1 );

                        // Make a really pretty noise :)
                        if ( ( populateJewelsCursorX + populateJewelsCursorY ) % 2 == 0 )
                        {
                            if ( rand.Next( 100 ) < 50 )
                            {
                                j.PlaySoundWhenDropped = "drop1";
                            }
                            else
                            {
                                j.PlaySoundWhenDropped = "drop2";
                            }
                        }

                        if( rand.Next(100) < 20 )
                        {
                            j.Sparkle( rand );
                        }
                    }

                    // Decide the next jewel to "go" and increment the cursor!
                    populateJewelsCursorX += populateJewelsCursorDir;

                    // Decide how to "advance" the cursor :)
                    if ( populateJewelsCursorX == BOARD_SIZE )
                    {
                        populateJewelsCursorX = BOARD_SIZE - 1;
                        populateJewelsCursorDir = -1;

                        populateJewelsCursorY--;
                    }
                    else if ( populateJewelsCursorX < 0 )
                    {
                        populateJewelsCursorX = 0;
                        populateJewelsCursorDir = 1;

                        populateJewelsCursorY--;
                    }

                    // Kind of a hack.  Go through the error checking loop below
                    // so players can't swap while this is happening.
                    if ( populateJewelsCursorY < 0 )
                    {
                        populatingJewels = false;
                        swappingInfo.isActive = false;
                        validateSwap = false;
                    }
                }
            }

            // If we're in the timed mode, reduce the time.
            if ( parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_TIMED && !populatingJewels )
            {
                timeLeft -= (timeReductionSpeed  * (float)gameTime.ElapsedGameTime.TotalSeconds);

                // Game over?!!?
                if ( timeLeft <= 0 )
                {
                    parentGame.GameOver( );
                    movesLeft = 0;
                    isActive = false;

                    return;
                }

                // Reduce the bar carefully.
                timeLeftCounter += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 75.0f);

                if ( timeLeftCounter > timeLeft )
                {
                    timeLeftCounter = timeLeft;
                }
            }
            

            // Don't do the rest of this method until we need to drop jewels!
            if ( delayDrop > 0 )
            {
                delayDrop -= (float)gameTime.ElapsedGameTime.TotalSeconds;                
                return;
            }

            // Update the jewels in "map" format - update all the ones that are moving...
            // I know this looks weird but it's so we don't have to allocate extra space to update
            // jewels wherever they are.
            foreach ( var jewel in jewelMap )
            {
                if ( jewel == null ) continue;
                jewel.Update( gameTime );
            }

            // Don't do the rest if we're using the Jewel Factory...!
            if ( populatingJewels )
            {
                return;
            }
            
            // If any jewels are moving we can't accept user input.
            if ( currentlyMovingJewels > 0 )
            {
                boardState = BoardState.FALLING_JEWELS;
            }
            else
            {
                //
                // If jewels have stopped moving, check to see if three  
                // jewels are lined up, which would mean continuing to remove those.
                //
                if ( needToCheckCascades )
                {
                    CheckForCascades( );

                    needToCheckCascades = false;
                }

                if ( validateSwap )
                {
                    // The swap has already been applied to the map. With no triple, swapping the
                    // same two cells back undoes it.
                    int triples = CountTriplets( );

                    // Not logical - reverse swap.
                    if ( triples == 0 )
                    {
                        SwapJewels( swappingInfo );
                        parentGame.PlaySound( "illegal_move" );
                    }
                    else
                    {
                        RemoveTriplets( );
                    }

                    validateSwap = false;
                }

                // If we're in the middle of a swap, then don't accept mouse input...
                if ( swappingInfo.isActive )
                {
                    boardState = BoardState.SWAPPING_JEWELS;
                }
                else
                {
                    boardState = BoardState.INTERACTIVE;
                }
            }

            // ...unless the player is about to leave the board - in that case, lock up the board!
            if ( aboutToChangeLevel )
            {
                ChangeLevel( );
                return;
            }

            // Only accept mouse input if INTERACTIVE or SWAPPING_JEWELS states...
            if ( boardState != BoardState.INTERACTIVE && boardState != BoardState.SWAPPING_JEWELS )
                return;

            // If we're idle, then the user might be able to get a hint.
            // (Obviously, if we're not INTERACTIVE, then drop out of this)
            if ( boardState == BoardState.INTERACTIVE )
            {
                hintTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if ( hintTimer >= hintDelay )
                {
                    ShowRandomHint( );
                }
            }

            // Check the mouse-- are we hovering over a jewel?  Set mouseTile to a valid tile if we are...
            MouseState mouseState = Mouse.GetState( );
            int posX = mouseState.X, posY = mouseState.Y;

            // If we're on the client window, do the check!
            if ( posX > 0 && posX < parentGame.ViewportWidth
                 && posY > 0 && posY < parentGame.ViewportHeight )
            {
                float mouseBoardPosX, mouseBoardPosY;

                // This maps the mouse from window pixels into board pixels by undoing the scale
                // and offset of spriteScale, then taking off topLeft. The board is drawn with the
                // same matrix.
                mouseBoardPosX = ( posX - spriteScale.Translation.X ) / spriteScale.M11 - topLeft.X;
                mouseBoardPosY = ( posY - spriteScale.Translation.Y ) / spriteScale.M22 - topLeft.Y;

                if ( ( mouseBoardPosX >= 0 && mouseBoardPosX < tileSize * Board.BOARD_SIZE ) &&
                     ( mouseBoardPosY >= 0 && mouseBoardPosY < tileSize * Board.BOARD_SIZE ) )
                {
                    mouseTileX = (int)( mouseBoardPosX / tileSize );
                    mouseTileY = (int)( mouseBoardPosY / tileSize );

                    if ( mouseTileX >= 0 && mouseTileX < Board.BOARD_SIZE &&
                         mouseTileY >= 0 && mouseTileY < Board.BOARD_SIZE )
                    {
                        hilightedJewel = jewelMap[ mouseTileX, mouseTileY ];
                    }
                }
                else
                {
                    hilightedJewel = null;
                    mouseTileX = mouseTileY = -1;
                }
            }

            // Update the swap timer, which will decide how to display a selection
            // that the user can and cannot make.
            swapAlpha += (float)gameTime.ElapsedGameTime.TotalSeconds * 20f;

            // If the player is in 2-click mode, the second jewel select should be where
            // the mouse cursor is currently on.
            if ( swappingInfo.twoClickMode && swappingInfo.isActive )
            {
                swappingInfo.jewelBx = mouseTileX;
                swappingInfo.jewelBy = mouseTileY;
            }

            // Check to see if the user has the left mouse button pressed.
            if ( canSwap && mouseTileX > -1 && mouseState.LeftButton == ButtonState.Pressed )
            {
                // This means we aren't already involved with a swap...
                if ( boardState != BoardState.SWAPPING_JEWELS && !mouseLeftDown )
                {
                    swappingInfo.Init( );

                    // First jewel hasn't been picked yet.
                    swappingInfo.isActive = true;
                    swappingInfo.jewelAx = mouseTileX;
                    swappingInfo.jewelAy = mouseTileY;

                    // No longer INTERACTIVE
                    boardState = BoardState.SWAPPING_JEWELS;

                    // Reset swap timer
                    swapAlpha = 0.0f;

                    mouseLeftDown = true;
                }
                // If here, then we're already in the middle of swapping jewels, or the button is still held.
                else
                {
                    // If we have an existing jewel to swap, then this will
                    // establish a swap.  If the user has 2click mode enabled, then
                    // judge that by checking if the user has clicked on the second of the 2 jewels
                    // again to deselect.
                    swappingInfo.jewelBx = mouseTileX;
                    swappingInfo.jewelBy = mouseTileY;

                    // Deselect jewels if the player clicks on the same set.  This only is possible 
                    // in 2click mode.
                    if ( swappingInfo.twoClickMode )
                    {
                        // In two-click mode, a second click on an illegal neighbour, or on the
                        // same jewel, cancels the selection.
                        if ( IsLegalSwap( ) )
                        {
                            swappingInfo.isActive = false;
                            swappingInfo.twoClickMode = false;

                            SwapJewels( swappingInfo );

                            validateSwap = true;
                            mouseLeftDown = true;
                        }
                        else
                        {
                            swappingInfo.isActive = false;
                            swappingInfo.twoClickMode = false;
                            boardState = BoardState.INTERACTIVE;

                            mouseLeftDown = true;
                        }
                    }
                    else
                    {                        
                        // Make sure the player isn't making a swap that goes off the board!
                        int diffx = swappingInfo.jewelAx - swappingInfo.jewelBx;
                        int diffy = swappingInfo.jewelAy - swappingInfo.jewelBy;

                        // While dragging, moving more than one tile away cancels the swap even
                        // before the button is let go.
                        if ( Math.Abs( diffx ) > 1 || Math.Abs( diffy ) > 1 )
                        {
                            swappingInfo.isActive = false;
                            boardState = BoardState.INTERACTIVE;
                        }
                    }
                }
            }

            // See if the mouse button is up - we're not doing something on the board, so we don't need
            // to worry about edge cases.
            if ( canSwap && mouseState.LeftButton == ButtonState.Released )
            {
                mouseLeftDown = false;

                // If we're doing nothing, drop out.

                if ( boardState == BoardState.SWAPPING_JEWELS )
                {
                    // If we're 2click mode, the user picked the same jewel that was already selected.
                    if ( mouseTileX == swappingInfo.jewelAx && mouseTileY == swappingInfo.jewelAy )
                    {
                        swappingInfo.twoClickMode = true;
                    }
                    // If we're *NOT* in 2click mode and not a legal swap, we clearly weren't trying for 2click.
                    // but 1-click.  Cancel the swap.
                    // also drop out if we're already in twoclick mode...
                    else if ( !IsLegalSwap( ) && !(swappingInfo.twoClickMode) )
                    {
                        swappingInfo.isActive = false;
                        boardState = BoardState.INTERACTIVE;
                    }
                    else if ( !(swappingInfo.twoClickMode) ) // must be a legal swap!
                    {
                        swappingInfo.isActive = false;

                        SwapJewels( swappingInfo );
                        validateSwap = true;
                    }
                }
            }

            if ( needToDropJewels && delayDrop <= 0 )
            {
                needToDropJewels = false;
                CheckForFallingJewels( );
            }

            // Don't hilight anything while jewels are moving.
            if ( currentlyMovingJewels > 0 )
            {
                hilightedJewel = null;
            }

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draw the board.  Only supports non-animated board textures for the time being...
            spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale );
                spriteBatch.Draw( boardTexture, new Rectangle( (int)topLeft.X, (int)topLeft.Y, tileSize * BOARD_SIZE, tileSize * BOARD_SIZE ), new Color( 255, 255, 255, 32 ) );
            spriteBatch.End( );                                                

            // Draw work area - we don't want to do this in the case the player's finished the game in mode 0,
            // or the player has no available moves.
            bool showRegularGame = ( isActive && parentGame.IsActive ) ||
                                    parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_NORMAL ||
                                    movesLeft == 0;

            if ( showRegularGame )
            {
                spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale );

                if ( boardState == BoardState.SWAPPING_JEWELS && 
                        (!swappingInfo.IsSameCoord( ) || swappingInfo.twoClickMode ) )
                {
                    Color fadeColor;

                    // Ugly looking, I know - but I want the effect to be very noticeable when the user can't
                    // make a swap when he tries to, but not have it bright red into his screen.
                    if ( IsLegalSwap() )
                    {
                        fadeColor = new Color( new Vector4( 0.3f, 1.0f, 0.3f, (0.5f - (float)Math.Sin(swapAlpha) * 0.5f) * 0.5f) );
                    }
                    else
                    {
                        fadeColor = new Color( new Vector4( 1.0f, 0.3f, 0.3f, (0.5f - (float)Math.Sin(swapAlpha) * 0.5f) * 0.5f) );
                    }

                    spriteBatch.Draw( selectionTexture, 
                                        new Rectangle( (int)topLeft.X + swappingInfo.jewelAx * tileSize, (int)topLeft.Y + swappingInfo.jewelAy * tileSize, tileSize, tileSize ), 
                                        fadeColor );

                    spriteBatch.Draw( selectionTexture,
                                        new Rectangle( (int)topLeft.X + swappingInfo.jewelBx * tileSize, (int)topLeft.Y + swappingInfo.jewelBy * tileSize, tileSize, tileSize ),
                                        fadeColor );
                }

                for ( int y = 0; y < BOARD_SIZE; ++y )
                {
                    for ( int x = 0; x < BOARD_SIZE; ++x )
                    {
                        if ( jewelMap[ x, y ] != null ) jewelMap[ x, y ].Draw( spriteBatch, Color.White, jewelSet );
                    }
                }

                spriteBatch.End( );
            }

            // Draw the shiny, new jewels fading away...!
            spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale );

            foreach ( var j in jewelRemains )
            {
                j.Draw( spriteBatch, Color.White, jewelSetDeath, false );
            }

            spriteBatch.End( );

            float hilightPulse;

            // Pulse the hilight-- using sine wave and changing alpha values.
            if ( hilightedJewel != null && showRegularGame)
            {
                hilightPulse = (float)Math.Sin(hilightAlpha);

                spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale );
                hilightedJewel.Draw( spriteBatch, new Color( new Vector4( 1.0f, 1.0f, 1.0f, 0.50f + ( hilightPulse * 0.25f ) ) ), jewelSetHilight, false );
                spriteBatch.End( );
            }

            // Length of the bar: level progress in normal mode, time left otherwise.
            int barLength = 0;
            
            if ( parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_NORMAL )
            {
                // In normal mode the bar shows removedJewelsCounter over nextLevelLimit. Otherwise
                // it shows time over the 60 s maximum. Both are scaled to the bar texture width.
                barLength = (int)( ( removedJewelsCounter / nextLevelLimit ) * (bonusBarTexture.Width - 1) );
            }
            else
            {
                barLength = (int)( (timeLeftCounter / maxTimeLeft) * (bonusBarTexture.Width -1) );
            }

            // The frame and "meter" are 24 pixels high.
            spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale );

            spriteBatch.Draw( bonusBarTexture,
                                new Rectangle( (int)topLeft.X, (int)topLeft.Y + (tileSize * Board.BOARD_SIZE) + 4, tileSize * Board.BOARD_SIZE, 24 ),
                                new Rectangle( 0, bonusBarTexture.Height - 24, bonusBarTexture.Width, 24 ),
                                Color.White );

            spriteBatch.Draw( bonusBarTexture,
                                new Rectangle( (int)topLeft.X + 1, (int)topLeft.Y + (tileSize * Board.BOARD_SIZE) + 8, barLength, 17 ),
                                new Rectangle( 0, 0, barLength, 21 ),
                                Color.White );


            spriteBatch.End( );

            // Draw the flash when it happens
            if ( bonusFlashAlpha > 0 )
            {
                spriteBatch.Begin( SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None, spriteScale );

                spriteBatch.Draw( bonusBarTexture,
                                    new Rectangle( (int)topLeft.X + 1, (int)topLeft.Y + (tileSize * Board.BOARD_SIZE) + 8, barLength, 17 ),
                                    new Rectangle( 0, 0, barLength, 21 ),
                                    new Color( 255, 255, 255, (int)( 255f * bonusFlashAlpha ) ) );

                spriteBatch.End( );
            }
        }


        /// <summary>
        /// Select a random jewel that the player can use
        /// </summary>
        private void ShowRandomHint( )
        {
            if ( hintJewels.Count == 0 ) return;

            Jewel j = hintJewels[ rand.Next( hintJewels.Count ) ];

            j.Sparkle( rand );

            hintTimer = 0;
        }

        /// <summary>
        /// Swap the bloody things, would ya?
        /// </summary>
        /// <param name="swap"></param>
        private void SwapJewels( SwapInfo swap )
        {            
            // This means we're swapping in reverse-- intead of swapping left/right,
            // I'm just reversing right/left to make it look better.
            Direction moveA, moveB;

            // Directions come from the cell positions. The same call also reverses an illegal
            // swap, since A and B have swapped cells and the moves flip.
            if ( swap.jewelAx > swap.jewelBx )
            {
                moveA = Direction.LEFT;
                moveB = Direction.RIGHT;
            }
            else if ( swap.jewelBx > swap.jewelAx )
            {
                moveA = Direction.RIGHT;
                moveB = Direction.LEFT;
            }
            else if ( swap.jewelAy > swap.jewelBy )
            {
                moveA = Direction.UP;
                moveB = Direction.DOWN;
            }
            else
            {
                moveA = Direction.DOWN;
                moveB = Direction.UP;
            }

            // Actually, it's the opposite direction, but those are what the Move actually is.

            jewelMap[ swap.jewelAx, swap.jewelAy ].StartMoving( moveA );
            jewelMap[ swap.jewelBx, swap.jewelBy ].StartMoving( moveB );

            // The map is swapped at once, so the next check sees the new layout even while the
            // animation is still running.
            Jewel tempSwap = jewelMap[ swap.jewelAx, swap.jewelAy ];

            jewelMap[ swap.jewelAx, swap.jewelAy ] = jewelMap[ swap.jewelBx, swap.jewelBy ];
            jewelMap[ swap.jewelBx, swap.jewelBy ] = tempSwap;

            // Prevent the illusion hilighting the other jewel :)
            hilightedJewel = null;
        }
        
        /// <summary>
        /// Determine, looking at the values in swappingInfo, if it's possible to 
        /// even make the swap (is jewelB *right above* jewelA, etc) and is there
        /// actually a jewel at either point?  (The spaces need to be filled in
        /// with falling jewels before we can grok the details if it's a legal swap)
        /// </summary>
        /// <returns></returns>
        public bool IsLegalSwap( )
        {
            // -1 if both are left unassigned...
            if ( swappingInfo.jewelAx < 0 || swappingInfo.jewelBx < 0 ) return false;

            // Make sure there are jewels at those locations!
            if ( jewelMap[ swappingInfo.jewelAx, swappingInfo.jewelAy ] == null ||
                 jewelMap[ swappingInfo.jewelBx, swappingInfo.jewelBy ] == null ) return false;

            // We're swapping one jewel at a time always, so do a simple distance check to make
            // sure the user isn't clicking somewhere ?illegally?  (no push and pull crate mechanic
            // in jewelswap!)
            int diffx = swappingInfo.jewelAx - swappingInfo.jewelBx;
            int diffy = swappingInfo.jewelAy - swappingInfo.jewelBy;

            // Both need to not be equal to 1!
            if ( Math.Abs(diffx) > 1 || Math.Abs(diffy) > 1 ) return false;

            // Well, also diffx + diffy cannot equal 0.
            if ( ( Math.Abs( diffx ) == 1 && diffy == 0 ) || ( Math.Abs( diffy ) == 1 && diffx == 0 ) ) return true;

            return false;
        }

        /// <summary>
        /// This gets the "height" of the hole at (x,y).  If there is no jewel there, we're checking height along the "UP"
        /// direction, and vice versa if we're pointing down.
        /// 
        /// Used by the falling-jewel logic to incrementally figure out how to get everything.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int HowBigHoleAt( int x, int y, bool checkUp )
        {
            int height = 0;

            if ( checkUp )
            {
                for ( int xx = y ; xx >= 0 ; xx-- )
                {
                    // checkUp counts empty cells from y up to the first jewel, and false counts
                    // down. Cells off the board end the loop through the bounds of the for, not
                    // through IsJewelAt.
                    if ( IsJewelAt( x, xx ) ) break;

                    height++;
                }
            }
            else
            {
                for ( int xx = y ; xx < BOARD_SIZE ; xx++ )
                {
                    if ( IsJewelAt( x, xx ) ) break;

                    height++;
                }
            }

            return height;
        }

        /// <summary>
        /// Used to get all the jewels from a certain x value to "slide down", by a specified amount of spots
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="slots"></param>
        private void ShiftJewelsDown( int x, int y, int slots )
        {            
            for ( int h = y ; h >= 0 ; h-- )
            {
                // Each jewel moves down by the same amount, so h + slots never goes past the
                // bottom of the hole. A null moved down simply carries the hole up with it.
                jewelMap[ x, h + slots ] = jewelMap[ x, h ];

                // make sure we aren't "killing" the null jewels
                if ( jewelMap[ x, h + slots ] != null )
                {
                    jewelMap[ x, h + slots ].StartMoving( Direction.DOWN, slots );
                }

                jewelMap[ x, h ] = null;
            }
        }

        public void CheckForFallingJewels( )
        {
            // First pass: Check all the jewels in each column - if there's a jewel higher #, but
            // no jewel a lowerv alue (ie, going y last 0, x last 7) and we're > 0 in the x axis, then
            // we know we have to pull down some more jewels.            
            for ( int x = 0 ; x < BOARD_SIZE ; x++ )
            {
                int totaljewels = 0;

                // The scan stops at y = 1. A hole in row 0 has nothing above it to pull down, so
                // the second pass below fills it with new jewels instead.
                for ( int y = BOARD_SIZE - 1 /* remember, starts from 0 */ ; y > 0 /* because we can't have jewels go down any ;d */ ; y-- )
                {
                    if ( !IsJewelAt( x, y ) )
                    {
                        // I know this is some ugly logic, but it needs to be read as "get hole at point, ITERATIVELY"
                        int slots = HowBigHoleAt( x, y, true );
                        totaljewels += slots;

                        // HowBigHoleAt counted the hole upward from y, so y - slots is the lowest
                        // jewel above the hole (or -1 if the hole reaches the top).
                        // ShiftJewelsDown moves that jewel and everything above it down by slots.
                        // Example: a hole at rows 5..6 in a column gives slots = 2, so y becomes 4
                        // and rows 0..4 move to rows 2..6.
                        y -= slots;

                        ShiftJewelsDown( x, y, slots );

                        // Restore y after jewel mogification...
                        y += slots;

                        // Check to see if falling jewels created triplets...
                        needToCheckCascades = true;
                    }
                }
            }
            

            // Second pass: For each jewel column, if there is a hole at the highest level, we can add that many new jewels...!
            // Ooo...!
            for ( int x = 0 ; x < BOARD_SIZE ; x++ )
            {
                if ( !IsJewelAt( x, 0 ) )
                {
                    int jewels = HowBigHoleAt( x, 0, false );

                    // Fencepost error mitigation!
                    for ( int y = 0 ; y < jewels ; y++ )
                    {
                        // New jewels start above the board at rows -jewels .. -1. Each one falls
                        // by jewels rows, so the jewel at y lands in row y. Example: with 3 empty
                        // top rows they start at -3, -2 and -1 and land in rows 0, 1 and 2.
                        Jewel j = new Jewel( this, x, -jewels + y, Jewel.GetRandomJewel( rand ) );
                        
                        j.StartMoving( Direction.DOWN, jewels );
                        // The jewel goes into the map at its final slot straight away, while its
                        // drawn position is still off the board. The map holds target slots, not
                        // on-screen positions.
                        jewelMap[ x, y ] = j;
                                                
                        // Check for cascades or else we get holes in the jewel board :(
                        needToCheckCascades = true;
                    }
                }
            }
        }

        public void CheckForCascades( )
        {
            int trips = RemoveTriplets( );

            if ( trips == 0 )
            {
                // as a safeguard
                totalTriplets = 0;

                // Only then can the player swap again!
                canSwap = true;

                movesLeft = HowManyMovesLeft( );

                // And if the user doesn't have a triplets to build with, well, he's out of luck.
                if ( movesLeft == 0 )
                {
                    // In normal mode, that's it - no points, no more plays.
                    if ( parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_NORMAL )
                    {
                        parentGame.GameOver( );
                    }
                    // In non-normal mode, give him a chance and then let him slide if he still
                    // is out!
                    else
                    {
                        PopulateWithNewJewels( );
                    }
                }
            }

            // A drop sound plays on every cascade check, whether or not anything was removed.
            if ( rand.Next( 100 ) < 50 )
            {
                parentGame.PlaySound( "drop1" );
            }
            else
            {
                parentGame.PlaySound( "drop2" );
            }
        }


        /// <summary>
        /// A helper function to determine if there is a jewel at requested location,
        /// but it checks range before giving an answer! Careful!
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool IsJewelAt( int x, int y )
        {
            // Return false, you can't look past the board :)

            if ( x < 0 || y < 0 ) return false;
            if ( x > BOARD_SIZE - 1 || y > BOARD_SIZE - 1 ) return false;
            
            return  ( jewelMap[ x, y ] == null ? false : true );
        }

        /// <summary>
        /// Used to remove jewels at the requested location, but it also checks range for us as well :)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void RemoveJewelAt( int x, int y )
        {
            if ( !IsJewelAt( x, y ) ) return;

            // IsJewelAt has already checked the bounds, so this test always passes.
            if ( x >= 0 && x < BOARD_SIZE && y >= 0 && y < BOARD_SIZE )
            {
                // Clear the map entry
                Jewel j = jewelMap[ x, y ];
                jewelMap[ x, y ] = null;

                // Jewel dies, remove "live jewels" from map and move to dead ones...
                j.Die( );
                jewelRemains.Add( j );

                totalRemovedJewels++;

                // We need to increase the next level only in the 0 bonus mode...
                if ( parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_NORMAL )
                {
                    removedJewels++;

                    // Only normal mode counts towards nextLevelLimit. Timed mode moves to the next
                    // level through time instead.
                    if ( removedJewels >= nextLevelLimit )
                    {
                        aboutToChangeLevel = true;
                    }
                }
            }
        }
       
        public void ChangeLevel( )
        {
            // Remove all the jewels and shake up the board for the next level...
            aboutToChangeLevel = false;

            // In "normal" mode, we remove a fixed number of jewels at once.  Otherwise,
            // we use the time bonus as a limit for level change.
            if (parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_NORMAL)
            {
                // The number of jewels needed doubles each level: 80, 160, 320 and so on.
                nextLevelLimit *= 2;
                removedJewels = 0;
                removedJewelsCounter = 0;
            }
            else
            {
                // Reset the time and make it run out a little faster each level.
                timeLeft = 30.0f;
                // The clock runs 10% of base speed faster each level.
                timeReductionSpeed += 0.1f;

                // So we can reset the combos...
                totalTriplets = 0;
            }

            bonusLevel++;


            // Now, remove the jewels that are gonna look cool :)
            for ( int i = 0 ; i < 16 ; i++ )
            {
                int jx, jy;

                jx = rand.Next( BOARD_SIZE );
                jy = rand.Next( BOARD_SIZE );

                while ( !IsJewelAt( jx, jy ) )
                {
                    jx = rand.Next( BOARD_SIZE );
                    jy = rand.Next( BOARD_SIZE );
                }

                Jewel j = jewelMap[ jx, jy ];
                jewelMap[ jx, jy ] = null;

                j.Die( );
                jewelRemains.Add( j );
            }

            needToDropJewels = true;
            // The drop waits 0.75 s so the removed jewels can be seen before the board refills.
            delayDrop = 0.75f;
            bloomFlash = 2f;

            parentGame.PlaySound( "nextlevel" );
        }


        /// <summary>
        /// Ensure the shiny new jewels are dying.  This is very easy to
        /// use - just make the jewel call StartDying( ) and this'll deal with it
        /// by untracking it on the board.
        /// </summary>
        /// <param name="gametime"></param>
        public void UpdateJewelRemains( GameTime gametime )
        {
            List<Jewel> removals = new List<Jewel>( );

            foreach ( var j in jewelRemains )
            {
                // Jewels in jewelRemains are updated here even when the board is inactive, so
                // death animations finish after game over. Finished ones are collected first and
                // removed after the loop, because removing from a List while enumerating it
                // throws.
                j.Update( gametime );

                if ( j.ReadyToGo ) removals.Add( j );
            }

            foreach ( var j in removals )
            {
                jewelRemains.Remove( j );
            }

            removals.Clear( );
        }


        public int CountTriplets( )
        {
            int total = 0;

            // Left to right?
            for ( int y = 0 ; y < BOARD_SIZE ; ++y )
            {
                int JewelChain = 1;
                // JewelTypes.MAX stands for "no run yet". It is never equal to a real jewel type,
                // so the first triple always counts.
                JewelTypes lastType = JewelTypes.MAX; 

                for ( int x = 1 ; x < BOARD_SIZE ; ++x )
                {
                    if ( IsJewelAt( x, y ) && IsJewelAt( x - 1, y ) && jewelMap[ x, y ].Type == jewelMap[ x - 1, y ].Type )
                    {
                        ++JewelChain;

                        // lastType makes a run longer than three count only once. Example: a run
                        // of 5 of one colour adds 1, not 3. Two different colours in the same line
                        // are counted separately.
                        if ( JewelChain >= 3 && jewelMap[ x, y ].Type != lastType)
                        {
                            ++total;
                            lastType = jewelMap[ x, y ].Type;
                            // Scoring will get picked up in the removal phase.
                        }
                    }
                    else
                    {
                        // A break in the run clears lastType, so a later run of the same colour in
                        // the same line is counted again.
                        lastType = JewelTypes.MAX;
                        JewelChain = 1;
                    }
                }
            }



            // Up and down?
            for ( int x = 0 ; x < BOARD_SIZE ; ++x )
            {
                int JewelChain = 1;
                JewelTypes lastType = JewelTypes.MAX; 

                for ( int y = 1 ; y < BOARD_SIZE ; ++y )
                {
                    if ( IsJewelAt( x, y ) && IsJewelAt( x, y - 1 ) && jewelMap[ x, y ].Type == jewelMap[ x, y - 1 ].Type )
                    {
                        ++JewelChain;

                        if ( JewelChain >= 3 && jewelMap[ x, y ].Type != lastType)
                        {
                            ++total;
                            lastType = jewelMap[ x, y ].Type;
                            // Scoring will get picked up in the removal phase.
                        }
                    }
                    else
                    {
                        lastType = JewelTypes.MAX;

                        JewelChain = 1;
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Judge the jewels.
        /// </summary>
        private void ScoreTriplet(int jewels, int start, int end, int lineRow, bool horizontal)
        {
            // Three jewels give 1 x baseScore, four give 2 x baseScore, and so on. Every triplet
            // after the first in one cascade adds 30 more for each earlier one. The whole sum is
            // then multiplied by bonusLevel. Example: the second triplet of four jewels at level 2
            // gives (2*10 + 30) * 2 = 100.
            int scoreForThisTriplet = (jewels - 2) * baseScore;
            // totalTriplets goes back to 0 only when a cascade ends without triples, or at a level
            // change in timed mode. Until then it counts the combo chain across cascades.
            totalTriplets++;

            // Award a bonus to the player if multiple sequences of three were formed.
            // The player by this argument does NOT remove anything in a sequence that's only nothing
            // but a sequence of four or more...

            if ( totalTriplets > 1 )
            {
                scoreForThisTriplet += ( 30 * ( totalTriplets - 1 ) );
            }

            if ( totalTriplets > longestChain )
            {
                longestChain = totalTriplets;
            }

            // Multiply the score by the bonus level
            scoreForThisTriplet *= bonusLevel;

            bonusFlashAlpha = 1f;

            parentGame.TotalScore += scoreForThisTriplet;


            // In the timed level, we need to give the player some more time.  Thing about it as
            // the "speed" of the game increasing...
            if ( parentGame.CurrentPlayMode == Game.PlayMode.PLAYMODE_TIMED )
            {
                // Timed mode adds timePerJewel for each jewel beyond two, and once more for each
                // combo triplet. When timeLeft reaches maxTimeLeft, the next level starts.
                timeLeft += ((jewels - 2) * timePerJewel);

                if ( totalTriplets > 1 ) timeLeft += timePerJewel;

                if ( timeLeft >= maxTimeLeft )
                {
                    aboutToChangeLevel = true;
                }
            }

            // Show the score popup text

            Vector2 scorePosition = Vector2.Zero;

            JewelTypes jewelType;
            int triplethalflen, triplemiddleX, tripleMiddleY, triplemiddleHeight;

            // Calculate where in the middle of the triplet to score the text...
            if (horizontal)
            {
                // Despite the name, this is the full length of the line minus one tile. Halving it
                // and adding half a tile centres the popup on the line. Example: start 2 and end 4
                // with 64 px tiles gives 128, so the popup sits at 2*64 + 64 + 32 = 224 px.
                triplethalflen = ((end * tileSize) - (start * tileSize));
                tripleMiddleY = lineRow * tileSize + tileSize / 2;

                scorePosition.X = topLeft.X + (start * tileSize) + (triplethalflen / 2) + ( tileSize / 2 );
                scorePosition.Y = topLeft.Y + tripleMiddleY;

                // This read of the jewel type happens before RemoveJewelAt runs, so the slot still
                // holds a jewel.
                jewelType = jewelMap[ start, lineRow ].Type;
            }
            else
            {
                triplemiddleHeight = ((end * tileSize) - (start * tileSize));
                triplemiddleX = lineRow * tileSize + tileSize / 2;

                scorePosition.X = topLeft.X + triplemiddleX;
                scorePosition.Y = topLeft.Y + (start * tileSize) + (triplemiddleHeight / 2) + (tileSize / 2);

                jewelType = jewelMap[ lineRow, start ].Type;
            }

            // Color the scored text the same color as the jewel it was based on.
            Color colorMod = Color.White;

            switch ( jewelType )
            {
                case JewelTypes.YELLOW: colorMod = new Color( 255, 242, 192 ); break;
                case JewelTypes.BLUE: colorMod = new Color( 184, 213, 255 ); break;
                case JewelTypes.CYAN: colorMod = new Color( 192, 238, 229 ); break;
                case JewelTypes.GREEN: colorMod = new Color( 177, 239, 145 ); break;
                case JewelTypes.PURPLE: colorMod = new Color( 242, 195, 255 ); break;
                case JewelTypes.RED: colorMod = new Color( 255, 147, 189 ); break;
                case JewelTypes.WHITE: colorMod = new Color( 255, 255, 255 ); break;
            }
            
            // The more triplets you have, the higher the pitch!
            parentGame.AddScorePopup( scoreForThisTriplet, scorePosition, colorMod );
            // The pitch rises 25 with each triplet in the chain.
            parentGame.PlaySound( "remove", ( totalTriplets - 1 ) * 25 );
        }

        /// <summary>
        /// Scores and removes every line of three or more matching jewels.
        /// </summary>
        private int RemoveTriplets( )
        {
            // The count and the lines scored below can differ: CountTriplets counts one per colour
            // run per line, while scoring happens once for each run. Callers use the return value
            // only to test for zero or non-zero.
            int total = CountTriplets( );
            if ( total == 0 ) return 0;

            // Jewels are only marked during the scan and removed afterwards. This lets a jewel
            // shared by a horizontal and a vertical line take part in both and still be removed
            // once. Removing them during the scan would break the vertical pass.
            Boolean[,] removedSlots = new Boolean[ BOARD_SIZE, BOARD_SIZE ];

            // Left to right?
            for ( int y = 0 ; y < BOARD_SIZE ; ++y )
            {
                int JewelChain = 1;
                // trip_start marks the first cell of the current run. Each break in the run moves
                // it to x, the first cell of the new run.
                int trip_start = 0, trip_end = -1;

                for ( int x = 1 ; x < BOARD_SIZE ; ++x )
                {
                    if ( IsJewelAt( x, y ) && IsJewelAt( x - 1, y ) && jewelMap[ x, y ].Type == jewelMap[ x - 1, y ].Type )
                    {
                        ++JewelChain;

                        // we do triples, quads, and quints in other places, so
                        // why not a chance for 6-jewel combos on accident to boost
                        // total score? <g>
                        if ( JewelChain >= 3 )
                        {
                            trip_end = x;
                        }
                    }
                    else
                    {
                        if ( JewelChain >= 3 )
                        {
                            ScoreTriplet( JewelChain, trip_start, trip_end, y, true );

                            // Mark jewels horizontally from trip_start to trip_end
                            for ( int i = trip_start ; i <= trip_end ; ++i )
                            {
                                removedSlots[ i, y ] = true;
                            }
                        }
                        JewelChain = 1;
                        trip_start = x;
                        // trip_end is set to 0 here but only read once JewelChain reaches 3, and
                        // by then it has been set to a real end cell.
                        trip_end = 0;
                    }

                    // A run that reaches the last column never hits the else branch, so it is
                    // scored here. This check runs only when x == BOARD_SIZE - 1, so a run is
                    // never scored twice.
                    if ( JewelChain >= 3 && trip_end == BOARD_SIZE - 1 )
                    {
                        ScoreTriplet( JewelChain, trip_start, trip_end, y, true );
                        // endOfLine special case
                        for ( int i = trip_start ; i <= trip_end ; ++i )
                        {
                            removedSlots[ i, y ] = true;
                        }
                    }
                }
            }

            // up and down?
            for ( int x = 0 ; x < BOARD_SIZE ; ++x )
            {
                int JewelChain = 1;
                int trip_start = 0, trip_end = -1;

                for ( int y = 1 ; y < BOARD_SIZE ; ++y )
                {
                    if ( IsJewelAt( x, y ) && IsJewelAt( x, y - 1 ) && jewelMap[ x, y ].Type == jewelMap[ x, y - 1 ].Type )
                    {
                        ++JewelChain;

                        // we do triples, quads, and quints in other places, so
                        // why not a chance for 6-jewel combos on accident to boost
                        // total score? <g>
                        if ( JewelChain >= 3 )
                        {
                            trip_end = y;
                        }
                    }
                    else
                    {
                        if ( JewelChain >= 3 )
                        {
                            ScoreTriplet( JewelChain, trip_start, trip_end, x, false );

                            // Mark jewels vertically from trip_start to trip_end
                            for ( int i = trip_start ; i <= trip_end ; ++i )
                            {
                                removedSlots[ x, i ] = true;
                            }
                        }
                        JewelChain = 1;
                        trip_start = y;
                        trip_end = 0;
                    }

                    if ( JewelChain >= 3 && trip_end == BOARD_SIZE - 1 )
                    {
                        ScoreTriplet( JewelChain, trip_start, trip_end, x, false );
                        // endOfLine special case
                        for ( int i = trip_start ; i <= trip_end ; ++i )
                        {
                            removedSlots[ x, i ] = true;
                        }
                    }
                }
            }
            // 
            // Now remove the jewels :)
            // 
            for ( int y = 0 ; y < BOARD_SIZE ; y++ )
            {
                for ( int x = 0 ; x < BOARD_SIZE ; x++ )
                {
                    if ( removedSlots[ x, y ] )
                    {
                        RemoveJewelAt( x, y );
                    }
                }
            }

            // Cause a jewel drop...
            needToDropJewels = true;
            // The short delay lets the death animation show before CheckForFallingJewels runs.
            // canSwap stays false until CheckForCascades finds no more triples.
            delayDrop = 0.25f;
            canSwap = false;

            return total;
        }
        
        /// <summary>
        /// Used to determine if the current playing field has any "moves" left...
        /// </summary>
        /// <returns>int of how many MORE moves can be made.  0 if there's no moves possible.</returns>
        public int HowManyMovesLeft( )
        {
            int moves = 0;

            // The hints are rebuilt from scratch on every call, and the hint timer starts again,
            // so a hint is never shown for a board that has changed.
            hintJewels.Clear( );
            hintTimer = 0;

            // Try swapping every jewel.
            for ( int y = 0 ; y < BOARD_SIZE ; ++y )
            {
                for ( int x = 0 ; x < BOARD_SIZE ; ++x )
                {
                    if ( IsJewelAt( x, y ) )
                    {
                        // From left to right?
                        if ( IsJewelAt( x + 1, y ) )
                        {
                            Jewel t = jewelMap[ x, y ];
                            jewelMap[ x, y ] = jewelMap[ x + 1, y ];
                            jewelMap[ x + 1, y ] = t;

                            // Every legal swap is tried on the map itself and then swapped back.
                            // moves adds up every triple counted after each swap, so it is only
                            // trusted as zero or non-zero. Jewel positions are never touched here,
                            // only map entries.
                            moves += CountTriplets( );

                            // Add hint if we have a match
                            if ( CountTriplets( ) > 0 )
                            {
                                // After the swap, map[x, y] holds the jewel that was at x+1. Both
                                // jewels of the pair are added, so the hint may sparkle either
                                // one.
                                hintJewels.Add( jewelMap[ x, y ] );
                                hintJewels.Add( jewelMap[ x + 1, y ] );
                            }

                            // Swap back
                            jewelMap[ x + 1, y ] = jewelMap[ x, y ];
                            jewelMap[ x, y ] = t;
                        }

                        // From top to down?
                        if ( IsJewelAt( x, y + 1 ) )
                        {
                            Jewel t = jewelMap[ x, y ];
                            jewelMap[ x, y ] = jewelMap[ x, y + 1 ];
                            jewelMap[ x, y + 1 ] = t;

                            moves += CountTriplets( );

                            if ( CountTriplets( ) > 0 )
                            {
                                hintJewels.Add( jewelMap[ x, y ] );
                                hintJewels.Add( jewelMap[ x, y + 1 ] );
                            }

                            // Swap back
                            jewelMap[ x, y + 1 ] = jewelMap[ x, y ];
                            jewelMap[ x, y ] = t;
                        }
                    }
                    // No else, we can't "turn" nothing at all into a matching table...
                }
            }

            return moves;
        }
       
        /// <summary>
        /// Active mode of the board. Update and Draw will work while not active,
        /// but no gameplay will happen.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return isActive;
            }

            set
            {
                isActive = value;
            }
        }

        /// <summary>
        /// Position of the top left corner of the play field.
        /// </summary>
        public Vector2 TopLeft
        {
            get
            {
                return topLeft;
            }

            set
            {
                this.topLeft = value;
            }
        }

        public int TileSize
        {
            get
            {
                return tileSize;
            }
        }

        /// <summary>
        /// Used to make the native rez, while scales up final display rez, okay to draw at stupidly native coordinates and
        /// have the mouse "properly" work.
        /// </summary>
        public Matrix SpriteScale
        {
            set
            {
                spriteScale = value;
            }

            get
            {
                return spriteScale;
            }
        }

        public int CurrentlyMovingJewels
        {
            get
            {
                return currentlyMovingJewels;
            }

            set
            {
                currentlyMovingJewels = value;
            }
        }

        public int TotalRemovedJewels
        {
            get
            {
                return totalRemovedJewels;
            }
        }

        public Game ParentGame
        {
            get
            {
                return parentGame;
            }
        }

        public int BonusLevel
        {
            get
            {
                return bonusLevel;
            }
        }

        public int MovesLeft
        {
            get
            {
                return movesLeft;
            }
        }

        public Texture2D ParticleTexture
        {
            get
            {
                return particleTexture;
            }
        }

        public int LongestChain
        {
            get
            {
                return longestChain;
            }
        }

        public bool IsPopulatingWithNewJewels
        {
            get
            {
                return populatingJewels;
            }
        }

        public float BonusFlashAlpha
        {
            get
            {
                return bonusFlashAlpha;
            }
        }

        public float NoMovesAlpha
        {
            get
            {
                return noMovesAlpha;
            }
        }

        public float HintDelay
        {
            get
            {
                return hintDelay;
            }
            set
            {
                hintDelay = value;
            }
        }
    }
}
