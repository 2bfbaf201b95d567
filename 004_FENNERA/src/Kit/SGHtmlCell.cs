/*
 * Table cell that draws one laid-out HTML element and turns a short touch into a click on it.
 * Drawing clears the cell, then hands the graphics action and rect to the element's OnDraw
 * callback. The three touch handlers share a flag and a start point to tell a tap from a drag.
 */
using System;
using FENNERA.Kit.Html.Parse;
using FENNERA.Kit.render;
using UnityEngine.Scripting;

namespace FENNERA.Kit
{
    public class SGHtmlCell : SGTableViewCell

    {
        private DrwaElement element;

        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this constructor.
        /// </summary>
        [Preserve]
        public SGHtmlCell(string reuseId) : base(reuseId)
        {
        }

        public DrwaElement Element
        {
            set
            {
                // Assigning the element that is already set does not trigger a redraw.
                if (this.element == value)
                {
                    return;
                }

                this.element = value;
                this.IsNeedsRefresh = true;
            }
        }

        protected override void DrawRect(Func<SGGraphicAction> action, SGRect rect)
        {
            var graphicAction = action();
            graphicAction.ClearRect();
            if (this.element == null || this.element.OnDraw == null)
            {
                return;
            }
            this.element.OnDraw(graphicAction,rect);
        }

        bool hadClick = false;

        SGPoint clickPoint;

        public override void TouchesBegan(SGPoint point, SGPoint localPoint)
        {
            base.TouchesBegan(point, localPoint);
            this.hadClick = true;
            clickPoint = point.Copy();

        }

        public override void TouchesMoved(SGPoint point, SGPoint localPoint)
        {
            base.TouchesMoved(point, localPoint);
            if (this.hadClick)
            {
                // Moving more than 30 units on either axis from the touch start cancels the tap.
                if (Math.Abs(clickPoint.X - point.X) > 30 || Math.Abs(clickPoint.Y - point.Y) > 30)
                {
                    this.hadClick = false;
                }
            }
        }

        public override void TouchesEnded(SGPoint point, SGPoint localPoint)
        {
            base.TouchesEnded(point, localPoint);
            if (this.hadClick)
            {
                this.hadClick = false;
                // The click callback receives the cell bounds and the touch point in the cell's
                // own coordinates.
                this.element.OnClick?.Invoke(this.Bounds,localPoint);
            }
        }
    }
}
