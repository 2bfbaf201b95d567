/*
 * Maps layout attributes onto solver variables for one rectangle and records when new values are
 * written. SGVariable calls back after every Value assignment, and both rect classes pass
 * ValueDidUpdate, so any write sets IsSolver until CleanSolver resets it. SGLayoutRect models only
 * a size, with its origin fixed at zero. SGLayoutFrame adds X and Y variables, so its edges and
 * centres become offsets from a position.
 */
using System;
using FENNERA.Kit.Cassowary;
using UnityEngine;

namespace FENNERA.Kit.Layout
{
    class SGVariable : Variable
    {
        private Action onUpdate;
        public SGVariable(Action onUpdate, string name = null) : base(name)
        {
            this.onUpdate = onUpdate;
        }
        public override float Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                // Runs after the base store, so the callback sees the new value.
                onUpdate();
            }
        }
    }


    class SGLayoutRect
    {
        /// <summary>
        /// Shared counter raised by every rect constructor to give variable names a numeric suffix.
        /// A frame's X and Y reuse the number its base constructor has just assigned.
        /// </summary>
        protected static int index = 0;
        protected readonly Variable Width;
        protected readonly Variable Height;

        internal SGLayoutRect()
        {
            index++;
            this.Width = new SGVariable(ValueDidUpdate, "width" + index);
            this.Height = new SGVariable(ValueDidUpdate, "height" + index);
        }

        public virtual Expression GetExpression(LayoutAttribute attribute)
        {
            switch (attribute)
            {
                // Without a position, Left and Top are the constant 0, and Right and Bottom equal
                // the size.
                case LayoutAttribute.Left: return Expression.From(0);
                case LayoutAttribute.Right: return Expression.From(Width);
                case LayoutAttribute.Top: return Expression.From(0);
                case LayoutAttribute.Bottom: return Expression.From(Height);
                case LayoutAttribute.Width: return Expression.From(Width);
                case LayoutAttribute.Height: return Expression.From(Height);
                case LayoutAttribute.CenterX: return Expression.From(0.5 * Width);
                case LayoutAttribute.CenterY: return Expression.From(0.5 * Height);
            }
            // Attributes outside these eight return null.
            return null;
        }

        private bool isSolver = false;

        public bool IsSolver { get { return isSolver; } }

        public void CleanSolver()
        {
            isSolver = false;
        }

        protected void ValueDidUpdate()
        {
            isSolver = true;
        }

        public float WidthValue { get { return Width.Value; } }
        public float HeightValue { get { return Height.Value; } }


        public virtual SGRect Rect
        {
            get
            {
                // The origin is fixed at (0, 0) for a size-only rect.
                return new SGRect(0, 0, WidthValue, HeightValue);
            }
        }
    }

    class SGLayoutFrame : SGLayoutRect
    {
        protected readonly Variable X;
        protected readonly Variable Y;
        internal SGLayoutFrame() : base()
        {
            this.X = new SGVariable(ValueDidUpdate, "x" + index);
            this.Y = new SGVariable(ValueDidUpdate, "y" + index);
        }

        public override Expression GetExpression(LayoutAttribute attribute)
        {
            switch (attribute)
            {
                case LayoutAttribute.Left: return Expression.From(X);
                // Edges come from position plus size: X 10 and Width 40 give Right 50 and CenterX
                // 30.
                case LayoutAttribute.Right: return X + Width;
                case LayoutAttribute.Top: return Expression.From(Y);
                case LayoutAttribute.Bottom: return Y + Height;
                case LayoutAttribute.Width: return Expression.From(Width);
                case LayoutAttribute.Height: return Expression.From(Height);
                case LayoutAttribute.CenterX: return X + 0.5 * Width;
                case LayoutAttribute.CenterY: return Y + 0.5 * Height;
            }
            return null;
        }

        public override SGRect Rect
        {
            get
            {
                return new SGRect(X.Value, Y.Value, WidthValue, HeightValue);
            }
        }
    }
}
