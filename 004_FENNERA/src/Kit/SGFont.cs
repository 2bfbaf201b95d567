/*
 * Represents a font by size and bold flag over one shared Unity Font held in SGFontAdapter, and
 * splits measured text into lines. MeasureText returns one SGSize per character (advance and glyph
 * height). JudgeTextContent then takes that array together with the text and picks either
 * word-aware or plain per-character wrapping. Both wrappers return the lines that fit, plus, when
 * a height or line-count limit stops them, the remaining text as a separate item with no size.
 * Instances come only from the System and BoldSystem factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.Kit.render;
using UnityEngine;

namespace FENNERA.Kit
{
    public class SGFont
    {
        public readonly int FontSize;
        public readonly bool IsBold;

        /// <summary>
        /// Cached height of the glyph 'a', used as the starting height of an empty line; 0 means it
        /// has not been measured yet.
        /// </summary>
        private float defalueHeight;

        private float DefalueHeight
        {
            get
            {
                // Measured lazily on first use rather than in the constructor. A measured height
                // of 0 leaves the cache unset, so it is measured again on the next access.
                if (this.defalueHeight == 0)
                {
                    this.defalueHeight = this.MeasureText("a")[0].Height;
                }

                return this.defalueHeight;
            }
        }

        private SGFont(bool isBold, int fontSize)
        {
            this.IsBold = isBold;
            this.FontSize = fontSize;
        }

        public bool IsEqual(SGFont other)
        {
            // Compares size and weight only; other must not be null.
            return other.FontSize == this.FontSize && other.IsBold == this.IsBold;
        }

        public SGSize[] MeasureText(string text)
        {
            // Null or empty text gives an empty array, so callers can index sizes by character
            // position without a null check.
            if (string.IsNullOrEmpty(text))
            {
                return new SGSize[0];
            }

            SGSize[] sgSizes = new SGSize[text.Length];
            Font font = SGFontAdapter.Font;

            FontStyle fontStyle = this.IsBold ? FontStyle.Bold : FontStyle.Normal;

            // Asks Unity to rasterise these glyphs at this size and style first, since
            // GetCharacterInfo only finds characters already in the font texture.
            font.RequestCharactersInTexture(text, this.FontSize, fontStyle);
            for (int i = 0; i < text.Length; i++)
            {
                var character = text[i];
                var (width, height) = MeasureChar(font, character, fontStyle);
                sgSizes[i] = new SGSize(width, height);
            }

            return sgSizes;
        }

        private (float width, float height) MeasureChar(Font font, Char character, FontStyle style)
        {
            if (font.GetCharacterInfo(character, out CharacterInfo info, this.FontSize, style))
            {
                // advance is the horizontal step to the next glyph, so summing widths gives a
                // line's width. Characters the font cannot supply count as 0 by 0.
                return (info.advance, info.glyphHeight);
            }

            return (0, 0);
        }

        internal(List<SGTextLineItem> lines, SGTextLineItem other) JudgeTextContent(
            SGLineBreakMode breakMode, string text, SGSize[] sizes, float maxWidth, float maxHeight, float lineSpacing,
            uint numberOfLine)
        {
            // Any break mode other than WordWrapping uses per-character wrapping.
            if (breakMode == SGLineBreakMode.WordWrapping)
            {
                return this.JudgWordContent(text, sizes, maxWidth, maxHeight, lineSpacing, numberOfLine);
            }

            return this.JudgeCharContent(text, sizes, maxWidth, maxHeight, lineSpacing, numberOfLine);
        }

        /// <summary>
        /// Greedy line breaker that keeps runs of ASCII letters together as words. width is the
        /// committed width of the line up to the last break point, lastAnCharWidth is the width of
        /// the pending word, lastCharcterIndex is the last non-letter break point and lastIndex is
        /// where the current line starts. sizes must line up with text one entry per character.
        /// workCheck lets a word too wide for any line be split.
        /// </summary>
        internal(List<SGTextLineItem> lines, SGTextLineItem other) JudgWordContent(
            string text, SGSize[] sizes, float maxWidth, float maxHeight, float lineSpacing, uint numberOfLine,
            bool workCheck = true)
        {
            SGTextLineItem other = null;
            var lines = new List<SGTextLineItem>();
            if (string.IsNullOrEmpty(text))
            {
                return (lines, other);
            }

            var sizeCount = sizes.Length;
            bool isBreak = false;
            float width = 0;
            float height = this.DefalueHeight;
            int lastIndex = 0;
            int lastCharcterIndex = -1;

            float lastAnCharWidth = 0;

            for (int i = 0; i < sizeCount; i++)
            {
                char character = text[i];
                var size = sizes[i];
                float charWidth = size.Width;

                float charHeight = size.Height;

                // An explicit newline ends the line without including the '\n' itself. The next
                // line starts after it with the default height.
                if (character == '\n')
                {
                    SGTextLineItem lineItem = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, i - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(i - lastIndex).ToArray(),
                        size = new SGSize(width, height)
                    };
                    lines.Add(lineItem);
                    lastIndex = i + 1;
                    lastCharcterIndex = i + 1;
                    lastAnCharWidth = 0;
                    width = 0;
                    height = this.DefalueHeight;

                    // The remaining height budget shrinks by each new line's height less
                    // lineSpacing. A numberOfLine of 0 means there is no line limit.
                    maxHeight -= (height - lineSpacing);
                    isBreak = maxHeight < 0 || (numberOfLine != 0 && lines.Count >= numberOfLine);

                    if (isBreak)
                    {
                        break;
                    }

                    continue;
                }

                // tempWidth is what the line would measure if this character were added after the
                // committed width and the pending word.
                float tempWidth = width + lastAnCharWidth + charWidth;
                // Only ASCII letters form words; digits, punctuation, spaces and other scripts
                // each act as a break point.
                bool isAnChar = character >= 'a' && character <= 'z' || character >= 'A' && character <= 'Z';

                // A word that alone would exceed maxWidth is committed up to the previous
                // character, so it is split here instead of being moved whole to a new line where
                // it still would not fit.
                if (workCheck && isAnChar && (lastAnCharWidth + charWidth) > maxWidth)
                {
                    lastCharcterIndex = i - 1;
                    width += lastAnCharWidth;
                    lastAnCharWidth = 0;
                }

                // Example with maxWidth 10, every width 2 and text "ab cdef": after "ab " the
                // width is 6. 'c' and 'd' raise the pending word to 4, giving a temp of 10, which
                // fits. 'e' gives a temp of 12, so the line "ab " (width 6) is emitted with fill
                // 3, and "cd" plus 'e' carries over as a pending word of 6.
                if (tempWidth > maxWidth)
                {
                    // A letter moves the whole pending word to the next line, breaking just after
                    // the last non-letter. A non-letter breaks right before itself, keeping the
                    // pending word on the current line.
                    var fill = isAnChar ? lastCharcterIndex + 1 : i;
                    width = isAnChar ? width : width + lastAnCharWidth;
                    SGTextLineItem lineItem = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, fill - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(fill - lastIndex).ToArray(),
                        size = new SGSize(width, height)
                    };
                    lines.Add(lineItem);
                    lastIndex = fill;
                    lastCharcterIndex = isAnChar ? lastCharcterIndex : i;
                    // The new line starts either with the carried word as pending width, or with
                    // this non-letter as committed width.
                    width = isAnChar ? 0 : charWidth;
                    lastAnCharWidth = isAnChar ? (lastAnCharWidth + charWidth) : 0;
                    height = charHeight;
                    maxHeight -= (height - lineSpacing);
                    isBreak = maxHeight < 0 || (numberOfLine != 0 && lines.Count >= numberOfLine);



                    if (isBreak)
                    {
                        break;
                    }

                    continue;
                }
                // Letters only add to the pending word. A non-letter commits the pending word and
                // itself, and becomes the new break point.
                if (isAnChar)
                {
                    height = Math.Max(height, charHeight);
                    lastAnCharWidth += charWidth;

                }
                else
                {
                    height = Math.Max(height, charHeight);
                    width += lastAnCharWidth + charWidth;
                    lastCharcterIndex = i;
                    lastAnCharWidth = 0;
                }
            }

            // If a limit stopped the loop, all text from lastIndex becomes the sizeless overflow
            // item; otherwise it forms the last line, whose width includes any pending word.
            // Continuing the example above, "cdef" becomes the last line with width 0 + 8.
            if (lastIndex == 0 || lastIndex < sizeCount)
            {
                if (isBreak)
                {
                    other = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, sizeCount - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(sizeCount - lastIndex).ToArray(),
                    };
                }
                else
                {
                    SGTextLineItem lineItem = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, sizeCount - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(sizeCount - lastIndex).ToArray(),
                        size = new SGSize(width + lastAnCharWidth, height)
                    };
                    lines.Add(lineItem);
                }

            }



            return (lines, other);
        }

        /// <summary>
        /// Plain wrapping breaks right before the first character that would push the line past
        /// maxWidth, with the same newline, height-budget and line-limit rules as the word wrapper.
        /// Example with maxWidth 5 and widths of 2: "abcd" gives "ab" (adding 'c' would make 6),
        /// then "cd".
        /// </summary>
        internal(List<SGTextLineItem> lines, SGTextLineItem other) JudgeCharContent(
            string text, SGSize[] sizes, float maxWidth, float maxHeight, float lineSpacing,
            uint numberOfLine)
        {
            SGTextLineItem other = null;
            var lines = new List<SGTextLineItem>();
            if (string.IsNullOrEmpty(text))
            {
                return (lines, other);
            }

            float width = 0;
            float height = this.DefalueHeight;
            int sizeCount = sizes.Length;
            bool isBreak = false;
            int lastIndex = 0;
            for (int i = 0; i < sizeCount; i++)
            {
                var charcter = text[i];
                var size = sizes[i];
                var charWidth = size.Width;
                var charHeight = size.Height;
                if (charcter == '\n')
                {
                    var lineItem = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, i - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(i - lastIndex).ToArray(),
                        size = new SGSize(width, height)
                    };
                    lines.Add(lineItem);
                    lastIndex = i + 1;
                    width = 0;
                    height = this.DefalueHeight;
                    maxHeight -= (height - lineSpacing);
                    isBreak = maxHeight < 0 || (numberOfLine != 0 && lines.Count >= numberOfLine);

                    if (isBreak)
                    {
                        break;
                    }

                    continue;
                }

                if ((width + charWidth) > maxWidth)
                {
                    var lineItem = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, i - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(i - lastIndex).ToArray(),
                        size = new SGSize(width, height)
                    };
                    lines.Add(lineItem);
                    lastIndex = i;
                    width = charWidth;
                    // The character that overflowed starts the new line, so its width and height
                    // seed that line.
                    height = charHeight;
                    maxHeight -= (height - lineSpacing);
                    isBreak = maxHeight < 0 || (numberOfLine != 0 && lines.Count >= numberOfLine);

                    if (isBreak)
                    {
                        break;
                    }

                    continue;
                }

                height = Math.Max(height, charHeight);
                width += charWidth;
            }

            // Leftover text becomes the overflow item when a limit was hit, and the final line
            // otherwise.
            if (lastIndex == 0 || lastIndex < sizeCount)
            {
                if (isBreak)
                {
                    other = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, sizeCount - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(sizeCount - lastIndex).ToArray(),
                    };
                }
                else
                {
                    SGTextLineItem lineItem = new SGTextLineItem
                    {
                        text = text.Substring(lastIndex, sizeCount - lastIndex),
                        charSizes = sizes.Skip(lastIndex).Take(sizeCount - lastIndex).ToArray(),
                        size = new SGSize(width, height)
                    };
                    lines.Add(lineItem);
                }
            }

            return (lines, other);
        }

        /// <summary>
        /// Both factories share the one global font face and differ only in the bold style used for
        /// measuring.
        /// </summary>
        public static SGFont System(int fontSize)
        {
            return new SGFont(false, fontSize);
        }

        public static SGFont BoldSystem(int fontSize)
        {
            return new SGFont(true, fontSize);
        }
    }
}
