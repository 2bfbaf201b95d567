/*
 * Masks words from a sensitive-word list in text. Words are loaded on first use from the
 * "Lang_Sensitive" asset and grouped by length. A hot-fix text file, when present, replaces that
 * list for lookups. getSafeStr masks substrings for Traditional Chinese and English and masks the
 * whole string for other languages, and both paths use checkIsSensitive for exact matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace CommonCode {

[CreateAssetMenu(menuName = "Data/LangSensitive")]
public class Lang_Sensitive : ScriptableObject {
    [SerializeField] private SensitiveWords[] _wordGroup;
    private static SensitiveWords[] _fixLangData;
    private static SensitiveWords[] _curWordGroup;
    private static void loadWords() {
        _curWordGroup = ResLoader.Load<Lang_Sensitive>("Lang_Sensitive")._wordGroup;
        HotFixLangPackUpCfg();
    }

    /// <summary>
    /// Example for the substring path with "bad" in the list: "a bad day" loses its spaces and
    /// becomes "abadday". At index 1 the shortest match "bad" is found, three asterisks are written
    /// and scanning resumes at index 4, giving "a***day".
    /// </summary>
    public static String getSafeStr(string str) {
        //针对 繁体、英文 判断语言做分词特殊处理
        if (LangPack.rwCurLang == SystemLanguage.ChineseTraditional.ToString()
            || LangPack.rwCurLang == SystemLanguage.English.ToString()) {
            bool isTip = false;
            // Spaces and '&' are removed before matching, so they are also missing from the
            // returned text even when nothing matches.
            str = str.Replace(" ", "");
            str = str.Replace("&", "");
            StringBuilder strRet = new StringBuilder();
            int strLen = str.Length;
            for (int i = 0; i < strLen;) {
                bool isSensitive = false;
                // From each position the shortest matching substring wins; when none starts there,
                // one character is copied and the scan moves on.
                for (int j = 1; i + j <= strLen; j++) {
                    var sensitiveWord = str.Substring(i, j);
                    if (checkIsSensitive(sensitiveWord)) {
                        isTip = true;
                        isSensitive = true;
                        while (j > 0) {
                            strRet.Append("*");          //换成*
                            j--; i++;
                        }
                        break;
                    }
                }
                if (!isSensitive)
                {
                    strRet.Append(str[i]);
                    i++;
                }
            }

            // The warning tip appears only for the tw version; masking happens for every version.
            if (Vals.Inst._versionType._curVersion == versionType.tw
                && isTip)
                JalmeDex.Ex.showTip(Ex.local("hint_canNotUseSensitiveWord"), Color.red);
            return strRet.ToString();
        }
        else {
            // Other languages are checked as one whole string, and a match masks every character,
            // e.g. a 4-character word becomes "****".
            if (checkIsSensitive(str)) {
                if (Vals.Inst._versionType._curVersion == versionType.tw)
                    JalmeDex.Ex.showTip(Ex.local("hint_canNotUseSensitiveWord"), Color.red);
                return "".PadLeft(str.Length, '*');
            }
            return str;
        }

    }





    public static bool checkIsSensitive(string word) {
        // Loading is retried whenever the list is empty, so a missing asset is retried on every
        // call.
        if (_curWordGroup == null || _curWordGroup.Length < 1)
            loadWords();

        if (_curWordGroup == null || _curWordGroup.Length < 1) {
            Ex.log("敏感词库异常", Color.red);
            return false;
        }

        int num = word.Length;
        // Hot-fix words, when any were loaded, replace the asset list entirely rather than adding
        // to it.
        if (_fixLangData != null && _fixLangData.Length != 0) {
            // Only the first group whose length equals the word's length is searched, and the
            // match is exact.
            var tmp2 = Ex.find(_fixLangData, val => val.length == num);
            if (tmp2 == null) return false;
            return Ex.contains(tmp2.words, word) ? true : false;
        } else {
            var tmp = Ex.find(_curWordGroup, val => val.length == num);
            if (tmp == null) return false;
            return Ex.contains(tmp.words, word) ? true : false;
        }
    }

    public static void HotFixLangPackUpCfg() {
        _fixLangData = null;

        // Entries may be separated by commas, full-width commas, '、', tabs or line breaks.
        string content = SingletonUnity<SG_HotFix>.Instance.SynRead("lang\\Fix\\sensitiveWords.txt");
        if (Ex.isNotNull(content)) {
            content = content.Replace("\r", ",");
            content = content.Replace("\n", ",");
            content = content.Replace("\t", ",");
            content = content.Replace("\n\r", ",");

            string[] _arr = content.Split(new char[] { ',', '，', '、' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<int, List<string>> _dic = new Dictionary<int, List<string>>();
            int len = 1;
            int maxLen = 0;
            int tmpNum = 0;

            foreach (string tmpStr in _arr) {
                // Entries are trimmed and grouped by length, with duplicates dropped; an entry
                // made only of spaces becomes an empty string in a length-0 group.
                string _str = tmpStr.Trim();
                len = _str.Length;


                if (_dic.ContainsKey(len)) {
                    if (!_dic[len].Contains(_str)) {
                        _dic[len].Add(_str);
                        tmpNum += 1;
                    }
                }
                else {
                    var l = new List<string>();
                    l.Add(_str);
                    if (len > maxLen) maxLen = len;

                    _dic.Add(len, l);
                    tmpNum += 1;
                }
            }

            // Groups come out in dictionary key order, not sorted by length.
            _fixLangData = new SensitiveWords[_dic.Count];
            int i = 0;
            foreach (int _len in _dic.Keys) {
                SensitiveWords data = new SensitiveWords();
                data.length = _len;
                data.words = _dic[_len].ToArray();
                _fixLangData[i++] = data;
            }
        }

    }

}

/// <summary>
/// One length bucket: each entry in words is expected to have exactly length characters, since
/// lookups choose buckets by length.
/// </summary>
[Serializable]
public class SensitiveWords {
    public int length;
    public string[] words;
}

}
