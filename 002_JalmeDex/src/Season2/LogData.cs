/*
 * Log entry payloads. Each concrete bean stores a few indexes or names, encodes itself into a
 * string for LogDomain.info, and rebuilds its title, description and icon from config when shown.
 * GetInfoString writes JSON with double quotes turned into tildes, and ParseInfoString turns them
 * back before overwriting fields, so the two work as a pair. LogInfoBeanUtil maps each LogType to
 * its bean class, so a stored entry can be turned back into an empty bean of the right type that
 * is then filled by ParseInfoString. Ghost beans carry a CavalierNameDomain and department beans a
 * department name, both resolved through Season2Config at display time.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Season2
{
    /// <summary>
    /// Base for one log entry type. It supplies the type, a localized title, a description with
    /// names highlighted in a given color, and an icon.
    /// </summary>
    public abstract class ALogInfoBean
    {
        public abstract LogType logType { get; }
        public abstract string GetUITile();
        public abstract string GetUIDescription(Color tipColor);
        public abstract Sprite GetUIIcon();

        /// <summary>
        /// JsonUtility writes only serializable fields, so logType and other properties are left
        /// out. A bean with desIndex 2 becomes {~desIndex~:2}.
        /// </summary>
        public virtual string GetInfoString()
        {
            return JsonUtility.ToJson(this).Replace("\"", "~");
        }

        public const string GHOST_NAME_DELIMITER = "`";

        /// <summary>
        /// FromJsonOverwrite fills this existing instance, so any field missing from the string
        /// keeps its current value.
        /// </summary>
        public virtual void ParseInfoString(string str)
        {
            str = str.Replace("~", "\"");
            JsonUtility.FromJsonOverwrite(str, this);
        }

        public override string ToString()
        {
            return GetInfoString();
        }

        /// <summary>
        /// The title key is "s2_logTitle_" followed by the given name, so "newGhost" gives
        /// s2_logTitle_newGhost.
        /// </summary>
        protected static string GetLogTitleLocal(string logType)
        {
            return CommonCode.Ex.local("s2_logTitle_" + logType);
        }
    }

    [Serializable]
    public class NewGhostLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.NewGhost;

        public int desIndex;

        public CavalierNameDomain nameSet;

        public int iconIndex;

        /// <summary>
        /// The template is picked by desIndex from the set for this log type, and ${ghost} is
        /// replaced with the colored name. A non-special name is shown as the quoted prefix
        /// followed by the suffix, so prefix A and suffix B give "A"B. A special name shows its
        /// full localized name.
        /// </summary>
        public override string GetUIDescription(Color tipColor)
        {
            var orgStr = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);

            string aliasName;
            if (nameSet.special)
            {
                aliasName = nameSet.GetLocalName();
            }
            else
            {
                var p = nameSet.GetPrefixAlias();
                var b = nameSet.GetSuffixAlias();
                aliasName = "\"" + p + "\"" + b;
            }

            var result = orgStr.Replace("${ghost}",
                "<color=#" + ColorUtility.ToHtmlStringRGBA(tipColor) + ">" + aliasName + "</color>");

            return result;
        }

        public override Sprite GetUIIcon()
        {
            // The icon depends on both iconIndex and the stored mainP, so both must be saved with
            // the entry.
            return SingletonConfig<Season2Config>.instance.GetGhostIcon(iconIndex, nameSet.mainP);
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("newGhost");
        }
    }
    
    /// <summary>
    /// Unlike the other department beans, this one takes its template from GetActiveDeptInfoSet
    /// keyed by deptName, not from the set for its log type.
    /// </summary>
    public class ActiveDeptLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.ActiveDept;

        public string deptName;

        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            string oriDes;
            oriDes = LangSingletonConfig<Season2LogLangConfig>.instance.GetActiveDeptInfoSet(deptName).GetDescription(desIndex);

            // The text shows the alias from the department design, not the stored deptName itself.
            var depName = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName).GetAlias();

            var result = oriDes.Replace("${dept}",
                "<color=#" + ColorUtility.ToHtmlStringRGBA(tipColor) + ">" + depName + "</color>");

            return result;
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName).icon;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("activeDept");
        }
    }
    
    /// <summary>
    /// Logged when a department is added. deptName is resolved through Season2Config both for the
    /// alias inserted at ${dept} and for the icon.
    /// </summary>
    public class NewDeptLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.NewDept;

        public string deptName;

        public int desIndex;

        /// <summary>
        /// The template comes from the set for NewDept, indexed by desIndex.
        /// </summary>
        public override string GetUIDescription(Color tipColor)
        {
            string oriDes;
            oriDes = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);

            var depName = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName).GetAlias();

            var result = oriDes.Replace("${dept}",
                "<color=#" + ColorUtility.ToHtmlStringRGBA(tipColor) + ">" + depName + "</color>");

            return result;
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName).icon;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("newDept");
        }
    }

    /// <summary>
    /// Mirrors NewGhostLogInfoBean for a removed ghost: the same name formatting and ${ghost}
    /// replacement, with icon lookup by iconIndex and mainP.
    /// </summary>
    [Serializable]
    public class DelGhostLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.DelGhost;

        public int desIndex;

        public CavalierNameDomain nameSet;

        public int iconIndex;

        public override string GetUIDescription(Color tipColor)
        {
            var orgStr = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);

            string aliasName;
            if (nameSet.special)
            {
                aliasName = nameSet.GetLocalName();
            }
            else
            {
                var p = nameSet.GetPrefixAlias();
                var b = nameSet.GetSuffixAlias();
                aliasName = "\"" + p + "\"" + b;
            }

            var result = orgStr.Replace("${ghost}",
                "<color=#" + ColorUtility.ToHtmlStringRGBA(tipColor) + ">" + aliasName + "</color>");

            return result;
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.GetGhostIcon(iconIndex, nameSet.mainP);
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("delGhost");
        }
    }

    /// <summary>
    /// Mirrors NewDeptLogInfoBean for a removed department. deptName must still match a department
    /// design so the alias and icon can be found.
    /// </summary>
    public class DelDeptLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.DelDept;

        public string deptName;

        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            string oriDes;
            oriDes = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);

            var depName = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName).GetAlias();

            var result = oriDes.Replace("${dept}",
                "<color=#" + ColorUtility.ToHtmlStringRGBA(tipColor) + ">" + depName + "</color>");

            return result;
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName).icon;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("delDept");
        }
    }

    /// <summary>
    /// Text-only entry. The configured description is returned as is, with no placeholder
    /// replacement.
    /// </summary>
    [Serializable]
    public class FullGhostLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.FullGhost;
        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            return LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.logIconSet.fullGhost;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("fullGhost");
        }
    }

    /// <summary>
    /// Created by Season2Dao.AddDispute when dispute first reaches the high threshold, with a
    /// random desIndex.
    /// </summary>
    [Serializable]
    public class HighDisputeLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.HighDispute;
        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            return LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.logIconSet.highDispute;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("highDispute");
        }
    }

    /// <summary>
    /// Created by Season2Dao.AddMoney when money first reaches the high threshold.
    /// </summary>
    [Serializable]
    public class HighMoneyLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.HighMoney;
        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            return LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.logIconSet.highMoney;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("highMoney");
        }
    }

    /// <summary>
    /// Created by Season2Dao.AddDispute when dispute falls to the low threshold after a high log.
    /// </summary>
    [Serializable]
    public class LowDisputeLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.LowDispute;
        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            return LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.logIconSet.lowDispute;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("lowDispute");
        }
    }

    /// <summary>
    /// Created by Season2Dao.AddMoney when money falls to the low threshold after a high log.
    /// </summary>
    [Serializable]
    public class LowMoneyLogInfoBean : ALogInfoBean
    {
        public override LogType logType => LogType.LowMoney;
        public int desIndex;

        public override string GetUIDescription(Color tipColor)
        {
            return LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(logType).GetDescription(desIndex);
        }

        public override Sprite GetUIIcon()
        {
            return SingletonConfig<Season2Config>.instance.logIconSet.lowMoney;
        }

        public override string GetUITile()
        {
            return GetLogTitleLocal("lowMoney");
        }
    }

    public class LogInfoBeanUtil
    {
        /// <summary>
        /// Built lazily on the first read of typeMap.
        /// </summary>
        private static Dictionary<LogType, Type> _typeMap;

        private static Dictionary<LogType, Type> typeMap
        {
            get
            {
                if (_typeMap == null)
                {
                    Init();
                }

                return _typeMap;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each LogType can be registered only once.
        /// Ten types are registered.
        /// </summary>
        private static void Init()
        {
            _typeMap = new Dictionary<LogType, Type>();
            _typeMap.Add(LogType.NewGhost, typeof(NewGhostLogInfoBean));
            _typeMap.Add(LogType.DelGhost, typeof(DelGhostLogInfoBean));
            _typeMap.Add(LogType.NewDept, typeof(NewDeptLogInfoBean));
            _typeMap.Add(LogType.DelDept, typeof(DelDeptLogInfoBean));
            _typeMap.Add(LogType.FullGhost, typeof(FullGhostLogInfoBean));
            _typeMap.Add(LogType.HighDispute, typeof(HighDisputeLogInfoBean));
            _typeMap.Add(LogType.LowDispute, typeof(LowDisputeLogInfoBean));
            _typeMap.Add(LogType.HighMoney, typeof(HighMoneyLogInfoBean));
            _typeMap.Add(LogType.LowMoney, typeof(LowMoneyLogInfoBean));
            _typeMap.Add(LogType.ActiveDept, typeof(ActiveDeptLogInfoBean));
        }

        /// <summary>
        /// Returns null for a LogType with no entry. Activator.CreateInstance needs a public
        /// parameterless constructor, which every bean here has implicitly.
        /// </summary>
        public static ALogInfoBean CreateLogInfoBeanByType(LogType logType)
        {
            ALogInfoBean result = null;
            Type type = null;
            if (typeMap.TryGetValue(logType, out type))
            {
                result = (ALogInfoBean)Activator.CreateInstance(type);
            }

            return result;
        }
    }
}
