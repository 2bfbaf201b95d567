/*
 * Holds a linear constraint as an expression compared with zero, plus a strength. Every Constraint
 * constructor funnels into the three-argument one, and any right-hand side is moved into the
 * expression by subtraction, so Operator always relates Expression to 0. ConstraintData keeps the
 * three values in readonly fields, and EditInfo bundles a Tag, a Constraint and a float constant.
 */
using FENNERA.Kit.Cassowary.Extensions;

namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// An immutable constraint.
    /// </summary>
    internal class Constraint
    {
        private readonly ConstraintData _data;

        public Constraint(Expression expression, WeightedRelation relation) : this(expression, relation.Operator,
            relation.Strength)
        {
        }

        /// <summary>
        /// Folds the constant into the left side: x + 2 &gt;= 5 becomes (x + 2 - 5) &gt;= 0, that
        /// is x - 3 &gt;= 0.
        /// </summary>
        public Constraint(Expression expression, RelationalOperator relationalOperator, float Constant, double strength)
            : this(expression - Constant, relationalOperator, strength)
        {
        }
        /// <summary>
        /// Both sides become one expression, lhs - rhs, so a &gt;= b is stored as a - b &gt;= 0.
        /// </summary>
        public Constraint(Expression expression, RelationalOperator relationalOperator, Expression expression1, double strength)
            : this(expression - expression1, relationalOperator, strength)
        {
        }

        public Constraint(Expression expression, RelationalOperator relationalOperator, double strength)
        {
            _data = new ConstraintData(expression, strength, relationalOperator);
        }

        public Expression Expression => _data.Expression;
        public RelationalOperator Operator => _data.Operator;
        public double Strength => _data.Strength;

        /// <summary>
        /// for debugging purpose
        /// </summary>
        public override string ToString()
        {
            // The printed form always ends in 0 because the right-hand side was folded in; any
            // other operator value falls back to the type name.
            switch (Operator)
            {
                case RelationalOperator.LessThanOrEqual:
                    return Expression.ToString() + $" <= 0 [{Strength}]";
                case RelationalOperator.Equal:
                    return Expression.ToString() + $" == 0 [{Strength}]";
                case RelationalOperator.GreaterThanOrEqual:
                    return Expression.ToString() + $" >= 0 [{Strength}]";
                default:
                    return base.ToString();
            }
        }
    }

    internal class ConstraintData
    {
        public ConstraintData(Expression Expression, double Strength, RelationalOperator Operator)
        {
            this.Expression = Expression;
            this.Strength = Strength;
            this.Operator = Operator;
        }

        public readonly Expression Expression;
        public readonly double Strength;
        public readonly RelationalOperator Operator;
    }

    internal class EditInfo
    {
        public EditInfo(Tag Tag, Constraint Constraint, float Constant)
        {
            this.Tag = Tag;
            this.Constraint = Constraint;
            this.Constant = Constant;
        }

        public readonly Tag Tag;
        public readonly Constraint Constraint;
        public readonly float Constant;
    }
}
