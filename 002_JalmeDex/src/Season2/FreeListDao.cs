/*
 * Manages the pool of unassigned cavaliers in Season2Data.Data.freeMembers: its capacity, adding
 * newly obtained cavaliers with a log entry and progress updates, removing them, and filtered
 * reads. DeptDao and GroupDao move cavaliers into and out of this same list.
 */
using System;
using System.Collections.Generic;


namespace Season2
{
    public class FreeListDao
    {
        /// <summary>
        /// Raised without arguments by SetFreeMemberBagSize.
        /// </summary>
        public static event Action onSetFreeMemberBagSizEvent;


        /// <summary>
        /// Returns the stored size raised to at least bagSet.initSize, without changing what is
        /// stored. With initSize 20, a stored 0 reads as 20 and a stored 30 reads as 30.
        /// </summary>
        public static int GetFreeMemberBagSize()
        {
            var size = (int)Season2Data.Data.freeMemberSize;
            if(size < (int)SingletonConfig<Season2Config>.instance.data.bagSet.initSize)
            {
                size = (int)SingletonConfig<Season2Config>.instance.data.bagSet.initSize;
            }
            return size;
        }


        /// <summary>
        /// Stores the size unchecked; a value below initSize is kept, but GetFreeMemberBagSize
        /// still reports initSize.
        /// </summary>
        public static void SetFreeMemberBagSize(int size)
        {
            Season2Data.Data.freeMemberSize = size;
            onSetFreeMemberBagSizEvent?.Invoke();
        }


        /// <summary>
        /// Gives the entity a fresh id, appends it without comparing against GetFreeMemberBagSize,
        /// and logs NewGhost with the entity's own createTime. The progress, task and reporting
        /// steps run inside try with an empty catch, so an exception there is swallowed while the
        /// member stays added and logged.
        /// </summary>
        public static void AddNewMember(CavalierEntity entity)
        {
            entity.id = Season2Data.Data.GenerateId();

            Season2Data.Data.freeMembers.Add(entity);

            var logDomain = new LogDomain { createTime = entity.createTime, logType = LogType.NewGhost };
            var infoBean = new NewGhostLogInfoBean();
            var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.NewGhost);

            infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
            infoBean.nameSet = entity.nameSet;
            infoBean.iconIndex = entity.iconIndex;
            logDomain.info = infoBean.GetInfoString();

            LogDao.AddLog(logDomain);

            try
            {
                JalmeDex.Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S2SaveGhost, 1);
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.rescueSpecter, 0, -1, 1);
                if (entity.special)
                {
                    // isNewType is taken before the scan below, which adds the names of special
                    // cavaliers found in group leaders, members, training slots and freeMembers,
                    // including this entity. The achievement therefore counts only names that were
                    // absent beforehand.
                    var isNewType = !Season2Data.Data.specialTypes.Contains(entity.name);
                    foreach (var group in Season2Data.Data.groups)
                    {
                        if (group.leader.special && !Season2Data.Data.specialTypes.Contains(group.leader.name))
                        {
                            Season2Data.Data.specialTypes.Add(group.leader.name);
                        }

                        foreach (var dept in group.depts)
                        {
                            foreach (var member in dept.members)
                            {
                                if (member.special && !Season2Data.Data.specialTypes.Contains(member.name))
                                {
                                    Season2Data.Data.specialTypes.Add(member.name);
                                }
                            }
                            var trainingMember = dept.trainingMember;
                            if (trainingMember != null && trainingMember.special && !Season2Data.Data.specialTypes.Contains(trainingMember.name))
                            {
                                Season2Data.Data.specialTypes.Add(trainingMember.name);
                            }
                        }
                    }
                    // Free entries are null-checked here, unlike the department loops above.
                    foreach (var member in Season2Data.Data.freeMembers)
                    {
                        if (member != null && member.special && !Season2Data.Data.specialTypes.Contains(member.name))
                        {
                            Season2Data.Data.specialTypes.Add(member.name);
                        }
                    }

                    if (isNewType)
                    {
                        JalmeDex.Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S2SpecialGhostTypeCount, 1);
                    }
                    // Sent for every special cavalier, whether or not its type is new.
                    JalmeDex.Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "获得传奇幽灵", entity.id.ToString(), DataNet.LogScene.None, DataNet.LogSourceType.None);
                }
            }
            catch { }
        }


        /// <summary>
        /// Removes a free cavalier for good and writes a DelGhost log with its name and icon.
        /// </summary>
        public static void DisbandMember(int index)
        {
            var member = Season2Data.Data.freeMembers[index];

            Season2Data.Data.freeMembers.RemoveAt(index);
            var logDomain = new LogDomain { createTime = Season2Util.GetNowTimeStr(), logType = LogType.DelGhost };
            var infoBean = new NewGhostLogInfoBean();
            var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.DelGhost);
            infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
            infoBean.nameSet = member.nameSet;
            infoBean.iconIndex = member.iconIndex;
            logDomain.info = infoBean.GetInfoString();

            LogDao.AddLog(logDomain);
        }


        /// <summary>
        /// With a null filter the live freeMembers list itself is returned, so caller edits change
        /// the data; with a filter a new list of matches is built.
        /// </summary>
        public static List<CavalierEntity> GetFreeMembers(Func<CavalierEntity, bool> func = null)
        {
            if(func == null)
            {
                return Season2Data.Data.freeMembers;
            }

            List<CavalierEntity> list = new List<CavalierEntity>();
            foreach(var member in Season2Data.Data.freeMembers)
            {
                if (func(member))
                {
                    list.Add(member);
                }
            }
            return list;
        }


        /// <summary>
        /// All returns the live list; any other type yields a new list of cavaliers whose value for
        /// that property is above 0.
        /// </summary>
        public static List<CavalierEntity> GetFreeMembers(CavalierPropertyType type)
        {
            if(type == CavalierPropertyType.All)
            {
                return Season2Data.Data.freeMembers;
            }

            List<CavalierEntity> list = new List<CavalierEntity>();
            foreach (var member in Season2Data.Data.freeMembers)
            {
                if (member.property.GetValue(type) > 0)
                {
                    list.Add(member);
                }
            }
            return list;
        }
    }
}
