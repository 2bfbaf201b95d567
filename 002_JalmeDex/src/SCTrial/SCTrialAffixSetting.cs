/*
 * Holds the trial's affix configuration: refresh cost, tower-affix floor thresholds, two floor
 * affix pools, fixed per-floor affixes and monster affixes. Each of these is built from JSON by
 * the matching Json class through its Parse method. Affix names from JSON become RefGameObject
 * asset paths through JsonSCTrialAffixDomain.CreateRefObj, which probes three resource folders in
 * turn. At runtime, Select3Affixes draws three encoded pool indices for a floor from the saved
 * trial state. GetFloorAffix decodes such an index back into a pool entry, and SCTrialAffixDomain
 * turns an owned count into the matching affix level and its description.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using SCompet;
using JalmeDex;
using UnityEngine;
namespace SCTrial
{
    [Serializable]
    public class SCTrialAffixSetting
    {
        public DInt refreshCost = 50;
        public DInt towerActiveBeginFloor = 50;
        public DInt towerActiveFloorStep = 10;

        public DInt affixPool1MaxCount = 5;                                 //每次增幅会出3个词缀，其中必有一个来自pool2，另两个来自pool1，若pool1中已获得的词缀中，无不能再获得词缀的。则最多获得pool1MaxCount种词缀

        public List<RefGameObject> towerAffixes = new List<RefGameObject>(); //输出塔给的词缀
        public List<SCTrialAffixDomain> floorAffixPool1 = new List<SCTrialAffixDomain>();       //每次增幅会出3个词缀，其中必有一个来自pool2，另两个来自pool1，若pool1中已获得的词缀中，无不能再获得词缀的。则最多获得pool1MaxCount种词缀
        public List<SCTrialAffixDomain> floorAffixPool2 = new List<SCTrialAffixDomain>();
        public List<SCTFloorFixAffixDomain> floorFixAffixes = new List<SCTFloorFixAffixDomain>();//进入int层数后得到的固定词缀
        public List<SCTrialAffixMon> floorAffixes_Mon = new List<SCTrialAffixMon>(); //怪物词缀
        /// <summary>
        /// Returns the first entry whose floor equals the given floor exactly, or null when none
        /// does. Later entries with the same floor are never reached.
        /// </summary>
        public SCTFloorFixAffixDomain GetFloorFixAffix(int floor)
        {
            foreach (var f in floorFixAffixes)
            {
                if (f.floor == floor)
                {
                    return f;
                }
            }
            return null;
        }
        /// <summary>
        /// Decodes an index produced by Select3Affixes. Values below 10000 address floorAffixPool1,
        /// and values of 10000 or more address floorAffixPool2 once the 10000 offset is stripped.
        /// Both branches wrap with modulo, so 6 with four pool1 entries yields pool1[2], and 10003
        /// with two pool2 entries yields pool2[1]. The chosen pool must not be empty.
        /// </summary>
        public SCTrialAffixDomain GetFloorAffix(int index)
        {
            int addNum = index / 10000;
            index = index % 10000;
            if (addNum == 0)
            {
                index = index % floorAffixPool1.Count;
                return floorAffixPool1[index];
            }
            index = index % floorAffixPool2.Count;
            return floorAffixPool2[index];
        }

        //抽取3个词缀的索引值，索引值大于等于10000的表示它是floorAffixPool2的索引（减去10000就得到索引），反之为floorAffixPool1的索引
        public List<int> Select3Affixes(int floor)
        {
            var sdata = SCData.Data.trialData;
            // The global Unity random state is saved here and restored before returning, so
            // seeding this draw does not disturb other random users. Seeding with seed minus floor
            // means the same trial seed, floor and owned counts give the same three indices.
            var state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(sdata.seed - floor);
            List<int> allCanSelectIndexes = new List<int>();
            List<int> tempCanSelectIndexes = new List<int>();       //已拥有的词缀索引
            List<int> tempCanntSelectIndexes = new List<int>();     //已拥有的，但不能再增幅的词缀索引
            SCTrialEnity enity = SCompet.SCData.Data.trialData;
            // Sorts every pool1 entry by its owned count on this floor into three lists: owned
            // entries (count above zero), entries that can still gain a level (count below the
            // number of levels), and entries that cannot.
            for (int i = 0; i < floorAffixPool1.Count; ++i)
            {
                var affix = GetFloorAffix(i);
                int nowCount = enity.GetAffixCount(i, floor);
                if (nowCount > 0)
                {
                    tempCanSelectIndexes.Add(i);        //已拥有
                }
                if (nowCount < affix.affixes.Count)
                {
                    allCanSelectIndexes.Add(i);         //可以增加
                }
                else
                {
                    tempCanntSelectIndexes.Add(i);      //已拥有，但无法再增加
                }
            }

            List<int> selectIndexes = new List<int>();
            // First branch: when the number of owned pool1 entries has reached affixPool1MaxCount,
            // only owned entries that can still level up are offered. Each pick removes candidates
            // from the owned list as it tries them. So with a max of 5 and 5 owned, 4 of them
            // maxed, the first pick finds the one upgradable entry and the other two picks find
            // nothing.
            if (tempCanSelectIndexes.Count >= affixPool1MaxCount)       //已拥有词缀达到上限
            {
                //从已拥有词缀中随机出3个可增幅词缀，若已拥有词缀能出的个数不够，就随机出来的已拥有词缀中仍然出空
                for (int i = 0; i < 3; ++i)
                {
                    if (tempCanSelectIndexes.Count == 0)
                    {
                        break;
                    }
                    int index = -1;
                    while (tempCanSelectIndexes.Count > 0)
                    {
                        int rIndex = UnityEngine.Random.Range(0, tempCanSelectIndexes.Count);
                        int candidate = tempCanSelectIndexes[rIndex];
                        tempCanSelectIndexes.RemoveAt(rIndex);
                        if (!tempCanntSelectIndexes.Contains(candidate))
                        {
                            index = candidate;
                            break;
                        }
                    }
                    if (index >= 0)
                    {
                        selectIndexes.Add(index);
                    }
                }
            }
            else if (tempCanntSelectIndexes.Count < affixPool1MaxCount)        //已拥有词缀未达到上限
            {
                //从能出的词缀里抽取3个词缀，若能出的个数不够，则从池子里继续抽取，直到3个	
                for (int i = 0; i < 3; ++i)
                {
                    if (allCanSelectIndexes.Count == 0)
                    {
                        break;
                    }
                    int rIndex = UnityEngine.Random.Range(0, allCanSelectIndexes.Count);
                    int index = allCanSelectIndexes[rIndex];
                    allCanSelectIndexes.RemoveAt(rIndex);
                    selectIndexes.Add(index);
                }
            }
            // The owned list is cleared and reused here to remember which pool2 indices have
            // already been taken in this draw.
            tempCanSelectIndexes.Clear();
            //补充池2
            for (int i = selectIndexes.Count; i < 3; ++i)
            {
                int rIndex = UnityEngine.Random.Range(0, floorAffixPool2.Count);
                for (int j = 0; j < floorAffixPool2.Count; ++j)
                {
                    int index = (rIndex + j) % floorAffixPool2.Count;
                    if (!tempCanSelectIndexes.Contains(index))
                    {
                        rIndex = index;
                        tempCanSelectIndexes.Add(index);
                        break;
                    }
                }
                selectIndexes.Add(rIndex + 10000);

            }
            UnityEngine.Random.state = state;
            return selectIndexes;
        }
    }


    /// <summary>
    /// One fixed affix tied to an exact floor, found by GetFloorFixAffix.
    /// </summary>
    [Serializable]
    public class SCTFloorFixAffixDomain
    {
        public int floor;
        public RefGameObject affix;
        public SCAffixBuffType type;
    }

    [Serializable]
    public class JsonSCTFloorFixAffixDomain
    {
        public int floor;
        public string affix;
        public SCAffixBuffType type;
        /// <summary>
        /// Copies floor and type and resolves the affix name through CreateRefObj. An unknown name
        /// leaves affix null.
        /// </summary>
        public SCTFloorFixAffixDomain Parse()
        {
            var re = new SCTFloorFixAffixDomain() { floor = floor, type = type };
            var refObj = JsonSCTrialAffixDomain.CreateRefObj(this.affix);
            re.affix = refObj;
            return re;
        }
    }

    /// <summary>
    /// One affix in a floor pool. Its affixes list holds the levels in order, so an owned count of
    /// n maps to entry n-1.
    /// </summary>
    [Serializable]
    public class SCTrialAffixDomain
    {
        public List<RefGameObject> affixes = new List<RefGameObject>();
        public SCAffixBuffType type;
        public Sprite icon;
        /// <summary>
        /// Clamps count into the level list: zero or less gives the first level, and above the list
        /// gives the last. With three levels, count 5 returns affixes[2]. An empty list returns
        /// null.
        /// </summary>
        public RefGameObject GetAffixRef(int count)
        {
            if (affixes.Count == 0)
            {
                return null;
            }
            if (count <= 1)
            {
                return affixes[0];
            }
            RefGameObject obj;
            if (count > affixes.Count)
            {
                obj = affixes[affixes.Count - 1];
            }
            else
            {
                obj = affixes[count - 1];
            }
            return obj;
        }
        /// <summary>
        /// Looks for a description on the loaded level object in the same order CreateRefObj
        /// searches folders: ASCAffix, then Game_RoleBuff, then Game_RoleSkill, which must then be
        /// present. It also needs a non-empty level list.
        /// </summary>
        public string GetDes(int count)
        {
            var obj = GetAffixRef(count).loaded;
            var affix = obj.GetComponent<ASCAffix>();
            if (affix != null)
            {
                return affix.rDesc;
            }
            var buff = obj.GetComponent<Game_RoleBuff>();
            if (buff != null)
            {
                return buff.rDesc;
            }
            return obj.GetComponent<Game_RoleSkill>().rDesc;
        }
    }

    [Serializable]
    public class SCTrialAffixMon
    {
        public int startFloor = 0;
        public List<RefGameObject> affixes = new List<RefGameObject>();
    }
    [Serializable]
    public class JsonSCTrialAffixMon
    {
        public int startFloor = 0;
        public List<string> affixes = new List<string>();
        /// <summary>
        /// Resolves each name and drops any that CreateRefObj cannot find, so the result may hold
        /// fewer affixes than the JSON list.
        /// </summary>
        public SCTrialAffixMon Parse()
        {
            var re = new SCTrialAffixMon();
            for (int i = 0; i < affixes.Count; ++i)
            {
                var refObj = JsonSCTrialAffixDomain.CreateRefObj(this.affixes[i]);
                if (refObj != null)
                {
                    re.affixes.Add(refObj);
                }
            }
            re.startFloor = this.startFloor;
            return re;
        }

    }
    [Serializable]
    public class JsonSCTrialAffixDomain
    {
        public List<string> affixes = new List<string>();
        public string type;
        public string icon;

        /// <summary>
        /// Names that cannot be resolved are dropped. The type string is a comma-separated list of
        /// SCAffixBuffType names OR-ed together starting from None, so two names give the union of
        /// both flags. An empty string leaves None, and a name that is not in the enum makes
        /// Enum.Parse throw.
        /// </summary>
        public SCTrialAffixDomain Parse()
        {
            var re = new SCTrialAffixDomain();
            for (int i = 0; i < affixes.Count; ++i)
            {
                var refObj = CreateRefObj(this.affixes[i]);
                if (refObj != null)
                {
                    re.affixes.Add(refObj);
                }
            }
            re.type = SCompet.SCAffixBuffType.None;
            if (!string.IsNullOrEmpty(type))
            {
                var strs = type.Split(',');
                foreach (var s in strs)
                {
                    var t = (SCAffixBuffType)System.Enum.Parse(typeof(SCAffixBuffType), s);
                    re.type = re.type | t;
                }
            }

            return re;
        }

        /// <summary>
        /// Probes Affix_SCTrial for an ASCAffix, then pfb/buff for a Game_RoleBuff, then pfb/skill
        /// for a Game_RoleSkill, and keeps the first path that loads. Only that path goes into the
        /// RefGameObject; the loaded asset is not kept here. When all three fail, it logs an error
        /// and returns null.
        /// </summary>
        public static RefGameObject CreateRefObj(string affixName)
        {
            string path = $"Affix_SCTrial/{affixName}";
            var obj = ResLoader.Load<SCompet.ASCAffix>(path);
            if (obj == null)
            {
                path = $"pfb/buff/{affixName}";
                var buff = ResLoader.Load<Game_RoleBuff>(path);
                if (buff == null)
                {
                    path = $"pfb/skill/{affixName}";
                    var passive = ResLoader.Load<Game_RoleSkill>(path);
                    if (passive == null)
                    {
                        path = null;
                    }
                }
            }
            if (path != null)
            {
                var reP = new RefGameObject();
                reP.rwAssetPath = path;
                return reP;
            }
            Debug.LogError("找不到灵魂试炼词缀:" + affixName);
            return null;
        }
    }
    [Serializable]
    public class JsonSCTrialAffixSetting
    {
        public int refreshCost = 50;
        public int towerActiveBeginFloor = 50;
        public int towerActiveFloorStep = 10;
        public List<string> towerAffixes = new List<string>();
        public List<JsonSCTrialAffixDomain> floorAffixPool1 = new List<JsonSCTrialAffixDomain>();
        public List<JsonSCTrialAffixDomain> floorAffixPool2 = new List<JsonSCTrialAffixDomain>();
        public List<JsonSCTFloorFixAffixDomain> floorFixAffixes = new List<JsonSCTFloorFixAffixDomain>();
        public List<JsonSCTrialAffixMon> floorAffixsMon = new List<JsonSCTrialAffixMon>();

        /// <summary>
        /// Builds the runtime setting. Scalar values are copied into DInt fields, and every list is
        /// converted item by item in order. Tower affix names are added exactly as CreateRefObj
        /// returns them, while the other lists go through their own Parse methods. The JSON list
        /// floorAffixsMon fills floorAffixes_Mon.
        /// </summary>
        public SCTrialAffixSetting Parse()
        {
            var re = new SCTrialAffixSetting();
            re.refreshCost = this.refreshCost;
            re.towerActiveBeginFloor = this.towerActiveBeginFloor;
            re.towerActiveFloorStep = this.towerActiveFloorStep;
            for (int i = 0; i < towerAffixes.Count; ++i)
            {
                re.towerAffixes.Add(JsonSCTrialAffixDomain.CreateRefObj(towerAffixes[i]));
            }
            for (int i = 0; i < floorAffixPool1.Count; ++i)
            {
                re.floorAffixPool1.Add(floorAffixPool1[i].Parse());
            }
            for (int i = 0; i < floorAffixPool2.Count; ++i)
            {
                re.floorAffixPool2.Add(floorAffixPool2[i].Parse());
            }
            for (int i = 0; i < floorFixAffixes.Count; ++i)
            {
                re.floorFixAffixes.Add(floorFixAffixes[i].Parse());
            }
            for (int i = 0; i < floorAffixsMon.Count; ++i)
            {
                re.floorAffixes_Mon.Add(floorAffixsMon[i].Parse());
            }
            return re;
        }
    }

}
