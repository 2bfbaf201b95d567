/*
 * Terms are immutable pairs of a variable and a coefficient, and these operators build new terms
 * and expressions from them. Multiplying, dividing or negating a Term gives a new Term with a
 * scaled coefficient. Adding or subtracting gives an Expression with the left operand's term
 * first, and subtraction is rewritten as adding the negation. The | operator with a
 * WeightedRelation starts a constraint by first wrapping the term in an Expression. The float
 * overloads cast to double and forward, so each operation has one implementation.
 */
using FENNERA.Kit.Cassowary.Extensions;

namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// A variable times a coefficient, one summand of an <see cref="Expression"/>.
    /// </summary>
    internal sealed class Term
    {
        /// <summary>
        /// The coefficient defaults to 1, so new Term(x) stands for x itself.
        /// </summary>
        public Term(Variable variable, double coefficient = 1.0)
        {
            Variable = variable;
            Coefficient = coefficient;
        }

        public readonly Variable Variable;

        public readonly double Coefficient;

        /// <summary>
        /// The term's value with the variable's current value.
        /// </summary>
        public double Value => Coefficient * Variable.Value;

        /// <summary>
        /// Two terms are equal only when they refer to the very same Variable object and their
        /// coefficients are == equal; a NaN coefficient is never equal, even to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Term other && ReferenceEquals(Variable, other.Variable) && Coefficient == other.Coefficient;
        }

        public override int GetHashCode()
        {
            // Combines the hashes as variableHash * 31 + coefficientHash; equal terms share both
            // parts, so they hash alike.
            return (Variable?.GetHashCode() ?? 0) * 31 + Coefficient.GetHashCode();
        }

        public override string ToString()
        {
            // The sign is written as a separate operator so that terms can be joined into a sum,
            // e.g. coefficient -2 on variable x gives " - 2*x".
            return (Coefficient < 0 ? " - " : " + ") + System.Math.Abs(Coefficient) + "*" + Variable;
        }

        public static Term operator -(Term term)
        {
            return new Term(term.Variable, -term.Coefficient);
        }

        public static Term operator *(Term term, double coefficient)
        {
            return new Term(term.Variable, term.Coefficient * coefficient);
        }

        public static Term operator *(Term term, float coefficient)
        {
            return term * (double)coefficient;
        }

        public static Term operator *(double coefficient, Term term)
        {
            return term * coefficient;
        }

        public static Term operator *(float coefficient, Term term)
        {
            return term * (double)coefficient;
        }

        /// <summary>
        /// Division follows double rules, so a zero denominator gives an infinite or NaN
        /// coefficient instead of an exception.
        /// </summary>
        public static Term operator /(Term term, double denominator)
        {
            return new Term(term.Variable, term.Coefficient / denominator);
        }

        public static Term operator /(Term term, float denominator)
        {
            return term / (double)denominator;
        }

        /// <summary>
        /// Gives a one-term expression with the given constant, e.g. (3*x) + 5 is the expression 3x
        /// + 5.
        /// </summary>
        public static Expression operator +(Term term, double constant)
        {
            return new Expression(ImmutableArray<Term>.Create(term), constant);
        }

        public static Expression operator +(Term term, float constant)
        {
            return term + (double)constant;
        }

        public static Expression operator +(double constant, Term term)
        {
            return term + constant;
        }

        public static Expression operator +(float constant, Term term)
        {
            return term + (double)constant;
        }

        public static Expression operator +(Term first, Term second)
        {
            return new Expression(ImmutableArray<Term>.Create(first, second), 0);
        }

        public static Expression operator +(Term term, Variable variable)
        {
            return term + new Term(variable, 1.0);
        }

        public static Expression operator +(Term term, Expression expression)
        {
            // The term goes before the expression's terms, and the expression's constant is kept
            // unchanged.
            return new Expression(ImmutableArray<Term>.Create(term).AddRange(expression.Terms), expression.Constant);
        }

        public static Expression operator -(Term term, double constant)
        {
            return term + -constant;
        }

        public static Expression operator -(Term term, float constant)
        {
            return term + -(double)constant;
        }

        /// <summary>
        /// constant - term is built as the negated term plus the constant, e.g. 4 - 2*x gives -2*x
        /// + 4.
        /// </summary>
        public static Expression operator -(double constant, Term term)
        {
            return -term + constant;
        }

        public static Expression operator -(float constant, Term term)
        {
            return -term + (double)constant;
        }

        public static Expression operator -(Term first, Term second)
        {
            return first + -second;
        }

        public static Expression operator -(Term term, Variable variable)
        {
            return term + new Term(variable, -1.0);
        }

        /// <summary>
        /// Relies on Expression's unary minus to negate the whole expression before the sum is
        /// built.
        /// </summary>
        public static Expression operator -(Term term, Expression expression)
        {
            return term + -expression;
        }

        /// <summary>
        /// Wraps the term as an Expression so that all constraint building goes through
        /// Expression's | operator.
        /// </summary>
        public static PartialConstraint operator |(Term term, WeightedRelation relation)
        {
            return Expression.From(term) | relation;
        }
    }
}
