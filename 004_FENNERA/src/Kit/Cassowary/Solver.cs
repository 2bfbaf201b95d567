/*
 * Solves linear constraints of differing strengths incrementally, using the Cassowary form of the
 * simplex method. Each constraint becomes a tableau row in _rows, keyed by its basic symbol.
 * CreateRow adds the slack, error and dummy symbols and records them in one Tag per constraint.
 * Error symbols are weighted by strength in _objective, which primal Optimize minimises after
 * every add or remove. Edit variables are non-required equality constraints whose constant
 * SuggestValue shifts, after which DualOptimize repairs rows that went negative. Solved values are
 * read as row constants; UpdateVariables writes them out, and FetchChanges returns the
 * differences.
 */
using System;
using System.Collections.Generic;

namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// Incremental Cassowary solver: constraints are added and removed one at a time and the
    /// tableau is kept optimal with the simplex method; non-required constraints are met as well
    /// as their strengths allow. UpdateVariables writes the solution into the variables.
    /// </summary>
    internal sealed class Solver
    {
        /// <summary>
        /// Maps each added constraint to its Tag, whose Marker and Other symbols locate the
        /// constraint in the tableau for removal and editing.
        /// </summary>
        private readonly Dictionary<Constraint, Tag> _constraints = new Dictionary<Constraint, Tag>();
        /// <summary>
        /// Maps each basic symbol to its row. The SymbolComparer order fixes which candidate the
        /// pivot searches meet first, so iteration is repeatable.
        /// </summary>
        private readonly SortedDictionary<Symbol, Row> _rows = new SortedDictionary<Symbol, Row>(SymbolComparer.Instance);
        /// <summary>
        /// Holds the external symbol for each variable, created the first time a constraint
        /// mentions it.
        /// </summary>
        private readonly Dictionary<Variable, Symbol> _vars = new Dictionary<Variable, Symbol>();
        private readonly Dictionary<Variable, EditInfo> _edits = new Dictionary<Variable, EditInfo>();
        /// <summary>
        /// Restricted basic symbols whose row constant went negative. Substitute and SuggestValue
        /// add to it, and DualOptimize drains it.
        /// </summary>
        private readonly List<Symbol> _infeasibleRows = new List<Symbol>();
        /// <summary>
        /// The last values reported by FetchChanges, so the next call reports only differences.
        /// </summary>
        private readonly Dictionary<Variable, double> _published = new Dictionary<Variable, double>();
        private Row _objective = new Row();
        /// <summary>
        /// Set only while AddWithArtificialVariable runs, so that Substitute keeps it in step with
        /// pivots.
        /// </summary>
        private Row _artificial;
        /// <summary>
        /// Source of symbol ids: each NewSymbol takes the next one, and Reset restarts the count at
        /// 1.
        /// </summary>
        private long _idTick = 1;

        private Symbol NewSymbol(SymbolType type)
        {
            return new Symbol(type, _idTick++);
        }

        #region Constraints
        public bool HasConstraint(Constraint constraint)
        {
            return constraint != null && _constraints.ContainsKey(constraint);
        }

        public void AddConstraint(Constraint constraint)
        {
            if (constraint == null) throw new ArgumentNullException(nameof(constraint));
            // Adding the same constraint twice is rejected rather than entered twice.
            if (_constraints.ContainsKey(constraint))
                throw new DuplicateConstraintException(constraint);

            // CreateRow also adds any error terms to _objective before a subject is chosen.
            Row row = CreateRow(constraint, out Tag tag);
            Symbol subject = ChooseSubject(row, tag);

            // A row of only dummies is satisfiable only if its constant is already zero; its
            // marker then stands for it in the tableau.
            if (subject.IsInvalid && AllDummies(row))
            {
                if (!Row.NearZero(row.Constant))
                    throw new UnsatisfiableConstraintException(constraint);
                subject = tag.Marker;
            }

            // With no external symbol or negative marker to solve for, the artificial-variable
            // phase decides feasibility.
            if (subject.IsInvalid)
            {
                if (!AddWithArtificialVariable(row))
                    throw new UnsatisfiableConstraintException(constraint);
            }
            else
            {
                // Solving turns the row into subject = rest. Substitute then replaces the subject
                // in every other row and in the objective, so each symbol is basic in at most one
                // row and appears nowhere else.
                row.SolveFor(subject);
                Substitute(subject, row);
                _rows[subject] = row;
            }

            // Recorded only after the row is in place, so an exception above leaves the constraint
            // out of _constraints.
            _constraints[constraint] = tag;
            // Minimises the weighted errors again with the new row in the tableau.
            Optimize(_objective);
        }

        public void RemoveConstraint(Constraint constraint)
        {
            if (constraint == null || !_constraints.TryGetValue(constraint, out Tag tag))
                throw new UnknownConstraintException(constraint);
            _constraints.Remove(constraint);

            // The error terms leave the objective first, so the re-optimisation below no longer
            // pays for this constraint.
            RemoveConstraintEffects(constraint, tag);

            // A basic marker's row can be dropped directly, because Substitute has already removed
            // the marker from every other row.
            if (_rows.TryGetValue(tag.Marker, out Row row))
            {
                _rows.Remove(tag.Marker);
            }
            else
            {
                // Otherwise the marker is pivoted into the basis through the row
                // GetMarkerLeavingRow picks, and that row is then discarded instead of stored.
                Symbol leaving = GetMarkerLeavingRow(tag.Marker);
                if (leaving.IsInvalid)
                    throw new InternalSolverException("failed to find leaving row");
                row = _rows[leaving];
                _rows.Remove(leaving);
                row.SolveFor(leaving, tag.Marker);
                Substitute(tag.Marker, row);
            }

            Optimize(_objective);
        }
        #endregion

        #region Edit variables
        public bool HasEditVariable(Variable variable)
        {
            return _edits.ContainsKey(variable);
        }

        public void AddEditVariable(Variable variable, double strength)
        {
            if (_edits.ContainsKey(variable))
                throw new DuplicateEditVariableException(variable);
            // Clipping happens before the check, so any strength that clips to Required is
            // refused; an edit has to be breakable for suggestions to move it.
            strength = Strength.Clip(strength);
            if (strength == Strength.Required)
                throw new BadRequiredStrengthException();
            // The edit is the constraint variable = 0 at the given strength. SuggestValue later
            // shifts its constant, starting from the 0 recorded below.
            var constraint = new Constraint(Expression.From(variable), RelationalOperator.Equal, strength);
            AddConstraint(constraint);
            _edits[variable] = new EditInfo(_constraints[constraint], constraint, 0f);
        }

        public void RemoveEditVariable(Variable variable)
        {
            if (!_edits.TryGetValue(variable, out EditInfo info))
                throw new UnknownEditVariableException(variable);
            RemoveConstraint(info.Constraint);
            _edits.Remove(variable);
        }

        /// <summary>
        /// Moves an edit variable's wanted value; the tableau is repaired with the dual simplex.
        /// </summary>
        public void SuggestValue(Variable variable, double value)
        {
            if (!_edits.TryGetValue(variable, out EditInfo info))
                throw new UnknownEditVariableException(variable);

            // Example: a previous suggestion of 3 and a new value of 5 give a delta of 2; only
            // this difference is pushed into the tableau.
            double delta = value - info.Constant;
            _edits[variable] = new EditInfo(info.Tag, info.Constraint, (float)value);

            // When the first error symbol is basic, its row absorbs -delta directly, and a
            // negative result queues it as infeasible.
            if (_rows.TryGetValue(info.Tag.Marker, out Row row))
            {
                if (row.Add(-delta) < 0.0)
                    _infeasibleRows.Add(info.Tag.Marker);
                DualOptimize();
                return;
            }

            // When the second error symbol is basic, its row absorbs +delta instead.
            if (_rows.TryGetValue(info.Tag.Other, out row))
            {
                if (row.Add(delta) < 0.0)
                    _infeasibleRows.Add(info.Tag.Other);
                DualOptimize();
                return;
            }

            // Otherwise the marker is non-basic, and every row that mentions it shifts by delta
            // times its coefficient. For example, a coefficient of -0.5 with delta 2 lowers that
            // row by 1. Only restricted rows are queued.
            foreach (var pair in _rows)
            {
                double coefficient = pair.Value.CoefficientFor(info.Tag.Marker);
                if (coefficient != 0.0 && pair.Value.Add(delta * coefficient) < 0.0 && pair.Key.IsRestricted)
                    _infeasibleRows.Add(pair.Key);
            }
            DualOptimize();
        }
        #endregion

        #region Results
        private double ValueOf(Symbol symbol)
        {
            // Non-basic symbols sit at zero in a simplex solution, so a variable without a row
            // reads as 0.
            return _rows.TryGetValue(symbol, out Row row) ? row.Constant : 0.0;
        }

        /// <summary>
        /// Variables whose solved value differs from the one of the previous call, with the new
        /// value; the variables themselves are not written.
        /// </summary>
        public List<KeyValuePair<Variable, double>> FetchChanges()
        {
            var changes = new List<KeyValuePair<Variable, double>>();
            foreach (var pair in _vars)
            {
                double value = ValueOf(pair.Value);
                // A value within NearZero of the last published one is skipped. The first call
                // reports every known variable, because nothing has been published yet.
                if (_published.TryGetValue(pair.Key, out double old) && Row.NearZero(old - value))
                    continue;
                _published[pair.Key] = value;
                changes.Add(new KeyValuePair<Variable, double>(pair.Key, value));
            }
            return changes;
        }

        /// <summary>
        /// Writes the solved value into every variable the solver knows.
        /// </summary>
        public void UpdateVariables()
        {
            foreach (var pair in _vars)
            {
                // Solved in double and stored as float.
                pair.Key.Value = (float)ValueOf(pair.Value);
            }
        }

        public void Reset()
        {
            _constraints.Clear();
            _rows.Clear();
            _vars.Clear();
            _edits.Clear();
            _infeasibleRows.Clear();
            _published.Clear();
            // A fresh objective drops all error weights from earlier constraints.
            _objective = new Row();
            _artificial = null;
            _idTick = 1;
        }
        #endregion

        #region Simplex
        private Symbol GetVarSymbol(Variable variable)
        {
            if (!_vars.TryGetValue(variable, out Symbol symbol))
            {
                symbol = NewSymbol(SymbolType.External);
                _vars[variable] = symbol;
            }
            return symbol;
        }

        /// <summary>
        /// Builds the tableau row of a constraint, with basic variables replaced by their rows and
        /// the slack / error / dummy symbols its relation and strength need.
        /// </summary>
        private Row CreateRow(Constraint constraint, out Tag tag)
        {
            Expression expression = constraint.Expression;
            var row = new Row(expression.Constant);
            tag = new Tag();

            foreach (Term term in expression.Terms)
            {
                if (Row.NearZero(term.Coefficient))
                    continue;
                Symbol symbol = GetVarSymbol(term.Variable);
                // A variable that is already basic is replaced by its row, so the new row refers
                // only to non-basic symbols.
                if (_rows.TryGetValue(symbol, out Row basic))
                    row.Insert(basic, term.Coefficient);
                else
                    row.Insert(symbol, term.Coefficient);
            }

            double strength = Strength.Clip(constraint.Strength);
            switch (constraint.Operator)
            {
                case RelationalOperator.LessThanOrEqual:
                case RelationalOperator.GreaterThanOrEqual:
                {
                    // For <= the slack enters with +1, and for >= with -1. A non-required error
                    // symbol gets the opposite sign so it can absorb the violation, and its weight
                    // in the objective is the strength.
                    double coefficient = constraint.Operator == RelationalOperator.LessThanOrEqual ? 1.0 : -1.0;
                    Symbol slack = NewSymbol(SymbolType.Slack);
                    tag.Marker = slack;
                    row.Insert(slack, coefficient);
                    if (strength < Strength.Required)
                    {
                        Symbol error = NewSymbol(SymbolType.Error);
                        tag.Other = error;
                        row.Insert(error, -coefficient);
                        _objective.Insert(error, strength);
                    }
                    break;
                }
                case RelationalOperator.Equal:
                {
                    // A non-required equality gets two error symbols, one for each direction, both
                    // weighted by strength, so deviation either way costs strength per unit.
                    if (strength < Strength.Required)
                    {
                        Symbol errPlus = NewSymbol(SymbolType.Error);
                        Symbol errMinus = NewSymbol(SymbolType.Error);
                        tag.Marker = errPlus;
                        tag.Other = errMinus;
                        row.Insert(errPlus, -1.0);
                        row.Insert(errMinus, 1.0);
                        _objective.Insert(errPlus, strength);
                        _objective.Insert(errMinus, strength);
                    }
                    else
                    {
                        // A required equality gets a dummy, which only marks the row for later
                        // removal.
                        Symbol dummy = NewSymbol(SymbolType.Dummy);
                        tag.Marker = dummy;
                        row.Insert(dummy);
                    }
                    break;
                }
            }

            // The row's constant must be non-negative to stay feasible.
            if (row.Constant < 0.0)
                row.ReverseSign();
            return row;
        }

        /// <summary>
        /// An external symbol if the row has one, else a slack / error marker with a negative
        /// coefficient, else invalid.
        /// </summary>
        private static Symbol ChooseSubject(Row row, Tag tag)
        {
            // The first external symbol in cell order is taken, whatever its coefficient.
            foreach (var cell in row.Cells)
            {
                if (cell.Key.Type == SymbolType.External)
                    return cell.Key;
            }
            // A marker qualifies only with a negative coefficient, so solving for it against the
            // row's non-negative constant gives it a non-negative value.
            if (tag.Marker.IsPivotable && row.CoefficientFor(tag.Marker) < 0.0)
                return tag.Marker;
            if (tag.Other.IsPivotable && row.CoefficientFor(tag.Other) < 0.0)
                return tag.Other;
            return Symbol.Invalid;
        }

        private static bool AllDummies(Row row)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.Key.Type != SymbolType.Dummy)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a row with no usable subject through an artificial variable: minimising it finds
        /// whether the row can be satisfied.
        /// </summary>
        private bool AddWithArtificialVariable(Row row)
        {
            // The artificial symbol gets its own copy of the row in the tableau, while _artificial
            // holds a second copy as the objective to minimise.
            Symbol art = NewSymbol(SymbolType.Slack);
            _rows[art] = new Row(row);
            _artificial = new Row(row);

            Optimize(_artificial);
            // The row is satisfiable only when the artificial objective reaches zero.
            bool success = Row.NearZero(_artificial.Constant);
            _artificial = null;

            // If the artificial symbol is still basic, it is pivoted out before being dropped; a
            // row with no cells left is simply removed.
            if (_rows.TryGetValue(art, out Row basic))
            {
                _rows.Remove(art);
                if (basic.Cells.Count == 0)
                    return success;
                Symbol entering = AnyPivotableSymbol(basic);
                if (entering.IsInvalid)
                    return false;
                basic.SolveFor(art, entering);
                Substitute(entering, basic);
                _rows[entering] = basic;
            }

            // Finally, the artificial symbol is erased from every row and from the objective.
            foreach (var pair in _rows)
                pair.Value.Remove(art);
            _objective.Remove(art);
            return success;
        }

        private void Substitute(Symbol symbol, Row row)
        {
            foreach (var pair in _rows)
            {
                pair.Value.Substitute(symbol, row);
                // Only restricted basics must stay non-negative; those that went negative are
                // queued for DualOptimize.
                if (pair.Key.IsRestricted && pair.Value.Constant < 0.0)
                    _infeasibleRows.Add(pair.Key);
            }
            _objective.Substitute(symbol, row);
            _artificial?.Substitute(symbol, row);
        }

        /// <summary>
        /// Primal simplex: pivots until no objective coefficient is negative.
        /// </summary>
        private void Optimize(Row objective)
        {
            // Each pass takes the first objective cell with a negative coefficient and pivots it
            // in against the minimum-ratio row. The loop stops when no such cell is left. If no
            // restricted row has a negative coefficient for the entering symbol, the objective
            // could fall without bound.
            while (true)
            {
                Symbol entering = GetEnteringSymbol(objective);
                if (entering.IsInvalid)
                    return;
                Symbol leaving = GetLeavingRow(entering);
                if (leaving.IsInvalid)
                    throw new InternalSolverException("the objective is unbounded");
                Row row = _rows[leaving];
                _rows.Remove(leaving);
                row.SolveFor(leaving, entering);
                Substitute(entering, row);
                _rows[entering] = row;
            }
        }

        /// <summary>
        /// Dual simplex: repairs rows whose constant went negative after a suggested value.
        /// </summary>
        private void DualOptimize()
        {
            while (_infeasibleRows.Count > 0)
            {
                // Rows are taken last in, first out; a row that is already repaired or no longer
                // basic is skipped.
                Symbol leaving = _infeasibleRows[_infeasibleRows.Count - 1];
                _infeasibleRows.RemoveAt(_infeasibleRows.Count - 1);
                if (!_rows.TryGetValue(leaving, out Row row) || row.Constant >= 0.0)
                    continue;
                Symbol entering = GetDualEnteringSymbol(row);
                if (entering.IsInvalid)
                    throw new InternalSolverException("dual optimize failed");
                _rows.Remove(leaving);
                row.SolveFor(leaving, entering);
                Substitute(entering, row);
                _rows[entering] = row;
            }
        }

        private static Symbol GetEnteringSymbol(Row objective)
        {
            foreach (var cell in objective.Cells)
            {
                if (cell.Key.Type != SymbolType.Dummy && cell.Value < 0.0)
                    return cell.Key;
            }
            return Symbol.Invalid;
        }

        private Symbol GetDualEnteringSymbol(Row row)
        {
            Symbol entering = Symbol.Invalid;
            double ratio = double.MaxValue;
            foreach (var cell in row.Cells)
            {
                if (cell.Value > 0.0 && cell.Key.Type != SymbolType.Dummy)
                {
                    // Example: objective coefficients 2 and 3 against row coefficients 1 and 6
                    // give ratios 2 and 0.5, so the second symbol enters.
                    double r = _objective.CoefficientFor(cell.Key) / cell.Value;
                    if (r < ratio)
                    {
                        ratio = r;
                        entering = cell.Key;
                    }
                }
            }
            return entering;
        }

        private static Symbol AnyPivotableSymbol(Row row)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.Key.IsPivotable)
                    return cell.Key;
            }
            return Symbol.Invalid;
        }

        /// <summary>
        /// The restricted row that limits the entering symbol most (minimum ratio test).
        /// </summary>
        private Symbol GetLeavingRow(Symbol entering)
        {
            // Example: one row with constant 4 and coefficient -2 and another with constant 3 and
            // coefficient -1 give ratios 2 and 3. The first row leaves, because the entering
            // symbol can rise only to 2 before that row turns negative.
            double ratio = double.MaxValue;
            Symbol found = Symbol.Invalid;
            foreach (var pair in _rows)
            {
                if (!pair.Key.IsRestricted)
                    continue;
                double coefficient = pair.Value.CoefficientFor(entering);
                if (coefficient < 0.0)
                {
                    double r = -pair.Value.Constant / coefficient;
                    if (r < ratio)
                    {
                        ratio = r;
                        found = pair.Key;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// The row to pivot out when removing a constraint whose marker is not basic.
        /// </summary>
        private Symbol GetMarkerLeavingRow(Symbol marker)
        {
            // Tracks three candidates, preferred in this order: the smallest ratio among rows with
            // a negative marker coefficient, the smallest among rows with a positive one, and an
            // external row.
            double r1 = double.MaxValue;
            double r2 = double.MaxValue;
            Symbol first = Symbol.Invalid;
            Symbol second = Symbol.Invalid;
            Symbol third = Symbol.Invalid;
            foreach (var pair in _rows)
            {
                double c = pair.Value.CoefficientFor(marker);
                if (c == 0.0)
                    continue;
                // External rows take no part in the ratio tests; the last one seen is kept as the
                // fallback.
                if (pair.Key.Type == SymbolType.External)
                {
                    third = pair.Key;
                }
                else if (c < 0.0)
                {
                    double r = -pair.Value.Constant / c;
                    if (r < r1)
                    {
                        r1 = r;
                        first = pair.Key;
                    }
                }
                else
                {
                    double r = pair.Value.Constant / c;
                    if (r < r2)
                    {
                        r2 = r;
                        second = pair.Key;
                    }
                }
            }
            if (!first.IsInvalid) return first;
            if (!second.IsInvalid) return second;
            return third;
        }

        private void RemoveConstraintEffects(Constraint constraint, Tag tag)
        {
            // Only error symbols carry an objective weight, so slack and dummy markers need no
            // cleanup here.
            if (tag.Marker.Type == SymbolType.Error)
                RemoveMarkerEffects(tag.Marker, Strength.Clip(constraint.Strength));
            if (tag.Other.Type == SymbolType.Error)
                RemoveMarkerEffects(tag.Other, Strength.Clip(constraint.Strength));
        }

        private void RemoveMarkerEffects(Symbol marker, double strength)
        {
            // Inserting with -strength cancels the weight CreateRow added; a basic marker is
            // cancelled through its row instead.
            if (_rows.TryGetValue(marker, out Row row))
                _objective.Insert(row, -strength);
            else
                _objective.Insert(marker, -strength);
        }
        #endregion
    }
}
