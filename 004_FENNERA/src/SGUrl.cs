/*
 * Rewrites and reads URL query strings. UpdateParameters parses the current query into a
 * case-insensitive dictionary, sets the given pairs, re-encodes the whole query and rebuilds the
 * URL. On any error it logs and returns the input unchanged. GetParameters reads one key through
 * the same parser. Because keys match ignoring case, setting "ID" replaces an existing "id".
 * Rebuilt queries have every key and value percent-escaped.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FENNERA
{
    public static class SGUrl
    {
        private static readonly string TAG = "SGUrl";

        /// <summary>
        /// Pairs are applied in order, so a key given twice in parameters ends with its last value.
        /// </summary>
        public static string UpdateParameters(string originalUrl, params (string key, string value)[] parameters)
        {
            try
            {
                bool hasPortInOriginal = Regex.IsMatch(originalUrl, @"://[^:]+:\d+");

                Uri uri = new Uri(originalUrl);
                
                Dictionary<string, string> queryParams = ParseQueryString(uri.Query);

                foreach (var param in parameters)
                {
                    string key = param.key;
                    // A null value is stored as empty, so the key still comes out as "key=".
                    string value = param.value ?? "";
                    queryParams[key] = value;
                }

                string newQuery = BuildQueryString(queryParams);
                
                UriBuilder uriBuilder = new UriBuilder(uri)
                {
                    Query = newQuery
                };

                if (!hasPortInOriginal)
                {
                    uriBuilder.Port = -1;
                }
                return uriBuilder.ToString();
            }
            catch (Exception e)
            {
                SGLog.Error(TAG, "UpdateParameters err: " + e.Message);
                return originalUrl;
            }
        }

        public static string GetParameters(string originalUrl, string key)
        {
            // Has no try block, so a relative or malformed URL throws UriFormatException. A
            // missing key returns null.
            Uri uri = new Uri(originalUrl);
            Dictionary<string, string> queryParams = ParseQueryString(uri.Query);
            
            queryParams.TryGetValue(key, out string value);
            return value;
        }

        private static Dictionary<string, string> ParseQueryString(string query)
        {
            // Uses OrdinalIgnoreCase, so "Key" and "key" are one entry. When a later spelling
            // overwrites it, the entry keeps the first spelling as its key.
            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            if (string.IsNullOrEmpty(query))
                return parameters;
            
            if (query.StartsWith("?"))
                query = query.Substring(1);
            
            // Drops the empty segments that "&&" produces. A bare "flag" without "=" becomes
            // flag="" unless the key was already seen. "a=1&a=2" keeps 2, and only the first "="
            // splits, so "x=a=b" gives x the value "a=b". UnescapeDataString leaves "+" as "+",
            // not a space.
            string[] pairs = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var pair in pairs)
            {
                int equalsIndex = pair.IndexOf('=');
                if (equalsIndex == -1)
                {
                    string key = Uri.UnescapeDataString(pair);
                    if (!parameters.ContainsKey(key))
                        parameters[key] = "";
                }
                else
                {
                    string key = Uri.UnescapeDataString(pair.Substring(0, equalsIndex));
                    string value = Uri.UnescapeDataString(pair.Substring(equalsIndex + 1));
                    parameters[key] = value;
                }
            }
            
            return parameters;
        }

        private static string BuildQueryString(Dictionary<string, string> parameters)
        {
            if (parameters.Count == 0)
                return "";
            
            var queryParts = new List<string>();
            
            foreach (var kvp in parameters)
            {
                // Escapes each key and value with EscapeDataString, so a space becomes %20. A bare
                // flag read in comes back out as "flag=".
                string encodedKey = Uri.EscapeDataString(kvp.Key);
                queryParts.Add($"{encodedKey}={Uri.EscapeDataString(kvp.Value ?? "")}");
            }
            
            return string.Join("&", queryParts);
        }
    }
}
