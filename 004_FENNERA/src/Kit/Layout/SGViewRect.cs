/*
 * Stores a view's frame and exposes values derived from it (origin, size, edges, center, bounds),
 * sending every frame change through SetFrame so subclasses get before and after hooks.
 */
namespace FENNERA.Kit.Layout
{
    public abstract class SGViewRect
    {
        private SGRect frame;
        internal SGViewRect(SGRect frame = default)
        {
            this.frame = frame;
        }

        /// <summary>
        /// Reads return frame.Copy(), and writes go through SetFrame so the change hooks run.
        /// </summary>
        public SGRect Frame
        {
            get
            {
                return frame.Copy();
            }
            set
            {
                SetFrame(value.X, value.Y, value.Width, value.Height);
            }
        }
        /// <summary>
        /// Equal values return without calling any hook. The size hooks fire only when width or
        /// height differs, and they wrap the frame hooks in this order: SizeWillChange,
        /// FrameWillChange, assignment, SizeDidChange, FrameDidChange. Changing only x fires just
        /// the two frame hooks.
        /// </summary>
        public void SetFrame(float x, float y, float width, float height)
        {
            if (x == frame.X && y == frame.Y && width == frame.Width && height == frame.Height)
            {
                return;
            }
            bool sizeChanged = frame.Width != width || frame.Height != height;
            if (sizeChanged) SizeWillChange();
            FrameWillChange();
            frame.X = x;
            frame.Y = y;
            frame.Width = width;
            frame.Height = height;
            if (sizeChanged) SizeDidChange();
            FrameDidChange();
        }

        /// <summary>
        /// Has the same size as the frame with origin (0, 0), giving the view's own coordinate
        /// space.
        /// </summary>
        public SGRect Bounds
        {
            get
            {
                return new SGRect(0, 0, frame.Width, frame.Height);
            }
        }

        public float OriginX
        {
            get
            {
                return frame.X;
            }
        }
        public float OriginY
        {
            get
            {
                return frame.Y;
            }
        }
        public float Width
        {
            get
            {
                return frame.Width;
            }
        }
        public float Height
        {
            get
            {
                return frame.Height;
            }
        }
        public float MaxX
        {
            get
            {
                return frame.MaxX;
            }
        }
        public float MaxY
        {
            get
            {
                return frame.MaxY;
            }
        }
        public SGPoint Center
        {
            get
            {
                return new SGPoint(frame.MidX, frame.MidY);
            }
            // Keeps the size and moves the origin. Example: center (50, 50) with size 20 x 10
            // gives origin (40, 45).
            set
            {
                Frame = new SGRect(value.X - frame.Width / 2, value.Y - frame.Height / 2, frame.Width, frame.Height);
            }
        }
        public float CenterX
        {
            get
            {
                return frame.MidX;
            }
        }
        public float CenterY
        {
            get
            {
                return frame.MidY;
            }
        }

        /// <summary>
        /// These four hooks are empty by default; overrides observe size and frame changes.
        /// </summary>
        protected virtual void SizeWillChange()
        {

        }
        protected virtual void SizeDidChange()
        {

        }
        protected virtual void FrameWillChange()
        {

        }
        protected virtual void FrameDidChange()
        {

        }
    }

}
