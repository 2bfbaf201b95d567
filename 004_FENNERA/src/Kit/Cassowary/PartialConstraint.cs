namespace FENNERA.Kit.Cassowary
{
    /**
     An incomplete constraint that you can create by using an operator to
      combine an <see cref="Expression"/> and a <see cref="WeightedRelation"/>.
     You use a partial constraint to build a constraint using the `|` operator to specify the right-hand side of the constraint    */
    internal class PartialConstraint
    {
        public PartialConstraint(Expression Expression, WeightedRelation Relation)
        {
            this.Expression = Expression;
            this.Relation = Relation;
        }

        public readonly Expression Expression;
        public readonly WeightedRelation Relation;


        /// <summary>
        /// The right-hand side is subtracted into the expression: (x + 2) | relation | 5 gives x -
        /// 3 against the relation.
        /// </summary>
        public static Constraint operator |(PartialConstraint partial, double value)
        {
            return new Constraint(partial.Expression - value, partial.Relation);
        }
        public static Constraint operator |(PartialConstraint partial, float value)
        {
            return partial | (double)value;
        }

        /// <summary>
        /// A value written on the left produces the same constraint as one written on the right;
        /// the value is not mirrored to the other side.
        /// </summary>
        public static Constraint operator |(double value, PartialConstraint partial)
        {
            return (partial | value);
        }
        public static Constraint operator |(float value, PartialConstraint partial)
        {
            return partial | value;
        }


        /// <summary>
        /// A variable on the right becomes a term with coefficient -1 in the stored expression.
        /// </summary>
        public static Constraint operator |(PartialConstraint partial, Variable variable)
        {
            return new Constraint(partial.Expression - variable, partial.Relation);
        }

        public static Constraint operator |(PartialConstraint partial, Term term)
        {
            return new Constraint(partial.Expression - term, partial.Relation);
        }

        public static Constraint operator |(PartialConstraint partial, Expression expression)
        {
            return new Constraint(partial.Expression - expression, partial.Relation);
        }
    }
}
