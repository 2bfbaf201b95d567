/*
 * Resolves the player's language and looks up localized strings in JSON files loaded through
 * Resources. Every GetString overload ends in the four-argument one, filling in SystemLangage and
 * the file name where they are missing. Each file is loaded at most once and kept in the static
 * CACHE under its name. Lookups read content[key][language], then fall back to the file's
 * sourceLanguage, and finally return the key itself.
 */
using FENNERA.LitJson;
using System;
using UnityEngine;

namespace FENNERA.Executor
{
    /// <summary>
    /// Language lookup: the system language comes from a handle if one is registered, with Unity's
    /// setting as the fallback; strings come from JSON files under Resources/fennera.
    /// </summary>
    public class LanguageExecutor : SingletonExecutor<LanguageExecutor, LanguageExecutor.Handle>
    {
        public interface Handle : Priority
        {
            Language SystemLangage { get; }
        }

        public static Language SystemLangage
        {
            get
            {
                Handle item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                if (item != null)
                {
                    return item.SystemLangage;
                }
                // TryParse sets language to default on failure, so an unmatched system language
                // is set back to English afterwards.
                Language language = Language.English;
                if (!Enum.TryParse(Application.systemLanguage.ToString(), out language)) language = Language.English;
                return language;
            }
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        private static readonly object syslock = new object();
        /// <summary>
        /// Keyed by JSON file name. A missing asset passes null text and is stored as the
        /// empty-object fallback given to SafeJsonParse, so it is not loaded again and its lookups
        /// return the key.
        /// </summary>
        private static JsonData CACHE = null;
        public static string GetString(string key)
        {
            return GetString(SystemLangage, key);
        }

        public static string GetString(Language language, string key)
        {
            // With no file name given, strings are read from fennera_setting.
            return GetString(language, "fennera_setting", key);
        }

        public static string GetString(string jsonName, string key)
        {
            return GetString(SystemLangage, jsonName, key);
        }

        public static string GetString(Language language, string jsonName, string key)
        {
            lock (syslock)
            {
                if (CACHE == null) CACHE = JsonMapper.ToObject("{}");
                if (!CACHE.ContainsKey(jsonName))
                {
                    TextAsset asset = Resources.Load<TextAsset>("fennera/" + jsonName);
                    JsonData jsonData = SGTools.SafeJsonParse(asset?.text, JsonMapper.ToObject("{}"));
                    CACHE[jsonName] = jsonData;
                }
            }

            // This read happens outside the lock; the entry exists because the block above inserts
            // it when it is missing.
            JsonData json = CACHE[jsonName];
            JsonData content = SGTools.GetJsonData(json, "content");
            JsonData transTarget = SGTools.GetJsonData(content, key);
            if (transTarget == null) return key;

            string sourceLanguage = SGTools.GetStringValue(json, "sourceLanguage", "English");

            // The enum name is used as the field name. For
            // {"sourceLanguage":"English","content":{"ok":{"English":"OK"}}}, German finds no
            // "German" field and falls back to "English", returning "OK". An absent key such as
            // "cancel" returns "cancel".
            string str = SGTools.GetStringValue(transTarget, language.ToString()) ?? SGTools.GetStringValue(transTarget, sourceLanguage);
            if (str != null) return str;

            return key;
        }
    }
}
