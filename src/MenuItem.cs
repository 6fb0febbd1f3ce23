using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Jewels
{
    /// <summary>
    /// MenuItem is the base class for all classes implementing the menu controls.
    /// Provides interface for storing the item rectangle, caption, id and a method to
    /// check whether a given mouse position is inside the menu item's rectangle area
    /// and a virtual method for drawing the menu item.
    /// </summary>
    public class MenuItem
    {
        protected string id;
        protected Vector2 topLeft;
        protected Vector2 size;
        protected string caption;
        protected bool needClickHandling;
        protected bool ownerDraw;
        protected Menu parentMenu;
        protected Game      game;

        protected ValueChangedEvent valueChanged;

        /// <summary>
        /// Menu-relative coordinates are used throughout. Menu passes the mouse position with
        /// origin already subtracted.
        /// </summary>
        public MenuItem(string id, string caption, Vector2 topleft, Vector2 size)
        {
            this.id = id;
            this.Caption = caption;
            this.TopLeft = topleft;
            this.Size = size;
            needClickHandling = true;
            ownerDraw = false;
        }

        public virtual bool IsMouseInside(Vector2 mousePos)
        {
            // The edges are inclusive on all sides, so a point on the right or bottom border still
            // counts as inside.
            return (mousePos.X >= topLeft.X && mousePos.X <= topLeft.X + size.X &&
                    mousePos.Y >= topLeft.Y && mousePos.Y <= topLeft.Y + size.Y);
        }

        /// <summary>
        /// mouseClicked is only true when this item is the one under the mouse in the current
        /// frame.
        /// </summary>
        public virtual void Update(Vector2 mousePos, GameTime gameTime, bool mouseClicked)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 origin, bool isSelected)
        {
        }

        /// <summary>
        /// Accessors and mutators for all the member fields
        /// </summary>
        public string    Id
        {
            get { return id; }
        }

        public Vector2 TopLeft
        {
            get { return topLeft; }
            set { topLeft = value; }
        }

        public Vector2 Size
        {
            get { return size; }
            set { size = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public bool NeedClickHandling
        {
            get { return needClickHandling; }
            set { needClickHandling = value; }
        }

        public bool OwnerDraw
        {
            get { return ownerDraw; }
            set { ownerDraw = value; }
        }

        public Menu ParentMenu
        {
            get { return parentMenu; }
            // Must be set before Update or Draw, because derived items use game. It throws if
            // given null, since it reads parentMenu.game.
            set { parentMenu = value; game = parentMenu.game; }
        }
    }   // end class MenuItem
}
