/*
 * Variables are the unknowns of the constraint system, and these operators let constraints be
 * written as ordinary arithmetic. Every operator first turns the variable into a Term with
 * coefficient 1, or -1 for negation and subtraction, or 1/d for division, and then defers to
 * Term's operators. The rules for combining terms therefore live in one place.
 */
namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// A variable of the constraint system; the solver writes its solved value into Value.
    /// Variables compare by reference, so two variables with one name are still different.
    /// </summary>
    internal class Variable
    {
        /// <summary>
        /// A null name is stored as an empty string, so ToString returns null only if Name is later
        /// set to null through the public setter.
        /// </summary>
        public Variable(string name = null)
        {
            Name = name ?? "";
        }

        public string Name { get; set; }

        /// <summary>
        /// Virtual so that a subclass can change how the value is stored or read. It is a float
        /// while coefficients and constants are double, so Term.Value widens it on read.
        /// </summary>
        public virtual float Value { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public static Term operator *(Variable variable, double coefficient)
        {
            return new Term(variable, coefficient);
        }

        public static Term operator *(Variable variable, float coefficient)
        {
            return new Term(variable, coefficient);
        }

        public static Term operator *(double coefficient, Variable variable)
        {
            return new Term(variable, coefficient);
        }

        public static Term operator *(float coefficient, Variable variable)
        {
            return new Term(variable, coefficient);
        }

        /// <summary>
        /// Division stores the reciprocal as the coefficient, e.g. x / 4 is the term 0.25*x;
        /// dividing by 0 gives an infinite coefficient rather than an exception.
        /// </summary>
        public static Term operator /(Variable variable, double denominator)
        {
            return new Term(variable, 1.0 / denominator);
        }

        public static Term operator /(Variable variable, float denominator)
        {
            return new Term(variable, 1.0 / denominator);
        }

        public static Term operator -(Variable variable)
        {
            // Negation gives coefficient -1, and the subtraction operators below are built on it.
            return new Term(variable, -1.0);
        }

        public static Expression operator +(Variable variable, double constant)
        {
            // Addition with a constant makes a one-term expression with coefficient 1, e.g. x + 3
            // is 1*x + 3.
            return new Term(variable, 1.0) + constant;
        }

        public static Expression operator +(Variable variable, float constant)
        {
            return new Term(variable, 1.0) + (double)constant;
        }

        public static Expression operator +(double constant, Variable variable)
        {
            return new Term(variable, 1.0) + constant;
        }

        public static Expression operator +(float constant, Variable variable)
        {
            return new Term(variable, 1.0) + (double)constant;
        }

        public static Expression operator +(Variable first, Variable second)
        {
            return new Term(first, 1.0) + new Term(second, 1.0);
        }

        public static Expression operator +(Variable variable, Term term)
        {
            return new Term(variable, 1.0) + term;
        }

        public static Expression operator +(Variable variable, Expression expression)
        {
            return new Term(variable, 1.0) + expression;
        }

        public static Expression operator -(Variable variable, double constant)
        {
            return variable + -constant;
        }

        public static Expression operator -(Variable variable, float constant)
        {
            return variable + -(double)constant;
        }

        /// <summary>
        /// constant - variable becomes -1*x + constant, e.g. 10 - x.
        /// </summary>
        public static Expression operator -(double constant, Variable variable)
        {
            return -variable + constant;
        }

        public static Expression operator -(float constant, Variable variable)
        {
            return -variable + (double)constant;
        }

        /// <summary>
        /// first - second becomes first + (-1*second), a two-term expression with no constant.
        /// </summary>
        public static Expression operator -(Variable first, Variable second)
        {
            return first + -second;
        }

        public static Expression operator -(Variable variable, Term term)
        {
            return variable + -term;
        }

        public static Expression operator -(Variable variable, Expression expression)
        {
            return variable + -expression;
        }

        /// <summary>
        /// Same path as Term's | operator: the variable becomes a one-term Expression and
        /// Expression's | operator does the rest.
        /// </summary>
        public static PartialConstraint operator |(Variable variable, WeightedRelation relation)
        {
            return Expression.From(variable) | relation;
        }
    }
}
