/*
 * Recursively turns LitJson JsonData into plain .NET values: objects become Dictionary<string,
 * object>, arrays become object[], and scalars become string, bool, double, int or long.
 * ConvertToDictionaryOrArray dispatches on the node kind, and the two container methods call back
 * into it for each child, so nesting of any depth converts. For example, {"a":[1,"x"]} gives a
 * dictionary whose "a" entry is object[]{1, "x"}.
 */
using FENNERA.LitJson;
using System.Collections.Generic;

namespace FENNERA
{
    public static class JsonDataConverter
    {
        public static object ConvertToDictionaryOrArray(JsonData jsonData)
        {
            if (null == jsonData)
            {
                return null;
            }
            if (jsonData.IsObject)
            {
                return ConvertToDictionary(jsonData);
            }
            if (jsonData.IsArray)
            {
                return ConvertToArray(jsonData);
            }
            return GetJsonValue(jsonData);
        }


        public static Dictionary<string, object> ConvertToDictionary(JsonData jsonData)
        {
            var result = new Dictionary<string, object>();
            // Unlike the dispatcher, which returns null for null input, this returns an empty
            // dictionary for null or non-object data.
            if (jsonData is null || !jsonData.IsObject)
            {
                return result;
            }

            foreach (var key in jsonData.Keys)
            {
                var value = jsonData[key];
                result[key] = ConvertToDictionaryOrArray(value);
            }

            return result;
        }

        public static object[] ConvertToArray(JsonData jsonData)
        {
            if (null == jsonData || !jsonData.IsArray)
            {
                // Null or non-array input yields an empty array rather than null.
                return System.Array.Empty<object>();
            }

            var result = new object[jsonData.Count];
            for (int i = 0; i < jsonData.Count; i++)
            {
                result[i] = ConvertToDictionaryOrArray(jsonData[i]);
            }

            return result;
        }

        private static object GetJsonValue(JsonData jsonData)
        {
            if (null == jsonData)
            {
                return null;
            }


            if (jsonData.IsString)
            {
                return (string)jsonData;
            }

            if (jsonData.IsBoolean)
            {
                return (bool)jsonData;
            }

            // Checks run in this order, so an int-tagged node stays a boxed int and is not widened
            // to long or double.
            if (jsonData.IsDouble)
            {
                return (double)jsonData;
            }

            if (jsonData.IsInt)
            {
                return (int)jsonData;
            }

            if (jsonData.IsLong)
            {
                return (long)jsonData;
            }

            // Any other node kind falls back to its ToString text.
            return jsonData.ToString();
        }

    }
}
