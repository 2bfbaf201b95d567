using System.Collections.Generic;

namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// A solver-internal unknown: an external variable, or a slack, error or dummy symbol that a
    /// constraint brings in. Symbols order by creation, which keeps pivoting deterministic.
    /// </summary>
    internal sealed class Symbol
    {
        public static readonly Symbol Invalid = new Symbol(SymbolType.Invalid, 0);

        public Symbol(SymbolType type, long id)
        {
            Type = type;
            Id = id;
        }

        public readonly SymbolType Type;
        public readonly long Id;

        public bool IsInvalid => Type == SymbolType.Invalid;

        /// <summary>
        /// Slack and error symbols may leave or enter the basis when pivoting.
        /// </summary>
        public bool IsPivotable => Type == SymbolType.Slack || Type == SymbolType.Error;

        public bool IsRestricted => Type != SymbolType.External;

        public override string ToString()
        {
            return Type.ToString()[0] + Id.ToString();
        }
    }

    internal sealed class SymbolComparer : IComparer<Symbol>
    {
        public static readonly SymbolComparer Instance = new SymbolComparer();

        public int Compare(Symbol x, Symbol y)
        {
            return x.Id.CompareTo(y.Id);
        }
    }

    /// <summary>
    /// The symbols a constraint put into the tableau: the marker identifies its row, the other is
    /// its second error symbol (or invalid).
    /// </summary>
    internal sealed class Tag
    {
        public Symbol Marker = Symbol.Invalid;
        public Symbol Other = Symbol.Invalid;
    }

    /// <summary>
    /// One tableau row: constant + Σ coefficient × symbol.
    /// </summary>
    internal sealed class Row
    {
        private const double Epsilon = 1.0e-8;

        public static bool NearZero(double value)
        {
            return value < 0.0 ? -value < Epsilon : value < Epsilon;
        }

        public Row(double constant = 0.0)
        {
            Constant = constant;
            Cells = new SortedDictionary<Symbol, double>(SymbolComparer.Instance);
        }

        public Row(Row other)
        {
            Constant = other.Constant;
            Cells = new SortedDictionary<Symbol, double>(other.Cells, SymbolComparer.Instance);
        }

        public double Constant;
        public readonly SortedDictionary<Symbol, double> Cells;

        /// <summary>
        /// Adds to the constant and returns the new constant.
        /// </summary>
        public double Add(double value)
        {
            return Constant += value;
        }

        public void Insert(Symbol symbol, double coefficient = 1.0)
        {
            Cells.TryGetValue(symbol, out double existing);
            double value = existing + coefficient;
            if (NearZero(value))
                Cells.Remove(symbol);
            else
                Cells[symbol] = value;
        }

        /// <summary>
        /// Adds another row times a coefficient to this one.
        /// </summary>
        public void Insert(Row other, double coefficient = 1.0)
        {
            Constant += other.Constant * coefficient;
            foreach (var cell in other.Cells)
            {
                Insert(cell.Key, cell.Value * coefficient);
            }
        }

        public void Remove(Symbol symbol)
        {
            Cells.Remove(symbol);
        }

        public void ReverseSign()
        {
            Constant = -Constant;
            var keys = new List<Symbol>(Cells.Keys);
            foreach (var key in keys)
            {
                Cells[key] = -Cells[key];
            }
        }

        /// <summary>
        /// Solves the row (taken as == 0) for the symbol: afterwards the row gives the symbol's
        /// value in terms of the others.
        /// </summary>
        public void SolveFor(Symbol symbol)
        {
            double coefficient = -1.0 / Cells[symbol];
            Cells.Remove(symbol);
            Constant *= coefficient;
            var keys = new List<Symbol>(Cells.Keys);
            foreach (var key in keys)
            {
                Cells[key] *= coefficient;
            }
        }

        /// <summary>
        /// For a row giving lhs: solves lhs = row for rhs.
        /// </summary>
        public void SolveFor(Symbol lhs, Symbol rhs)
        {
            Insert(lhs, -1.0);
            SolveFor(rhs);
        }

        public double CoefficientFor(Symbol symbol)
        {
            return Cells.TryGetValue(symbol, out double value) ? value : 0.0;
        }

        /// <summary>
        /// Replaces the symbol by the row that defines it.
        /// </summary>
        public void Substitute(Symbol symbol, Row row)
        {
            if (Cells.TryGetValue(symbol, out double coefficient))
            {
                Cells.Remove(symbol);
                Insert(row, coefficient);
            }
        }
    }
}
