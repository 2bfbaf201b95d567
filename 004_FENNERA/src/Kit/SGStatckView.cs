/*
 * Lays out the visible subviews in one row or column by emitting constraints for the Cassowary
 * solver, chosen by Axis in GetCustomConstraints. Along the main axis the first view is pinned to
 * the leading inset, each next view follows the previous one after Spacing, and the last view is
 * pinned to the trailing inset. FillEqual also equates the sizes of each neighbouring pair, so all
 * sizes are equal. Across the axis, Alignment pins one edge or the centre and caps the size at the
 * container less its insets; any value not handled pins both edges instead. Each property change
 * and each subview insert or removal sets CustomLayoutWillChange so the constraints are rebuilt.
 */
using FENNERA.Kit.Cassowary;
using FENNERA.Kit.Event;
using FENNERA.Kit.Layout;
using System.Collections.Generic;
using System.Linq;

namespace FENNERA.Kit
{
	public class SGStatckView : SGView
	{

		StatckViewAxis axis;

		StatckViewAlignment alignment;

		StatckViewDistribution dstribution;

		float spacing;

		/// <summary>
		/// Padding between the container edges and the stacked views; starts at zero.
		/// </summary>
		SGEdgeInsets edgeInsets = SGEdgeInsets.Zero;


		public SGStatckView(SGRect frame = default) : base(frame)
		{

		}

		/// <summary>
		/// Builds the constraints for a row; with no visible subviews it returns an empty array.
		/// </summary>
		Constraint[] GetHorizontalAdapteConstraints()
        {
			List<Constraint> allConstraints = new List<Constraint>();

			// Hidden views get no constraints here and take no place in the row.
			SGView[] subViews = SubViews.Where(view =>
            {
				return view.Hidden == false;
            }).ToArray();


            //水平方向
            for (int i = 0; i < subViews.Length; i++)
            {
				SGView view = subViews[i];

                if (i == 0)
                {
					Expression leftExpr = this.LayoutRect.GetExpression(LayoutAttribute.Left);
					Expression viewLeftExpr = view.LayoutRect.GetExpression(LayoutAttribute.Left);

					// Every constraint in this class uses the same weight. This one reads:
					// container left + left inset == first view left.
					allConstraints.Add(leftExpr + this.edgeInsets.Left | WeightedRelation.Eq(1001001000) | viewLeftExpr);
                }
                else
                {
					Expression lastRightExpr = subViews[i - 1].LayoutRect.GetExpression(LayoutAttribute.Right);
					Expression viewLeftExpr = view.LayoutRect.GetExpression(LayoutAttribute.Left);

					// Each view starts Spacing after the previous one ends: previous right 50 and
					// spacing 8 put this view's left at 58.
					allConstraints.Add(lastRightExpr + this.spacing | WeightedRelation.Eq(1001001000) | viewLeftExpr);

                    if(this.dstribution == StatckViewDistribution.FillEqual)
                    {
						Expression lastViewWidthExpr = subViews[i - 1].LayoutRect.GetExpression(LayoutAttribute.Width);
						Expression viewWidthExpr = view.LayoutRect.GetExpression(LayoutAttribute.Width);

						// Chained pairwise equality makes all widths the same, so the free width
						// is shared evenly.
						allConstraints.Add(lastViewWidthExpr | WeightedRelation.Eq(1001001000) | viewWidthExpr);
					}
                }
                
                // This is not an else branch, so a single visible view is pinned on both sides and
                // gets the container width less both insets: 200 - 10 - 10 = 180.
                if (i == subViews.Length - 1)
                {
					Expression viewRightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Right);
					Expression rightExpr = this.LayoutRect.GetExpression(LayoutAttribute.Right);

					allConstraints.Add(viewRightExpr + this.edgeInsets.Right | WeightedRelation.Eq(1001001000) | rightExpr);
				}
            }


