/*
 * Holds one named value for tracked events. The typed constructors store the value as given. The
 * object constructor keeps only strings and the listed number types and turns anything else into
 * text. ToString joins name and value with "=".
 */
using UnityEngine.Scripting;

namespace FENNERA
{
    /// <summary>
    /// 统计事件参数(键值对), 值为字符串或数字
    /// </summary>
    [System.Serializable]
    public class EventData
    {
        /// <summary>
        /// Preserve keeps the field from being stripped, because it is reached only through
        /// serialization.
        /// </summary>
        [Preserve]
        public string name;

        [Preserve]
        public object value;

        public EventData() { }

        public EventData(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public EventData(string name, int value)
        {
            this.name = name;
            this.value = value;
        }

        public EventData(string name, long value)
        {
            this.name = name;
            this.value = value;
        }

        public EventData(string name, float value)
        {
            this.name = name;
            this.value = value;
        }

        public EventData(string name, double value)
        {
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// A value that is not a string or number is sent as its text.
        /// </summary>
        public EventData(string name, object value)
        {
            this.name = name;
            // A bool true is stored as "True", a short as its text, and null stays null.
            this.value = value is string || value is int || value is long || value is float || value is double
                ? value
                : value?.ToString();
        }

        public override string ToString()
        {
            // A null value prints as "name=".
            return name + "=" + value;
        }
    }
}
