/*
 * Operations on Season2Data.Data.groups: adding and deleting departments, creating groups around a
 * free cavalier, moving and reordering departments, dissolving groups, swapping leaders and
 * finding a department by id. Cavaliers released by a deleted department or group are appended to
 * freeMembers. Events carry group indexes; after a removal, the index is the position the group
 * used to hold.
 */
using System;


namespace Season2
{
    public class GroupDao
    {
        public static event Action<int> onAddDeptEvent;
        public static event Action<int> onDelDeptEvent;
        public static event Action<int> onCreateGroupEvent;
        public static event Action<int> onDeleteGroupEvent;
        /// <summary>
        /// Raised by every operation that changes a group's department list or removes a group,
        /// once per affected group.
        /// </summary>
        public static event Action<int> onGroupDeptChangeEvent;


        /// <summary>
        /// Creates the department with a fresh id, raises onAddDeptEvent then
        /// onGroupDeptChangeEvent, and writes a NewDept log.
        /// </summary>
        public static void AddDept(int groupIndex, string deptName)
        {
            var deptEntity = new DeptEntity();
            deptEntity.id = Season2Data.Data.GenerateId();
            deptEntity.deptName = deptName;
            // Departments whose design is an ASkillsDeptDesign get pId set to an empty string;
            // others keep DeptEntity's default.
            if(SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptName) is ASkillsDeptDesign)
            {
                deptEntity.pId = "";
            }
            Season2Data.Data.groups[groupIndex].depts.Add(deptEntity);

            onAddDeptEvent?.Invoke(groupIndex);
            onGroupDeptChangeEvent?.Invoke(groupIndex);

            var logDomain = new LogDomain { logType = LogType.NewDept, createTime = Season2Util.GetNowTimeStr() };
            var infoBean = new NewDeptLogInfoBean();
            infoBean.deptName = deptName;
            var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.NewDept);
            infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
            logDomain.info = infoBean.GetInfoString();

