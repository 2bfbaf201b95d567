/*
 * Holds the trial's configuration. Json-prefixed classes keep raw strings and numbers as loaded,
 * and their Parse methods turn them into the typed settings used at run time. Floor settings
 * interpolate monster and boss strength, and elite and strength rates, between a from and a to
 * value across a floor range. Reward and task settings hold floor-threshold lists, and their
 * lookups return the entry with the highest threshold not above the current floor. Most strings
 * are split on spaces or commas and read by position, so a short or malformed string throws.
 */
using System;

using DG.Tweening;
using JalmeDex;
using SCompet;
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
namespace SCTrial {
[Serializable]
public class SCTrialFloorSetDomain
{
    public int startFloor;//起始层
    public int floorCount;//总层数
    public int monNum;//每层的怪物数量
    public int monMax;//地图最大
    public Vector2Int meleeTypeCount = new Vector2Int(2,3);
    public Vector2Int longTypeCount = new Vector2Int(2,3);

    public SCTrialMonPSetDomain bossPFrom= new SCTrialMonPSetDomain();
    public SCTrialMonPSetDomain bossPTo= new SCTrialMonPSetDomain();

    public SCTrialMonPSetDomain monPFrom= new SCTrialMonPSetDomain();
    public SCTrialMonPSetDomain monPTo= new SCTrialMonPSetDomain();

    public string fog;//雾
    public string light; //光源
    public Vector2 eliteRate; //精英概率
    public Vector2 strengthRate;//怪物加强概率
    /// <summary>
    /// rate is 0 at startFloor and 1 at startFloor+floorCount, and it is not clamped: with
    /// startFloor 10, floorCount 10 and lv 20 to 40, floor 15 gives 30 and floor 25 gives 50.
    /// </summary>
    public SCTrialMonPSetDomain GetMonP(int floor)
    {
        // Adding 0f forces float division; floorCount must not be zero.
        float rate = (floor - startFloor)/(floorCount+0f);
        SCTrialMonPSetDomain ret = new SCTrialMonPSetDomain();
        // Level and quality are rounded with Mathf.RoundToInt, which rounds halves to the even
        // integer; the two power values stay fractional.
        ret.lv = Mathf.RoundToInt(monPFrom.lv + (monPTo.lv - monPFrom.lv) * rate);
        ret.quality= Mathf.RoundToInt(monPFrom.quality + (monPTo.quality - monPFrom.quality) * rate);
        ret.exPower = monPFrom.exPower + (monPTo.exPower - monPFrom.exPower) * rate;
        ret.equipPower= monPFrom.equipPower + (monPTo.equipPower - monPFrom.equipPower) * rate;
        return ret;
    }
    /// <summary>
    /// Same interpolation as GetMonP, but between bossPFrom and bossPTo.
    /// </summary>
    public SCTrialMonPSetDomain GetBossP(int floor)
    {
        float rate = (floor - startFloor)/(floorCount+0f);
        SCTrialMonPSetDomain ret = new SCTrialMonPSetDomain();
        ret.lv = Mathf.RoundToInt(bossPFrom.lv + (bossPTo.lv - bossPFrom.lv) * rate);
        ret.quality= Mathf.RoundToInt(bossPFrom.quality + (bossPTo.quality - bossPFrom.quality) * rate);
        ret.exPower = bossPFrom.exPower + (bossPTo.exPower - bossPFrom.exPower) * rate;
        ret.equipPower= bossPFrom.equipPower + (bossPTo.equipPower - bossPFrom.equipPower) * rate;
        return ret;
    }
    /// <summary>
    /// Linear from eliteRate.x at startFloor toward eliteRate.y, and it extrapolates past the range
    /// like the other getters.
    /// </summary>
    public float GetEliteRate(int floor)
    {
        float rate = (floor - startFloor)/(floorCount+0f);
        float ret = eliteRate.x + (eliteRate.y - eliteRate.x) * rate;
        return ret;
    }
    public float GetStrengthRate(int floor)
    {
        float rate = (floor - startFloor)/(floorCount+0f);
        float ret = strengthRate.x + (strengthRate.y - strengthRate.x) * rate;
        return ret;
    }
}
[Serializable]
public class SCTrialMonPSetDomain
{
    public int lv;
    public int quality;
    public float exPower;
    public float equipPower;

