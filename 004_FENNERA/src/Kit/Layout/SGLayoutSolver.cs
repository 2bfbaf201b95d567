/*
 * Queues constraint additions and removals and applies them to one Solver in a batch.
 * AddConstraint and RemoveConstraint cancel each other's pending entries and skip changes the
 * solver already holds. NeedCalculation reports whether a flush is due, and Prepare hands this
 * object to the owner's callback. Calculation applies removals, then additions, then refreshes the
 * variables.
 */
using System;
using System.Collections.Generic;
using FENNERA.Kit.Cassowary;
using UnityEngine;

namespace FENNERA.Kit.Layout
{
    class SGLayoutSolver
    {
        private bool needCalculation = false;
        private Solver _slover = new Solver();
        private List<Constraint> _willAddConstraint = new List<Constraint>();
        private List<Constraint> _willRemoveConstraint = new List<Constraint>();
        Action<SGLayoutSolver> onPrepareAction;
        internal SGLayoutSolver(Action<SGLayoutSolver> onPrepareAction)
        {
            this.onPrepareAction = onPrepareAction;
        }

        public bool NeedCalculation
        {
            set
            {
                this.needCalculation = value;
            }
            get
            {
                // True while any change is queued, even when the flag is false. Calculation clears
                // the queues but not the flag.
                return needCalculation || (_willAddConstraint.Count + _willRemoveConstraint.Count) > 0;
            }
        }

        public void AddConstraint(Constraint constraint)
        {
            // Dropping a pending removal first means remove-then-add on an installed constraint
            // leaves it installed with nothing queued.
            _willRemoveConstraint.Remove(constraint);
            if (_slover.HasConstraint(constraint))
                return;
            if (_willAddConstraint.Contains(constraint))
                return;
            _willAddConstraint.Add(constraint);
        }

        public void AddConstraints(Constraint[] constraints)
        {
            foreach (var c in constraints)
            {
                AddConstraint(c);
            }
        }

        public void RemoveConstraint(Constraint constraint)
        {
            // An add followed by a remove before Calculation likewise leaves nothing queued.
            _willAddConstraint.Remove(constraint);
            if (!_slover.HasConstraint(constraint))
                return;
            if (_willRemoveConstraint.Contains(constraint))
                return;
            _willRemoveConstraint.Add(constraint);
        }

        public void Prepare()
        {
            onPrepareAction?.Invoke(this);
        }

        public void Calculation()
        {
            if (_willRemoveConstraint.Count > 0)
            {
                foreach (var c in _willRemoveConstraint)
                {
                    // Each edit is caught separately, so one failing constraint is logged and the
                    // rest of the batch still applies.
                    try
                    {
                        _slover.RemoveConstraint(c);
                    }
                    catch (Exception e)
                    {
                        SGLog.Error("SGLayoutSolver.Calculation.RemoveConstraint err:\n", e.StackTrace);
                    }

                }
                _willRemoveConstraint.Clear();
            }

            if (_willAddConstraint.Count > 0)
            {
                foreach (var c in _willAddConstraint)
                {
                    try
                    {
                        _slover.AddConstraint(c);
                    }
                    catch (Exception e)
                    {
                        SGLog.Error("SGLayoutSolver.Calculation.AddConstraint err:\n", e.StackTrace);
                    }

                }
                _willAddConstraint.Clear();
            }
            // Runs even when both queues were empty.
            _slover.FetchChanges();
            _slover.UpdateVariables();
        }
    }
}
