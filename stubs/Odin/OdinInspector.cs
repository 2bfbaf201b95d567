// Stand-in for Odin Inspector: its attributes are editor hints that keep their argument; a dropdown list holds its items.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class LabelTextAttribute : Attribute
    {
        public string Text;
        public LabelTextAttribute(string text) => Text = text;
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class ValueDropdownAttribute : Attribute
    {
        public string ValuesGetter;
        public ValueDropdownAttribute(string valuesGetter) => ValuesGetter = valuesGetter;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Name;
        public ButtonAttribute(string name) => Name = name;
    }

    // The choices an inspector dropdown offers: a list of text and value pairs.
    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(T value) => Add(new ValueDropdownItem<T>(value?.ToString() ?? "", value));
    }
}
