/*
 * Collects the constraints written against one view layout. Every attribute property starts a
 * fresh SGExpression on that layout, and its callback appends each relation it creates to a shared
 * list. InstallMaker returns that list as an array for installing.
 */
using System.Collections.Generic;
using System.Linq;

namespace FENNERA.Kit.Layout
{
    public class SGConstraintMaker
    {
        private SGViewLayout viewLayout;
        internal SGConstraintMaker(SGViewLayout viewLayout)
        {
            this.viewLayout = viewLayout;
        }

        private List<SGConstraint> constraints = new List<SGConstraint>();

        private SGExpression CreateExpression()
        {
            // The callback fires once per Eq, LessOrEq or GreaterOrEq call, so Left.Eq(other)
            // records exactly one constraint. A chain with no relation call records none.
            return new SGExpression(viewLayout, constraint =>
            {
                constraints.Add(constraint);
            });
        }

        public SGExpression Left { get { return CreateExpression().Left; } }

        public SGExpression Right { get { return CreateExpression().Right; } }

        public SGExpression Top { get { return CreateExpression().Top; } }

        public SGExpression Bottom { get { return CreateExpression().Bottom; } }

        public SGExpression CenterX { get { return CreateExpression().CenterX; } }

        public SGExpression CenterY { get { return CreateExpression().CenterY; } }

        public SGExpression Width { get { return CreateExpression().Width; } }

        public SGExpression Height { get { return CreateExpression().Height; } }

        public SGExpression Center { get { return CreateExpression().Center; } }

        public SGExpression Size { get { return CreateExpression().Size; } }

        internal static SGConstraint[] InstallMaker(SGConstraintMaker maker)
        {
            return maker.constraints.ToArray();
        }
    }
}
