/*
 * Builds declarative debug-panel items. Item holds a readonly type tag and a name. TypeItem adds a
 * value, and the two ListenerItem variants add a callback with or without an argument. The
 * self-referencing S parameter lets SetValue, SetListener, SetWidth and SetIndex return the
 * concrete item type, so calls chain, as in BuildButton("x").SetValue("Go").SetListener(f).
 * Constructors are internal, so code outside this assembly creates items through the Build
 * methods, which fix the type string for each kind.
 */
using System;
using UnityEngine.Scripting;

namespace FENNERA {
    public static class Debugger {
        /// <summary>
        /// type is readonly once the constructor sets it; name stays writable.
        /// </summary>
        public abstract class Item {
            [Preserve] public readonly string type;
            [Preserve] public string name;

            internal Item (string name, string type) {
                this.name = name;
                this.type = type;
            }
        }

        /// <summary>
        /// S must be the subclass itself. The cast through object compiles for any S, but it
        /// succeeds at run time only because each concrete class passes its own type, as in Label :
        /// TypeItem&lt;string, Label&gt;.
        /// </summary>
        public abstract class TypeItem<T, S> : Item where S : TypeItem<T, S> {
            [Preserve] public T value;

            internal TypeItem (string name, string type) : base (name, type) { }

            public S SetValue (T value) {
                this.value = value;
                return (S) (object) this;
            }
        }

        public abstract class ListenerItem<T, S> : TypeItem<T, S> where S : ListenerItem<T, S> {
            [Preserve] public Action listener;

            internal ListenerItem (string name, string type) : base (name, type) { }

            public S SetListener (Action listener) {
                this.listener = listener;
                return (S) (object) this;
            }
        }

        /// <summary>
        /// Listener variant whose Action takes a T1, which is bool for Switch, int for Menu and
        /// string for TextField.
        /// </summary>
        public abstract class ListenerItem<T, T1, S> : TypeItem<T, S> where S : ListenerItem<T, T1, S> {
            [Preserve] public Action<T1> listener;

            internal ListenerItem (string name, string type) : base (name, type) { }

            public S SetListener (Action<T1> listener) {
                this.listener = listener;
                return (S) (object) this;
            }
        }

        public class Label : TypeItem<string, Label> {
            internal Label (string name) : base (name, "label") { }
        }

        public class Switch : ListenerItem<bool, bool, Switch> {
            internal Switch (string name) : base (name, "switch") { }
        }

        /// <summary>
        /// Button's value is a string preset by its constructor, and its listener takes no
        /// argument.
        /// </summary>
        public class Button : ListenerItem<string, Button> {
            /// <summary>
            /// Defaults to 150, the same as Menu and TextField.
            /// </summary>
            [Preserve] public float width = 150;

            internal Button (string name) : base (name, "button") {
                this.SetValue ("展示");
            }

            public Button SetWidth (float width) {
                this.width = width;
                return this;
            }
        }

        /// <summary>
        /// value holds a string[], and index is an int that stays 0 unless SetIndex is called.
        /// Nothing here checks index against the array length.
        /// </summary>
        public class Menu : ListenerItem<string[], int, Menu> {
            [Preserve] public int index;
            [Preserve] public float width = 150;

            internal Menu (string name) : base (name, "menu") { }

            public Menu SetIndex (int index) {
                this.index = index;
                return this;
            }

            public Menu SetWidth (float width) {
                this.width = width;
                return this;
            }
        }

        public class TextField : ListenerItem<string, string, TextField> {
            [Preserve] public float width = 150;

            internal TextField (string name) : base (name, "textField") { }

            public TextField SetWidth (float width) {
                this.width = width;
                return this;
            }
        }

        public static Label BuildLabel (string name) {
            return new Label (name);
        }

        public static Button BuildButton (string name) {
            return new Button (name);
        }

        public static Switch BuildSwitch (string name) {
            return new Switch (name);
        }

        public static Menu BuildMenu (string name) {
            return new Menu (name);
        }

        public static TextField BuildTextField (string name) {
            return new TextField (name);
        }
    }
}
