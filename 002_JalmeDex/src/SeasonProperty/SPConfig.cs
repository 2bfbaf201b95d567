/*
 * Loads season property definitions from a hot-fix JSON text and turns each raw record's strings
 * into a parsed value range, generation bands and a tag. Definitions can be looked up by id. Each
 * definition turns a normalized rate into a stat amount or a skill level, rolls new rates from its
 * bands, and builds a localized description that embeds the value. The serialized data stays in
 * place when the hot-fix text is empty or does not parse.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using static JalmeDex.Ex;

namespace SeasonProperty
{
    [ConfigPath("Config/SPConfig")]
    public class SPConfig : SingletonConfig<SPConfig>
    {
        [SerializeField]
        private SPData[] _data;
        public string[] _seasonResetItem;

        protected override void OnInit()
        {
            HotReadData();
        }

        private void HotReadData()
        {
            string dataStr = SingletonUnity<SG_HotFix>.Instance.SynRead("seasonProperty.txt");
            if (CommonCode.Ex.isNotNull(dataStr))
            {
                SPData_Json[] jsons = JsonRW.loadStr<SPData_Json[]>(dataStr,false);
                // A parse failure returns here and leaves the serialized _data untouched.
                if (jsons==null)
                {
                    return;
                }
                _data = new SPData[jsons.Length];
                for (int i = 0; i < jsons.Length; i++)
                {
                    _data[i] = new SPData(jsons[i]);
                }
            }
        }

        public SPData[] rData
        {
            get
            {
                return _data;
            }
        }

        public SPData GetData(string id)
        {
            return _data.find((val) =>
            {
                return val._id == id;
            });
        } 
    }

    [Serializable]
    public class SPData
    {
        public string _id;
        public string _modType = "";
        public string _op;
        public ValMinMax _valRange;
        /// <summary>
        /// Each entry is (threshold, low, high). A roll below the threshold picks a rate uniformly
        /// from low to high, and entries are checked in order, so the thresholds act as cumulative
        /// bounds.
        /// </summary>
        public Vector3[] _valGenRange;
                                        
        public CompositeItemData[] _unlockData;
        public CompositeItemData[] _enhancedData;
        public bool _banS7;
        public string _desc="desc : {0}";
        public string _name;
        public eSpTag _tag;

        public SPData(SPData_Json json)
        {
            _id = json._id;
            _modType = json._modType;
            _op = json._op;
            _desc = json._desc;
            _name = json._name;
            _unlockData = json._unlockData;
            _enhancedData = json._enhancedData;
            _banS7 = json._banS7;

            // "(10 50)" loses its parentheses and splits on spaces into min 10 and max 50, with 0
            // and 1 passed as fallbacks.
            string[] span = json._valRange.Replace("(", "").Replace(")", "").Split(' ');
            float min = span.getVal(0, 0.0f);
            float max = span.getVal(1, 1.0f);
            ValMinMax minMax = new ValMinMax(min, max);
            this._valRange = minMax;

            // Trims the final ")", drops every "(" and splits on ")": "(0.5 0 0.3)(1 0.3 1)"
            // becomes "0.5 0 0.3" and "1 0.3 1", one Vector3 each.
            string[] vectors = json._valGenRange.Remove(json._valGenRange.Length - 1).Replace("(", "").Split(')');
            Vector3[] vector3s = new Vector3[vectors.Length];
            for (int i = 0; i < vector3s.Length; i++)
            {
                string[] coords=vectors[i].Split(' ');
                float x = coords.getVal(0, 0.0f);
                float y = coords.getVal(1, 1.0f);
                float z = coords.getVal(2, 1.0f);
                vector3s[i] = new Vector3(x, y, z);
            }
            _valGenRange= vector3s;

            _tag = json._tag.toEnum<eSpTag>();
        }

        /// <summary>
        /// Rolls a normalized rate from the bands in _valGenRange. The result is never below
        /// baseVal and ends up within 0..1.
        /// </summary>
        public float genRateVal(float baseVal=0.0f)
        {
            float rate = 0;
            if (baseVal<=0)
            {
                // With bands (0.5,0,0.3) and (1,0.3,1), a roll of 0.7 fails the first threshold
                // and passes the second, which gives a rate between 0.3 and 1. A roll that matches
                // no band is kept as it is.
                rate = UnityEngine.Random.Range(0.0f, 1.0f);
                for (int i = 0; i < _valGenRange.Length; i++)
                {
                    if (rate<_valGenRange[i].x)
                    {
                        rate = UnityEngine.Random.Range(_valGenRange[i].y, _valGenRange[i].z);
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < _valGenRange.Length; i++)
                {
                    rate *= _valGenRange[i].x;
                    if (baseVal>=_valGenRange[i].y&&baseVal<_valGenRange[i].z)
                    {
                        break;
                    }
                }
                rate = UnityEngine.Random.Range(rate, 1.0f);
                for (int i = 0; i < _valGenRange.Length; i++)
                {
                    if (rate < _valGenRange[i].x)
                    {
                        rate = UnityEngine.Random.Range(_valGenRange[i].y, _valGenRange[i].z);
                        break;
                    }
                }
            }
            // The max keeps an existing rate from dropping on a reroll, and the clamp then bounds
            // it to 0..1.
            rate = max(rate, baseVal);
            rate = Mathf.Clamp(rate,0.0f,1.0f);
            return rate;
        }
        
        public float getRateVal(float rate)
        {
            // Rates above 1 are capped. With _min 10 and Dis 40, a rate of 0.25 gives 10 + 40 ×
            // 0.25 = 20.
            rate = min(rate,1.0f);
            return _valRange._min + _valRange.Dis * rate;
        }

        public int getRateValI(float rate)
        {
            rate = min(rate, 1.0f);
            // The integer form is used as a skill level by GetDesc and by SPUtil.
            return round(getRateVal(rate));
        }

        /// <summary>
        /// Counts a rate as maximum when it gives the same number as rate 1, or the same
        /// description text, so a difference hidden by rounding still counts as maximum.
        /// </summary>
        public bool isMax(float rate)
        {
            rate = min(rate, 1.0f);
            float curVal=getRateVal(rate);
            float maxVal = getRateVal(1.0f);
            if (curVal == maxVal)
            {
                return true;
            }
            string curStr = GetDesc(rate,"","");
            string maxStr = GetDesc(1.0f, "", "");
            return curStr == maxStr;
        }

        /// <summary>
        /// str1 is inserted before each "{" and str2 before each "}" of the localized text. Stat
        /// properties, whose _modType names no skill prefab, format their float value into the
        /// text.
        /// </summary>
        public string GetDesc(float rate,string str1="",string str2="")
        {
            rate = min(rate, 1.0f);
            if (Game_RoleSkill.getPfb(_modType) == null)
            {
                float rateVal = getRateVal(min(rate,1.0f));
                return string.Format(local(_desc).Replace("{", str1 + "{").Replace("}", str2 + "}"), rateVal);
            }
            // Skill properties describe a level. Their localized text ends with "(base step)"
            // groups, and each placeholder gets base + step × integer level.
            int curVal= getRateValI(min(rate, 1.0f)); 
            int maxVal=  getRateValI(1.0f);
            // For "Deals {0} damage(5 2)" at level 3, the split gives "Deals {0} damage" and "5
            // 2", so {0} becomes 5 + 2 × 3 = 11.
            string[] segments = local(_desc).Replace(")","").Split('(');
            string str = segments[0];
            float[] val = new float[segments.Length - 1];
            float[] val_max = new float[segments.Length - 1];
            for (int i = 1; i < segments.Length; i++)
            {
                string[] terms = segments[i].Split(' ');
                float baseVal = terms.getVal(0, 0.0f);
                float step = terms.getVal(1, 0.0f);
                val[i - 1] = baseVal + step * curVal;
                val_max[i - 1] = baseVal + step * maxVal;
            }
            return local(str).Replace("{", str1 + "{").Replace("}", str2 + "}").formatWithArray(val);
        }
    }

    /// <summary>
    /// Raw record as read from the hot-fix JSON. Its ranges and tag stay strings until the SPData
    /// constructor parses them.
    /// </summary>
    public class SPData_Json
    {
        public string _id;
        public string _modType = "";
        public string _op;
        public string _valRange;
        public string _valGenRange;
                                      
        public CompositeItemData[] _unlockData;
        public CompositeItemData[] _enhancedData;
        public bool _banS7;
        public string _desc="desc : {0}";
        public string _name;
        public string _tag;
    }
}
