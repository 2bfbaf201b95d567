/*
 * Defines the serializable save records for season two. A cavalier holds its name data and six
 * property values. A department holds members and at most one training member, and a group is a
 * leader plus departments. The file also holds log records and the root Season2Entity, which
 * splits money, dispute and groups across pages. Season2Entity forwards money, dispute,
 * lastCalMoneyTime and groups to the page at nowPageIndex, and creates a first page on demand so
 * an empty page list is never indexed. CavalierEntity reads lv, name and special through its
 * CavalierNameDomain, and takes its property caps from Season2Config. S2OldEntity keeps money,
 * dispute and groups at the root rather than in pages.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// One cavalier record. lv, name and special all read through nameSet, so replacing nameSet
    /// changes all three together.
    /// </summary>
    [Serializable]
    public class CavalierEntity
    {
        public int id;

        public CavalierNameDomain nameSet = new CavalierNameDomain();

        public CavalierPropertyEntity property = new CavalierPropertyEntity();
        
        /// <summary>
        /// 探查信息状态是否已揭露
        /// </summary>
        public bool spy;
        /// <summary>
        /// Set to true by Season2Dao.FindASpy when a spy finding points at this cavalier. It is
        /// separate from spy above.
        /// </summary>
        public bool leak;

        public int iconIndex;

        public bool special => nameSet.special;

        public string createTime;

        /// <summary>
        /// The setter writes straight into nameSet, so the serialized value lives only in
        /// nameSet.lv.
        /// </summary>
        public int lv
        {
            get => nameSet.lv;
            set => nameSet.lv = value;
        }

        /// <summary>
        /// This is the same test as special, since both check lv == 6.
        /// </summary>
        public bool IsLegend => lv == 6;

        public string name => nameSet.name;

        public string GetLocalName(string delimiter = "")
        {
            return nameSet.GetLocalName(delimiter);
        }

        public string GetLocalDescription(Color nameColor)
        {
            return nameSet.GetLocalDescription(nameColor);
        }

        public string GetLocalDescription()
        {
            return nameSet.GetLocalDescription();
        }

        /// <summary>
        /// A special cavalier takes the cap from its special design, looked up by name. Any other
        /// cavalier uses the upper bound y of the propertyPointRange in the lvSets entry for its
        /// lv.
        /// </summary>
        public int GetMaxPropertyValue()
        {
            int maxPValue;
            if (special)
            {
                maxPValue = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(name).maxPointValue;
            }
            else
            {
                var nl = lv;
                // An lv below 1, such as 0 on a fresh entity, is treated as 1 so the index is 0
                // rather than -1. For example, lv 3 reads lvSets[2].
                if (nl < 1)
                {
                    nl = 1;
                }

                maxPValue = SingletonConfig<Season2Config>.instance.data.cavalierSet.lvSets[nl - 1].propertyPointRange.y;
            }

            return maxPValue;
        }
        
        /// <summary>
        /// Adds all six property values. IsMaxProperty compares this total with
        /// GetMaxPropertyValue.
        /// </summary>
        public int GetNowTotalPropertyValue()
        {
            return property.lead + property.agility + property.strength +
                   property.study + property.craft + property.iq;
        }

        public bool IsMaxProperty()
        {
            var trueP = GetNowTotalPropertyValue();
            var maxP = GetMaxPropertyValue();
            // Uses >=, so a total that reaches or passes the cap counts as maxed; a total of 30
            // against a cap of 30 returns true.
            return trueP >= maxP;
        }

        /// <summary>
        /// Each type is counted once because the set has no duplicates. An empty set gives 0, and a
        /// type outside the six handled by GetValue adds 0.
        /// </summary>
        public int GetSumOfProperty(HashSet<CavalierPropertyType> typeSet)
        {
            var sum = 0;
            foreach (var t in typeSet)
            {
                sum += property.GetValue(t);
            }

            return sum;
        }
    }
    
    /// <summary>
    /// Name data for a cavalier. At lv 6 it stands for a fixed special name kept in name. Otherwise
    /// it is a prefix and suffix chosen by index from the ghost name config, plus description
    /// indexes chosen under mainP.
    /// </summary>
    [Serializable]
    public class CavalierNameDomain
    {
        /// <summary>
        /// 1 ~ 6
        /// </summary>
        public int lv;

        public string name;
        
        /// <summary>
        /// 鬼魂名字的前半部分库索引
        /// </summary>
        public int namePre;

        /// <summary>
        /// 鬼魂名字的后半部分库索引
        /// </summary>
        public int nameSuffix;

        /// <summary>
        /// 最高点属性的类型
        /// </summary>
        public CavalierPropertyType mainP;
        /// <summary>
        /// 属性描述索引
        /// </summary>
        public int des1;
        /// <summary>
        /// des1 to des4 are passed together, in this order, to the description setting for mainP.
        /// </summary>
        public int des2;
        public int des3;
        public int des4;

        /// <summary>
        /// When this is true, the name and description methods of this class use only name as a
        /// lookup key and ignore namePre, nameSuffix, mainP and the des fields.
        /// </summary>
        public bool special => lv == 6;

        /// <summary>
        /// For a non-special name, the prefix is looked up by mainP and namePre and the suffix by
        /// nameSuffix, then the two are joined by delimiter. With the delimiter "`" the result is
        /// prefix`suffix. A special name ignores the delimiter.
        /// </summary>
        public string GetLocalName(string delimiter = "")
        {
            if (special)
            {
                return CommonCode.Ex.local(CavalierUtil.GetCavalierNameLangeuageKey(name));
            }

            var qian = LangSingletonConfig<Season2GhostNameConfig>.instance.nameSetting.GetPrefix(mainP, namePre);
            var hou = LangSingletonConfig<Season2GhostNameConfig>.instance.nameSetting.GetSuffix(nameSuffix);

            return qian + delimiter + hou;
        }

        /// <summary>
        /// Returns null for a special name. The log beans check special before calling this.
        /// </summary>
        public string GetPrefixAlias()
        {
            if (special)
            {
                return null;
            }
            
            var qian = LangSingletonConfig<Season2GhostNameConfig>.instance.nameSetting.GetPrefix(mainP, namePre);
            return qian;
        }

        /// <summary>
        /// For a special name the suffix alias is the whole localized name, so the ${name}
        /// replacement in descriptions shows the full name.
        /// </summary>
        public string GetSuffixAlias()
        {
            if (special)
            {
                return CommonCode.Ex.local(CavalierUtil.GetCavalierNameLangeuageKey(name));
            }
            var hou = LangSingletonConfig<Season2GhostNameConfig>.instance.nameSetting.GetSuffix(nameSuffix); 
            return hou;
        }

        /// <summary>
        /// Returns the description with the ${name} placeholder still in place. Both public
        /// overloads replace it.
        /// </summary>
        private string GetOrgLocalDescription()
        {
            if (special)
            {
                return CommonCode.Ex.local(CavalierUtil.GetCavalierDesLangeuageKey(name));
            }

            var des = LangSingletonConfig<Season2GhostNameConfig>.instance.desSetting.GetDesSettingByProperty(mainP).GetString(des1, des2, des3, des4);

            return des;
        }

        /// <summary>
        /// Wraps the suffix alias in a rich-text color tag built with ToHtmlStringRGBA; pure red
        /// gives &lt;color=#FF0000FF&gt;.
        /// </summary>
        public string GetLocalDescription(Color nameColor)
        {
            var des = GetOrgLocalDescription()
                    .Replace("${name}", "<color=#" + ColorUtility.ToHtmlStringRGBA(nameColor) + ">" + GetSuffixAlias() + "</color>")
                ;

            return des;
        }

        /// <summary>
        /// Same replacement as the overload above, but the name is inserted without a color tag.
        /// </summary>
        public string GetLocalDescription()
        {
            var des = GetOrgLocalDescription()
                    .Replace("${name}", GetSuffixAlias())
                ;

            return des;
        }
    }

    /// <summary>
    /// Six stats stored as DInt, which SetValue and GetValue reach by CavalierPropertyType.
    /// </summary>
    [Serializable]
    public class CavalierPropertyEntity
    {
        public DInt lead;

        public DInt craft;

        public DInt study;

        public DInt strength;

        public DInt agility;

        public DInt iq;

        /// <summary>
        /// A type outside the six cases leaves every field unchanged.
        /// </summary>
        public void SetValue(CavalierPropertyType p, int value)
        {
            switch (p)
            {
                case CavalierPropertyType.Lead:
                    lead = (DInt)value;
                    break;
                case CavalierPropertyType.Agility:
                    agility = (DInt)value;
                    break;
                case CavalierPropertyType.Craft:
                    craft = (DInt)value;
                    break;
                case CavalierPropertyType.Strength:
                    strength = (DInt)value;
                    break;
                case CavalierPropertyType.Study:
                    study = (DInt)value;
                    break;
                case CavalierPropertyType.Iq:
                    iq = (DInt)value;
                    break;
            }
        }
        
        /// <summary>
        /// A type outside the six cases returns 0.
        /// </summary>
        public int GetValue(CavalierPropertyType p)
        {
            switch (p)
            {
                case CavalierPropertyType.Lead:
                    return (int)lead;
                case CavalierPropertyType.Agility:
                    return (int)agility;
                case CavalierPropertyType.Craft:
                    return (int)craft;
                case CavalierPropertyType.Strength:
                    return (int)strength;
                case CavalierPropertyType.Study:
                    return (int)study;
                case CavalierPropertyType.Iq:
                    return (int)iq;
                default:
                    return 0;
            }
        }
    }

    [Serializable]
    public class DeptEntity
    {
        public int id;
        
        public string deptName;

        public string pId;

        public CavalierPropertyType trainP;

        public int trainPValue;

        public bool active;

        /// <summary>
        /// Backed by _trainList, which this property keeps to at most one entry. The getter returns
        /// the first entry or null. Setting null clears the list and lastCalTime, and any other
        /// value replaces index 0 or is added.
        /// </summary>
        public CavalierEntity trainingMember
        {
            get
            {
                if (_trainList.Count > 0)
                {
                    return _trainList[0];
                }
                
                return null;
            }
            set
            {
                if (value == null)
                {
                    _trainList.Clear();
                    // Clearing lastCalTime here means the next trainee does not inherit the old
                    // timestamp.
                    lastCalTime = null;
                    return;
                }
                
                if (_trainList.Count > 0)
                {
                    _trainList[0] = value;
                    return;
                }
                
                _trainList.Add(value);
            }
        }

        public List<CavalierEntity> members = new List<CavalierEntity>();

        /// <summary>
        /// Private, but saved through SerializeField. Only trainingMember reads or writes it here.
        /// </summary>
        [SerializeField] private List<CavalierEntity> _trainList = new List<CavalierEntity>();

        public EquipType equipType = EquipType.Empty;

        /// <summary>
        /// A string timestamp that Season2Dao.SwitchPage shifts forward for departments whose
        /// design is an ATimeDeptDesign.
        /// </summary>
        public string lastCalTime;
    }

    /// <summary>
    /// Season2Dao.GetGroupMemberCount counts the leader as one member on top of the department
    /// members.
    /// </summary>
    [Serializable]
    public class GroupEntity
    {
        public CavalierEntity leader = new CavalierEntity();

        public List<DeptEntity> depts = new List<DeptEntity>();
    }

    /// <summary>
    /// Season2Dao.AddMoney and AddDispute use these flags as latches, so a high log and a low log
    /// alternate and never repeat back to back.
    /// </summary>
    [Serializable]
    public class LogEntity
    {
        public bool highDispute;
        public bool highMoney;
        public List<LogDomain> logs = new List<LogDomain>();
    }

    [Serializable]
    public class LogDomain
    {
        public LogType logType;
        public string createTime;
        public string info;
    }

    /// <summary>
    /// The root layout without pages. Season2Dao.DeserializeData reads it from data that lacks the
    /// new prefix and moves its groups, money, dispute and lastCalMoneyTime into a single page.
    /// </summary>
    [Serializable]
    public class S2OldEntity
    {
        /// <summary>
        /// 用于生成部门与人员时使用
        /// </summary>
        [Tooltip("用于生成部门与人员时使用")]
        public int nextId;

        public DInt money;
        public DInt dispute;

        /// <summary>
        /// 领取补偿 之后是true
        /// </summary>
        public bool compensate;
        public string lastCalMoneyTime;
        public string lastCalDisputeTime;
        public DInt freeMemberSize;

        /// <summary>
        /// Increments before returning, so the first call returns 1 when nextId starts at 0.
        /// </summary>
        public int GenerateId()
        {
            nextId++;
            return nextId;
        }

        public List<GroupEntity> groups = new List<GroupEntity>();

        public List<CavalierEntity> freeMembers = new List<CavalierEntity>();

        public LogEntity log = new LogEntity();

        public List<string> specialTypes = new List<string>();
    }

    /// <summary>
    /// State for one page. offTime is stamped when the player switches away from this page.
    /// </summary>
    [Serializable]
    public class S2PageEntity
    {
        public DInt money;
        public DInt dispute;

        public string lastCalMoneyTime;
        public string offTime;

        public List<GroupEntity> groups = new List<GroupEntity>();
    }

    [Serializable]
    public class S2StateData
    {
        public float moneyAddSpeed;
        public float moneyMinusSpeed;
        public float disputeAddSpeed;
        public float disputeMinusSpeed;
    }
    
    [Serializable]
    public class Season2Entity
    {
        /// <summary>
        /// 用于生成部门与人员时使用
        /// </summary>
        [Tooltip("用于生成部门与人员时使用")] public int nextId;

        /// <summary>
        /// money, dispute and lastCalMoneyTime all go through nowPage. They therefore follow
        /// nowPageIndex, and reading them with no pages creates one.
        /// </summary>
        public DInt money
        {
            get => nowPage.money;
            set => nowPage.money = value;
        }

        public DInt dispute
        {
            get => nowPage.dispute;
            set => nowPage.dispute = value;
        }

        public string lastCalMoneyTime
        {
            get => nowPage.lastCalMoneyTime;
            set => nowPage.lastCalMoneyTime = value;
        }
        
        public int nowPageIndex;

        public List<S2PageEntity> pages = new List<S2PageEntity>();

        public S2StateData stateData = new S2StateData();

        /// <summary>
        /// A getter with a side effect: an empty list gets one page before pages is indexed by
        /// nowPageIndex.
        /// </summary>
        public S2PageEntity nowPage
        {
            get
            {
                if (pages.Count == 0)
                {
                    AddOnePage();
                }

                return pages[nowPageIndex];
            }
        }

        public List<GroupEntity> groups => nowPage.groups;

        /// <summary>
        /// Increments before returning, so ids start at 1 from a zero nextId and never repeat while
        /// nextId is saved.
        /// </summary>
        public int GenerateId()
        {
            nextId++;
            return nextId;
        }

        public DInt freeMemberSize;

        /// <summary>
        /// Creates a page when the list is empty, so this never returns 0.
        /// </summary>
        public int GetNowPageCount()
        {
            if (pages.Count == 0)
            {
                AddOnePage();
            }

            return pages.Count;
        }

        /// <summary>
        /// A new page starts with moneySet.initMoney, while dispute, times and groups take their
        /// defaults. nowPageIndex is left unchanged.
        /// </summary>
        public void AddOnePage()
        {
            var newPage = new S2PageEntity();
            newPage.money = (DInt)SingletonConfig<Season2Config>.instance.data.moneySet.initMoney;
            pages.Add(newPage);
        }

        /// <summary>
        /// freeMembers, log and specialTypes live on the root, so unlike groups they are shared by
        /// all pages.
        /// </summary>
        public List<CavalierEntity> freeMembers = new List<CavalierEntity>();

        public LogEntity log = new LogEntity();

        public List<string> specialTypes = new List<string>();
    }
}
