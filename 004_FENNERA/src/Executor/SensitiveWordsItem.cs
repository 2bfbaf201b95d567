/*
 * Compiles the general and custom word lists of one cache into a matcher and masks text with it.
 * Exact words, plus every ordering of each short fuzzy word, go into a Trie. Regex patterns are
 * compiled into fuzzyRegexs, and regexCache maps each one back to its source text.
 * VerificationWords runs the Trie first, then feeds its masked text and found words through the
 * regex passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FENNERA.LitJson;
using UnityEngine;

namespace FENNERA.Executor {
    internal class SensitiveWordsItem {
        private Trie trie;
        private List<Regex> fuzzyRegexs;
        private Dictionary<Regex, string> regexCache;

        public SensitiveWordsItem(SensitiveWordsCache cache) {
            List<string> exactWords = new List<string>();
            List<string> fuzzyWords = new List<string>();
            List<string> regexWords = new List<string>();

            if (cache.general?.exactWords != null) {
                exactWords.AddRange(cache.general?.exactWords);
            }

            if (cache.custom?.exactWords != null) {
                exactWords.AddRange(cache.custom?.exactWords);
            }

            if (cache.general?.fuzzyWords != null) {
                fuzzyWords.AddRange(cache.general?.fuzzyWords);
            }

            if (cache.custom?.fuzzyWords != null) {
                fuzzyWords.AddRange(cache.custom?.fuzzyWords);
            }

            if (cache.general?.regexWords != null) {
                regexWords.AddRange(cache.general?.regexWords);
            }

            if (cache.custom?.regexWords != null) {
                regexWords.AddRange(cache.custom?.regexWords);
            }

            // Exact words from both lists are merged into one set, dropping null entries, empty
            // entries and duplicates.
            HashSet<string> exactSet = new HashSet<string>();
            foreach (string word in exactWords) {
                if (!string.IsNullOrEmpty(word)) {
                    exactSet.Add(word);
                }
            }

            foreach (string word in fuzzyWords) {
                if (!string.IsNullOrEmpty(word)) {
                    // Fuzzy words over 5 characters are skipped with a warning; a 5-character word
                    // already expands to 120 orderings.
                    if (word.Length > 5) {
                        SGLog.Warning("SensitiveWords", "fuzzy word Length > 5 :" + word);
                        continue;
                    }

                    // Each ordering is added to the exact set. For example, "abc" adds abc, acb,
                    // bac, bca, cab and cba, while repeated letters collapse in the set, so "aab"
                    // adds only 3.
                    Permute(word.ToCharArray(), 0, word.Length - 1, exactSet);
                }
            }

            trie = new Trie(exactSet.ToArray());
            fuzzyRegexs = new List<Regex>();
            regexCache = new Dictionary<Regex, string>();
            HashSet<string> regexSet = new HashSet<string>();
            foreach (string word in regexWords) {
                if (!string.IsNullOrEmpty(word)) {
                    regexSet.Add(word);
                }
            }

            string[] regexArray = regexSet.ToArray();
            // Patterns are applied shortest first. An invalid pattern is logged and left out
            // rather than failing the whole item.
            Array.Sort(regexArray, (a, b) => a.Length.CompareTo(b.Length));
            foreach (string clause in regexArray) {
                try {
                    Regex regex = new Regex(clause, RegexOptions.IgnoreCase);
                    fuzzyRegexs.Add(regex);
                    regexCache.Add(regex, clause);
                }
                catch (Exception) {
                    SGLog.Warning("SensitiveWords", "regular fail:" + clause);
                }
            }
        }

        private SGPromise<SensitiveWordsResult> fuzzyQueryWords(SensitiveWordsResult res) {
            // With no patterns or empty text, the Trie's result passes through unchanged.
            if (fuzzyRegexs.Count() == 0 || string.IsNullOrEmpty(res.replacedContent)) {
                return SGPromise.Resolve(res);
            }

            string newContent = res.replacedContent;
            HashSet<string> sensitiveWords = new HashSet<string>(res.sensitiveWords ?? Array.Empty<string>());
            bool hasMatch;
            // Passes repeat until a full pass over every pattern masks nothing. Each masked match
            // becomes the same number of asterisks, so the text length is kept.
            do {
                hasMatch = false;
                foreach (Regex regex in fuzzyRegexs) {
                    newContent = regex.Replace(newContent, match => {
                        string keyword = regexCache[regex];
                        // 如果匹配的值中仅包含* ，则是无效匹配，替换为原文
                        if (match.Value.All(c => c == '*')) {
                            SGLog.Warning("SensitiveWords", "regular abnormal:" + keyword);
                            return match.Value;
                        }

                        // The reported word is the pattern's source text, not the matched text.
                        sensitiveWords.Add(keyword);
                        hasMatch = true;
                        return new string('*', match.Length);
                    });
                }
            } while (hasMatch);

            return SGPromise.Resolve(new SensitiveWordsResult(newContent, sensitiveWords.ToArray()));
        }

        public SGPromise<SensitiveWordsResult> VerificationWords(string content) {
            return trie.VerificationWords(content).Then(res => fuzzyQueryWords(res));
        }

        /// <summary>
        /// Generates permutations by swapping each position from left onward into place and
        /// recursing, then swapping back so chars is restored before the next i.
        /// </summary>
        private void Permute(char[] chars, int left, int right, HashSet<string> result) {
            if (left == right) {
                result.Add(new string(chars));
            }
            else {
                for (int i = left; i <= right; i++) {
                    Swap(ref chars[left], ref chars[i]);
                    Permute(chars, left + 1, right, result);
                    Swap(ref chars[left], ref chars[i]);
                }
            }
        }

        private void Swap(ref char a, ref char b) {
            if (a != b) {
                char tmp = a;
                a = b;
                b = tmp;
            }
        }
    }

    internal class SensitiveWordsDetail {
        public int version;
        public string[] exactWords;
        public string[] fuzzyWords;
        public string[] regexWords;
    }

    internal class SensitiveWordsCache {
        public SensitiveWordsDetail general;
        public SensitiveWordsDetail custom;
    }
}