    /// <summary>
    /// Expects four space-separated fields in the order lv, quality, exPower, equipPower. Fewer
    /// fields throw IndexOutOfRangeException, and a doubled space yields an empty field that fails
    /// to parse.
    /// </summary>
    public static SCTrialMonPSetDomain Parse(string str)
    {
        SCTrialMonPSetDomain re = new SCTrialMonPSetDomain();
        var arr = str.Split(' ');
        re.lv = int.Parse(arr[0]);
        re.quality = int.Parse(arr[1]);
        // float.Parse uses the current culture, so the decimal separator it accepts depends on the
        // device's settings.
        re.exPower = float.Parse(arr[2]);
        re.equipPower = float.Parse(arr[3]);
        return re;
    }
}

[Serializable]
public class JsonSCTrialFloorSetDomain
{
    public int startFloor;//起始层
    public int floorCount;//总层数
    public int monNum;//每层的怪物数量
    public int monMax;//地图最大单元数量
    public string meleeTypeCount;// 近战怪的类型数量 
    public string longTypeCount;//远程怪的类型数量
    public string fog;//雾
    public string light; //光源
    public string bossPFrom;
    public string bossPTo;
    public string monPFrom;
    public string monPTo;
    public string eliteRate; //精英概率
    public string strengthRate;//怪物加强概率
    /// <summary>
    /// Builds a new typed floor setting. The four strength strings go through
    /// SCTrialMonPSetDomain.Parse, and each rate string is read as "start end" into a Vector2.
    /// </summary>
    public SCTrialFloorSetDomain Parse()
    {
        SCTrialFloorSetDomain re = new SCTrialFloorSetDomain();
        re.startFloor = startFloor;
        re.floorCount = floorCount;
        re.monNum = monNum;
        re.monMax = monMax;
        re.fog = fog;
        re.light = light;
        re.monPFrom = SCTrialMonPSetDomain.Parse(monPFrom);
        re.monPTo= SCTrialMonPSetDomain.Parse(monPTo);
        re.bossPFrom = SCTrialMonPSetDomain.Parse(bossPFrom);
        re.bossPTo= SCTrialMonPSetDomain.Parse(bossPTo);
        var arrEliteRate = eliteRate.Split(' ');
        float x = float.Parse(arrEliteRate[0]);
        float y = float.Parse(arrEliteRate[1]);
        re.eliteRate = new Vector2(x, y);
        var arrStrengthRate = strengthRate.Split(' ');
        float x1 = float.Parse(arrStrengthRate[0]);
        float y1 = float.Parse(arrStrengthRate[1]);
        re.strengthRate = new Vector2(x1, y1);
        return re;
    }
}

[Serializable]
public class JsonSCTrialData
{
    public int cost;
    public float monDistance = 10;
    public List<string> costList;
    public string weather;
    public string map;
    public JsonSCTrialSpecialMonDomain specialMonSet = new JsonSCTrialSpecialMonDomain();

    public List<string> meleeMons = new List<string>();
    public List<string> longMons = new List<string>();
    public List<string> bossList = new List<string>();
    public List<JsonSCTrialFloorSetDomain> floors = new List<JsonSCTrialFloorSetDomain>();

    public int shield;
    public int shieldReduceSpeed;
    public int shieldAddPerMon;
    public int shieldAddPerElite;
    /// <summary>
    /// Fills an existing object in place. floors is cleared and rebuilt in JSON order, while
    /// costList is replaced by a new list.
    /// </summary>
    public void Parse(SCTrialData re)
    {
        re.cost = cost;
        re.monDistance = monDistance;
        re.weather = weather;
        re.shield = shield;
        re.shieldReduceSpeed = shieldReduceSpeed;
        re.shieldAddPerMon = shieldAddPerMon;
        re.shieldAddPerElite = shieldAddPerElite;
        specialMonSet.Parse(re.specialMonSet);
        re.floors.Clear();
        for(int i=0;i < floors.Count;++i)
        {
            re.floors.Add(floors[i].Parse());
        }

        re.costList = new List<SCTrialCost>();
        for (int i = 0; i < costList.Count; ++i)
        {
            var cost = costList[i].Split(',');
            // Each cost entry must hold three comma-separated integers, passed in order to the
            // SCTrialCost constructor.
            re.costList.Add(new SCTrialCost(int.Parse(cost[0]),int.Parse(cost[1]),int.Parse(cost[2])));
        }
    }

