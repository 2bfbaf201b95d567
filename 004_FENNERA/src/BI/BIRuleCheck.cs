/*
 * Validates event properties before they are tracked. Each public check logs the first failure
 * through SGLog and returns false at once, so callers get only pass or fail. Names go through
 * CheckName. Values go through CheckValue, which recurses into dictionaries and sequences down to
 * a fixed depth. CheckPropertiesNumber runs the general check first and then requires every
 * top-level value to be a number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FENNERA.BI
{
    /// <summary>
    /// Checks event properties before they are tracked: names are a letter followed by letters,
    /// digits or '_' (at most 50); preset '#' names pass only with the whitelist check off; values
    /// are strings (at most 2048 chars), numbers, booleans, times, lists of those, or objects.
    /// </summary>
    internal static class BIRuleCheck
    {
        private static readonly string TAG = "BIRuleCheck";

        /// <summary>
        /// A letter followed by 0 to 49 more characters, so 1 to 50 in all; "a_1" passes, while
        /// "1a" and "_a" fail.
        /// </summary>
        private static readonly Regex NameRegex = new Regex("^[a-zA-Z][a-zA-Z0-9_]{0,49}$");

        /// <summary>
        /// The same rule behind a leading '#', so up to 51 characters.
        /// </summary>
        private static readonly Regex PresetNameRegex = new Regex("^#[a-zA-Z][a-zA-Z0-9_]{0,49}$");

        private const int MaxStringLength = 2048;

        private static bool CheckName(string name, bool whitelistCheck)
        {
            if (string.IsNullOrEmpty(name))
            {
                SGLog.Error(TAG, "property name is empty");
                return false;
            }
            // Plain names pass in both modes; '#' names pass only when whitelistCheck is false.
            if (NameRegex.IsMatch(name)) return true;
            if (!whitelistCheck && PresetNameRegex.IsMatch(name)) return true;
            SGLog.Error(TAG, "property name is invalid:" + name);
            return false;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is float || value is double || value is decimal
                || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        private static bool IsScalar(object value)
        {
            return value is string || value is bool || IsNumber(value) || value is DateTime || value is DateTimeOffset;
        }

        private static bool CheckValue(string name, object value, int depth)
        {
            if (value == null) return true;
            // Strings are tested before IsScalar so that their length is checked: 2048 characters
            // pass and 2049 fail.
            if (value is string str)
            {
                if (str.Length <= MaxStringLength) return true;
                SGLog.Error(TAG, "property value is too long:" + name);
                return false;
            }
            if (IsScalar(value)) return true;
            // Enums pass even though IsScalar does not list them.
            if (value is Enum) return true;
            // The top value is at depth 0, so containers at depth 0 or 1 are opened and a
            // container at depth 2 fails as an invalid type; ints in a list inside a list pass,
            // but a third level of list fails. Dictionaries come before IEnumerable because they
            // are enumerable too. Keys are not name-checked and appear in errors as "name.key".
            if (depth < 2 && value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!CheckValue(name + "." + entry.Key, entry.Value, depth + 1)) return false;
                }
                return true;
            }
            if (depth < 2 && value is IEnumerable list)
            {
                foreach (var item in list)
                {
                    // Elements are reported under the list's own name.
                    if (!CheckValue(name, item, depth + 1)) return false;
                }
                return true;
            }
            SGLog.Error(TAG, "property value type is invalid:" + name + " " + value.GetType().Name);
            return false;
        }

        /// <summary>
        /// Null properties pass (nothing to check).
        /// </summary>
        public static bool CheckProperties(Dictionary<string, object> properties, bool whitelistCheck = true)
        {
            if (properties == null) return true;
            foreach (var pair in properties)
            {
                if (!CheckName(pair.Key, whitelistCheck)) return false;
                if (!CheckValue(pair.Key, pair.Value, 0)) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks names only, for callers that pass bare keys; null passes.
        /// </summary>
        public static bool CheckProperties(List<string> names, bool whitelistCheck = true)
        {
            if (names == null) return true;
            foreach (var name in names)
            {
                if (!CheckName(name, whitelistCheck)) return false;
            }
            return true;
        }

        /// <summary>
        /// As CheckProperties, and every value must be a number.
        /// </summary>
        public static bool CheckPropertiesNumber(Dictionary<string, object> properties, bool whitelistCheck = true)
        {
            if (!CheckProperties(properties, whitelistCheck)) return false;
            // Needed because CheckProperties accepts null, and iterating null would throw.
            if (properties == null) return true;
            foreach (var pair in properties)
            {
                // Only top-level values are tested, so the string "5" and any dictionary fail,
                // while decimal or byte values pass.
                if (!IsNumber(pair.Value))
                {
                    SGLog.Error(TAG, "property value is not a number:" + pair.Key);
                    return false;
                }
            }
            return true;
        }
    }
}
