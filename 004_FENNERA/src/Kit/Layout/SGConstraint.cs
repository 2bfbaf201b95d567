/*
 * Holds one layout relation between a left expression and either a right expression or a plain
 * number, and turns it into solver constraints. SGExpression creates instances, and the chained
 * Offset, MultipliedBy, DividedBy and Priority calls adjust them in place. Install later reads the
 * expressions' layouts and attribute lists and emits one Constraint per left attribute, keyed by
 * that attribute.
 */
using System.Collections.Generic;
using FENNERA.Kit.Cassowary;

namespace FENNERA.Kit.Layout
{
    public class SGConstraint
    {
        private readonly SGExpression letfExpression;
        private LayoutRelation relation;
        private SGExpression rightExpression;
        /// <summary>
        /// Built up by Offset. With no right expression it is the target value; otherwise it is
        /// added to the scaled right side.
        /// </summary>
        private float constant = 0;
        /// <summary>
        /// Applied only to the right expression, so it has no effect when comparing to a number.
        /// </summary>
        private float multiplier = 1;
        private double priority = 1001001000.0;

        internal SGConstraint(SGExpression letfExpression, LayoutRelation relation, SGExpression rightExpression = null)
        {
            this.letfExpression = letfExpression;
            this.relation = relation;
            this.rightExpression = rightExpression;
        }

        internal SGConstraint(SGExpression letfExpression, LayoutRelation relation, float constant)
        {
            this.letfExpression = letfExpression;
            this.relation = relation;
            this.constant = constant;
        }

        public SGConstraint Offset(float value)
        {
            // Adds rather than replaces, so Offset(5).Offset(3) gives a constant of 8.
            constant += value;
            return this;
        }

        public SGConstraint MultipliedBy(float value)
        {
            // Replaces any earlier factor, including one set by DividedBy.
            multiplier = value;
            return this;
        }

        public SGConstraint DividedBy(float value)
        {
            // Stored as a reciprocal, so DividedBy(4) gives 0.25. A value of 0 gives an infinite
            // float.
            multiplier = 1 / value;
            return this;
        }

        public SGConstraint Priority(double value)
        {
            priority = value;
            return this;
        }

        private WeightedRelation GetWeightedRelation()
        {
            switch (relation)
            {
                case LayoutRelation.LessOrEq: return WeightedRelation.LessOrEq(priority);
                case LayoutRelation.Eq: return WeightedRelation.Eq(priority);
                case LayoutRelation.GreaterOrEq: return WeightedRelation.GreaterOrEq(priority);
            }
            // Any relation outside the three cases yields null.
            return null;
        }

        /// <summary>
        /// Returns the left layout, followed by the right layout when a right expression carries
        /// one.
        /// </summary>
        internal static SGViewLayout[] GetViewLayouts(SGConstraint constraint)
        {
            SGViewLayout leftViewLayout = SGExpression.GetViewLayout(constraint.letfExpression);
            SGViewLayout rightViewLayout = constraint.rightExpression != null ? SGExpression.GetViewLayout(constraint.rightExpression) : null;
            if (rightViewLayout != null)
            {
                return new SGViewLayout[] { leftViewLayout, rightViewLayout };
            }
            return new SGViewLayout[] { leftViewLayout };
        }

        internal static Dictionary<LayoutAttribute, Constraint> Install(SGConstraint constraint)
        {
            Dictionary<LayoutAttribute, Constraint> result = new Dictionary<LayoutAttribute, Constraint>();

            SGViewLayout leftViewLayout = SGExpression.GetViewLayout(constraint.letfExpression);
            LayoutAttribute[] leftAttributes = SGExpression.GetLayoutAttributes(constraint.letfExpression);
            SGViewLayout rightViewLayout = null;
            LayoutAttribute[] rightAttributes = null;
            if (constraint.rightExpression != null)
            {
                rightViewLayout = SGExpression.GetViewLayout(constraint.rightExpression);
                rightAttributes = SGExpression.GetLayoutAttributes(constraint.rightExpression);
            }
            // Both attribute lists have the same length because SGExpression builds the right list
            // from the left one, so index i pairs them.
            for (int i = 0; i < leftAttributes.Length; i++)
            {
                LayoutAttribute attribute = leftAttributes[i];
                if (rightViewLayout == null)
                {
                    Expression left = leftViewLayout.LayoutRect.GetExpression(attribute);
                    // Number form: Width.Eq(100) gives width == 100 at this priority.
                    result.Add(attribute, left | constraint.GetWeightedRelation() | constraint.constant);
                }
                else
                {
                    Expression left = leftViewLayout.LayoutRect.GetExpression(attribute);
                    Expression right = rightViewLayout.LayoutRect.GetExpression(rightAttributes[i]) * constraint.multiplier;
                    // Subtraction binds tighter than the relation operator, so this reads (left -
                    // constant) rel right. With constant 10 and multiplier 2, Eq gives left == 2 *
                    // right + 10.
                    result.Add(attribute, left - constraint.constant | constraint.GetWeightedRelation() | right);
                }
            }
            return result;
        }
    }
}
