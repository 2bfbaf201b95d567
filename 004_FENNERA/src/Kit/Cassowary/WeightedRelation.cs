namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// The middle of `expression | relation | value`: a relational operator and the strength of the
    /// constraint it makes.
    /// </summary>
    internal sealed class WeightedRelation
    {
        public WeightedRelation(RelationalOperator op, double strength)
        {
            Operator = op;
            Strength = Cassowary.Strength.Clip(strength);
        }

        public readonly RelationalOperator Operator;

        public readonly double Strength;

        public static WeightedRelation Eq(double strength = Cassowary.Strength.Required)
        {
            return new WeightedRelation(RelationalOperator.Equal, strength);
        }

        public static WeightedRelation LessOrEq(double strength = Cassowary.Strength.Required)
        {
            return new WeightedRelation(RelationalOperator.LessThanOrEqual, strength);
        }

        public static WeightedRelation GreaterOrEq(double strength = Cassowary.Strength.Required)
        {
            return new WeightedRelation(RelationalOperator.GreaterThanOrEqual, strength);
        }
    }

    /// <summary>
    /// Constraint strengths: a symbolic weight a*1e6 + b*1e3 + c, so one strong violation outweighs
    /// any number of medium ones in practice. Required (1001001000) must hold exactly.
    /// </summary>
    internal static class Strength
    {
        public const double Required = 1001001000.0;
        public const double Strong = 1000000.0;
        public const double Medium = 1000.0;
        public const double Weak = 1.0;

        public static double Create(double a, double b, double c, double w = 1.0)
        {
            double result = 0.0;
            result += System.Math.Max(0.0, System.Math.Min(1000.0, a * w)) * 1000000.0;
            result += System.Math.Max(0.0, System.Math.Min(1000.0, b * w)) * 1000.0;
            result += System.Math.Max(0.0, System.Math.Min(1000.0, c * w));
            return result;
        }

        public static double Clip(double value)
        {
            return System.Math.Max(0.0, System.Math.Min(Required, value));
        }
    }
}