            LogDao.AddLog(logDomain);
        }


        /// <summary>
        /// Removes the department and appends its members, then its training member, to
        /// freeMembers. Example: members [A, B] and training C add A, B, C in that order. isLog
        /// false skips only the log; the events still fire.
        /// </summary>
        public static void DeleteDept(int groupIndex, int deptIndex, bool isLog = true)
        {
            var groupEntity = Season2Data.Data.groups[groupIndex];
            var deptEntity = groupEntity.depts[deptIndex];
            groupEntity.depts.RemoveAt(deptIndex);

            foreach(var member in deptEntity.members)
            {
                Season2Data.Data.freeMembers.Add(member);
            }
            if(deptEntity.trainingMember != null)
            {
                Season2Data.Data.freeMembers.Add(deptEntity.trainingMember);
            }
            onDelDeptEvent?.Invoke(groupIndex);
            onGroupDeptChangeEvent?.Invoke(groupIndex);
            if (isLog)
            {
                var logDomain = new LogDomain { logType = LogType.DelDept, createTime = Season2Util.GetNowTimeStr() };
                var infoBean = new DelDeptLogInfoBean();
                infoBean.deptName = deptEntity.deptName;
                var infoSetting = LangSingletonConfig<Season2LogLangConfig>.instance.GetInfoSet(LogType.DelDept);
                infoBean.desIndex = UnityEngine.Random.Range(0, infoSetting.desList.Count);
                logDomain.info = infoBean.GetInfoString();

                LogDao.AddLog(logDomain);
            }
        }


        /// <summary>
        /// Builds a group with no departments whose leader is taken from freeMembers. The event
        /// carries Count - 1, the index of the appended group.
        /// </summary>
        public static void CreateByFreeMember(int memberIndex)
        {
            var group = new GroupEntity();

            var member = Season2Data.Data.freeMembers[memberIndex];
            group.leader = member;
            Season2Data.Data.freeMembers.RemoveAt(memberIndex);

            Season2Data.Data.groups.Add(group);

            onCreateGroupEvent?.Invoke(Season2Data.Data.groups.Count - 1);
        }


        /// <summary>
        /// Appends the department at the end of the target. When both indexes name the same group,
        /// the department moves to the end and the event fires twice.
        /// </summary>
        public static void MoveDeptBetweenGroup(int fromGroupIndex, int deptIndex, int toGroupIndex)
        {
            var fromGroup = Season2Data.Data.groups[fromGroupIndex];
            var toGroup = Season2Data.Data.groups[toGroupIndex];

            var dept = fromGroup.depts[deptIndex];
            fromGroup.depts.RemoveAt(deptIndex);
            toGroup.depts.Add(dept);

            onGroupDeptChangeEvent?.Invoke(fromGroupIndex);
            onGroupDeptChangeEvent?.Invoke(toGroupIndex);
        }


        /// <summary>
        /// toInsertIndex counts positions after the removal. Within one group, [X, Y, Z] moving 0
        /// to 2 gives [Y, Z, X].
        /// </summary>
        public static void MoveDeptBetweenGroup(int fromGroupIndex, int deptIndex, int toGroupIndex, int toInsertIndex)
        {
            var fromGroup = Season2Data.Data.groups[fromGroupIndex];
            var toGroup = Season2Data.Data.groups[toGroupIndex];

            var dept = fromGroup.depts[deptIndex];
            fromGroup.depts.RemoveAt(deptIndex);
            toGroup.depts.Insert(toInsertIndex, dept);

            onGroupDeptChangeEvent?.Invoke(fromGroupIndex);
            onGroupDeptChangeEvent?.Invoke(toGroupIndex);
        }


        /// <summary>
        /// Swaps two positions; equal indexes leave the list unchanged but still raise the event.
        /// </summary>
        public static void SwitchDeptInSameGroup(int groupIndex, int deptIndex1, int deptIndex2)
        {
            var group = Season2Data.Data.groups[groupIndex];

            var temp = group.depts[deptIndex1];
            group.depts[deptIndex1] = group.depts[deptIndex2];
            group.depts[deptIndex2] = temp;

            onGroupDeptChangeEvent?.Invoke(groupIndex);
        }


        /// <summary>
        /// Removes, then inserts at toIndex2 in the shortened list. [A, B, C, D] moving 1 to 3
        /// gives [A, C, D, B].
        /// </summary>
        public static void MoveDeptInSameGroup(int groupIndex, int fromIndex1, int toIndex2)
        {
            var group = Season2Data.Data.groups[groupIndex];

            var dept = group.depts[fromIndex1];

            group.depts.RemoveAt(fromIndex1);
            group.depts.Insert(toIndex2, dept);

            onGroupDeptChangeEvent?.Invoke(groupIndex);
        }


        /// <summary>
        /// Appends the leader, then each department's members and training member, to freeMembers,
        /// and only then removes the group.
        /// </summary>
        public static void RevokeGroup(int groupIndex)
        {
            var group = Season2Data.Data.groups[groupIndex];
            Season2Data.Data.freeMembers.Add(group.leader);

            for(var i=0; i<group.depts.Count; i++)
            {
                var dept = group.depts[i];
                foreach(var member in dept.members)
                {
                    Season2Data.Data.freeMembers.Add(member);
                }
                if(dept.trainingMember != null)
                {
                    Season2Data.Data.freeMembers.Add(dept.trainingMember);
                }
            }

            Season2Data.Data.groups.RemoveAt(groupIndex);
            onDeleteGroupEvent?.Invoke(groupIndex);
            onGroupDeptChangeEvent?.Invoke(groupIndex);
        }


        /// <summary>
        /// Returns department members to freeMembers and removes the group; the leader and any
        /// training members are not added to freeMembers.
        /// </summary>
        public static void DisbandLeader(int groupIndex)
        {
            var group = Season2Data.Data.groups[groupIndex];

            for (var i = 0; i < group.depts.Count; i++)
            {
                var dept = group.depts[i];
                foreach (var member in dept.members)
                {
                    Season2Data.Data.freeMembers.Add(member);
                }
            }

            Season2Data.Data.groups.RemoveAt(groupIndex);
            onDeleteGroupEvent?.Invoke(groupIndex);
            onGroupDeptChangeEvent?.Invoke(groupIndex);
        }


        /// <summary>
        /// Swaps the leader with a free cavalier at the same freeMembers index; no event is raised.
        /// </summary>
        public static void SetLeaderFromFree(int groupIndex, int freeIndex)
        {
            var group = Season2Data.Data.groups[groupIndex];
            var freeMem = Season2Data.Data.freeMembers[freeIndex];

            var temp = group.leader;
            group.leader = freeMem;
            Season2Data.Data.freeMembers[freeIndex] = temp;
        }


        /// <summary>
        /// Swaps the leader with a department member in place. SureAddNewMember is not used and no
        /// event fires.
        /// </summary>
        public static void SetLeaderFromDept(int groupIndex, int fromGroupIndex, int fromDeptIndex, int fromMemberIndex)
        {
            var group = Season2Data.Data.groups[groupIndex];
            var member = Season2Data.Data.groups[fromGroupIndex].depts[fromDeptIndex].members[fromMemberIndex];

            var temp = group.leader;
            group.leader = member;
            Season2Data.Data.groups[fromGroupIndex].depts[fromDeptIndex].members[fromMemberIndex] = temp;
        }


        /// <summary>
        /// Scans groups and departments in order and returns the first department whose id matches.
        /// When none matches, it returns false with both indexes set to -1.
        /// </summary>
        public static bool FindDeptById(int deptId, out int groupIndex,out int deptIndex)
        {
            groupIndex = -1;
            deptIndex = -1;
            for(var i=0; i<Season2Data.Data.groups.Count; i++)
            {
                var group = Season2Data.Data.groups[i];
                for(var j=0; j<group.depts.Count; j++)
                {
                    if(group.depts[j].id == deptId)
                    {
                        groupIndex = i;
                        deptIndex = j;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
