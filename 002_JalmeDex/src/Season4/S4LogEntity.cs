/*
 * Serializable log records for a season: members with ids, timed log entries, and several int
 * lists of point indexes. ClearCache resets the flag and those lists for a new map.
 */
using System;
using System.Collections.Generic;

namespace Season4
{
    [Serializable]
    public class S4MemberLogEntity
    {
        public int id;
        public string userName;
    }

    [Serializable]
    public class S4LogEntity
    {
        public bool notEnoughTime = false;

        /// <summary>
        /// Clears notEnoughTime and every int list. The logs and merbers lists are left as they
        /// are, so entries and member names survive this reset. S4SelfDataEntity.ClearForNewMapData
        /// calls it.
        /// </summary>
        public void ClearCache()
        {
            notEnoughTime = false;
            battleList.Clear();
            buffAttackables.Clear();
            fortAttackables.Clear();
            battleProgressList.Clear();
            proxyFinishList.Clear();
            lookPoints.Clear();
            markPoints.Clear();
            ocqList.Clear();
        }

        public List<S4LogDomain> logs = new List<S4LogDomain>();

        /// <summary>
        /// Linear search over merbers. It returns the first member with a matching id, or null when
        /// none matches, so callers must check the result before using it.
        /// </summary>
        public S4MemberLogEntity GetMember(int id)
        {
            foreach (var member in merbers)
            {
                if (member.id == id)
                {
                    return member;
                }
            }
            return null;
        }

        public List<int> battleList = new List<int>();
        public List<int> ocqList = new List<int>();
        public List<int> buffAttackables = new List<int>();
        public List<int> fortAttackables = new List<int>();
        public List<int> battleProgressList = new List<int>();
        public List<int> proxyFinishList = new List<int>();
        public List<int> lookPoints = new List<int>();
        public List<int> markPoints = new List<int>();
        public List<S4MemberLogEntity> merbers = new List<S4MemberLogEntity>();
    }



    [Serializable]
    public class S4LogDomain
    {
        public S4LogType logType;
        public string createTime;
        public string info;

    }



    [Serializable]
    public class S4SelfBuffEntity
    {
        public int index;
        public string expiredTime;
    }
}
