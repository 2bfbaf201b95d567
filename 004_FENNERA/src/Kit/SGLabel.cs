/*
 * Displays text as lines fitted to the view according to LineBreakMode. SGFont helpers lay out the
 * text from per-character sizes, a box and a line limit. They return the lines plus a second value
 * that the truncating modes treat as the text that did not fit. Character sizes are measured
 * lazily and cached, the cache is cleared when Text or Font changes, and SetText can supply it
 * directly. Setters mark the view for redraw, and those that affect size also set
 * AdapteLayoutWillChange. DrawRect centers the lines vertically and aligns each one horizontally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit.Cassowary.Extensions;
using FENNERA.Kit.render;

namespace FENNERA.Kit {

	/// <summary>
	/// One laid-out line. charSizes holds that line's own character sizes, used to re-fit the line
	/// when truncating.
	/// </summary>
	internal class SGTextLineItem {
		public string text;
		public SGSize size;
		public SGSize[] charSizes;
	}

	/// <summary>
	/// 展示文本的一个View
	/// </summary>
	public class SGLabel : SGView {

		SGTextAligment textAligment = SGTextAligment.Left;
		float lineSpacing = 0f;
		SGFont font = SGFont.System(24);
		uint numberOfLine = 1;
		SGColor textColor = SGColor.Black;
		string text = "";
		/// <summary>
		/// Null means not yet measured. The array is read in step with text, one entry per
		/// character.
		/// </summary>
		SGSize[] charSizes = null;
		SGEdgeInsets titleEdgeInsets = SGEdgeInsets.Zero;
		SGLineBreakMode lineBreakMode =  SGLineBreakMode.Clip;

		public SGLabel(SGRect frame = default): base(frame) {
			BackgroundColor = SGColor.White;
		}

		/// <summary>
		/// A mode matching none of these branches leaves lines null.
		/// </summary>
		List<SGTextLineItem> GetTextLineItems(float width, float height) {
			List<SGTextLineItem> lines = null;
			if (lineBreakMode == SGLineBreakMode.WordWrapping) {
			    lines = JudgeWordWrappingTextLine(width, height);
			} else if (lineBreakMode == SGLineBreakMode.CharWrapping) {
			    lines = JudgeCharWrappingTextLine(width, height);
			} else if (lineBreakMode == SGLineBreakMode.Clip) {
			    lines = JudgeClipTextLine(width, height);
			} else if (lineBreakMode == SGLineBreakMode.TruncateHead) {
			    lines = judgeTruncateHeadTextLine(width, height);
			} else if (lineBreakMode == SGLineBreakMode.TruncateMiddle) {
			    lines = JudgeTruncateMiddleTextLine(width, height);
			} else if (lineBreakMode == SGLineBreakMode.TruncateTail) {
			    lines = JudgeTruncateTailTextLine(width, height);
			}
			return lines;						
		}

		List<SGTextLineItem> JudgeWordWrappingTextLine(float width, float height) {
            var (lines, _) = font.JudgWordContent(text, GetCharSizes, width, height, lineSpacing, numberOfLine, true);
			return lines;
		}

		List<SGTextLineItem> JudgeCharWrappingTextLine(float width, float height) {
			var (lines, _) = font.JudgeCharContent(text, GetCharSizes, width, height, lineSpacing, numberOfLine);
			return lines;
		}

		List<SGTextLineItem> JudgeClipTextLine(float width, float height) {
			// Clip: the first character that did not fit is appended to the last kept line. That
			// line then runs one character past the width, and its height is raised to cover it.
			var (lines, lastLine) = font.JudgeCharContent(text, GetCharSizes, width, height, lineSpacing, numberOfLine);
			if (lastLine != null) {
				var item = lines.LastItem();
				item.text += lastLine.text[0];
				item.size.Width += lastLine.charSizes[0].Width;
				item.size.Height = Math.Max(item.size.Height, lastLine.charSizes[0].Height);
			}
			return lines;
		}

		List<SGTextLineItem> judgeTruncateHeadTextLine(float width, float height) {
			// TruncateHead lays out the reversed text, so lines fill from the end. For example,
			// reversed "fedcba" fitted as "fe" + "..." turns back into "...ef" once each line and
			// the list are reversed.
			var text = new string(this.text.Reverse().ToArray()); 
			var charSizes = GetCharSizes.Reverse().ToArray();
			var (lines, lastLine) = font.JudgeCharContent(text, charSizes, width, height, lineSpacing, numberOfLine);
			if (lastLine != null) {
				// The ellipsis width is one measured "." times three.
				var point = font.MeasureText(".")[0];
				point.Width = point.Width * 3;
				var item = lines.LastItem();
				// A height of 1 and a limit of 1 yield a single line fitted to the width left
				// after the ellipsis.
				var (a_lines, _) = font.JudgeCharContent(item.text, item.charSizes, width - point.Width, 1, lineSpacing, 1);
                item.text = a_lines[0].text + "...";
                item.size.Width = a_lines[0].size.Width + point.Width;
                item.size.Height = a_lines[0].size.Height;
			}
			lines = lines.Select(item => {
                item.text = new string(item.text.Reverse().ToArray());
                return item;
            }).ToList();
            lines.Reverse();
            return lines;
		}


		/// <summary>
		/// TruncateMiddle keeps the first mid_index lines from the normal layout and fills the
		/// later lines from a layout of the reversed text. The middle line gets its head, "...",
		/// and the tail of the preceding segment. mid_index is floor(count / 2): 3 lines give 1, 4
		/// give 2.
		/// </summary>
		List<SGTextLineItem> JudgeTruncateMiddleTextLine(float width, float height) {
			var (lines, lastLine) = font.JudgeCharContent(text, GetCharSizes, width, height, lineSpacing, numberOfLine);
			if (lastLine != null) {
				var line_count = lines.Count;
				var mid_index = (int)Math.Floor(line_count / 2.0f);
				var point = font.MeasureText(".")[0];
				point.Width = point.Width * 3;

				var a_text = new string(text.Reverse().ToArray());
				var charSizes = GetCharSizes.Reverse().ToArray();
                // The text is laid out a second time from the end, with line_count - mid_index
                // lines, to get the lines that close the text; after reversing, b_lines[0] is the
                // one that meets the middle.
                var (b_lines, _) = font.JudgeCharContent(a_text, charSizes, width, height, lineSpacing, (uint)(line_count - mid_index));
                b_lines.Reverse();

                // The loop starts at mid_index + 1, so b_lines[0] stays reversed for the
                // middle-line splice below.
                for (var i = mid_index + 1; i < line_count; i++)
                {
                    var item = b_lines[i - mid_index];
                    item.text = new string(item.text.Reverse().ToArray());
                    lines[i] = item;
                }

                var mid_line = lines[mid_index];
                // The head takes half the width minus the ellipsis and the tail takes half, so
                // together they fit the width.
                var (mid_a, _) = font.JudgeCharContent(mid_line.text, mid_line.charSizes, width / 2 - point.Width, 1, lineSpacing, 1);
                var mid_b_line = b_lines[0];
                var (mid_b, _) = font.JudgeCharContent(mid_b_line.text, mid_b_line.charSizes, width / 2, 1, lineSpacing, 1);

                // mid_b was fitted from the start of reversed text, so reversing it back yields
                // the characters that end that segment.
                mid_line.text = mid_a[0].text + "..." + new string(mid_b[0].text.Reverse().ToArray());
                mid_line.size.Width = mid_a[0].size.Width + point.Width + mid_b[0].size.Width;
            }
            return lines;												
		}

		List<SGTextLineItem> JudgeTruncateTailTextLine(float width, float height) {
			// TruncateTail re-fits the last line into the width minus "...". With width 100 and an
			// ellipsis of 12, it has 88 left before "..." is appended.
			var (lines, lastLine) = font.JudgeCharContent(text, GetCharSizes, width, height, lineSpacing, numberOfLine);
			if (lastLine != null) {
				var point = font.MeasureText(".")[0];
				point.Width = point.Width * 3;
				var item = lines.LastItem();
				var (a_lines, _) = font.JudgeCharContent(item.text, item.charSizes, width - point.Width, 1, lineSpacing, 1);
                item.text = a_lines[0].text + "...";
                item.size.Width = a_lines[0].size.Width + point.Width;
            }
			return lines;
		}

		protected SGSize[] GetCharSizes {
			get {
				if (charSizes == null) {
					charSizes = font.MeasureText(text);
				}
				return charSizes;
			}
		}

		#region override
		/// <summary>
		/// Line breaking depends on the width, so a size change needs a redraw.
		/// </summary>
		protected override void SizeDidChange() {
			base.SizeDidChange();
			IsNeedsRefresh = true;
		}

		protected override void DrawRect(Func<SGGraphicAction> action, SGRect rect) {
			var currentAction = action();
			currentAction.ClearRect();
			// The insets shrink the drawing box in local coordinates: a 200x50 view with insets 10
			// left and right and 5 top and bottom gives (10, 5, 180, 40).
			rect = new SGRect(titleEdgeInsets.Left, titleEdgeInsets.Top, rect.Width - titleEdgeInsets.Left - titleEdgeInsets.Right, rect.Height - titleEdgeInsets.Top - titleEdgeInsets.Bottom);
			if (rect.Width <= 0 || rect.Height <= 0) {
				return;
			}
			var lines = GetTextLineItems(rect.Width, rect.Height);
			// Two 20-high lines with spacing 4 total 44. In a box 60 high at Y 0, the first line
			// starts at (60 - 44) / 2 = 8.
			var totalHeight = lines.Sum(item => item.size.Height);
			totalHeight += (lines.Count - 1) * lineSpacing;
			float pointY = (rect.Height - totalHeight) / 2 + rect.Y;
            for (var i = 0; i < lines.Count; i++)
            {
                var item = lines[i];
                // Lines that end above the top are skipped, and drawing stops at the first line
                // starting at or past the box's bottom.
                if (pointY + item.size.Height <= 0)
                {
                    continue;
				}
                if (pointY >= rect.MaxY) {
					break;
				}

				var x = rect.X;
				if (textAligment == SGTextAligment.Center) {
					x = rect.X + (rect.Width - item.size.Width) / 2;
				} else if (textAligment == SGTextAligment.Right) {
					x = rect.X + rect.Width - item.size.Width;
				}
				currentAction.FillText(textColor, font, item.text, x, pointY, item.size.Width, item.size.Height);
				pointY += item.size.Height + lineSpacing;
			}
		}

		/// <summary>
		/// Sums character widths per hard line ('\n') and ignores wrapping. "ab\ncde" with every
		/// width 10 gives 30 for two lines. With one line it stops at the '\n' and gives 20, plus
		/// horizontal insets either way.
		/// </summary>
		protected override float GetAutoLayoutAdapteWidth() {
			var charSizes = GetCharSizes;
			// Zero lines counts as one here.
			var maxLine = NumberOfLine == 0 ? 1u : NumberOfLine;
			int lineCount = 0;
			float maxPointX = 0;
			float pointX = 0;
            for (var i = 0; i < charSizes.Length; i++)
            {
                var charSize = charSizes[i];
                if (text[i] == '\n')
                {
                    lineCount++;
                    if (lineCount >= maxLine)
                    {
                        break;
					}
                    maxPointX = Math.Max(maxPointX, pointX);
                    pointX = 0;
				} else{
					pointX += charSize.Width;
				}
			}
			return Math.Max(maxPointX, pointX) + titleEdgeInsets.Left + titleEdgeInsets.Right;
		}

		protected override float GetAutoLayoutAdapteHeight(float width) {
			var adapteWidth = width - titleEdgeInsets.Left - titleEdgeInsets.Right;
			// The height is measured against the width minus horizontal insets, with 2000 as the
			// height cap.
			var (lines, _) = font.JudgeTextContent(lineBreakMode, text, GetCharSizes, adapteWidth, 2000f, lineSpacing, numberOfLine);
			return lines.Sum(item => item.size.Height) + (lines.Count - 1) * lineSpacing + titleEdgeInsets.Top + titleEdgeInsets.Bottom;
		}
		#endregion

		#region public

		public SGColor TextColor {
			get {
				return textColor;
			}
			set {
				// Color doesn't change size, so only a redraw is flagged.
				if (textColor.IsEqual(value)) {
					return;
				}
				textColor = value;
				IsNeedsRefresh = true;
			}
		}

		public SGFont Font {
			get {
				return font;
			}
			set {
				if (font.IsEqual(value)) {
					return;
				}
				// Sizes measured with the old font are stale, so the cache is dropped.
				charSizes = null;
				font = value;
				IsNeedsRefresh = true;
				AdapteLayoutWillChange = true;
			}
		}

		public float LineSpacing {
			get {
				return lineSpacing;
			}
			set {
				if (lineSpacing == value) {
					return;
				}
				lineSpacing = value;
				IsNeedsRefresh = true;
				AdapteLayoutWillChange = true;
			}
		}

		public uint NumberOfLine {
			get {
				return numberOfLine;
			}
			set {
				if (numberOfLine == value) {
					return;
				}
				numberOfLine = value;
				IsNeedsRefresh = true;
				AdapteLayoutWillChange = true;
			}
		}

		public string Text {
			get {
				return text;
			}
			set {
				if (text == value) {
					return;
				}
				charSizes = null;
				text = value;
				IsNeedsRefresh = true;
				AdapteLayoutWillChange = true;
			}
		}

		public SGTextAligment TextAlignment {
			get {
				return textAligment;
			}
			set {
				if (textAligment == value) {
					return;
				}
				textAligment = value;
				IsNeedsRefresh = true;
                AdapteLayoutWillChange = true;
            }
		}

		public SGEdgeInsets TitleEdgeInsets {
			get {
				return titleEdgeInsets;
			}
			set {
				if (titleEdgeInsets.IsEqual(value)) {
					return;
				}
				titleEdgeInsets = value;
				IsNeedsRefresh = true;
                AdapteLayoutWillChange = true;
            }
		}

		public SGLineBreakMode LineBreakMode {
			get {
				return lineBreakMode;
			}
			set {
				if (lineBreakMode == value) {
					return;
				}
				lineBreakMode = value;
				IsNeedsRefresh = true;
                AdapteLayoutWillChange = true;
            }
		}
		/// <summary>
		/// 用于计算当前label的大小(布局完成后需要刷新布局)
		/// </summary>
		/// <returns>The adapte width.</returns>
		public float GetAdapteWidth() {
			return GetAutoLayoutAdapteWidth();
		}

        /// <summary>
        /// 计算当前label的大小(布局完成后需要刷新布局)
        /// </summary>
        /// <returns>The adapte height.</returns>
        /// <param name="width">Width.</param>
        public float GetAdapteHeight(float width) {
			return GetAutoLayoutAdapteHeight(width);
		}

		/// <summary>
		/// 设置当前text的同时设置文字的宽度，用于提升性能
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="charSizes">Char sizes.</param> 
		public void SetText(string text, SGSize[] charSizes) {
			// Text's setter clears the cache, so the supplied sizes must be assigned after it. If
			// the text is unchanged, the setter returns early and the supplied array still
			// replaces the cache.
			Text = text;
			this.charSizes = charSizes;
		}
		#endregion
	}
}
