using System;
using System.Collections.Generic;
using FENNERA.Kit.Cassowary.Extensions;

namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// An expression of the form `constant + Σ variable_n coefficient_n`.
    ///
    /// An `Expression` is used as the left-hand side of constraints.
    /// </summary>
    internal class Expression
    {
        /// An immutable array of constituent terms.
        public readonly ImmutableArray<Term> Terms;

        /// The expression's constant term.
        public readonly double Constant;

        /// Constructs an expression.
        public Expression(ImmutableArray<Term> terms, double constant)
        {
            Terms = terms;
            Constant = constant;
        }

        /// <summary>
        /// An empty expression has no terms and a constant of 0.
        /// </summary>
        public Expression()
        {
            Terms = ImmutableArray<Term>.Empty;
        }

        public void Deconstruct(out ImmutableArray<Term> terms, out double constant)
        {
            terms = this.Terms;
            constant = this.Constant;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Expression)obj;

            // The comparison depends on order: both the terms and their order must match.
            return other.Constant == Constant && Terms.SequenceEqual(other.Terms);
        }

        public override int GetHashCode()
        {
            // The hash depends on term order, matching the order-sensitive Equals.
            return Constant.GetHashCode() + Terms.Aggregate(19, (h, i) => h * 19 + i.GetHashCode());
        }

        public static Expression From(double constant)
        {
            return new Expression(ImmutableArray<Term>.Empty, constant);
        }

        public static Expression From(Term term)
        {
            return new Expression(ImmutableArray<Term>.Create(term), 0);
        }

        public static Expression From(Variable variable)
        {
            return From(new Term(variable, 1));
        }

        /// <summary>
        /// The float overloads widen to double, so all arithmetic is done in double.
        /// </summary>
        public static Expression operator +(Expression expression, float value)
        {
            return expression + (double)value;
        }

        /// Returns a copy of this expression with `value` added to its constant term.
        public static Expression operator +(Expression expression, double value)
        {
            return new Expression(expression.Terms, expression.Constant + value);
        }

        /// Returns a copy of this expression with `value` added to its constant term.
        public static Expression operator +(float value, Expression expression)
        {
            return (expression + value);
        }

        /// Returns a copy of this expression with `value` added to its constant term.
        public static Expression operator +(double value, Expression expression)
        {
            return (expression + value);
        }

        /// Returns an expression with the contents of `expression` and `other` combined.
        public static Expression operator +(Expression expression, Expression other)
        {
            // Terms are concatenated, not combined: (x + 1) + (x + 2) gives terms [x, x] with
            // constant 3.
            return new Expression(expression.Terms.AddRange(other.Terms), expression.Constant + other.Constant);
        }

        /// Returns an expression with the contents of `expression` and `term` combined.
        public static Expression operator +(Expression expression, Term term)
        {
            return new Expression(expression.Terms.Add(term), expression.Constant);
        }

        /// Returns an expression with the contents of `expression` and `variable` combined.
        public static Expression operator +(Expression expression, Variable variable)
        {
            return new Expression(expression.Terms.Add(new Term(variable, 1)), expression.Constant);
        }

        /// Constructs the negation of `expression`: –`expression`.
        public static Expression operator -(Expression expression)
        {
            // Negation flips the sign of every term and of the constant.
            return new Expression(
                ImmutableArray<Term>.CreateRange(expression.Terms, term => -term), -expression.Constant);
        }

        /// Returns a copy of this expression with `value` subtracted from its constant term.
        public static Expression operator -(Expression expression, float value)
        {
            return expression - (double)value;
        }

        /// Returns a copy of this expression with `value` subtracted from it constant term.
        public static Expression operator -(Expression expression, double value)
        {
            return new Expression(expression.Terms, expression.Constant - value);
        }

        /// Returns a copy of this expression with `value` subtracted from its negated constant term.
        public static Expression operator -(float value, Expression expression)
        {
            return ((double)value - expression);
        }

        /// Returns a copy of this expression with `value` subtracted from its negated constant term.
        public static Expression operator -(double value, Expression expression)
        {
            // This computes value - e as -e + value: 5 - (x + 2) gives -x + 3.
            var negated = -expression;
            return (negated + value);
        }

        /// Returns an expression with `expression` and the negation of `term` combined.
        public static Expression operator -(Expression expression, Term term)
        {
            return (expression + (-term));
        }


        /// Returns an expression with `expression` and the negation of `variable` combined.
        public static Expression operator -(Expression expression, Variable variable)
        {
            // Subtracting a variable appends a term with coefficient -1; it does not remove an
            // existing term.
            return (expression + new Term(variable, -1));
        }


        /// Returns an expression with the `expression` and the negation of `other` combined.
        public static Expression operator -(Expression expression, Expression other)
        {
            return (expression + (-other));
        }

        /// Returns a partial constraint with the expression on the left-hand side and the given relation.
        public static PartialConstraint operator |(Expression expression, WeightedRelation relation)
        {
            return new PartialConstraint(expression, relation);
        }

        /// Returns an expression with `expression` multiplied by `value`.
        public static Expression operator *(Expression expression, float value)
        {
            return expression * (double)value;
        }

        /// Returns an expression with `expression` multiplied by `value`.
        public static Expression operator *(Expression expression, double value)
        {
            // The constant is scaled as well as the terms: (x + 2) * 3 gives 3x + 6.
            return new Expression(
                ImmutableArray<Term>.CreateRange(expression.Terms, x => x * value), expression.Constant * value);
        }

        /// Returns an expression with `expression` multiplied by `value`.
        public static Expression operator *(float value, Expression expression)
        {
            return (expression * value);
        }

        /// Returns an expression with `expression` multiplied by `value`.
        public static Expression operator *(double value, Expression expression)
        {
            return (expression * value);
        }

        /// Returns an expression with `expression` divided by `value`.
        public static Expression operator /(Expression expression, float value)
        {
            return expression / (double)value;
        }

        /// Returns an expression with `expression` divided by `value`.
        public static Expression operator /(Expression expression, double value)
        {
            // In double arithmetic, dividing by zero makes the constant infinite or NaN instead of
            // throwing.
            var t = value;
            return new Expression(
                ImmutableArray<Term>.CreateRange(expression.Terms, term => term / t), expression.Constant / t);
        }

        /// Returns a Boolean value that indicates whether two expressions are equal.
        public static bool operator ==(Expression left, Expression right)
        {
            // A null on either side is handled before Equals is called on left.
            return object.Equals(left, right);
        }

        public static bool operator !=(Expression left, Expression right)
        {
            return !object.Equals(left, right);
        }
        public override string ToString()
        {
            var res = new List<string>();
            foreach (var term in Terms)
            {
                res.Add(term.ToString());
            }
            // Terms are joined with no separator.
            var result = string.Join("", res);
            if (Constant == 0)
            {
                return result;
            }
            else if (Constant > 0)
            {
                return result + " -" + Constant;
            }
            return result + " " + Constant;
        }
    }
}
