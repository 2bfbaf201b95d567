/*
 * Checks text against per-language sensitive-word lists that are kept in local files and refreshed
 * from the server. A check calls GetSensitiveWordsItem, which returns the in-memory entry for the
 * language or else runs GetSensitiveWords. That method reads the stored general and custom lists,
 * posts their versions to the server, downloads any list whose version differs and rewrites the
 * file if anything changed. The result is compiled into a SensitiveWordsItem and kept in Cache.
 * The multi-language overload runs one check per language, feeds each the text the previous one
 * masked, and merges the words found; every access to Cache goes through syslock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENNERA.LitJson;
using UnityEngine;

namespace FENNERA.Executor {
    public class SensitiveWordsExecutor : SGSingleton<SensitiveWordsExecutor> {
        /// <summary>
        /// Builds a detail stamped with the server's version. An empty url resolves at once with
        /// null word arrays, so the new version is recorded while that list becomes empty. Each
        /// array read from the downloaded JSON falls back to an empty array.
        /// </summary>
        private SGPromise<SensitiveWordsDetail> DownloadSensitiveWords(string url, int version) {
            SGLog.Info("SensitiveWords", "DownloadSensitiveWords:" + url);
            SensitiveWordsDetail result = new SensitiveWordsDetail();
            result.version = version;
            if (string.IsNullOrEmpty(url)) {
                return SGPromise<SensitiveWordsDetail>.Resolve(result);
            }

            return SGHttp.Get_Promise(new SGHttpRequest<JsonData>.Builder()
                .Url(url)
                .Timeout(60000).Build()).Then(res => {
                result.exactWords = SGTools.GetValue(res, "exact_match", Array.Empty<string>());
                result.fuzzyWords = SGTools.GetValue(res, "fuzzy_match", Array.Empty<string>());
                result.regexWords = SGTools.GetValue(res, "regex_match", Array.Empty<string>());
                return result;
            });
        }

        private SGPromise<SensitiveWordsCache> GetSensitiveWords(Language language) {
            string fileName = "sensitiveWords_" + language.ToString();
            string value = FileStorageExecutor.ReadFile(fileName);
            // A missing or unparsable file yields a fresh cache. The two ?? lines then give both
            // parts a detail whose version stays 0, so the first request reports 0 for both lists.
            SensitiveWordsCache cache = SGTools.SafeJsonParse<SensitiveWordsCache>(value, new SensitiveWordsCache());
            cache.general = cache.general ?? new SensitiveWordsDetail();
            cache.custom = cache.custom ?? new SensitiveWordsDetail();
            Dictionary<string, object> param = new Dictionary<string, object>() {
                { "common_version_id", cache.general.version },
                { "custom_version_id", cache.custom.version },
                { "language", language.ToString() },
            };
            return SGHttp.Post_Promise(
                   new SGHttpRequest<JsonData>.Builder().Url(SettingExecutor.ServerUrl + "/aggregate/sensitive_words/configuration")
                       .Body(JsonMapper.ToJson(param), true).Build())
               .Then(json => {
                   JsonData generalJson = SGTools.GetJsonData(json, "common_version");
                   int generalVersion = SGTools.GetIntValue(generalJson, "version_id");
                   string generalUrl = SGTools.GetStringValue(generalJson, "download_url");
                   JsonData customJson = SGTools.GetJsonData(json, "custom_version");
                   int customVersion = SGTools.GetIntValue(customJson, "version_id");
                   string customUrl = SGTools.GetStringValue(customJson, "download_url");
                   // Example: cached general version 3 and custom 0, server reports 3 and 5.
                   // General is reused from the file, custom is downloaded, and the file is
                   // rewritten. Any difference counts, so a lower server version also triggers a
                   // download.
                   bool generalUpdate = generalVersion != cache.general.version;
                   bool customUpdate = customVersion != cache.custom.version;
                   // Both promises are created before chaining, so when both lists changed the two
                   // downloads start without waiting on each other.
                   SGPromise<SensitiveWordsDetail> generalPromise = generalUpdate
                       ? DownloadSensitiveWords(generalUrl, generalVersion)
                       : SGPromise.Resolve(cache.general);
                   SGPromise<SensitiveWordsDetail> customPromise = customUpdate
                       ? DownloadSensitiveWords(customUrl, customVersion)
                       : SGPromise.Resolve(cache.custom);
                   return generalPromise.Then(generalDetail => {
                       return customPromise.Then(customDetail => {
                           // The file is written only after both lists are settled, and is left
                           // untouched when neither version changed.
                           if (generalUpdate || customUpdate) {
                               cache.general = generalDetail;
                               cache.custom = customDetail;
                               FileStorageExecutor.WriteFile(fileName, SGTools.ToJson(cache));
                           }

                           return cache;
                       });
                   });
               });
        }

        /// <summary>
        /// The cache check holds syslock only briefly. The network load runs outside the lock, and
        /// the result is stored under the lock again; the handle key is built from the language.
        /// </summary>
        private SGPromise<SensitiveWordsItem> GetSensitiveWordsItem(Language language) {
            lock (syslock) {
                if (Cache.ContainsKey(language)) {
                    return SGPromise.Resolve(Cache[language]);
                }
            }

            return SGPromise<SensitiveWordsItem>.GetHandlePromise("sensitiveWords_language_" + language.ToString(), () => {
                return GetSensitiveWords(language).Then(res => {
                    lock (syslock) {
                        // Each load replaces the entry for its language, and the stored item is
                        // what the promise resolves with.
                        Cache[language] = new SensitiveWordsItem(res);
                        return Cache[language];
                    }
                }, false);
            });
        }

        public static SGPromise<SensitiveWordsResult> VerificationWords(string content) {
            // Checks against every value of Language.
            return VerificationWords(Enum.GetValues(typeof(Language)).Cast<Language>().ToArray(), content);
        }

        public static SGPromise<SensitiveWordsResult> VerificationWords(Language language, string content) {
            // Empty or null content resolves without loading any list.
            if (string.IsNullOrEmpty(content)) {
                return SGPromise<SensitiveWordsResult>.Resolve(
                    new SensitiveWordsResult(content));
            }

            return SGSingleton<SensitiveWordsExecutor>.Instance
                .GetSensitiveWordsItem(language)
                .Then(item => item.VerificationWords(content), false);
        }

        public static SGPromise<SensitiveWordsResult> VerificationWords(Language[] languages, string content) {
            if (string.IsNullOrEmpty(content)) {
                return SGPromise<SensitiveWordsResult>.Resolve(
                    new SensitiveWordsResult(content));
            }

            // Duplicate languages are removed so each list is applied once.
            languages = languages.Distinct().ToArray();
            BaseExecutor<PriorityFuncItem<string, SGPromise<SensitiveWordsResult>>> priorityExecutor =
                new BaseExecutor<PriorityFuncItem<string, SGPromise<SensitiveWordsResult>>>();
            foreach (Language language in languages) {
                // Starts the load for every language before any check runs; the returned promise
                // is not kept here.
                SGSingleton<SensitiveWordsExecutor>.Instance.GetSensitiveWordsItem(language);
                priorityExecutor.Register(new PriorityFuncItem<string, SGPromise<SensitiveWordsResult>>(
                    text => SGSingleton<SensitiveWordsExecutor>.Instance.GetSensitiveWordsItem(language)
                        .Then(item => item.VerificationWords(text))));
            }

            HashSet<string> sensitiveWordSet = new HashSet<string>();
            AsyncParam<PriorityFuncItem<string, SGPromise<SensitiveWordsResult>>, SensitiveWordsResult> asyncParam =
                new AsyncParam<PriorityFuncItem<string, SGPromise<SensitiveWordsResult>>,
                    SensitiveWordsResult>(ExecuteType.ChainFlashback);
            asyncParam.SetEndType(EndType.AllSuccess).SetHandle((item, res) => {
                // Each step checks res?.replacedContent when a previous result is given, and the
                // original content otherwise, so masking carries from one language to the next.
                // Words are collected only from results whose IsThrough is false.
                return item.InvokeFunc(res?.replacedContent ?? content).WhenSuccess(res1 => {
                    if (!res1.IsThrough) {
                        sensitiveWordSet.UnionWith(res1.sensitiveWords);
                    }
                });
            });

            // The final result's word list is replaced by the union gathered across all languages.
            return priorityExecutor.ExecuteAsync(asyncParam).WhenSuccess(result => {
                result.sensitiveWords = sensitiveWordSet.ToArray();
            });
        }

        /// <summary>
        /// Guards Cache in every method that reads or writes it.
        /// </summary>
        private static readonly object syslock = new object();

        /// <summary>
        /// Dropping entries affects memory only; the next check for that language reloads it from
        /// the stored file and the server.
        /// </summary>
        public static void ClearMemoryCache() {
            lock (syslock) {
                SGSingleton<SensitiveWordsExecutor>.Instance.Cache.Clear();
            }
        }

        public static void ClearMemoryCache(Language language) {
            lock (syslock) {
                SGSingleton<SensitiveWordsExecutor>.Instance.Cache.Remove(language);
            }
        }

        public static void ClearMemoryCache(Language[] languages) {
            lock (syslock) {
                foreach (Language language in languages) {
                    SGSingleton<SensitiveWordsExecutor>.Instance.Cache.Remove(language);
                }
            }
        }

        /// <summary>
        /// Compiled items per language, filled in GetSensitiveWordsItem and emptied by
        /// ClearMemoryCache.
        /// </summary>
        private Dictionary<Language, SensitiveWordsItem> Cache = new Dictionary<Language, SensitiveWordsItem>();
    }
}
