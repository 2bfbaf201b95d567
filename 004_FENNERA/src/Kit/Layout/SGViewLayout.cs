/*
 * Keeps a tree of layout views whose positions and sizes come from a constraint solver. Each view
 * reaches its parent and children through SupViewLayout and SubViewLayouts. A view whose
 * HadLayoutSolver is true owns an SGLayoutSolver, and the views below it, down to the next owner,
 * share that solver. MakeConstraints, UpdateConstraints and RemakeConstraints turn builder calls
 * into items stored on the deepest view that both ends of a constraint share, and feed those items
 * to the shared solver. LayoutIfNeeded runs the solver when it is flagged; its
 * PrepareToCalculation callback adds per-view size constraints, solves in three rounds and writes
 * the results back as frames relative to each parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FENNERA.Kit.Cassowary;

namespace FENNERA.Kit.Layout
{
    public abstract class SGViewLayout : SGViewRect
    {
        /// <summary>
        /// Log tag for the slow-layout message in LayoutIfNeeded.
        /// </summary>
        private static string TAG = "SGViewLayout";

        /// <summary>
        /// Builds SGViewAttribute values that name one edge, center or size of this view; the
        /// constructor creates it once.
        /// </summary>
        public readonly LayoutAttributes Attributes;

        /// <summary>
        /// Gives one SGViewAttribute for each layout attribute of its owning view. The view is held
        /// through a WeakReference, so once the view is collected the private layout property
        /// yields null, and any attribute built after that refers to null.
        /// </summary>
        public class LayoutAttributes
        {
            private readonly WeakReference<SGViewLayout> layoutWeak;
            internal LayoutAttributes(SGViewLayout viewLayout)
            {
                layoutWeak = new WeakReference<SGViewLayout>(viewLayout);
            }

            private SGViewLayout layout
            {
                get
                {
                    SGViewLayout layout = null;
                    layoutWeak?.TryGetTarget(out layout);
                    return layout;
                }
            }

            /// <summary>
            /// Each getter builds a new SGViewAttribute on every access instead of caching one.
            /// </summary>
            public SGViewAttribute Left { get { return new SGViewAttribute(layout, LayoutAttribute.Left); } }
            public SGViewAttribute Right { get { return new SGViewAttribute(layout, LayoutAttribute.Right); } }
            public SGViewAttribute Top { get { return new SGViewAttribute(layout, LayoutAttribute.Top); } }
            public SGViewAttribute Bottom { get { return new SGViewAttribute(layout, LayoutAttribute.Bottom); } }
            public SGViewAttribute CenterX { get { return new SGViewAttribute(layout, LayoutAttribute.CenterX); } }
            public SGViewAttribute CenterY { get { return new SGViewAttribute(layout, LayoutAttribute.CenterY); } }
            public SGViewAttribute Width { get { return new SGViewAttribute(layout, LayoutAttribute.Width); } }
            public SGViewAttribute Height { get { return new SGViewAttribute(layout, LayoutAttribute.Height); } }
        }

        /// <summary>
        /// These serve as constraint weights in GetAutoLayoutWidthConstraints and
        /// GetAutoLayoutHeightConstraints. Hugging at 1 lets a view grow past its intrinsic size
        /// cheaply, while compression at 1000000 strongly resists shrinking below it.
        /// </summary>
        private double _horizontalHuggingPriority = 1;
        private double _verticalHuggingPriority = 1;
        private double _horizontalCompressionPriority = 1000000;
        private double _verticalCompressionPriority = 1000000;

        public double HorizontalHuggingPriority
        {
            get
            {
                return _horizontalHuggingPriority;
            }
            set
            {
                // Setting the same value does nothing. Any real change in the four priority
                // setters sets AdapteLayoutWillChange, which drops the current size constraints
                // from the solver and flags a new calculation.
                if (_horizontalHuggingPriority == value) return;
                _horizontalHuggingPriority = value;
                AdapteLayoutWillChange = true;
            }
        }
        public double VerticalHuggingPriority
        {
            get
            {
                return _verticalHuggingPriority;
            }
            set
            {
                if (_verticalHuggingPriority == value) return;
                _verticalHuggingPriority = value;
                AdapteLayoutWillChange = true;
            }
        }
        public double HorizontalCompressionPriority
        {
            get
            {
                return _horizontalCompressionPriority;
            }
            set
            {
                if (_horizontalCompressionPriority == value) return;
                _horizontalCompressionPriority = value;
                AdapteLayoutWillChange = true;
            }
        }
        public double VerticalCompressionPriority
        {
            get
            {
                return _verticalCompressionPriority;
            }
            set
            {
                if (_verticalCompressionPriority == value) return;
                _verticalCompressionPriority = value;
                AdapteLayoutWillChange = true;
            }
        }

        /// <summary>
        /// Both flags start true, so the first PrepareToCalculation builds the custom and adapter
        /// constraints. The setters below react only to a change from false to true.
        /// </summary>
        private bool _customLayoutWillChange = true;
        private bool _adapteLayoutWillChange = true;

        /// <summary>
        /// Items whose InstallView is this view, meaning this view is the deepest one that both
        /// ends of the constraint share. Other views read and change this list directly during
        /// install and removal.
        /// </summary>
        private List<SGConstraintItem> InstallConstraintList = new List<SGConstraintItem>();

        /// <summary>
        /// Constraints that UpdateCustomConstraints and the two adapter passes have added to the
        /// solver, kept so they can be removed when the matching flag is set again.
        /// </summary>
        private List<Constraint> CustomConstraintList = new List<Constraint>();
        private List<Constraint> AdapterConstraintList = new List<Constraint>();

        /// <summary>
        /// Only views that own a solver assign this field; other views find their solver through
        /// GetSolver.
        /// </summary>
        private SGLayoutSolver _solver;
        private SGLayoutRect _layoutRect;

        /// <summary>
        /// The solver lookup, constraint placement and every recursive pass walk the tree through
        /// this parent and the children below.
        /// </summary>
        protected abstract SGViewLayout SupViewLayout
        {
            get;
        }

        protected abstract SGViewLayout[] SubViewLayouts
        {
            get;
        }

        internal SGViewLayout(SGRect frame = default) : base(frame)
        {
            Attributes = new LayoutAttributes(this);
        }

        /// <summary>
        /// The three builders differ only in the flags they pass. Make appends. Update replaces
        /// this view's existing constraints that have the same attribute and right view. Remake
        /// first removes every constraint whose left side is this view. A null action does nothing.
        /// </summary>
        public void MakeConstraints(System.Action<SGConstraintMaker> action)
        {
            if (action == null)
            {
                return;
            }
            SGConstraintMaker maker = new SGConstraintMaker(this);
            action.Invoke(maker);
            SGConstraint[] constraints = SGConstraintMaker.InstallMaker(maker);
            InstallConstraints(constraints, false, false);
        }

        public void UpdateConstraints(System.Action<SGConstraintMaker> action)
        {
            if (action == null)
            {
                return;
            }
            SGConstraintMaker maker = new SGConstraintMaker(this);
            action.Invoke(maker);
            SGConstraint[] constraints = SGConstraintMaker.InstallMaker(maker);
            InstallConstraints(constraints, true, false);
        }

        public void RemakeConstraints(System.Action<SGConstraintMaker> action)
        {
            if (action == null)
            {
                return;
            }
            SGConstraintMaker maker = new SGConstraintMaker(this);
            action.Invoke(maker);
            SGConstraint[] constraints = SGConstraintMaker.InstallMaker(maker);
            InstallConstraints(constraints, false, true);
        }

        /// <summary>
        /// Existing items are gathered only along this view's solver stack. That is enough because
        /// each item whose LeftView is this view was installed on this view or on one of its
        /// ancestors within that stack.
        /// </summary>
        private void InstallConstraints(SGConstraint[] constraints, bool updateExisting, bool removeExisting)
        {
            List<SGConstraintItem> exsitingItems = (updateExisting || removeExisting) ?
                (GetCommonConstraintItems(item => item.LeftView == this)) :
                (new List<SGConstraintItem>());
            if (removeExisting)
            {
                UnInstallConstraintItem(exsitingItems.ToArray());
                exsitingItems.Clear();
            }
            for (int i = 0; i < constraints.Length; i++)
            {
                SGConstraint constraint = constraints[i];
                SGViewLayout[] viewLayouts = SGConstraint.GetViewLayouts(constraint);
                // A constraint with a single view is against a constant. rightView stays null, and
                // GetCommonViewLayout then places the constraint on this view.
                SGViewLayout rightView = viewLayouts.Count() == 2 ? viewLayouts[1] : null;

                SGViewLayout commonView = GetCommonViewLayout(rightView);
                // Null means the two solver stacks share no view, for example when the two views
                // sit under different solver owners. In that case the constraint cannot go into
                // one solver.
                if (commonView == null)
                {
                    throw new Exception("commonView == null");
                }

                SGLayoutSolver solver = commonView.GetSolver();
                List<SGConstraintItem> addContraintList = commonView.InstallConstraintList;

                // Install can yield several attribute and constraint pairs for one entry, and each
                // pair becomes its own item.
                foreach (KeyValuePair<LayoutAttribute, Constraint> kvp in SGConstraint.Install(constraint))
                {
                    if (updateExisting)
                    {
                        // For an update, an old item conflicts when it ties the same attribute to
                        // the same right view. It is removed before the new item is added.
                        SGConstraintItem[] conflictItems = exsitingItems.Where(item => item.RightView == rightView && item.Attribute == kvp.Key).ToArray();
                        UnInstallConstraintItem(conflictItems);
                    }
                    SGConstraintItem item = new SGConstraintItem
                    {
                        LeftView = this,
                        RightView = rightView,
                        InstallView = commonView,
                        Attribute = kvp.Key,
                        Constraint = kvp.Value
                    };
                    addContraintList.Add(item);
                    // Without a solver the item is only stored; SolverDidChange adds it later when
                    // the view joins a tree that has a solver.
                    if (solver != null)
                    {
                        solver.AddConstraint(item.Constraint);
                    }
                }
            }
        }

        /// <summary>
        /// Removes each item from the list of the view it was installed on and, if that view
        /// reaches a solver, from the solver as well. Items with no install view, or whose view
        /// holds no items, are skipped.
        /// </summary>
        private void UnInstallConstraintItem(SGConstraintItem[] items)
        {
            if (items == null || items.Count() == 0) return;
            for (int i = 0; i < items.Count(); i++)
            {
                SGConstraintItem item = items[i];
                SGViewLayout view = item.InstallView;
                if (view == null)
                {
                    continue;
                }
                if (view.InstallConstraintList.Count <= 0)
                {
                    continue;
                }
                view.InstallConstraintList.Remove(item);
                SGLayoutSolver solver = view.GetSolver();
                if (solver == null)
                {
                    continue;
                }
                solver.RemoveConstraint(item.Constraint);
            }
        }

        /// <summary>
        /// An owner creates its solver on first request, with PrepareToCalculation as the callback.
        /// Other views ask their parent, so the lookup climbs to the nearest owner. A view with no
        /// parent that is not an owner returns its own field, which only the owner branch assigns.
        /// </summary>
        private SGLayoutSolver GetSolver()
        {
            if (HadLayoutSolver)
            {
                _solver = _solver ?? new SGLayoutSolver(PrepareToCalculation);
            }
            else if (SupViewLayout != null)
            {
                return SupViewLayout.GetSolver();
            }
            return _solver;
        }

        /// <summary>
        /// Runs down the subtree before it moves to another parent. It marks the custom and adapter
        /// constraints dirty, whose setters pull them from the current solver, removes the
        /// installed items, then recurses. Views that own a solver are skipped because their
        /// constraints live in that solver.
        /// </summary>
        private void SolverWillChange(SGLayoutSolver solver)
        {
            if (HadLayoutSolver) return;

            SGViewLayout[] supLayouts = SubViewLayouts;

            CustomLayoutWillChange = true;
            AdapteLayoutWillChange = true;

            foreach (SGConstraintItem item in InstallConstraintList)
            {
                solver.RemoveConstraint(item.Constraint);
            }

            foreach (SGViewLayout viewLayout in supLayouts)
            {
                viewLayout.SolverWillChange(solver);
            }
        }

        /// <summary>
        /// Counterpart of SolverWillChange after the move: the same items are added to the solver
        /// now reached through the new parent. Custom and adapter constraints return on the next
        /// PrepareToCalculation because their flags stay set.
        /// </summary>
        private void SolverDidChange(SGLayoutSolver solver)
        {
            if (HadLayoutSolver) return;
            SGViewLayout[] supLayouts = SubViewLayouts;

            foreach (SGConstraintItem item in InstallConstraintList)
            {
                solver.AddConstraint(item.Constraint);
            }

            foreach (SGViewLayout viewLayout in supLayouts)
            {
                viewLayout.SolverDidChange(solver);
            }
        }

        /// <summary>
        /// Path from the nearest solver owner, or from the root, down to this view, including both
        /// ends. Example: if root R owns a solver and has child A and grandchild B, B's stack is
        /// [R, A, B].
        /// </summary>
        private SGViewLayout[] GetSolverStack()
        {
            List<SGViewLayout> stack = new List<SGViewLayout>();
            for (SGViewLayout view = this; view != null; view = view.SupViewLayout)
            {
                stack.Add(view);
                if (view.HadLayoutSolver)
                {
                    break;
                }
            }
            stack.Reverse();
            return stack.ToArray();
        }

        /// <summary>
        /// Finds the deepest view shared by both stacks, comparing from the top. Example: stacks
        /// [R, A, B] and [R, A, C] give A. Stacks that start at different views give null.
        /// </summary>
        private SGViewLayout GetCommonViewLayout(SGViewLayout other)
        {
            if (other == null)
            {
                return this;
            }

            SGViewLayout[] thisStack = GetSolverStack();
            SGViewLayout[] otherStack = other.GetSolverStack();

            int min = Math.Min(thisStack.Length, otherStack.Length);
            SGViewLayout commonView = null;
            for (int i = 0; i < min; i++)
            {
                SGViewLayout thisView = thisStack[i];
                SGViewLayout otherView = otherStack[i];
                if (thisView != otherView)
                {
                    break;
                }
                commonView = thisView;
            }


            return commonView;
        }

        /// <summary>
        /// Collects the matching items from every view on this view's solver stack, top first.
        /// </summary>
        private List<SGConstraintItem> GetCommonConstraintItems(Func<SGConstraintItem, bool> func)
        {
            SGViewLayout[] solverStack = GetSolverStack();
            List<SGConstraintItem> items = new List<SGConstraintItem>();
            for (int i = 0; i < solverStack.Length; i++)
            {
                SGViewLayout view = solverStack[i];
                items.AddRange(view.InstallConstraintList.Where(func));
            }
            return items;
        }

        /// <summary>
        /// Returns true when this view is the given view or one of its ancestors.
        /// </summary>
        private bool IsSupViewLayout(SGViewLayout subViewLayout)
        {
            for (SGViewLayout view = subViewLayout; view != null; view = view.SupViewLayout)
            {
                if (view == this)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Created on first use: an owner gets an SGLayoutRect and other views get an
        /// SGLayoutFrame. The type stays fixed after creation.
        /// </summary>
        internal SGLayoutRect LayoutRect
        {
            get
            {
                if (_layoutRect == null)
                {
                    _layoutRect = HadLayoutSolver ? new SGLayoutRect() : new SGLayoutFrame();
                }
                return _layoutRect;
            }
        }

        /// <summary>
        /// Runs as the solver's callback, and the order matters. Widths are solved before intrinsic
        /// widths become constraints. Heights are added only after a solve, so
        /// GetAutoLayoutAdapteHeight receives the solved width. The last solve feeds
        /// LayoutForFrame, which starts from origin zero.
        /// </summary>
        private void PrepareToCalculation(SGLayoutSolver solver)
        {
            PrepareForSolver(solver);

            solver.Calculation();
            AfterSolverForAdapterWidth(solver);

            solver.Calculation();
            AfterSolverForAdapterHeight(solver);

            solver.Calculation();
            LayoutForFrame(SGPoint.Zero);
        }
        /// <summary>
        /// Clears each view's solved state and refreshes its custom constraints. It recurses into
        /// the children but stops at any child that owns its own solver.
        /// </summary>
        private void PrepareForSolver(SGLayoutSolver solver)
        {
            LayoutRect.CleanSolver();

            UpdateCustomConstraints(solver);

            SGViewLayout[] supLayouts = SubViewLayouts;
            for (int i = 0; i < supLayouts.Length; i++)
            {
                SGViewLayout layout = supLayouts[i];
                if (layout.HadLayoutSolver)
                {
                    continue;
                }
                layout.PrepareForSolver(solver);
            }
        }

        /// <summary>
        /// Rebuilds only while the flag is set; the CustomLayoutWillChange setter has already
        /// removed the old constraints from the solver.
        /// </summary>
        private void UpdateCustomConstraints(SGLayoutSolver solver)
        {
            if (!_customLayoutWillChange) return;
            _customLayoutWillChange = false;

            CustomConstraintList.Clear();
            CustomConstraintList.AddRange(GetCustomConstraints());

            solver.AddConstraints(CustomConstraintList.ToArray());
        }

        /// <summary>
        /// Adds width constraints for each view in the scope whose rect the solver handles. The
        /// flag stays set here so the height pass in the same round still runs.
        /// </summary>
        private void AfterSolverForAdapterWidth(SGLayoutSolver solver)
        {
            if (LayoutRect.IsSolver && _adapteLayoutWillChange)
            {
                Constraint[] constraints = GetAutoLayoutWidthConstraints();
                AdapterConstraintList.AddRange(constraints);
                solver.AddConstraints(constraints);
            }

            SGViewLayout[] supLayouts = SubViewLayouts;
            for (int i = 0; i < supLayouts.Length; i++)
            {
                SGViewLayout layout = supLayouts[i];
                if (layout.HadLayoutSolver)
                {
                    continue;
                }
                layout.AfterSolverForAdapterWidth(solver);
            }
        }

        private void AfterSolverForAdapterHeight(SGLayoutSolver solver)
        {
            if (LayoutRect.IsSolver && _adapteLayoutWillChange)
            {
                // Clearing the flag ends the adapter rebuild. Later passes add nothing until the
                // flag is set again, and setting it removes these constraints first.
                _adapteLayoutWillChange = false;
                Constraint[] constraints = GetAutoLayoutHeightConstraints();
                AdapterConstraintList.AddRange(constraints);
                solver.AddConstraints(constraints);
            }

            SGViewLayout[] supLayouts = SubViewLayouts;
            for (int i = 0; i < supLayouts.Length; i++)
            {
                SGViewLayout layout = supLayouts[i];
                if (layout.HadLayoutSolver)
                {
                    continue;
                }
                layout.AfterSolverForAdapterHeight(solver);
            }
        }

        /// <summary>
        /// Builds two constraints around the intrinsic width w: width &lt;= w at hugging weight and
        /// width &gt;= w at compression weight. With the defaults 1 and 1000000, the view grows
        /// past w easily but strongly resists shrinking below it. An owner returns no constraints.
        /// </summary>
        private Constraint[] GetAutoLayoutWidthConstraints()
        {
            if (HadLayoutSolver)
            {
                return new Constraint[] { };
            }
            float width = GetAutoLayoutAdapteWidth();
            return new Constraint[] {
                LayoutRect.GetExpression(LayoutAttribute.Width) | WeightedRelation.LessOrEq(HorizontalHuggingPriority) | width,
                LayoutRect.GetExpression(LayoutAttribute.Width) | WeightedRelation.GreaterOrEq(HorizontalCompressionPriority) | width,
            };
        }
        private Constraint[] GetAutoLayoutHeightConstraints()
        {
            if (HadLayoutSolver)
            {
                return new Constraint[] { };
            }
            // Height uses the width from the previous solve, so a view's intrinsic height can
            // depend on its solved width.
            float height = GetAutoLayoutAdapteHeight(LayoutRect.WidthValue);
            return new Constraint[] {
                LayoutRect.GetExpression(LayoutAttribute.Height) | WeightedRelation.LessOrEq(VerticalHuggingPriority) | height,
                LayoutRect.GetExpression(LayoutAttribute.Height) | WeightedRelation.GreaterOrEq(VerticalCompressionPriority) | height,
            };
        }

        /// <summary>
        /// Turns solved rects, which are in the solver's coordinates, into frames relative to the
        /// parent by subtracting the parent's accumulated origin. Example: a parent has frame
        /// origin (10, 20) and a child is solved at (15, 30); the child gets supPoint (10, 20) and
        /// frame origin (5, 10).
        /// </summary>
        private void LayoutForFrame(SGPoint supPoint)
        {
            if (LayoutRect.IsSolver)
            {
                SGRect Rect = LayoutRect.Rect;
                Rect.X -= supPoint.X;
                Rect.Y -= supPoint.Y;
                Frame = Rect;
            }

            SGViewLayout[] supLayouts = SubViewLayouts;
            for (int i = 0; i < supLayouts.Length; i++)
            {
                SGViewLayout layout = supLayouts[i];
                if (layout.HadLayoutSolver)
                {
                    continue;
                }
                // Children add this view's current Frame origin to the offset, even when this
                // view's own rect was not solved.
                SGRect Rect = Frame;
                layout.LayoutForFrame(new SGPoint(supPoint.X + Rect.X, supPoint.Y + Rect.Y));
            }
        }

        /// <summary>
        /// Subclasses return true to own a solver; by default a view shares its parent's solver.
        /// </summary>
        protected virtual bool HadLayoutSolver
        {
            get
            {
                return false;
            }
        }

        protected bool AdapteLayoutWillChange
        {
            get
            {
                return _adapteLayoutWillChange;
            }
            set
            {
                // Only a change from false to true has an effect: it pulls the adapter constraints
                // out of the solver and marks the solver for calculation. Without a solver, only
                // the flag is set.
                if (_adapteLayoutWillChange || !value) return;
                _adapteLayoutWillChange = value;
                SGLayoutSolver solver = GetSolver();
                if (solver == null)
                {
                    return;
                }
                foreach (Constraint constraint in AdapterConstraintList)
                {
                    solver.RemoveConstraint(constraint);
                }
                AdapterConstraintList.Clear();
                solver.NeedCalculation = true;
            }
        }

        protected bool CustomLayoutWillChange
        {
            get
            {
                return _customLayoutWillChange;
            }
            set
            {
                // Follows the same rule as AdapteLayoutWillChange, applied to the custom
                // constraint list.
                if (_customLayoutWillChange || !value) return;
                _customLayoutWillChange = value;
                SGLayoutSolver solver = GetSolver();
                if (solver == null)
                {
                    return;
                }
                foreach (Constraint constraint in CustomConstraintList)
                {
                    solver.RemoveConstraint(constraint);
                }
                CustomConstraintList.Clear();
                solver.NeedCalculation = true;
            }
        }

        /// <summary>
        /// An owner pins its width and height to its current Frame at a weight far above the
        /// default compression weight, so its size comes from its frame. Other views add no
        /// constraints.
        /// </summary>
        internal virtual Constraint[] GetCustomConstraints()
        {
            if (HadLayoutSolver)
            {
                return new Constraint[] {
                    LayoutRect.GetExpression(LayoutAttribute.Width) | WeightedRelation.Eq(1.001001e+09) | Frame.Width,
                    LayoutRect.GetExpression(LayoutAttribute.Height) | WeightedRelation.Eq(1.001001e+09) | Frame.Height,
                };
            }
            return new Constraint[] { };
        }

        /// <summary>
        /// Intrinsic width for the adapter pass; overrides supply a content width. The base returns
        /// 0 for views that are not owners.
        /// </summary>
        protected virtual float GetAutoLayoutAdapteWidth()
        {
            if (HadLayoutSolver)
            {
                return Frame.Width;
            }
            return 0;
        }

        /// <summary>
        /// Intrinsic height for a given solved width; the base returns 0 for views that are not
        /// owners.
        /// </summary>
        protected virtual float GetAutoLayoutAdapteHeight(float width)
        {
            if (HadLayoutSolver)
            {
                return Frame.Height;
            }
            return 0;
        }

        /// <summary>
        /// Call this before moving the view to a new parent, while GetSolver still finds the old
        /// solver. It drops items installed outside this subtree that reference a view inside it,
        /// then removes the subtree's own constraints through SolverWillChange. An owner does
        /// nothing, because its subtree keeps its own solver.
        /// </summary>
        protected void SupViewLayoutWillChange()
        {
            if (HadLayoutSolver) return;
            SGLayoutSolver solver = GetSolver();
            if (solver == null)
            {
                return;
            }
            UnInstallConstraintItem(GetCommonConstraintItems(item =>
            {
                SGViewLayout leftView = item.LeftView;
                SGViewLayout rightView = item.RightView;
                if (item.InstallView != null && IsSupViewLayout(item.InstallView)) return false;
                return (leftView != null && IsSupViewLayout(leftView)) || (rightView != null && IsSupViewLayout(rightView));
            }).ToArray());
            SolverWillChange(solver);
        }

        /// <summary>
        /// Call this after the parent has changed; it adds the subtree's installed items to the
        /// solver now reached through the new parent.
        /// </summary>
        protected void SupViewLayoutDidChange()
        {
            if (HadLayoutSolver) return;
            SGLayoutSolver solver = GetSolver();
            if (solver == null)
            {
                return;
            }
            SolverDidChange(solver);
        }

        /// <summary>
        /// Does nothing without a solver or when no calculation is flagged. The flag is cleared
        /// before Prepare, so anything that sets NeedCalculation during the pass keeps it set for
        /// the next call. Passes longer than 10 ms are logged.
        /// </summary>
        public void LayoutIfNeeded()
        {
            SGLayoutSolver solver = GetSolver();
            if (solver == null || !solver.NeedCalculation)
            {
                return;
            }
            solver.NeedCalculation = false;
            long startTime = SGTools.GetTimeMilliseconds();
            solver.Prepare();
            long deltaTime = SGTools.GetTimeMilliseconds() - startTime;
            if (deltaTime > 10)
            {
                SGLog.Info(TAG, "LayoutIfNeeded deltaTime:" + deltaTime);
            }
        }
    }
}
