/*
 * Static operations that change the departments in Season2Data.Data.groups. Cavaliers move between
 * a department's members list, its single trainingMember slot and the shared freeMembers list, and
 * the department's pId, equipType and training settings can be set. Every method finds its
 * department by group index and department index and works on the shared data directly, without
 * bounds checks. Appends to a members list go through SureAddNewMember, which handles the timer
 * reset, the full-roster log and the activation log; swaps write list slots directly. Each list
 * change is made before the static Action fields fire, so listeners see the new state.
 */
using System;


namespace Season2
{
    public class DeptDao
    {
        /// <summary>
        /// Raised by AddMemberFromFreeList with the target group and department indexes, after the
        /// onMemberChangeEvent that SureAddNewMember fires.
        /// </summary>
        public static Action<int, int> onDragMemberFromFreeListEvent;


        /// <summary>
        /// Only writes a FullGhost log entry when the total from Season2Dao.GetAllMemberCount
        /// reaches maxPersonCount; it does not undo or block the change that preceded it. The
        /// description index comes from Unity's integer Random.Range, whose upper bound is
        /// exclusive, so with three descriptions it is 0, 1 or 2.
        /// </summary>
        private static void CheckFullGhostLog()
        {
            if(Season2Dao.GetAllMemberCount() >= SingletonConfig<Season2Config>.instance.data.maxPersonCount)
            {
                var logDomain = new LogDomain { logType = LogType.FullGhost , createTime = Season2Util.GetNowTimeStr() };
                var infoBean = new FullGhostLogInfoBean();

                var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.FullGhost);
                infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
                logDomain.info = infoBean.GetInfoString();

                LogDao.AddLog(logDomain);
            }
        }


        /// <summary>
        /// Appends the cavalier and decides whether this addition activates the department.
        /// isDeactive is cleared, and lastCalTime reset, when the department was empty or its
        /// design's CalExpLv was 0 or less before the add. If the flag was cleared and CalExpLv is
        /// positive after the add, an ActiveDept log is written. Example: an empty department that
        /// reaches level 1 with its first member logs activation; one already at level 2 does not.
        /// </summary>
        private static void SureAddNewMember(int groupIndex, int deptIndex, CavalierEntity cavalier)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            var isDeactive = true;