    /// <summary>
    /// Each entry reads "name,fromFloor" or "name,fromFloor,toFloor" and points at the role prefab
    /// pfb/role/name. A missing or non-positive toFloor means no upper bound, so "x,3,0" covers
    /// floor 3 and up.
    /// </summary>
    private List<SCTrialMonSetDomain> ParseMons(List<string> list)
    {
        List<SCTrialMonSetDomain> cur = new List<SCTrialMonSetDomain>();

        foreach (string item in list)
        {
            var arr = item.Split(',');
            SCTrialMonSetDomain domain = new SCTrialMonSetDomain();
            RefGameObject refObj = new RefGameObject();
            refObj.rwAssetPath = $"pfb/role/{arr[0]}";
            domain.mon = refObj;
            domain.fromFloor = int.Parse(arr[1]);
            if (arr.Length == 2) {
                domain.toFloor = int.MaxValue;
            } else {
                domain.toFloor = int.Parse(arr[2]);
                if (domain.toFloor <= 0) domain.toFloor = int.MaxValue;
            }
            cur.Add(domain);
        }
        return cur;
    }
}
[Serializable]
public class SCTrialFloorRewardSetting
{
    public List<Vector2Int> boxs = new List<Vector2Int>();
    public List<SCTrialRewardDomain> rewards = new List<SCTrialRewardDomain>();
    public List<RefGameObject> itemPool = new List<RefGameObject>();
    public List<RefGameObject> runePool = new List<RefGameObject>();
    public List<RefGameObject> lowStonePool = new List<RefGameObject>();
    public List<RefGameObject> highStonePool = new List<RefGameObject>();

    /// <summary>
    /// Scans from the end and returns the last entry whose floor is at most nowFloor, which relies
    /// on rewards being sorted by ascending floor: floors 1, 10, 20 with nowFloor 15 give the 10
    /// entry. Below every threshold it falls back to rewards[0], and an empty list throws.
    /// </summary>
    public SCTrialRewardDomain GetByFloor(int nowFloor)
    {
        for(int i=rewards.Count-1;i>=0;--i)
        {
            SCTrialRewardDomain domain = rewards[i];
            if(nowFloor >= domain.floor)
            {
                return domain;
            }
        }
        return rewards[0];
    }
}

[Serializable]
public class SCTrialRewardDomain
{
    public int floor;
    public JalmeDex.eItemQuality eqQuality;
    public  Vector2Int eqCount = new Vector2Int(1,3);
    public DInt eqLv;
    public float superEqRate;
    public  Vector2Int runeCount = new Vector2Int(2,4);
    public DInt runeLv;
    public  Vector2Int stoneCount = new Vector2Int(1,2);
    public float superStoneRate;
    public DInt goldCount;
}
[Serializable]
public class JsonSCTrialRewardDomain
{
    public int floor;
    public string eqQuality;
    public int eqLv;
    public string eqCount;
    public float superEqRate;
    public int runeLv;
    public string runeCount;
    public string stoneCount;
    public float superStoneRate;
    public int goldCount;
    public SCTrialRewardDomain Parse()
    {
        // eqQuality must be an eItemQuality name accepted by the case-sensitive Enum.Parse, and
        // the three count strings are converted by ToVector2Int.
        return new SCTrialRewardDomain()
        {
            floor = floor,
            eqQuality = (JalmeDex.eItemQuality)Enum.Parse(typeof(JalmeDex.eItemQuality), eqQuality),
            eqLv = eqLv,
            eqCount = eqCount.ToVector2Int(),
            superEqRate = superEqRate,
            runeLv = runeLv,
            runeCount = runeCount.ToVector2Int(),
            stoneCount = stoneCount.ToVector2Int(),
            superStoneRate = superStoneRate,
            goldCount =goldCount,
        };
    }
}
[Serializable]
public class JsonSCTrialFloorRewardSetting
{
    public List<string> boxs = new List<string>();
    public List<JsonSCTrialRewardDomain> rewards = new List<JsonSCTrialRewardDomain>();
    public List<string> itemPool = new List<string>();
    public List<string> runePool = new List<string>();
    public List<string> lowStonePool = new List<string>();
    public List<string> highStonePool = new List<string>();

