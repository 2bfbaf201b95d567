/*
 * Draws an SGImage into the view according to ContentMode. Changing Image or ContentMode to a
 * different value marks the view for refresh. DrawRect clears the area and asks SGImageLoader for
 * the image size. If either dimension isn't positive, it flags another refresh and draws nothing.
 * Otherwise DrawImageRect picks a source rectangle in image coordinates and a destination
 * rectangle in view-local coordinates, and both go to one DrawImage call.
 */
using System;
using FENNERA.Kit.render;

namespace FENNERA.Kit {
	public class SGImageView :SGView {
		public SGImageView(SGRect frame = default) : base(frame) {
			
		}

		SGViewContentMode _contentMode = SGViewContentMode.ToFill;
		public SGViewContentMode ContentMode {
			get {
				return _contentMode;
			}
			set {
				if (_contentMode == value) {
					return;
				}
				_contentMode = value;
				IsNeedsRefresh = true;
			}
		}

		SGImage _image;
		public SGImage Image {
			get {
				return _image;
			}
			set {
				if (_image == value) {
					return;
				}
				_image = value;
				IsNeedsRefresh = true;
			}
		}

		/// <summary>
		/// The action factory is called once per draw. The area is cleared before the null check,
		/// so a null image leaves the view blank.
		/// </summary>
		protected override void DrawRect(Func<SGGraphicAction> action, SGRect rect) {
			var currentAction = action();
			currentAction.ClearRect();
			if (Image == null) {
				return;
			}
			var imageSize = SGImageLoader.GetSize(Image);
			// Width and height are checked here, so the divisions in DrawImageRect never divide by
			// a zero image dimension.
			if (imageSize.Width <= 0 || imageSize.Height <= 0) {
				IsNeedsRefresh = true;
				return;
			}
			var (imageRect, drawRect) = DrawImageRect(imageSize, rect);
			currentAction.DrawImage(Image, imageRect.X, imageRect.Y, imageRect.Width,
				imageRect.Height, drawRect.X, drawRect.Y, drawRect.Width, drawRect.Height);
		}

		(SGRect imageRect, SGRect drawRect) DrawImageRect(SGSize image, SGRect rect) {
			// Both rectangles start at origin 0,0, so rect's own X and Y are ignored. ToFill
			// leaves them untouched and stretches the whole image over the whole view.
			var imageRect = new SGRect(0, 0, image.Width, image.Height);
			var drawRect = new SGRect(0, 0, rect.Width, rect.Height);
			// This is the overlap of image and view, used by the non-scaling modes to crop
			// whichever side is larger. For an image of 300x100 in a 200x200 view, width = 200 and
			// height = 100.
			var width = Math.Min(drawRect.Width, imageRect.Width);
			var height = Math.Min(drawRect.Height, imageRect.Height);
			switch (ContentMode) {
			case SGViewContentMode.AspectFit: {
					// Scales the image to fit inside the view, then centers it. A 400x200 image in
					// a 200x200 view gives scale 0.5, a 200x100 destination, X = 0 and Y = 50.
					var scale = Math.Min(drawRect.Width / imageRect.Width, drawRect.Height / imageRect.Height);
					drawRect.Width = imageRect.Width * scale;
					drawRect.Height = imageRect.Height * scale;
					drawRect.X = (rect.Width - drawRect.Width) / 2;
					drawRect.Y = (rect.Height - drawRect.Height) / 2;
					break;
				}
			case SGViewContentMode.AspectFill: {
					// Fills the whole view and crops the image around its center. A 400x200 image
					// in a 200x200 view gives scale 1, a 200x200 source and source X = 100, Y = 0.
					var scale = Math.Max(drawRect.Width / imageRect.Width, drawRect.Height / imageRect.Height);
					imageRect.Width = drawRect.Width / scale;
					imageRect.Height = drawRect.Height / scale;
					imageRect.X = (image.Width - imageRect.Width) / 2;
					imageRect.Y = (image.Height - imageRect.Height) / 2;
					break;
				}
			case SGViewContentMode.Center: {
					// Offsets are computed before the sizes are overwritten, because they need the
					// full widths. Image 300x100 in view 200x200: source (50,0), destination
					// (0,50), both 200x100.
					imageRect.X = (imageRect.Width - width) / 2;
					imageRect.Y = (imageRect.Height - height) / 2;
					drawRect.X = (drawRect.Width - width) / 2;
					drawRect.Y = (drawRect.Height - height) / 2;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			// Centered horizontally and pinned to the top edge. Each of the following cases pins
			// to its own side or corner: the offset is 0 on the near side and full size minus
			// overlap on the far side.
			case SGViewContentMode.Top: {

					imageRect.X = (imageRect.Width - width) / 2;
					imageRect.Y = 0;
					drawRect.X = (drawRect.Width - width) / 2;
					drawRect.Y = 0;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.Bottom: {
					imageRect.X = (imageRect.Width - width) / 2;
					imageRect.Y = imageRect.Height - height;
					drawRect.X = (drawRect.Width - width) / 2;
					drawRect.Y = drawRect.Height - height;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.Left: {
					imageRect.X = 0;
					imageRect.Y = (imageRect.Height - height) / 2;
					drawRect.X = 0;
					drawRect.Y = (drawRect.Height - height) / 2;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.Right: {
					imageRect.X = imageRect.Width - width;
					imageRect.Y = (imageRect.Height - height) / 2;
					drawRect.X = drawRect.Width - width;
					drawRect.Y = (drawRect.Height - height) / 2;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.TopLeft: {
					imageRect.X = 0;
					imageRect.Y = 0;
					drawRect.X = 0;
					drawRect.Y = 0;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.TopRight: {
					imageRect.X = imageRect.Width - width;
					imageRect.Y = 0;
					drawRect.X = drawRect.Width - width;
					drawRect.Y = 0;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.BottomLeft: {
					imageRect.X = 0;
					imageRect.Y = imageRect.Height - height;
					drawRect.X = 0;
					drawRect.Y = drawRect.Height - height;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.BottomRight: {
					imageRect.X = imageRect.Width - width;
					imageRect.Y = imageRect.Height - height;
					drawRect.X = drawRect.Width - width;
					drawRect.Y = drawRect.Height - height;
					drawRect.Height = imageRect.Height = height;
					drawRect.Width = imageRect.Width = width;
					break;
				}
			case SGViewContentMode.ToFill:
				break;
			}

			return (imageRect, drawRect);
		}
	}
}
