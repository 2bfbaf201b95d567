/*
 * Creates a log bean object for a given log type. A lazily built dictionary maps each registered
 * type to a bean class. Most types map to the parameter-carrying common bean, those registered
 * with false map to the plain common bean, and the two proxy types map to ProxyLogInfoBean. The
 * factory creates that class by reflection and stamps the type on it.
 */
using System;
using System.Collections.Generic;

namespace Season4
{
    public class S4LogInfoBeanUtil
    {
        private static Dictionary<S4LogType, Type> _typeMap;

        private static Dictionary<S4LogType, Type> typeMap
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
        /// Dictionary.Add throws on a duplicate key, so each log type may be registered only once
        /// here.
        /// </summary>
        private static void Init()
        {
            _typeMap = new Dictionary<S4LogType, Type>();
            Add(S4LogType.CreateClub);
            Add(S4LogType.BeginMap);
            Add(S4LogType.FinishArea0, false);
            Add(S4LogType.FinishArea1, false);
            Add(S4LogType.FinishArea2, false);
            Add(S4LogType.FindCastle);
            Add(S4LogType.TimeNotEnough, false);
            Add(S4LogType.ShopNew, false);
            Add(S4LogType.Battle);
            Add(S4LogType.Ocp);
            Add(S4LogType.FindDeTower, false);
            Add(S4LogType.BuffAttackable);
            Add(S4LogType.FortAttackable, false);
            Add(S4LogType.Progress70);
            Add(S4LogType.GetTowerBuff);
            _typeMap.Add(S4LogType.ReceiveProxy, typeof(ProxyLogInfoBean));
            _typeMap.Add(S4LogType.FinishProxy, typeof(ProxyLogInfoBean));
            Add(S4LogType.LookPoint);
            Add(S4LogType.Mark);
            Add(S4LogType.LeaveClub);
            Add(S4LogType.JoinClub);
        }

        /// <summary>
        /// hasParam defaults to true, so a bare Add(type) selects S4ComParamLogInfoBean.
        /// </summary>
        private static void Add(S4LogType logType, bool hasParam = true)
        {
            if (hasParam)
            {
                _typeMap.Add(logType, typeof(S4ComParamLogInfoBean));
            }
            else
            {
                _typeMap.Add(logType, typeof(S4ComLogInfoBean));
            }
        }

        /// <summary>
        /// Returns null for a type with no entry. The mapped class needs a public parameterless
        /// constructor for Activator.CreateInstance.
        /// </summary>
        public static AS4LogInfoBean CreateLogInfoBeanByType(S4LogType logType)
        {
            var result = (AS4LogInfoBean)null;
            Type type = null;
            if (typeMap.TryGetValue(logType, out type))
            {
                result = (AS4LogInfoBean)Activator.CreateInstance(type);
                result.SetLogType(logType);
            }
            return result;
        }
    }
}
