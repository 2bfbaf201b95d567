/*
 * A two-state toggle: each touch that ends inside flips IsSelected, and drawing shows one of two
 * bundled images stretched over the bounds.
 */
using System;

using FENNERA.Kit.Event;
using FENNERA.Kit.render;

namespace FENNERA.Kit
{
	public class SGSwitch : SGControl<SGSwitch>
	{

		/// <summary>
		/// Loaded once and shared by every switch.
		/// </summary>
		static SGImage selectedImage = SGImage.FromBundle("fennera/switch_on_fennera");
		static SGImage unSelectedImage = SGImage.FromBundle("fennera/switch_off_fennera");


		protected override void HandleListeners(SGControlEvent controlEvent)
        {
			if(controlEvent == SGControlEvent.TouchUpInside)
            {
				// The state flips before the base handler runs, so listeners see the new state.
				IsSelected = !IsSelected;
			}

			base.HandleListeners(controlEvent);
		}


		protected override void DrawRect(Func<SGGraphicAction> action, SGRect rect)
		{
			SGGraphicAction context = action.Invoke();

			context.ClearRect();

			SGImage image = IsSelected ? selectedImage : unSelectedImage;

			SGSize size = SGImageLoader.GetSize(image);

			// An image with no known size yet is not drawn; the switch asks for another redraw
			// instead.
			if (size.Width <= 0 || size.Height <= 0)
			{
				this.IsNeedsRefresh = true;

				return;
			}

			SGRect bounds = this.Bounds;

			context.DrawImage(image, 0, 0, size.Width, size.Height, 0, 0, bounds.Size.Width, bounds.Size.Height);

		}


        protected override float GetAutoLayoutAdapteWidth()
        {
			// Fixed size of 91 by 46 offered to auto layout.
			return 91;
        }

        protected override float GetAutoLayoutAdapteHeight(float width)
        {
			return 46;
		}

        public override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                // Every assignment, even of the same value, redraws and posts a value change.
                base.IsSelected = value;
                this.IsNeedsRefresh = true;
                this.PostValueChange();
            }
        }

        

        public SGSwitch() : base()
		{

		}
	}
}
