/*
 * Builds the left side of a layout relation fluently. The attribute properties add attributes to a
 * list for one view layout and return the same object. Each Eq, LessOrEq or GreaterOrEq call turns
 * that list into an SGConstraint against another layout, one attribute of a layout, or a number.
 * The new constraint goes to the optional callback, which SGConstraintMaker uses to collect it.
 * SGConstraint reads the layout and attributes back through the two static accessors.
 */
using System;
using System.Collections.Generic;

namespace FENNERA.Kit.Layout
{
    public class SGExpression
    {
        /// <summary>
        /// Null for the right-side expressions built inside CreateConstraint, so only the
        /// expressions a caller chains on report constraints.
        /// </summary>
        private Action<SGConstraint> onCreateConstraintAction;

        private SGViewLayout viewLayout;
        /// <summary>
        /// Holds each attribute at most once, in first-requested order. SGConstraint pairs left and
        /// right attributes by position.
        /// </summary>
        private List<LayoutAttribute> attributeList = new List<LayoutAttribute>();
        internal SGExpression(SGViewLayout viewLayout, Action<SGConstraint> action = null)
        {
            this.viewLayout = viewLayout;
            this.onCreateConstraintAction = action;
        }

        /// <summary>
        /// Chooses the right side by precedence: a layout first, then a view attribute, then the
        /// constant. A null argument to the layout or attribute overloads falls to the number form
        /// with constant 0.
        /// </summary>
        private SGConstraint CreateConstraint(LayoutRelation relation,
            SGViewLayout viewLayout, SGViewAttribute viewAttribute, float constant = 0)
        {
            SGConstraint constraint = null;
            if (viewLayout != null)
            {
                SGExpression expression = new SGExpression(viewLayout);
                // Copies the list so the right side names the same attributes on the other layout.
                // For example, Left.Top.Eq(other) relates left to other's Left and top to other's
                // Top. Later additions to this list do not reach the copy, so add attributes
                // before making the relation.
                expression.attributeList = new List<LayoutAttribute>(this.attributeList);
                constraint = new SGConstraint(this, relation, expression);
            }
            else if (viewAttribute != null)
            {
                SGExpression expression = new SGExpression(viewAttribute.viewLayout);
                // Maps every left attribute to the single given attribute, keeping both lists the
                // same length. Left.Right.Eq of an SGViewAttribute for other's CenterX puts both
                // edges against that CenterX.
                expression.attributeList = attributeList.ConvertAll(x => viewAttribute.attribute);
                constraint = new SGConstraint(this, relation, expression);
            }
            else
            {
                // Stores only the number. Install relates each left attribute to it.
                constraint = new SGConstraint(this, relation, constant);
            }
            onCreateConstraintAction?.Invoke(constraint);
            return constraint;
        }

        public SGExpression Left
        {
            get
            {
                // The Contains check stops repeated chaining such as Left.Left from adding a
                // duplicate, which would also repeat a dictionary key in Install.
                if (!attributeList.Contains(LayoutAttribute.Left))
                {
                    attributeList.Add(LayoutAttribute.Left);
                }
                return this;
            }
        }

        public SGExpression Right
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.Right))
                {
                    attributeList.Add(LayoutAttribute.Right);
                }
                return this;
            }
        }

        public SGExpression Top
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.Top))
                {
                    attributeList.Add(LayoutAttribute.Top);
                }
                return this;
            }
        }

        public SGExpression Bottom
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.Bottom))
                {
                    attributeList.Add(LayoutAttribute.Bottom);
                }
                return this;
            }
        }

        public SGExpression CenterX
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.CenterX))
                {
                    attributeList.Add(LayoutAttribute.CenterX);
                }
                return this;
            }
        }

        public SGExpression CenterY
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.CenterY))
                {
                    attributeList.Add(LayoutAttribute.CenterY);
                }
                return this;
            }
        }

        public SGExpression Width
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.Width))
                {
                    attributeList.Add(LayoutAttribute.Width);
                }
                return this;
            }
        }

        public SGExpression Height
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.Height))
                {
                    attributeList.Add(LayoutAttribute.Height);
                }
                return this;
            }
        }

        /// <summary>
        /// Adds CenterX, then CenterY, each only if absent.
        /// </summary>
        public SGExpression Center
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.CenterX))
                {
                    attributeList.Add(LayoutAttribute.CenterX);
                }
                if (!attributeList.Contains(LayoutAttribute.CenterY))
                {
                    attributeList.Add(LayoutAttribute.CenterY);
                }
                return this;
            }
        }

        /// <summary>
        /// Adds Width, then Height, each only if absent, so Size.Eq(other) matches both dimensions.
        /// </summary>
        public SGExpression Size
        {
            get
            {
                if (!attributeList.Contains(LayoutAttribute.Width))
                {
                    attributeList.Add(LayoutAttribute.Width);
                }
                if (!attributeList.Contains(LayoutAttribute.Height))
                {
                    attributeList.Add(LayoutAttribute.Height);
                }
                return this;
            }
        }

        /// <summary>
        /// A readability link only: it adds nothing and returns this.
        /// </summary>
        public SGExpression And
        {
            get
            {
                return this;
            }
        }

        public SGConstraint Eq(SGViewLayout layout)
        {
            return CreateConstraint(LayoutRelation.Eq, layout, null);
        }

        public SGConstraint Eq(SGViewAttribute viewAttribute)
        {
            return CreateConstraint(LayoutRelation.Eq, null, viewAttribute);
        }

        public SGConstraint Eq(float number)
        {
            return CreateConstraint(LayoutRelation.Eq, null, null, number);
        }

        public SGConstraint LessOrEq(SGViewLayout layout)
        {
            return CreateConstraint(LayoutRelation.LessOrEq, layout, null);
        }

        public SGConstraint LessOrEq(SGViewAttribute viewAttribute)
        {
            return CreateConstraint(LayoutRelation.LessOrEq, null, viewAttribute);
        }

        public SGConstraint LessOrEq(float number)
        {
            return CreateConstraint(LayoutRelation.LessOrEq, null, null, number);
        }

        public SGConstraint GreaterOrEq(SGViewLayout layout)
        {
            return CreateConstraint(LayoutRelation.GreaterOrEq, layout, null);
        }

        public SGConstraint GreaterOrEq(SGViewAttribute viewAttribute)
        {
            return CreateConstraint(LayoutRelation.GreaterOrEq, null, viewAttribute);
        }

        public SGConstraint GreaterOrEq(float number)
        {
            return CreateConstraint(LayoutRelation.GreaterOrEq, null, null, number);
        }

        internal static SGViewLayout GetViewLayout(SGExpression expression)
        {
            return expression.viewLayout;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the expression's list.
        /// </summary>
        internal static LayoutAttribute[] GetLayoutAttributes(SGExpression expression)
        {
            return expression.attributeList.ToArray();
        }
    }
}
