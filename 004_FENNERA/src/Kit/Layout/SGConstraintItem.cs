/*
 * Ties one solver constraint to the attribute it sets and to its left, right and installing view
 * layouts. Each layout is held through a WeakReference, so this record does not keep those layouts
 * alive.
 */
using System;
using FENNERA.Kit.Cassowary;

namespace FENNERA.Kit.Layout
{
    class SGConstraintItem
    {
        private WeakReference<SGViewLayout> leftViewReference;
        /// <summary>
        /// Reads null when never set, when set to null, or once the layout has been collected.
        /// RightView and InstallView behave the same way.
        /// </summary>
        public SGViewLayout LeftView
        {
            get
            {
                SGViewLayout viewLayout = null;
                leftViewReference?.TryGetTarget(out viewLayout);
                return viewLayout;
            }
            set
            {
                leftViewReference = new WeakReference<SGViewLayout>(value);
            }
        }

        private WeakReference<SGViewLayout> rightViewReference;
        public SGViewLayout RightView
        {
            get
            {
                SGViewLayout viewLayout = null;
                rightViewReference?.TryGetTarget(out viewLayout);
                return viewLayout;
            }
            set
            {
                rightViewReference = new WeakReference<SGViewLayout>(value);
            }
        }

        private WeakReference<SGViewLayout> installViewReference;
        public SGViewLayout InstallView
        {
            get
            {
                SGViewLayout viewLayout = null;
                installViewReference?.TryGetTarget(out viewLayout);
                return viewLayout;
            }
            set
            {
                installViewReference = new WeakReference<SGViewLayout>(value);
            }
        }


        public LayoutAttribute Attribute;
        public Constraint Constraint;
    }
}
