/*
 * Holds suit affix settings: a per-quality chance that an item gets any suit, and a list of
 * special suits with weights, icons and tiers. genRandSuitName first rolls against the quality's
 * chance, then makes a weighted pick among the eligible suits. Each weight is scaled by every
 * handler attached to onCalSuitWeightMulAddEvent. The lookup methods scan _spSuitPropCfg linearly
 * by name, and getSuitDesc turns a tier's description into localized rich text. loadCfg rebuilds
 * the quality table from a text string.
 */
using System;
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    [Serializable]
    public class Data_SuitCfgs
    {
        [SerializeField]
        private Data_GenSuitCfg[] _genSuitCfgs;
        [SerializeField]
        private Data_SpSuitPropPair[] _spSuitPropCfg;

        public Data_GenSuitCfg[] genSuitCfgs => _genSuitCfgs;
        public Data_SpSuitPropPair[] spSuitPropCfg => this._spSuitPropCfg;

        /// <summary>
        /// An exact quality entry returns its rate. Otherwise the highest rate among entries with a
        /// smaller enum value is used. For example, lower entries at 0.1 and 0.3 with no exact
        /// match give 0.3. Null slots, which loadCfg can leave, are skipped, and with no match the
        /// result is 0.
        /// </summary>
        public float getGenSuitRate(eItemQuality eQua)
        {
            var lowMaxRate = 0f;
            foreach (var cfg in _genSuitCfgs)
            {
                if (cfg == null)
                    continue;
                if (cfg._quality == eQua)
                    return cfg._genRate;
                if (cfg._quality < eQua && cfg._genRate > lowMaxRate)
                    lowMaxRate = cfg._genRate;
            }
            return lowMaxRate;
        }

        /// 算上词条次品的生成概率的加成
        public static event Func<string, float> onCalSuitWeightMulAddEvent;
        /// <summary>
        /// Starts at 1 and adds each handler's result; handlers returning 0.5 and 0.2 give 1.7.
        /// Each delegate is invoked separately because a plain multicast call would return only the
        /// last handler's value.
        /// </summary>
        private static float CalSuitWeightMul(string id)
        {
            var mulVal = 1f;
            if (onCalSuitWeightMulAddEvent != null)
            {
                foreach (Func<string, float> del in onCalSuitWeightMulAddEvent.GetInvocationList())
                {
                    mulVal += (float)del.DynamicInvoke(id);
                }
            }
            return mulVal;
        }

        public string genRandSuitName(eItemQuality eQua, string allowType, bool forceGen = false, string banNames = "")
        {
            // The type "none" disables suits entirely, even when forceGen is set.
            if (allowType == "none")
                return string.Empty;
            // forceGen skips the quality roll and always goes on to the weighted pick.
            if (forceGen == false)
            {
                var sure = false;
                if (UnityEngine.Random.Range(0f, 1f) < getGenSuitRate(eQua))
                    sure = true;
                if (sure == false)
                    return string.Empty;
            }
            // banNames is tested with string.Contains, a substring match, so any suit whose name
            // appears inside that string is excluded.
            if (banNames == null)
                banNames = "";
            // The first pass sums the weights of the eligible suits. The second pass walks the
            // same filter, accumulating until the total passes the roll. With weights 2 and 6, the
            // total is 8; a roll of 5 passes over the first suit (2) and picks the second (8).
            // Handlers run in both passes and must return the same values each time.
            var maxWeight = 0f;
            for (int i = 0, icnt = _spSuitPropCfg.Length; i < icnt; ++i)
            {
                if (_spSuitPropCfg[i]._minQuality <= eQua && !banNames.Contains(_spSuitPropCfg[i]._spName))
                {
                    var cfg = _spSuitPropCfg[i];
                    var mulVal = CalSuitWeightMul(cfg._spName);
                    maxWeight += cfg._genRate * mulVal;
                }
            }
            var testWeight = UnityEngine.Random.Range(0f, maxWeight);
            maxWeight = 0f;
            for (int i = 0, icnt = _spSuitPropCfg.Length; i < icnt; ++i)
            {
                if (_spSuitPropCfg[i]._minQuality <= eQua && !banNames.Contains(_spSuitPropCfg[i]._spName))
                {
                    var cfg = _spSuitPropCfg[i];
                    var mulVal = CalSuitWeightMul(cfg._spName);
                    maxWeight += cfg._genRate * mulVal;
                    if (maxWeight > testWeight)
                        return cfg._spName;
                }
            }
            // Reached when no suit is eligible, since the zero total makes the roll 0 and nothing
            // exceeds it.
            return string.Empty;
        }

        /// <summary>
        /// An unknown name logs a message and returns an empty array rather than null.
        /// </summary>
        public Data_SpSuitProp[] getSuitProps(string name)
        {
            for (int i = 0, icnt = _spSuitPropCfg.Length; i < icnt; ++i)
            {
                if (_spSuitPropCfg[i]._spName == name)
                    return _spSuitPropCfg[i]._data_SpSuitProps;
            }
            CommonCode.Ex.log("没找到套装配置：" + name, Color.red, "");
            return new Data_SpSuitProp[0] { };
        }
        /// <summary>
        /// Reads _needs from the first tier only, so a matched suit needs at least one tier. An
        /// unknown name logs a message and returns 10.
        /// </summary>
        public int GetSuitMinNeed(string name)
        {
            for (int i = 0, icnt = _spSuitPropCfg.Length; i < icnt; ++i)
            {
                if (_spSuitPropCfg[i]._spName == name)
                    return _spSuitPropCfg[i]._data_SpSuitProps[0]._needs;
            }
            CommonCode.Ex.log("没找到套装配置：" + name, Color.red, "");
            return 10;
        }

        /// <summary>
        /// Unlike getSuitProps, an unknown name logs an error and returns null.
        /// </summary>
        public Data_SpSuitPropPair getSuitCfg(string name)
        {
            for (int i = 0, icnt = _spSuitPropCfg.Length; i < icnt; ++i)
            {
                if (_spSuitPropCfg[i]._spName == name)
                    return _spSuitPropCfg[i];
            }
            Debug.LogError("没找到套装配置：" + name);
            return null;
        }
        public Sprite getSuitIcon(string name)
        {
            for (int i = 0, icnt = _spSuitPropCfg.Length; i < icnt; ++i)
            {
                if (_spSuitPropCfg[i]._spName == name)
                    return _spSuitPropCfg[i]._icon;
            }
            Debug.LogError("没找到套装配置：" + name);
            return null;
        }

        /// <summary>
        /// Localizes the description, removes ")" and splits on "(". The first part is the text,
        /// and each later part holds a space-separated base and add whose sum fills the next
        /// placeholder. For example, "(5 3)" yields 8. &lt;N&gt; becomes min(count, needs)/needs,
        /// so count 5 with needs 3 shows "3/3", and every {n} placeholder is wrapped in a color
        /// tag.
        /// </summary>
        public string getSuitDesc(Data_SpSuitProp prop, int count)
        {
            var desc = prop._desc;
            var split = CommonCode.Ex.local(desc).Replace(")", "").Split('(');
            var orgDesc = split[0];
            if (split.Length > 1)
            {
                var calVals = new float[split.Length - 1];
                for (int i = 1; i < split.Length; ++i)
                {
                    var vals = split[i].Split(' ');
                    var base_ = CommonCode.Ex.getVal<float>(vals, 0);
                    var add = CommonCode.Ex.getVal<float>(vals, 1);
                    var res = base_ + add;
                    calVals[i - 1] = res;
                }
                return CommonCode.Ex.formatWithArray(
                     CommonCode.Ex.local(orgDesc)
                        .Replace("<N>", CommonCode.Ex.min(count, prop._needs) + "/" + prop._needs)
                        .Replace("{", "<color=#b64610ff>{")
                        .Replace("}", "}</color>")
                    , calVals);
            }
            // With no parenthesized values, the only format argument is 0.
            return string.Format(
                    CommonCode.Ex.local(desc)
                        .Replace("<N>", CommonCode.Ex.min(count, prop._needs) + "/" + prop._needs)
                        .Replace("{", "<color=#b64610ff>{")
                        .Replace("}", "}</color>")
                , 0);
        }

        /// <summary>
        /// Expects comma-separated entries of "quality rate", such as "normal 0.1". The array is
        /// sized to the entry count, so an entry with fewer than two tokens leaves a null slot that
        /// getGenSuitRate skips.
        /// </summary>
        public void loadCfg(string genCfgStr)
        {
            var allGenCfgs = genCfgStr.Split(',');
            _genSuitCfgs = new Data_GenSuitCfg[allGenCfgs.Length];
            for (int i = 0; i < allGenCfgs.Length; ++i)
            {
                var infos = allGenCfgs[i].Split(' ');
                if (infos.Length >= 2)
                {
                    _genSuitCfgs[i] = new Data_GenSuitCfg
                    {
                        _quality = CommonCode.Ex.getVal<string>(infos, 0, "normal").toEnum<eItemQuality>("套装生产概率配置提取错误！"),
                        _genRate = CommonCode.Ex.getVal<float>(infos, 1)
                    };
                }
            }
        }
    }


    /// <summary>
    /// A flat serializable record combining one suit's fields with one tier's fields; quality is
    /// kept as text, defaulting to "legend".
    /// </summary>
    [Serializable]
    public class Json_SuitProp
    {
        public string _spName = "";
        public string _id = "";
        public int _needs;
        public string _modType = "";
        public string _op = "";
        public float _value;
        public string _desc = "desc : {0}";
        public string _iconName;
        public string _minQuality = "legend";
        public int _genRate;
    }

    /// <summary>
    /// One special suit. _minQuality sets the lowest item quality that may roll it, and _genRate is
    /// its weight in genRandSuitName.
    /// </summary>
    [Serializable]
    public class Data_SpSuitPropPair
    {
        public string _spName;
        public Sprite _icon;
        public eItemQuality _minQuality;
        public int _genRate;
        /// <summary>
        /// Tier list; GetSuitMinNeed treats index 0 as the smallest piece requirement.
        /// </summary>
        public Data_SpSuitProp[] _data_SpSuitProps;
    }

    [Serializable]
    public class Data_SpSuitProp
    {
        [HideInInspector]
        public string _id;
        /// <summary>
        /// The number of pieces the tier requires, shown as a capped count over this value in
        /// getSuitDesc.
        /// </summary>
        public int _needs;
        public string _modType = "";
        public string _desc = "desc : {0}";
        [HideInInspector]
        public string _iconName;
        [HideInInspector]
        public string _minQuality;
        [HideInInspector]
        public int _genRate;
    }

    /// <summary>
    /// One quality's chance of getting a suit, compared against a uniform roll from 0 to 1.
    /// </summary>
    [Serializable]
    public class Data_GenSuitCfg
    {
        public eItemQuality _quality;
        public float _genRate;
    }
}
