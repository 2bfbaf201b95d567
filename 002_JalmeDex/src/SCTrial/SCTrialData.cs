/*
 * Defines the trial's runtime battle data: revive cost, shield values, monster spawn distance,
 * inner special-monster setup, monster and boss lists, and per-floor settings. GetFloorSet picks
 * the floor block that applies to a given floor. SCEAffixDomain reads a description from a loaded
 * affix object. JsonSCTrialSpecialMonDomain copies selected values from JSON into an existing
 * SCTrialSpecialMonDomain.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using SCompet;
namespace SCTrial
{
    [Serializable]
    public class SCTrialData
    {
        public DInt cost = 100;  //复活需要消耗的钻石
        public List<SCTrialCost> costList;
        public string weather;
        public RefGameObject map;
        public DInt shield;
        public DInt shieldReduceSpeed;
        public DInt shieldAddPerMon;
        public DInt shieldAddPerElite;
        public float monDistance = 10;      //外圈怪物的产生距离
        public SCTrialSpecialMonDomain specialMonSet = new SCTrialSpecialMonDomain();    //内圈特殊怪物
        public List<SCTrialMonSetDomain> meleeMons = new List<SCTrialMonSetDomain>();
        public List<SCTrialMonSetDomain> longMons = new List<SCTrialMonSetDomain>();
        public List<SCTrialMonSetDomain> bossList = new List<SCTrialMonSetDomain>();
        public List<SCTrialFloorSetDomain> floors = new List<SCTrialFloorSetDomain>();

        /// <summary>
        /// Returns the last floor block whose startFloor is at or below the floor, so blocks must
        /// be sorted ascending. With starts 1 and 30, floor 45 gives the second block, and floor 0
        /// falls back to floors[0]. The list must not be empty.
        /// </summary>
        public SCTrialFloorSetDomain GetFloorSet(int floor)
        {
            for (int i = floors.Count - 1; i >= 0; --i)
            {
                if (floor >= floors[i].startFloor)
                {
                    return floors[i];
                }
            }
            return floors[0];
        }
    }
    [Serializable]
    public class SCEAffixDomain
    {
        public RefGameObject affix;
        public SCAffixBuffType buffType;
        public int maxMultiply = 1000;
        public string tag;              //词缀标签，包含该标签的词缀不能同时出现
        /// <summary>
        /// Checks the loaded object for ASCAffix, then Game_RoleBuff, then Game_RoleSkill, and
        /// returns the first description found. The last lookup assumes the skill component is
        /// present.
        /// </summary>
        public string GetDes()
        {
            var obj = affix.loaded;
            var a = obj.GetComponent<ASCAffix>();
            if (a != null)
            {
                return a.rDesc;
            }
            var b = obj.GetComponent<JalmeDex.Game_RoleBuff>();
            if (b != null)
            {
                return b.rDesc;
            }
            return obj.GetComponent<JalmeDex.Game_RoleSkill>().rDesc;
        }
    }
    [Serializable]
    public class SCTrialSpecialMonDomain          //内圈特殊怪
    {
        public DInt count = 10;                  //内圈怪物个数上限
        public float monDistance = 10;      //外圈怪物的产生距离
        public DInt shieldAddPerMon = 1;    //屏障增加速度
        public List<RefGameObject> buffs = new List<RefGameObject>();   //内圈怪物的词条，这些词条可以改变怪物的数值
    }
    [Serializable]
    public class JsonSCTrialSpecialMonDomain          //内圈怪物
    {
        public int count = 10;                  //内圈怪物个数上限
        public float monDistance = 15;      //外圈怪物的产生距离
        public int shieldAddPerMon = 1;    //屏障增加速度
        public List<string> buffs = new List<string>();   //内圈怪物的词条，这些词条可以改变怪物的数值
        /// <summary>
        /// Writes only shieldAddPerMon and monDistance into the given object; count and buffs keep
        /// whatever values it already has.
        /// </summary>
        public void Parse(SCTrialSpecialMonDomain re)
        {
            re.shieldAddPerMon = shieldAddPerMon;
            re.monDistance = this.monDistance;
        }
        /// <summary>
        /// Probes pfb/buff for a Game_RoleBuff, then pfb/skill for a Game_RoleSkill, and wraps the
        /// first path that loads. When neither loads, it logs an error and returns null.
        /// </summary>
        static private RefGameObject CreateRefObj(string affixName)
        {
            string path = $"pfb/buff/{affixName}";
            var buff = ResLoader.Load<JalmeDex.Game_RoleBuff>(path);
            if (buff == null)
            {
                path = $"pfb/skill/{affixName}";
                var passive = ResLoader.Load<JalmeDex.Game_RoleSkill>(path);
                if (passive == null)
                {
                    path = null;
                }
            }
            if (path != null)
            {
                var reP = new RefGameObject();
                reP.rwAssetPath = path;
                return reP;
            }
            UnityEngine.Debug.LogError("找不到诅咒怪buff:" + affixName);
            return null;
        }
    }

    [Serializable]
    public class SCTrialMonSetDomain
    {
        public RefGameObject mon;
        public int fromFloor;
        public int toFloor;
    }
}