    /// <summary>
    /// Clears and refills boxs and rewards in JSON order, which the threshold scan in GetByFloor
    /// depends on.
    /// </summary>
    public void Parse(SCTrialFloorRewardSetting re)
    {
        re.boxs.Clear();
        for (int i = 0; i < boxs.Count; ++i)
        {
            re.boxs.Add(boxs[i].ToVector2Int());
        }
        re.rewards.Clear();
        for (int i = 0; i < rewards.Count; ++i)
        {
            re.rewards.Add(rewards[i].Parse());
        }
    }

    /// <summary>
    /// Builds a reference to pfb/item/itemName only after loading it as a Game_Item succeeds;
    /// otherwise it logs an error and returns null.
    /// </summary>
    static RefGameObject CreateRefObj(string itemName)
    {
        string path = $"pfb/item/{itemName}";
        if (ResLoader.Load<Game_Item>(path) == null)
        {
            Debug.LogError($"未找物品:{itemName}");
            return null;
        }
        RefGameObject cur = new RefGameObject();
        cur.rwAssetPath = path;
        return cur;
    }
}
/// <summary>
/// A floor threshold paired with a long value, so a damage target can exceed the int range.
/// </summary>
[Serializable]
public class SCTFloorLongValuePaire
{
    public DInt floor;
    public long value;
}
[Serializable]
public class SCTrialHurtTaskSetting
{
    public float time = 30f;
    public List<SCTFloorLongValuePaire> hurtList = new List<SCTFloorLongValuePaire>();
    /// <summary>
    /// Same reverse threshold scan as GetByFloor, but with a fixed fallback of 10 when the list is
    /// empty or every threshold is above floor.
    /// </summary>
    public long GetNeedHurtValue(int floor)
    {
        for(int i=hurtList.Count-1;i>=0;--i)
        {
            if(floor >= hurtList[i].floor)
            {
                return hurtList[i].value;
            }
        }
        return 10;
    }
}
[Serializable]
public class JsonSCTrialHurtTaskSetting
{
    public float time = 30f;
    public List<string> hurtList = new List<string>();

    /// <summary>
    /// Each hurt entry is "floor,value" with a long value, kept in list order for the reverse scan.
    /// </summary>
    public SCTrialHurtTaskSetting Parse()
    {
        var re = new SCTrialHurtTaskSetting();

        re.time = time;
        for (int i=0;i < hurtList.Count;++i)
        {
            var arr = hurtList[i].Split(',');
            SCTFloorLongValuePaire domain = new SCTFloorLongValuePaire();
            domain.floor = int.Parse(arr[0]);
            domain.value = long.Parse(arr[1]);
            re.hurtList.Add(domain);
        }
        return re;
    }
}

/// <summary>
/// A floor threshold with an integer target, used by the kill-count lookups.
/// </summary>
[Serializable]
public class SCTFloorValuePaire
{
    public DInt floor;
    public DInt value;
}
[Serializable]
public class SCTrialKillBossTaskSetting
{
    public float time = 60f;
    public List<SCTFloorValuePaire> killCountList = new List<SCTFloorValuePaire>();
    /// <summary>
    /// Same threshold lookup, with a fallback count of 10.
    /// </summary>
    public int GetNeedKillCount(int floor)
    {
        for (int i = killCountList.Count - 1; i >= 0; --i)
        {
            if(floor >= killCountList[i].floor)
            {
                return killCountList[i].value;
            }
        }
        return 10;
    }
}
[Serializable]
public class JsonSCTrialKillBossTaskSetting
{
    public float time=60f;
    public List<string> killCountList = new List<string>();