            if (deptEntity.members.Count == 0)
            {
                deptEntity.lastCalTime = null; // 只有刚加入成员的时候进行时间重置，其他时候不进行时间重置。 
                isDeactive = false;
            }else if (SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName).CalExpLv(deptEntity) <= 0)
            {
                deptEntity.lastCalTime = null; // 这种情况属于有手动设置的高级部门
                isDeactive = false;
            }

            deptEntity.members.Add(cavalier);
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
            CheckFullGhostLog();

            // CalExpLv is evaluated again because the member count has just changed; the earlier
            // call measured the department without the new cavalier.
            if (!isDeactive && SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName).CalExpLv(deptEntity) > 0)
            {
                var logDomain = new LogDomain { logType = LogType.ActiveDept , createTime = Season2Util.GetNowTimeStr() };
                var infoBean = new ActiveDeptLogInfoBean();

                infoBean.deptName = deptEntity.deptName;
                // The description set is chosen by department name here, while the other logs
                // choose theirs by LogType.
                var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetActiveDeptInfoSet(deptEntity.deptName);
                infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
                logDomain.info = infoBean.GetInfoString();

                LogDao.AddLog(logDomain);
            }
        }


        /// <summary>
        /// Stores the string as given and raises no event; SureAddNewMember and
        /// MoveMemberBetweenDepts reset the same field to null.
        /// </summary>
        public static void SetLastCalTime(int groupIndex, int deptIndex, string timeStr)
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].lastCalTime = timeStr;
        }


        /// <summary>
        /// Listeners receive the index the member held before removal; after RemoveAt that index
        /// belongs to the next member or lies past the end of the list.
        /// </summary>
        public static Action<int, int, int> onMissMemberByDisputeEvent;
        /// <summary>
        /// Removes the member for good, without adding it to freeMembers, and writes a DelGhost
        /// log. The entity is read before RemoveAt so its nameSet and iconIndex are still available
        /// for the log entry.
        /// </summary>
        public static void MissMemberByDispute(int groupIndex, int deptIndex, int memberIndex)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            
            var cavalierEntity = deptEntity.members[memberIndex];
            deptEntity.members.RemoveAt(memberIndex);

            onMissMemberByDisputeEvent?.Invoke(groupIndex, deptIndex, memberIndex);
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);

            var logDomain = new LogDomain { createTime = Season2Util.GetNowTimeStr(), logType = LogType.DelGhost };
            var infoBean = new NewGhostLogInfoBean();

            var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.DelGhost);
            infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
            infoBean.nameSet = cavalierEntity.nameSet;
            infoBean.iconIndex = cavalierEntity.iconIndex;
            logDomain.info = infoBean.GetInfoString();

            LogDao.AddLog(logDomain);
        }


        public static Action<int, int, int> onMissMemberByMoneyEvent;
        /// <summary>
        /// Follows the same steps as MissMemberByDispute and writes the same DelGhost log; only the
        /// specific event raised differs.
        /// </summary>
        public static void MissMemberByMoney(int groupIndex, int deptIndex, int memberIndex) 
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            
            var cavalierEntity = deptEntity.members[memberIndex];
            deptEntity.members.RemoveAt(memberIndex);

            onMissMemberByMoneyEvent?.Invoke(groupIndex, deptIndex, memberIndex);
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);

            var logDomain = new LogDomain { createTime = Season2Util.GetNowTimeStr(), logType = LogType.DelGhost };
            var infoBean = new NewGhostLogInfoBean();

            var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.DelGhost);
            infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
            infoBean.nameSet = cavalierEntity.nameSet;
            infoBean.iconIndex = cavalierEntity.iconIndex;
            logDomain.info = infoBean.GetInfoString();

            LogDao.AddLog(logDomain);
        }


        public static Action<int, int> onSetArenaGiftIdEvent;
        /// <summary>
        /// This setter and the four after it all write the same pId field, so a department holds
        /// one such identifier at a time; the method used only decides which event fires.
        /// </summary>
        public static void SetArenaNodeId(int groupIndex, int deptIndex, string nodeId)
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].pId = nodeId;
            onSetArenaGiftIdEvent?.Invoke(groupIndex, deptIndex);
        }


        public static Action<int, int> onSetTransactionItemEvent;
        public static void SetTransactionItemId(int groupIndex, int deptIndex, string itemId)
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].pId = itemId;
            onSetTransactionItemEvent?.Invoke(groupIndex, deptIndex);
        }


        public static Action<int, int> onSetSkillDeptSkillIdEvent;
        public static void SetSkillDeptSkillId(int groupIndex, int deptIndex, string skillId) 
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].pId = skillId;
            onSetSkillDeptSkillIdEvent?.Invoke(groupIndex, deptIndex);
        }


        public static Action<int, int> onSetPotionIdEvent;
        public static void SetPotionId(int groupIndex, int deptIndex, string pId)
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].pId = pId;
            onSetPotionIdEvent?.Invoke(groupIndex, deptIndex);
        }


        public static Action<int, int> onSetSuitNameEvent;
        public static void SetSuitName(int groupIndex, int deptIndex, string suitName)
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].pId = suitName;
            onSetSuitNameEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Raised only by SetRandProperyId.
        /// </summary>
        public static Action<int, int> onSetRandPropertIdEvent;
        public static Action<int, int> onSetEquipTypeEvent;
        /// <summary>
        /// Changes equipType alone; pId keeps whatever value it had.
        /// </summary>
        public static void SetEquipType(int groupIndex, int deptIndex, EquipType equipType)
        {
            Season2Data.Data.groups[groupIndex].depts[deptIndex].equipType = equipType;
            onSetEquipTypeEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Sets equipType and pId together and raises only onSetRandPropertIdEvent, not
        /// onSetEquipTypeEvent.
        /// </summary>
        public static void SetRandProperyId(int groupIndex, int deptIndex, EquipType equipType, string pId)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            deptEntity.equipType = equipType;
            deptEntity.pId = pId;
            
            onSetRandPropertIdEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// The cavalier is removed from freeMembers before SureAddNewMember runs, so it sits in a
        /// single list when the full-count check and the events run.
        /// </summary>
        public static void AddMemberFromFreeList(int groupIndex, int deptIndex, int mIndex)
        {
            var cavalierEntity = Season2Data.Data.freeMembers[mIndex];
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            Season2Data.Data.freeMembers.RemoveAt(mIndex);
            SureAddNewMember(groupIndex, deptIndex, cavalierEntity);
            onDragMemberFromFreeListEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Moves the training occupant to the end of freeMembers; when the slot is empty nothing
        /// changes and no event fires. The bag size is not consulted.
        /// </summary>
        public static void DeleteTrainingMemberToFreeList(int groupIndex, int deptIndex)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            var trainingMember = deptEntity.trainingMember;
            if(trainingMember != null)
            {
                deptEntity.trainingMember = null;
                Season2Data.Data.freeMembers.Add(trainingMember);
                onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
                onTrainingMemberChangeEvent?.Invoke(groupIndex, deptIndex);
            }
        }


        /// <summary>
        /// Returns a member to the end of freeMembers. Unlike MissMemberByDispute it writes no log,
        /// and the department's lastCalTime is left as it is.
        /// </summary>
        public static void DeleteMemberToFreeList(int groupIndex, int deptIndex, int mIndex)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            var member = deptEntity.members[mIndex];
            deptEntity.members.RemoveAt(mIndex);
            Season2Data.Data.freeMembers.Add(member);
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Drops the member from the department without placing it in any other list, so the entity
        /// leaves the season data; no log is written.
        /// </summary>
        public static void DisbandMember(int groupIndex, int deptIndex, int mIndex)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            var member = deptEntity.members[mIndex];
            deptEntity.members.RemoveAt(mIndex);
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Empties the training slot without returning the cavalier to freeMembers; when the slot
        /// is already empty nothing changes and no event fires.
        /// </summary>
        public static void DisbandTrainingMember(int groupIndex, int deptIndex)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            if(deptEntity.trainingMember != null)
            {
                deptEntity.trainingMember = null;
                onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
                onTrainingMemberChangeEvent?.Invoke(groupIndex, deptIndex);
            }
        }


        /// <summary>
        /// Raised only by SetTrainMemberTrainProperty, before onMemberChangeEvent.
        /// </summary>
        public static Action<int, int> onTrainingMemberPropertyChangeEvent;
        /// <summary>
        /// Raised whenever the training slot's occupant, trainP or trainPValue changes.
        /// </summary>
        public static Action<int, int> onTrainingMemberChangeEvent;
        /// <summary>
        /// Carries the indexes of a department whose members or training slot changed; methods
        /// touching two departments raise it once for each.
        /// </summary>
        public static Action<int, int> onMemberChangeEvent;


        /// <summary>
        /// The member is taken out of the source before being appended to the target. When source
        /// and target are the same department, the member ends up last in the list. If it was the
        /// only member, the list is empty at the check below, so lastCalTime resets. The target's
        /// event fires inside SureAddNewMember before the source's.
        /// </summary>
        public static void MoveMemberBetweenDepts(int fromGroupIndex, int fromDeptIndex, int memberIndex, 
            int toGroupIndex, int toDeptIndex)
        {
            var fromDeptEntity = Season2Data.Data.groups[fromGroupIndex].depts[fromDeptIndex];
            var toDeptEntity = Season2Data.Data.groups[toGroupIndex].depts[toDeptIndex];

            var memberEntity = fromDeptEntity.members[memberIndex];
            fromDeptEntity.members.RemoveAt(memberIndex);

            if(toDeptEntity.members.Count == 0)
            {
                toDeptEntity.lastCalTime = null; // 只有刚加入成员的时候进行时间重置，其他时候不进行时间重置。 
            }

            SureAddNewMember(toGroupIndex, toDeptIndex, memberEntity);
            onMemberChangeEvent?.Invoke(fromGroupIndex, fromDeptIndex);
        }


        /// <summary>
        /// Puts the member at toMemberIndex into the training slot of the training department. The
        /// previous training occupant takes that member's place, or the entry is removed if the
        /// slot was empty. Example: slot A and members [B, C] with index 0 give slot B and members
        /// [A, C]; an empty slot gives members [C]. Training restarts inactive with trainPValue 1.
        /// </summary>
        public static void SwitchTrainingAndDeptMember(int trainGroupIndex, int trainDeptIndex, 
            int toGroupIndex, int toDeptIndex, int toMemberIndex)
        {
            var trainDeptEntity = Season2Data.Data.groups[trainGroupIndex].depts[trainDeptIndex];
            var fromMember = trainDeptEntity.trainingMember;

            var toDeptEntity = Season2Data.Data.groups[toGroupIndex].depts[toDeptIndex];
            var toMember = toDeptEntity.members[toMemberIndex];

            trainDeptEntity.trainingMember = toMember;
            trainDeptEntity.active = false;
            trainDeptEntity.trainPValue = 1;

            if(fromMember == null)
            {
                toDeptEntity.members.RemoveAt(toMemberIndex);
            }
            else
            {
                toDeptEntity.members[toMemberIndex] = fromMember;
            }

            onMemberChangeEvent?.Invoke(trainGroupIndex, trainDeptIndex);
            onMemberChangeEvent?.Invoke(toGroupIndex, toDeptIndex);
            onTrainingMemberChangeEvent?.Invoke(trainGroupIndex, trainDeptIndex);
        }


        /// <summary>
        /// Appends the training occupant to the target through SureAddNewMember and then empties
        /// the slot. The training department's active and trainPValue are not reset. The occupant
        /// is passed on as read, with no null test.
        /// </summary>
        public static void MoveTrainingMemberToDept(int trainGroupIndex, int trainDeptIndex, int toGroupIndex, int toDeptIndex)
        {
            var trainDeptEntity = Season2Data.Data.groups[trainGroupIndex].depts[trainDeptIndex];
            var trainingMember = trainDeptEntity.trainingMember;

            var toDeptEntity = Season2Data.Data.groups[toGroupIndex].depts[toDeptIndex];

            SureAddNewMember(toGroupIndex, toDeptIndex, trainingMember);
            trainDeptEntity.trainingMember = null;
            
            onMemberChangeEvent?.Invoke(trainGroupIndex, trainDeptIndex);
            onTrainingMemberChangeEvent?.Invoke(trainGroupIndex, trainDeptIndex);
        }


        /// <summary>
        /// Puts freeMembers[freeIndex] into the training slot. If the slot held someone, that
        /// cavalier takes the same freeMembers index, so the list length does not change. Otherwise
        /// the entry is removed and CheckFullGhostLog runs. Training restarts inactive with
        /// trainPValue 1.
        /// </summary>
        public static void MoveFreeMemberToTraining(int freeIndex, int toGroupIndex, int toDeptIndex)
        {
            var freeMember = Season2Data.Data.freeMembers[freeIndex];

            var toDeptEntity = Season2Data.Data.groups[toGroupIndex].depts[toDeptIndex];
            var orgTrainingMember = toDeptEntity.trainingMember;

            toDeptEntity.trainingMember = freeMember;
            toDeptEntity.active = false;
            toDeptEntity.trainPValue = 1;

            if(orgTrainingMember != null)
            {
                Season2Data.Data.freeMembers[freeIndex] = orgTrainingMember;
            }
            else
            {
                Season2Data.Data.freeMembers.RemoveAt(freeIndex);
                CheckFullGhostLog();
            }
            onMemberChangeEvent?.Invoke(toGroupIndex, toDeptIndex);
            onTrainingMemberChangeEvent?.Invoke(toGroupIndex, toDeptIndex);
        }


        /// <summary>
        /// Selects the property to train and marks training active; trainPValue is left as it was.
        /// </summary>
        public static void SetTrainProperty(int groupIndex, int deptIndex, CavalierPropertyType pType)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            deptEntity.trainP = pType;
            deptEntity.active = true;

            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
            onTrainingMemberChangeEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// active follows the sign of value: 3 turns training on, while 0 or -2 turn it off.
        /// </summary>
        public static void SetTrainPValue(int groupIndex, int deptIndex, int value)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            deptEntity.trainPValue = value;

            if(value > 0)
            {
                deptEntity.active = true;
            }
            else
            {
                deptEntity.active = false;
            }

            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
            onTrainingMemberChangeEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Swaps the two cavaliers in place, so both list sizes stay the same. SureAddNewMember is
        /// bypassed, which means no timer reset and no logs, and only the department event fires.
        /// </summary>
        public static void SwitchCavalierToFree(int groupIndex, int deptIndex, int memberIndex, int freeIndex)
        {
            var deptMem = Season2Data.Data.groups[groupIndex].depts[deptIndex].members[memberIndex];
            var freeMem = Season2Data.Data.freeMembers[freeIndex];

            var temp = deptMem;
            Season2Data.Data.groups[groupIndex].depts[deptIndex].members[memberIndex] = freeMem;
            Season2Data.Data.freeMembers[freeIndex] = temp;
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
        }


        /// <summary>
        /// Swaps two members in place, so both departments keep their sizes. When both positions
        /// are the same, nothing moves but the event still fires twice for that department.
        /// </summary>
        public static void SwitchCavalierBetweenDept(int groupIndex1, int deptIndex1, int memberIndex1,
            int groupIndex2, int deptIndex2, int memberIndex2)
        {
            var mem1 = Season2Data.Data.groups[groupIndex1].depts[deptIndex1].members[memberIndex1];
            var mem2 = Season2Data.Data.groups[groupIndex2].depts[deptIndex2].members[memberIndex2];

            var temp = mem1;
            Season2Data.Data.groups[groupIndex1].depts[deptIndex1].members[memberIndex1] = mem2;
            Season2Data.Data.groups[groupIndex2].depts[deptIndex2].members[memberIndex2] = temp;
            onMemberChangeEvent?.Invoke(groupIndex1, deptIndex1);
            onMemberChangeEvent?.Invoke(groupIndex2, deptIndex2);
        }


        /// <summary>
        /// Writes value into the training occupant's property chosen by the department's trainP. A
        /// training member must be present, since its property is dereferenced directly.
        /// </summary>
        public static void SetTrainMemberTrainProperty(int groupIndex, int deptIndex, int value)
        {
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            var trainMem = deptEntity.trainingMember;

            var oldValue = trainMem.property.GetValue(deptEntity.trainP);
            trainMem.property.SetValue(deptEntity.trainP, value);

            onTrainingMemberPropertyChangeEvent?.Invoke(groupIndex, deptIndex);
            onMemberChangeEvent?.Invoke(groupIndex, deptIndex);
        }
    }
}
