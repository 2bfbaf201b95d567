/*
 * Localized text for generating ghost names and descriptions, loaded per language from the
 * GhostNameLang folder. Both settings pick a string set by the knight's main property, and every
 * lookup falls back to the first entry when an index is past the end. Names combine a property
 * prefix with a suffix, and descriptions join one entry from each of four lists.
 */
using CommonCode;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Season2 {
    [LangConfigPath("Config_S2/GhostNameLang/")]
    [CreateAssetMenu(fileName = nameof(Season2GhostNameConfig), menuName = "Season/" + nameof(Season2GhostNameConfig))]
    public class Season2GhostNameConfig : LangSingletonConfig<Season2GhostNameConfig> {
        public S2GhostNameSetting nameSetting = new S2GhostNameSetting();
        public S2GhostDesSetting desSetting = new S2GhostDesSetting();
    }
    [System.Serializable]
    public class S2GhostDesSetting {
        public S2GhostPropertyDesSetting lead = new S2GhostPropertyDesSetting();
        public S2GhostPropertyDesSetting craft = new S2GhostPropertyDesSetting();
        public S2GhostPropertyDesSetting study = new S2GhostPropertyDesSetting();
        public S2GhostPropertyDesSetting strength = new S2GhostPropertyDesSetting();
        public S2GhostPropertyDesSetting agility = new S2GhostPropertyDesSetting();
        public S2GhostPropertyDesSetting iq = new S2GhostPropertyDesSetting();
        /// <summary>
        /// Any property type not listed explicitly returns the iq block.
        /// </summary>
        public S2GhostPropertyDesSetting GetDesSettingByProperty(CavalierPropertyType pType) {
            switch (pType) {
                case CavalierPropertyType.Lead:
                    return lead;
                case CavalierPropertyType.Craft:
                    return craft;
                case CavalierPropertyType.Study:
                    return study;
                case CavalierPropertyType.Strength:
                    return strength;
                case CavalierPropertyType.Agility:
                    return agility;
                default:
                    return iq;
            }
        }
    }
    [System.Serializable]
    public class S2GhostPropertyDesSetting {
        public List<string> list1 = new List<string>();
        public List<string> list2 = new List<string>();
        public List<string> list3 = new List<string>();
        public List<string> list4 = new List<string>();

        /// <summary>
        /// Static, so one builder is shared by every instance; each GetString call clears it before
        /// building.
        /// </summary>
        static StringBuilder _tempSb = new StringBuilder();
        /// <summary>
        /// Appends one entry from each of the four lists in order, using entry 0 when an index is
        /// past the end and skipping a list that is empty. Example: list1 {"A","B"} with index1 5
        /// contributes "A", and four empty lists give an empty string. Indexes are expected to be
        /// non-negative.
        /// </summary>
        public string GetString(int index1, int index2, int index3, int index4) {
            _tempSb.Clear();
            if (index1 < list1.Count) {
                _tempSb.Append(list1[index1]);
            }
            else if (list1.Count > 0) {
                _tempSb.Append(list1[0]);
            }
            if (index2 < list2.Count) {
                _tempSb.Append(list2[index2]);
            }
            else if (list2.Count > 0) {
                _tempSb.Append(list2[0]);
            }
            if (index3 < list3.Count) {
                _tempSb.Append(list3[index3]);
            }
            else if (list3.Count > 0) {
                _tempSb.Append(list3[0]);
            }
            if (index4 < list4.Count) {
                _tempSb.Append(list4[index4]);
            }
            else if (list4.Count > 0) {
                _tempSb.Append(list4[0]);
            }
            return _tempSb.ToString();
        }
    }
    [System.Serializable]
    public class S2GhostNameSetting {
        public List<string> suffixs = new List<string>();
        public List<string> lead = new List<string>();
        public List<string> craft = new List<string>();
        public List<string> study = new List<string>();
        public List<string> strength = new List<string>();
        public List<string> agility = new List<string>();
        public List<string> iq = new List<string>();


        /// <summary>
        /// Falls back to the first suffix for an index past the end, and to the index written as
        /// digits when the list is empty, so an empty list with index 3 yields "3".
        /// </summary>
        public string GetSuffix(int index) {
            if (index < suffixs.Count) {
                return suffixs[index];
            }
            else if (suffixs.Count > 0) {
                return suffixs[0];
            }
            return index.ToString();
        }
        /// <summary>
        /// Same fallback as GetSuffix, applied to the prefix list chosen by property.
        /// </summary>
        public string GetPrefix(CavalierPropertyType pType, int index) {
            var list = GetPrefixListByProperty(pType);
            if (index < list.Count) {
                return list[index];
            }
            else if (list.Count > 0) {
                return list[0];
            }
            return index.ToString();
        }
        public List<string> GetPrefixListByProperty(CavalierPropertyType pType) {
            switch (pType) {
                case CavalierPropertyType.Lead:
                    return lead;
                case CavalierPropertyType.Craft:
                    return craft;
                case CavalierPropertyType.Study:
                    return study;
                case CavalierPropertyType.Strength:
                    return strength;
                case CavalierPropertyType.Agility:
                    return agility;
                default:
                    return iq;
            }
        }
    }
}