    /// <summary>
    /// Builds a fresh setting from "floor,count" strings; the list must ascend by floor for the
    /// lookup to pick the right entry.
    /// </summary>
    public SCTrialKillBossTaskSetting Parse()
    {
        var re = new SCTrialKillBossTaskSetting();
                 
        re.time = time;
        for (int i = 0; i < killCountList.Count; ++i)
        {
            var arr = killCountList[i].Split(',');
            SCTFloorValuePaire domain = new SCTFloorValuePaire();
            domain.floor = int.Parse(arr[0]);
            domain.value = int.Parse(arr[1]);
            re.killCountList.Add(domain);
        }

        return re;
    }
}

[Serializable]
public class SCTrialTaskSetting
{
    public SCTrialContinueKillTaskSetting continueKill = new SCTrialContinueKillTaskSetting();
    public SCTrialHurtTaskSetting hurt = new SCTrialHurtTaskSetting();
    public SCTrialTotalKillTaskSetting totalKill = new SCTrialTotalKillTaskSetting();
    public SCTrialKillBossTaskSetting killBoss = new SCTrialKillBossTaskSetting();
}

[Serializable]
public class JsonSCTrialTaskSetting
{
    public JsonSCTrialContinueKillTaskSetting continueKill = new JsonSCTrialContinueKillTaskSetting();
    public JsonSCTrialHurtTaskSetting hurt = new JsonSCTrialHurtTaskSetting();
    public JsonSCTrialTotalKillTaskSetting totalKill = new JsonSCTrialTotalKillTaskSetting();
    public JsonSCTrialKillBossTaskSetting killBoss = new JsonSCTrialKillBossTaskSetting();

    /// <summary>
    /// Three settings are replaced by new objects, while totalKill is filled in place, so
    /// re.totalKill keeps its existing buffs list.
    /// </summary>
    public void Parse(SCTrialTaskSetting re)
    {
        re.continueKill = continueKill.Parse();
        re.hurt = hurt.Parse();
        totalKill.Parse(re.totalKill);
        re.killBoss = killBoss.Parse();
    }
}


[Serializable]
public class SCTrialTotalKillTaskSetting
{
    public float time = 60f;
    public List<RefGameObject> buffs = new List<RefGameObject>();
    public List<SCTFloorValuePaire> killCountList = new List<SCTFloorValuePaire>();
    public int GetNeedKillCount(int floor)
    {
        for (int i = killCountList.Count - 1; i >= 0; --i)
        {
            if (floor >= killCountList[i].floor)
            {
                return killCountList[i].value;
            }
        }
        return 10;
    }
}
[Serializable]
public class JsonSCTrialTotalKillTaskSetting
{
    public float time = 60f;
    public List<string> buffs = new List<string>();
    public List<string> killCountList = new List<string>();

    /// <summary>
    /// Updates time and rebuilds killCountList in place; the other fields of re are left as they
    /// are.
    /// </summary>
    public void Parse(SCTrialTotalKillTaskSetting re)
    {
        re.time = time;
        re.killCountList.Clear();
        for (int i = 0; i < killCountList.Count; ++i)
        {
            var arr = killCountList[i].Split(',');
            SCTFloorValuePaire domain = new SCTFloorValuePaire();
            domain.floor = int.Parse(arr[0]);
            domain.value = int.Parse(arr[1]);
            re.killCountList.Add(domain);
        }
    }

    /// <summary>
    /// Looks for the name first as a buff under pfb/buff, then as a skill under pfb/skill, and
    /// returns a reference to whichever loads first. If neither loads, it logs an error and returns
    /// null.
    /// </summary>
    static RefGameObject CreateRefObj(string affixName)
    {
        string path = $"pfb/buff/{affixName}";
        if (ResLoader.Load<Game_RoleBuff>(path) == null){
            path = $"pfb/skill/{affixName}";
            if (ResLoader.Load<Game_RoleSkill>(path) == null)
            {
                path = null;
            }
        }
        if(path != null)
        {
            RefGameObject cur = new RefGameObject();
            cur.rwAssetPath = path;
            return cur;
        }
        Debug.LogError($"找不到buff:{affixName}");
        return null;
    }
}
}
