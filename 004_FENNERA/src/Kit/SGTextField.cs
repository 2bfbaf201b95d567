/*
 * Implements a text input field drawn with an inner SGLabel. A tap (TouchUpInside) while Enabled
 * switches on editing, which also changes the background to Hint. While editing, each frame reads
 * Unity's keyboard input string: characters are appended, backspace deletes the last character,
 * and Ctrl+V appends the system clipboard. Any mouse button press ends editing. Every real change
 * to Text fires PostValueChange.
 */
namespace FENNERA.Kit
{
    /// <summary>
    /// 输入框
    /// </summary>
    class SGTextField : SGControl<SGTextField>
    {
        /// <summary>
        /// Changed only through the Editing setter, which also swaps the background colour.
        /// </summary>
        bool editing;

        /// <summary>
        /// Holds the actual text; the field's own resting background copies this label's background
        /// colour.
        /// </summary>
        SGLabel content = new SGLabel(new SGRect());

        /// <summary>
        /// The background colour used while editing.
        /// </summary>
        public SGColor Hint = SGColor.Blue;

        /// <summary>
        /// When false, taps don't start editing; an edit that is already running is not stopped.
        /// </summary>
        public bool Enabled = true;

        public SGTextField(SGRect frame = default) : base(frame)
        {
            this.BackgroundColor = content.BackgroundColor;
            // The label ignores touches, so hit testing returns the field itself and TouchUpInside
            // reaches the handler.
            content.UserInteractionEnabled = false;
            content.LineBreakMode = SGLineBreakMode.TruncateHead;
            this.AddSubView(content);
            this.AddEventLister();
        }

        public string Text
        {
            set
            {
                // An equal value returns before PostValueChange, so only real changes fire the
                // event; typing three characters fires it three times.
                if (value == content.Text)
                {
                    return;
                }
                content.Text = value;
                PostValueChange();
            }
            get
            {
                return content.Text;
            }
        }

        public SGColor TextColor
        {
            set
            {
                content.TextColor = value;
            }
            get
            {
                return content.TextColor;
            }
        }

        public SGFont Font
        {
            set
            {
                content.Font = value;
            }
            get
            {
                return content.Font;
            }
        }

        public SGTextAligment TextAlignment
        {
            get
            {
                return content.TextAlignment;
            }
            set
            {
                if (content.TextAlignment == value)
                {
                    return;
                }
                content.TextAlignment = value;
                // Right alignment selects TruncateHead and any other alignment selects
                // TruncateTail; an unchanged alignment returns earlier and leaves LineBreakMode
                // alone.
                content.LineBreakMode = value == SGTextAligment.Right ? SGLineBreakMode.TruncateHead : SGLineBreakMode.TruncateTail;
            }
        }

        public bool Editing
        {
            get
            {
                return editing;
            }
            private set
            {
                if (value == editing)
                {
                    return;
                }
                editing = value;
                if (editing)
                {
                    this.BackgroundColor = Hint;
                }
                else
                {
                    this.BackgroundColor = content.BackgroundColor;
                }
            }
        }

        protected override void SizeDidChange()
        {
            base.SizeDidChange();
            // Insets the label by 3 on each side: bounds of 100x30 give a frame of (3, 3, 94, 24).
            content.Frame = new SGRect(3, 3, this.Bounds.Width - 6, this.Bounds.Height - 6);
        }

        void AddEventLister()
        {
            this.RegisterControlEvent(Event.SGControlEvent.TouchUpInside, (res) =>
            {
                if (!Enabled)
                {
                    return;
                }
                Editing = true;
            });
        }

        protected override void OnUpdate(int deltaTime)
        {
            if (!editing)
            {
                return;
            }

            // This includes clicks inside the field. The method keeps running after this, so keys
            // typed in the same frame are still applied.
            if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1) || UnityEngine.Input.GetMouseButtonDown(2))
            {
                Editing = false;
            }

            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.V))
            {
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightControl))
                {
                    // Appends the clipboard at the end of the text; there is no cursor position.
                    this.Text += UnityEngine.GUIUtility.systemCopyBuffer;
                }
            }

            string inputStr = UnityEngine.Input.inputString;
            for (int i = 0; i < inputStr.Length; i++)
            {
                char character = inputStr[i];
                // Character 8 is backspace. For example, "abc" followed by the input "\b\bd" gives
                // "ab", then "a", then "ad"; a backspace on empty text does nothing.
                if (character == 8)
                {
                    if(Text.Length > 0)
                    {
                        Text = Text.Substring(0, Text.Length - 1);
                    }
                }
                else
                {
                    Text += character;
                }
            }
        }

    }
}