            //垂直方向
            {
				// The insets are subtracted from the cross size: height 100 with top and bottom
				// insets of 10 caps subviews at 80.
				float nonHeight = this.edgeInsets.Top + this.edgeInsets.Bottom;

				for (int i = 0; i < subViews.Length; i++)
				{
					SGView view = subViews[i];

					switch (alignment)
					{
						case StatckViewAlignment.Top:
							{
								Expression leftExpr = this.LayoutRect.GetExpression(LayoutAttribute.Top);
								Expression viewLeftExpr = view.LayoutRect.GetExpression(LayoutAttribute.Top);

								allConstraints.Add(leftExpr + this.edgeInsets.Top | WeightedRelation.Eq(1001001000) | viewLeftExpr);


								Expression heightExpr = LayoutRect.GetExpression(LayoutAttribute.Height);
								Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Height);

								// This is only an upper bound, so a view keeps its own height as
								// long as it fits.
								allConstraints.Add(heightExpr - nonHeight | WeightedRelation.GreaterOrEq(1001001000) | viewHeightExpr);
							}
							break;

						case StatckViewAlignment.Center:
							{
								Expression centerYExpr = this.LayoutRect.GetExpression(LayoutAttribute.CenterY);
								Expression viewCenterYExpr = view.LayoutRect.GetExpression(LayoutAttribute.CenterY);

								allConstraints.Add(centerYExpr | WeightedRelation.Eq(1001001000) | viewCenterYExpr);


								Expression heightExpr = LayoutRect.GetExpression(LayoutAttribute.Height);
								Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Height);

								allConstraints.Add(heightExpr - nonHeight | WeightedRelation.GreaterOrEq(1001001000) | viewHeightExpr);

							}
							break;

						case StatckViewAlignment.Bottom:
							{
								Expression leftExpr = this.LayoutRect.GetExpression(LayoutAttribute.Bottom);
								Expression viewLeftExpr = view.LayoutRect.GetExpression(LayoutAttribute.Bottom);

								allConstraints.Add(leftExpr - this.edgeInsets.Bottom | WeightedRelation.Eq(1001001000) | viewLeftExpr);


								Expression heightExpr = LayoutRect.GetExpression(LayoutAttribute.Height);
								Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Height);

								allConstraints.Add(heightExpr - nonHeight | WeightedRelation.GreaterOrEq(1001001000) | viewHeightExpr);
							}
							break;

