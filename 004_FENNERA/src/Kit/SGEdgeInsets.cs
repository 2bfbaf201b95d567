/*
 * Immutable insets for the four edges, in the order top, left, bottom, right. The single-value
 * constructor applies one distance to all four edges.
 */
namespace FENNERA.Kit
{
        public struct SGEdgeInsets
        {
            public readonly float Top;
            public readonly float Left; 
            public readonly float Bottom;
            public readonly float Right;

            public SGEdgeInsets(float dis):this(dis, dis, dis, dis)
            {
                
            }
            public SGEdgeInsets(float top, float left, float bottom, float right)
            {
                this.Top = top;
                this.Left = left;
                this.Bottom = bottom;
                this.Right = right;
            }

            public bool IsEqual(SGEdgeInsets insets)
            {
                // Compares all four edges as exact floats.
                return insets.Top == this.Top && insets.Left == this.Left && insets.Bottom == this.Bottom && insets.Right == this.Right;
            }

            /// <summary>
            /// Gives the same result as assigning the struct, since all of its fields are readonly
            /// values.
            /// </summary>
            public SGEdgeInsets Copy()
            {
                return new SGEdgeInsets(this.Top, this.Left, this.Bottom, this.Right);
            }

            /// <summary>
            /// Zero is a plain static field, so it can be reassigned.
            /// </summary>
            public static SGEdgeInsets Zero = new SGEdgeInsets(0, 0, 0, 0);
        }
}
