/*
 * Holds the rebuild setup on a singleton loaded by name through ResLoader: a weighted property
 * pool, weights for how many properties to roll, and a variant chance. HotFixBreakUpCfg can
 * replace these from a hot-fix file, and it is the only place here that calls loadDataMod to build
 * role modifiers. A roll picks a pool id by cumulative weight among entries whose tags match and
 * that pass a mutex check against the item's current rebuild ids. The id comes back paired with a
 * random 0–1 rate, which GetPropVal later turns into a number through rebuildProp.GetVal.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

//重铸配置
public class Vals_Rebuild : MonoBehaviour
{
    //取得实体
    private static Vals_Rebuild _buf;
    public static Vals_Rebuild Inst
    {
        get
        {
            if (_buf == null) _buf = ResLoader.Load<Vals_Rebuild>("Vals_Rebuild");
            return _buf;
        }
    }

    /// <summary>
    /// Shape of the hot-fix JSON; its four fields are copied one by one onto this component's
    /// matching fields.
    /// </summary>
    [System.Serializable]
    public class rebuildCfg
    {
        public string _variantId;
        public float _rateVariant;
        public int[] _countWeight;
        public rebuildProp[] _propPool;
    }

    /// <summary>
    /// One pool entry. _rate is its roll weight, _tags must match the requested tags, and two
    /// entries sharing a non-empty _mutex cannot sit on one item together.
    /// </summary>
    [System.Serializable]
    public class rebuildProp
    {
        public string _rbID;
        public int _rate;
        public string _mutex;
        public string _tags;
        public int[] _valRangeInt;
        public float[] _valRange;
        [HideInInspector]
        public string[] _exModStrs;
        public string[] _typeStrs;
        public Game_Role_PropMod[] _exRoleDataMod;

        //根据比例取得数值
        public float GetVal(float rate)
        {
            // Rate is clamped to 0–1, and anything above 0.99 snaps to 1 so the top of the range
            // is reachable: for _valRange [2,4], rate 0.995 gives 4.
            if (rate > 0.99f)
                rate = 1f;
            if (rate < 0f)
                rate = 0f;
            // An integer range takes priority over the float range; a one-element array means a
            // fixed value.
            if (_valRangeInt != null && _valRangeInt.Length != 0)
            {
                if (_valRangeInt.Length < 2)
                    return _valRangeInt[0];
                // The integer range is inclusive of both ends. For [3,7] the span is 7-3+1=5, so
                // rate 0.5 gives floor(3+2.5)=5. Rate 1 would give 8, so the result is capped at
                // the upper bound.
                return Mathf.Min(Mathf.FloorToInt(_valRangeInt[0] + (_valRangeInt[1] - _valRangeInt[0] + 1f) * rate), _valRangeInt[1]);
            }
            // With no range configured, the rate itself is the value.
            if (_valRange == null || _valRange.Length < 1)
                return rate;
            if (_valRange.Length < 2)
                return _valRange[0];
            // Linear interpolation: for [2,4] and rate 0.25 the result is 2.5.
            return _valRange[0] + (_valRange[1] - _valRange[0]) * rate;
        }

        //解析额外角色属性
        public void loadDataMod()
        {
            if (_exModStrs != null && _exModStrs.Length != 0)
            {
                // Each string is split on commas into operator name, property type name and value.
                // Enum names parse case-insensitively. A string with fewer than three parts is
                // logged in red, and its slot in the same-sized array stays null.
                _exRoleDataMod = new Game_Role_PropMod[_exModStrs.Length];
                for (var i = 0; i < _exModStrs.Length; i++)
                {
                    var parts = _exModStrs[i].Split(',');
                    if (parts.Length < 3)
                    {
                        Ex.log(string.Format("ex_roleDataMod  属性数据异常：{0}", _exModStrs[i]), Color.red);
                    }
                    else
                    {
                        _exRoleDataMod[i] = new Game_Role_PropMod();
                        _exRoleDataMod[i]._op = (eOp)System.Enum.Parse(typeof(eOp), parts[0], true);
                        _exRoleDataMod[i]._prop._type = (eRolePropType)System.Enum.Parse(typeof(eRolePropType), parts[1], true);
                        _exRoleDataMod[i]._prop._val = float.Parse(parts[2]);
                    }
                }
            }
        }
    }

    //额外选项id
    public string _variantId;
    //额外选项概率
    public float _rateVariant;
    //重铸次数择权
    public int[] _countWeight;
    //重铸属性池
    public rebuildProp[] _propPool;

    //重铸刷新花费的最少铸星数

    public int _rebuildRefreshMinCount = 20;

    public void HotFixBreakUpCfg()
    {
        // Reads rebuild.txt synchronously. Only when the text passes isNotNull do the four fields
        // get replaced wholesale and each entry's role modifiers get built; otherwise the
        // inspector values stay.
        string cfgData = SG_HotFix.Instance.SynRead("rebuild.txt");
        if (cfgData.isNotNull())
        {
            var cfg = JsonRW.loadStr<rebuildCfg>(cfgData,false);
            _variantId = cfg._variantId;
            _rateVariant = cfg._rateVariant;
            _countWeight = cfg._countWeight;
            _propPool = cfg._propPool;
            foreach (var pool in _propPool)
            {
                pool.loadDataMod();
            }
        }
    }
    //随机重铸次数
    public int randRebuildPower
    {
        get
        {
            // Gives a count from 1 to the number of weights. With fewer than two weights, the
            // count is always 1.
            if (_countWeight == null || _countWeight.Length < 2)
                return 1;
            var total = 0;
            foreach(var t in _countWeight)
            {
                total += t;
            }
            // Example: weights [5,3,2] total 10. A draw of 6 becomes 1, then -2, so the result is
            // 2. The final return 1 covers a draw not below the total.
            var rnd = Ex.rand(0,total);
            for(var i=0;i<_countWeight.Length;i++)
            {
                rnd -= _countWeight[i];
                if (rnd < 0)
                    return i + 1;
            }
            return 1;
        }
    }

    //随机术变异
    public bool randRebuildToVariant
    {
        // Compares a draw from Ex.rand(0f,1f) with _rateVariant; a larger rate yields more
        // variants.
        get { return Ex.rand(0f,1f) < _rateVariant; }
    }

    //随机重铸属性
    public KeyValuePair<string, float> randRebuildProp(string tags, Game_ItemEquip equip, Game_ItemEquip_Save equipSave)
    {
        // Keys hold running weight totals, mapped to the pool index. A pool entry with rate 0
        // would repeat the previous total, so it is skipped.
        var factorPool = new Dictionary<int, int>();
        var factorTotal = 0;
        for (var i = 0; i < _propPool.Length; i++)
        {
            var pool = _propPool[i];
            // An entry qualifies only with a non-zero weight, matching tags, and no conflict found
            // by CheckMutex with the equipment's existing ids.
            if (pool._rate != 0 && Ex.hasMatchWords(pool._tags, tags) && !CheckMutex(equip, equipSave, pool))
            {
                factorTotal += pool._rate;
                factorPool.Add(factorTotal, i);
            }
        }
        if (factorTotal != 0)
        {
            // Example: qualifying rates 4 and 6 give keys 4 and 10. A draw of 7 fails 7<4 and
            // passes 7<10, so the second entry is chosen.
            var rnd = Ex.rand(0, factorTotal);
            foreach (var kv in factorPool)
            {
                if (rnd < kv.Key)
                {
                    return new KeyValuePair<string, float>(
                        _propPool[kv.Value]._rbID, Ex.rand(0f,1f));
                }
            }
            Ex.logError(string.Format("没有随机到重铸属性，概率：{0}/{1}", rnd, factorTotal));
        }
        else
        {
            Ex.logError("没有匹配到重铸属性，关键字：" + tags);
        }
        // A failed roll still draws a rate but returns an empty id, which is how callers can tell
        // it failed.
        return new KeyValuePair<string, float>(string.Empty, Ex.rand(0f,1f));
    }

    /// <summary>
    /// Validates a given id instead of rolling one. The id comes back with a fresh rate only if it
    /// exists in the pool, its tags match and CheckMutex allows it; otherwise an empty id is
    /// returned.
    /// </summary>
    public KeyValuePair<string, float> GetRebuildProp(string rebuildId, string tags, Game_ItemEquip equip, Game_ItemEquip_Save equipSave)
    {
        var prop = GetRebuildProp(rebuildId);
        if (prop != null && Ex.hasMatchWords(prop._tags, tags) && !CheckMutex(equip, equipSave, prop))
        {
            return new KeyValuePair<string, float>(rebuildId, Ex.rand(0f, 1f));
        }
        return new KeyValuePair<string, float>(string.Empty, Ex.rand(0f, 1f));
    }

    //检测互斥属性
    public bool CheckMutex(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, rebuildProp prop)
    {
        // True means prop may not be added: it is already among the item's rebuild ids, or it
        // shares a non-empty _mutex with one of them. Null ids are skipped.
        if (equipSave.rRebuildProps.Length != 0)
        {
            foreach (var id in equipSave.rRebuildProps)
            {
                if (id == null)
                    continue;
                //强制名单
                if (id == prop._rbID)
                {
                    return true;
                }
                //表格指定的互斥
                var oriProp = GetRebuildProp(id);
                if (oriProp != null)
                {
                    if (oriProp._mutex.isNotNull() && prop._mutex == oriProp._mutex)
                    {
                        return true;
                    }
                }
            }
        }

        // The suit entry is blocked when genRandSuitName, given the item's quality, subtype and
        // current suit name, has nothing to produce.
        if (prop._rbID == rebuildId.ex_suit.ToString()
            && Vals.Inst._suitCfgs.genRandSuitName(equipSave._quality,equipSave.getSubType(equip),true,equipSave._suitName).isNull())
        {
            //没有可以生成的套装
            return true;
        }

        // The random-property entry is blocked once the item has a suit name, and the next check
        // does the same for a special suit name.
        if (prop._rbID == rebuildId.ex_randProp.ToString() && equipSave._suitName.isNotNull())
        {
            //已经拥有了套装
            return true;
        }

        if (prop._rbID == rebuildId.ex_randProp.ToString() && equipSave._exSuitName.isNotNull())
        {
            //已经拥有了特殊套装
            return true;
        }

        return false;
    }


    //检测互斥属性（界面刷新）
    public bool CheckRefreshMutex(Game_ItemEquip equip, Game_ItemEquip_Save equipSave, rebuildProp prop, string refreshId)
    {
        // Same rules as CheckMutex, for replacing one existing id in the UI. refreshId is skipped,
        // so the entry is checked only against the ids that remain.
        if (equipSave.rRebuildProps.Length != 0)
        {
            foreach (var id in equipSave.rRebuildProps)
            {
                if (refreshId == id)
                    continue;
                if (id == null)
                    continue;
                //强制名单
                if (id == prop._rbID)
                {
                    return true;
                }
                //表格指定的互斥
                var oriProp = GetRebuildProp(id);
                if (oriProp != null)
                {
                    if (oriProp._mutex.isNotNull() && prop._mutex == oriProp._mutex)
                    {
                        return true;
                    }
                }
            }
        }

        if (prop._rbID == rebuildId.ex_suit.ToString()
            && Vals.Inst._suitCfgs.genRandSuitName(equipSave._quality,equipSave.getSubType(equip),true,equipSave._suitName).isNull())
        {
            //没有可以生成的套装
            return true;
        }

        if (prop._rbID == rebuildId.ex_randProp.ToString() && equipSave._suitName.isNotNull())
        {
            //已经拥有了套装
            return true;
        }
        // Unlike CheckMutex, a special suit does not block the random-property entry when the slot
        // being replaced is the suit entry.
        if (prop._rbID == rebuildId.ex_randProp.ToString() && equipSave._exSuitName.isNotNull())
        {
            //已经拥有了特殊套装
            if(refreshId!=rebuildId.ex_suit.ToString())
                return true;
        }
        return false;
    }

    //随机重铸属性
    public KeyValuePair<string, float> randRebuildProp(string tags,string banIds)
    {
        var factorPool = new Dictionary<int, int>();
        var factorTotal = 0;
        for (var i = 0; i < _propPool.Length; i++)
        {
            var pool = _propPool[i];
            // Same cumulative-weight roll as the equipment overload. Here an entry is excluded
            // when banIds.hasMatchWords matches its _rbID; no mutex or suit checks apply.
            if (pool._rate != 0 && Ex.hasMatchWords(pool._tags, tags) && !banIds.hasMatchWords(pool._rbID))
            {
                factorTotal += pool._rate;
                factorPool.Add(factorTotal, i);
            }
        }
        if (factorTotal != 0)
        {
            var rnd = Ex.rand(0, factorTotal);
            foreach (var kv in factorPool)
            {
                if (rnd < kv.Key)
                {
                    return new KeyValuePair<string, float>(
                        _propPool[kv.Value]._rbID, Ex.rand(0f,1f));
                }
            }
            Ex.logError(string.Format("没有随机到重铸属性，概率：{0}/{1}", rnd, factorTotal));
        }
        else
        {
            Ex.logError("没有匹配到重铸属性，关键字：" + tags);
        }
        return new KeyValuePair<string, float>(string.Empty, Ex.rand(0f,1f));
    }
    
    //获取同一标签下所有可用词条
    public List<string> getValidRebuildIds(string tags)
    {
        // Lists every pool id whose tags match regardless of weight, so zero-rate entries that
        // never roll are still included.
        var result = new List<string>();
        for (var i = 0; i < _propPool.Length; i++)
        {
            var pool = _propPool[i];
            if (pool._tags.hasMatchWords(tags))
            {
                result.Add(pool._rbID);
            }
        }
        return result;
    }

    //查找重铸属性
    public rebuildProp GetRebuildProp(string id)
    {
        // Exact-id lookup shared by the mutex checks, validation and description code.
        return Ex.find(_propPool, (val) => val._rbID == id);
    }
    //检测名称对应的id
    public rebuildId GetRebuidId(string id)
    {
        // Any id containing the ex_roleDataMod name maps to that member. Other ids parse
        // case-insensitively, and an unknown id is logged in yellow and gives none.
        if (id.Contains(rebuildId.ex_roleDataMod.ToString()))
        {
            return rebuildId.ex_roleDataMod;
        }
        var result = rebuildId.none;
        try
        {
            result = (rebuildId)System.Enum.Parse(typeof(rebuildId), id, true);
        }
        catch
        {
            Ex.log("未识别的重铸属性：" + id,Color.yellow);
            result = rebuildId.none;
        }
        return result;
    }

    //取得重铸属性数值
    public float GetPropVal(rebuildId checkId, float rate)
    {
        // The enum overload returns 0 for an id missing from the pool, while the string overload
        // returns the rate itself.
        var prop = Ex.find(_propPool, (val) => val._rbID == checkId.ToString());
        if (prop == null)
        {
            return 0;
        }
        return prop.GetVal(rate);
    }

    //取得重铸属性数值
    public int GetPropValInt(rebuildId checkId, float rate)
    {
        // Mathf.RoundToInt rounds halves to even: 2.5 becomes 2, 3.5 becomes 4.
        return Mathf.RoundToInt(GetPropVal(checkId, rate));
    }


    //取得重铸属性数值
    public float GetPropVal(string id, float rate)
    {
        var prop = Ex.find(_propPool, (val) => val._rbID == id);
        if (prop == null)
        {
            // An unknown id passes the rate back unchanged, like GetVal does when no range is set.
            return rate;
        }
        return prop.GetVal(rate);
    }
    //取得重铸属性描述用数值
    public float GetPropValForDesc(string id, float rate)
    {
        var val = GetPropVal(id, rate);
        // For role-modifier ids found in the pool, the value is scaled by the first modifier's
        // value: 0.5 times 20 shows 10. Other ids show the plain value.
        if (id.Contains(rebuildId.ex_roleDataMod.ToString()) && Vals_Rebuild.Inst.GetRebuildProp(id) != null)
        {
            var roleDatas = Vals_Rebuild.Inst.GetRebuildProp(id)._exRoleDataMod;
            if (roleDatas != null && roleDatas.Length > 0)
            {
                float roleTempVal = roleDatas[0]._prop._val;
                val *= roleTempVal;
            }
        }

        return val;
    }

    //取得重铸属性数值
    public ObscuredInt GetPropValInt(string id, float rate)
    {
        // The rounded int converts implicitly to ObscuredInt.
        return Mathf.RoundToInt(GetPropVal(id, rate));
    }

}