						// Fill applies to Left, Right and any other value not handled above; the
						// view is stretched between the top and bottom insets.
						default:
							{
								//填充
								Expression topExpr = this.LayoutRect.GetExpression(LayoutAttribute.Top);
								Expression viewTopExpr = view.LayoutRect.GetExpression(LayoutAttribute.Top);

								allConstraints.Add(topExpr + this.edgeInsets.Top | WeightedRelation.Eq(1001001000) | viewTopExpr);

								Expression bottomExpr = this.LayoutRect.GetExpression(LayoutAttribute.Bottom);
								Expression viewbottomExpr = view.LayoutRect.GetExpression(LayoutAttribute.Bottom);

								allConstraints.Add(bottomExpr - this.edgeInsets.Bottom | WeightedRelation.Eq(1001001000) | viewbottomExpr);
							}
							break;
					}


				}
			}


			return allConstraints.ToArray();
		}

		/// <summary>
		/// Mirrors the row builder, with top and bottom on the main axis and left and right across
		/// it. Here the Top and Bottom alignments fall through to fill.
		/// </summary>
		Constraint[] GetVerticalAdapteConstraints()
		{
			List<Constraint> allConstraints = new List<Constraint>();

			SGView[] subViews = SubViews.Where(view =>
			{
				return view.Hidden == false;
			}).ToArray();


			//垂直方向
			for (int i = 0; i < subViews.Length; i++)
			{
				SGView view = subViews[i];

				if (i == 0)
				{
					Expression topExpr = this.LayoutRect.GetExpression(LayoutAttribute.Top);
					Expression viewTopExpr = view.LayoutRect.GetExpression(LayoutAttribute.Top);

					allConstraints.Add(topExpr + this.edgeInsets.Top | WeightedRelation.Eq(1001001000) | viewTopExpr);
				}
				else
				{
					Expression lastBottomExpr = subViews[i - 1].LayoutRect.GetExpression(LayoutAttribute.Bottom);
					Expression viewTopExpr = view.LayoutRect.GetExpression(LayoutAttribute.Top);

					allConstraints.Add(lastBottomExpr + this.spacing | WeightedRelation.Eq(1001001000) | viewTopExpr);

					if (this.dstribution == StatckViewDistribution.FillEqual)
					{
						Expression lastViewHeightExpr = subViews[i - 1].LayoutRect.GetExpression(LayoutAttribute.Height);
						Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Height);

						allConstraints.Add(lastViewHeightExpr | WeightedRelation.Eq(1001001000) | viewHeightExpr);
					}
				}

				if (i == subViews.Length - 1)
				{
					Expression viewBottomExpr = view.LayoutRect.GetExpression(LayoutAttribute.Bottom);
					Expression bottomExpr = this.LayoutRect.GetExpression(LayoutAttribute.Bottom);

					allConstraints.Add(viewBottomExpr + this.edgeInsets.Bottom | WeightedRelation.Eq(1001001000) | bottomExpr);
				}
			}



			//水平方向
			{
				// Width 120 with left and right insets of 10 caps subviews at 100 for the edge and
				// centre alignments.
				float nonWidth = this.edgeInsets.Left + this.edgeInsets.Right;

				for (int i = 0; i < subViews.Length; i++)
				{
					SGView view = subViews[i];

					switch (alignment)
					{
						case StatckViewAlignment.Left:
							{
								Expression leftExpr = this.LayoutRect.GetExpression(LayoutAttribute.Left);
								Expression viewLeftExpr = view.LayoutRect.GetExpression(LayoutAttribute.Left);

								allConstraints.Add(leftExpr + this.edgeInsets.Left | WeightedRelation.Eq(1001001000) | viewLeftExpr);


								Expression heightExpr = LayoutRect.GetExpression(LayoutAttribute.Width);
								Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Width);

								allConstraints.Add(heightExpr - nonWidth | WeightedRelation.GreaterOrEq(1001001000) | viewHeightExpr);
							}
							break;

						case StatckViewAlignment.Center:
							{
								Expression centerYExpr = this.LayoutRect.GetExpression(LayoutAttribute.CenterX);
								Expression viewCenterYExpr = view.LayoutRect.GetExpression(LayoutAttribute.CenterX);

								allConstraints.Add(centerYExpr | WeightedRelation.Eq(1001001000) | viewCenterYExpr);


								Expression heightExpr = LayoutRect.GetExpression(LayoutAttribute.Width);
								Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Width);

								allConstraints.Add(heightExpr - nonWidth | WeightedRelation.GreaterOrEq(1001001000) | viewHeightExpr);

							}
							break;

						case StatckViewAlignment.Right:
							{
								Expression leftExpr = this.LayoutRect.GetExpression(LayoutAttribute.Right);
								Expression viewLeftExpr = view.LayoutRect.GetExpression(LayoutAttribute.Right);

								allConstraints.Add(leftExpr - this.edgeInsets.Right | WeightedRelation.Eq(1001001000) | viewLeftExpr);


								Expression heightExpr = LayoutRect.GetExpression(LayoutAttribute.Width);
								Expression viewHeightExpr = view.LayoutRect.GetExpression(LayoutAttribute.Width);

								allConstraints.Add(heightExpr - nonWidth | WeightedRelation.GreaterOrEq(1001001000) | viewHeightExpr);
							}
							break;

						default:
							{
								//填充
								Expression topExpr = this.LayoutRect.GetExpression(LayoutAttribute.Left);
								Expression viewTopExpr = view.LayoutRect.GetExpression(LayoutAttribute.Left);

								allConstraints.Add(topExpr + this.edgeInsets.Left | WeightedRelation.Eq(1001001000) | viewTopExpr);

								Expression bottomExpr = this.LayoutRect.GetExpression(LayoutAttribute.Right);
								Expression viewbottomExpr = view.LayoutRect.GetExpression(LayoutAttribute.Right);

								allConstraints.Add(bottomExpr - this.edgeInsets.Right | WeightedRelation.Eq(1001001000) | viewbottomExpr);
							}
							break;
					}


				}
			}


			return allConstraints.ToArray();
		}



		public override void InsertSubView(int index, SGView subView)
        {
			// Inserting the stack into itself is ignored.
			if(subView == this)
            {
				return;
            }

			base.InsertSubView(index, subView);


			this.CustomLayoutWillChange = true;
        }
        public override void RemoveSubView(SGView subView)
        {
            // A view this stack does not own is ignored and no relayout is requested.
            if (subView.SuperView!=this)
            {
				return;
            }

			base.RemoveSubView(subView);
			this.CustomLayoutWillChange = true;
        }
		

        internal override global::FENNERA.Kit.Cassowary.Constraint[] GetCustomConstraints()
        {
            // Any axis other than Horizontal gets the column layout.
            switch (axis)
            {
				case StatckViewAxis.Horizontal:
					return GetHorizontalAdapteConstraints();
			}

			return GetVerticalAdapteConstraints();
        }

		public StatckViewAxis Axis
        {
            get
            {
				return axis;
            }

            set
            {
                // Each setter returns early on an unchanged value, so relayout is requested only
                // on real changes.
                if (axis == value)
                {
					return;
                }

				axis = value;
				this.CustomLayoutWillChange = true;
			}
        }

		public StatckViewAlignment Alignment
		{
			get
			{
				return alignment;
			}

			set
			{
				if (alignment == value)
				{
					return;
				}

				alignment = value;
				this.CustomLayoutWillChange = true;
			}
		}

		public StatckViewDistribution Dstribution
		{
			get
			{
				return dstribution;
			}

			set
			{
				if (dstribution == value)
				{
					return;
				}

				dstribution = value;
				this.CustomLayoutWillChange = true;
			}
		}

		public float Spacing
		{
			get
			{
				return spacing;
			}

			set
			{
				if (spacing == value)
				{
					return;
				}

				spacing = value;
				this.CustomLayoutWillChange = true;
			}
		}

		public SGEdgeInsets EdgeInsets
        {
            get
            {
				return edgeInsets;
            }

            set
            {


                // Insets are compared with IsEqual rather than ==.
                if (edgeInsets.IsEqual(value))
                {
					return;
                }

				edgeInsets = value;
				this.CustomLayoutWillChange = true;
			}
        }


    }

}
