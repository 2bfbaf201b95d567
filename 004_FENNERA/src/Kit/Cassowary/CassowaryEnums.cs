/*
 * Internal enums for constraint relations (at most, equal, at least) and for symbol kinds.
 */
namespace FENNERA.Kit.Cassowary
{
    internal enum RelationalOperator
    {
        LessThanOrEqual,
        Equal,
        GreaterThanOrEqual,
    }

    internal enum SymbolType
    {
        Invalid,
        External,
        Slack,
        Error,
        Dummy,
    }
}
