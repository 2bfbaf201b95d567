/*
 * Decides whether the target is among the N roles nearest to, or furthest from, a chosen reference
 * role. Candidates come from the owner's own or opposing team and are filtered by being alive,
 * self, role-type lists and an optional radius. Survivors go into a list kept sorted by ascending
 * squared distance. The first or last _num entries of that list are then taken, and the check
 * passes only if the target is one of them.
 */
using CommonCode;
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;
using System;

namespace JalmeDex
{
    /**
    * @brief 距离类型 确认条件 如与自己最近的N个敌人 与自己距离最远的N个友军
    */
    public class ReciveMsgCondition_DistanceType : ReciveMsgCondition
    {
        public enum eDistanceType
        {
            nearest,
            furthest
        }

        /// <summary>
        /// Selects which end of the sorted candidate list is read: nearest takes from the front,
        /// furthest from the back.
        /// </summary>
        [SerializeField]
        eDistanceType _type;
        /// <summary>
        /// Picks the reference role that distances are measured from: caster, target, or the
        /// condition's own role.
        /// </summary>
        [SerializeField]
        eReciveMsgCondition_UseRoleType _useRoleType;
        [SerializeField]
        bool _selfTeam;                      // 是否自己的队伍
        [SerializeField]
        bool _skipSelf;                      // 跳过自己本人
        [SerializeField]
        eRoleType[] _skipRoleType;           // 跳过的角色类型
        [SerializeField]
        eRoleType[] _roleType;               // 筛选的角色类型
        /// <summary>
        /// The maximum number of roles taken from the sorted list. A value of zero or less selects
        /// nobody, so the check fails.
        /// </summary>
        [SerializeField]
        int _num = 1;                        // 个数
        [SerializeField]
        bool _useAtkDis;                     // 使用技能攻击距离
        [SerializeField]
        bool _useRadius;                     // 使用技能范围
        /// <summary>
        /// The default of -1 disables the radius filter unless a skill attack distance or radius is
        /// used. Zero or more turns the filter on.
        /// </summary>
        [SerializeField]
        float _customeRadius = -1f;               // 自定义的半径大小

        [SerializeField]
        eCheckOp _checkOp;
        [SerializeField]
        bool _isAddColSize;

        /// <summary>
        /// One candidate role paired with its squared distance to the reference role.
        /// </summary>
        public struct DistanceData
        {
            public float _dis;
            public Game_Role _role;
        }

        protected override bool OnCheck(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The team is always taken from the condition's own role, even when distances are
            // measured from the caster or target.
            HashSet<Game_Role> vRoleTeam = null;

            // 同阵营
            if (_selfTeam)
            {
                vRoleTeam = Game_ExFunc.getSelfTeam(_role);
            }
            else
            {
                vRoleTeam = Game_ExFunc.getOppositeTeam(_role);
            }

            List<DistanceData> vCalcList = new List<DistanceData>();
            List<Game_Role> vFindList = new List<Game_Role>();

            Game_Role vCalcRole = null;
            switch (_useRoleType)
            {
                case eReciveMsgCondition_UseRoleType.caster:
                    vCalcRole = caster;
                    break;
                case eReciveMsgCondition_UseRoleType.target:
                    vCalcRole = target;
                    break;
                case eReciveMsgCondition_UseRoleType.self:
                    vCalcRole = _role;
                    break;
            }
            if (vCalcRole == null)
                return false;
            // Attack distance takes priority over skill radius when both flags are set. Either one
            // replaces _customeRadius.
            var vRadius = _customeRadius;
            if (_useAtkDis)
                vRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis);
            else if (_useRadius)
                vRadius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);

            foreach (Game_Role itemRole in vRoleTeam)
            {
                if (itemRole == null || !itemRole.rIsAlive)
                    continue;
                if (_skipSelf && itemRole == _role)
                    continue;
                if (_skipRoleType.Length > 0 && CommonCode.Ex.contains(_skipRoleType, itemRole.rMisc._roleType))
                    continue;
                if (_roleType.Length > 0 && !CommonCode.Ex.contains(_roleType, itemRole.rMisc._roleType))
                    continue;
                // Distance is measured from the role picked by _useRoleType.
                var vPos = vCalcRole.transform.position - itemRole.transform.position;
                // Squared distance is kept so no square root is needed. Radii are squared to match
                // before comparing.
                var disLenSqr = vPos.sqrMagnitude;

                if (_useRadius || _useAtkDis || _customeRadius >= 0f)
                {
                    var vRaduis_ = vRadius;
                    if (_isAddColSize)
                        vRaduis_ += vCalcRole.rMisc._colSize + itemRole.rMisc._colSize;

                    // The radius filter runs when a skill radius or attack distance is used, or
                    // when _customeRadius is set to zero or more.
                    if (!CheckCondition(_checkOp, disLenSqr, vRaduis_ * vRaduis_))
                    {
                        continue;
                    }
                }

                DistanceData vInsertData = new DistanceData();
                vInsertData._dis = disLenSqr;
                vInsertData._role = itemRole;
                // The new entry is inserted before the first strictly larger distance, so the list
                // stays ascending. Equal distances keep team enumeration order.
                var vInsertIndex = vCalcList.FindIndex(val => val._dis > disLenSqr);
                if (vInsertIndex >= 0)
                    vCalcList.Insert(vInsertIndex, vInsertData);
                else
                    vCalcList.Add(vInsertData);
            }

            if (vCalcList.Count == 0)
                return false;

            if (_type == eDistanceType.nearest)
            {
                for (int i = 0; i < _num; ++i)
                {
                    if (vCalcList.Count <= i)
                        break;
                    vFindList.Add(vCalcList[i]._role);
                }
            }
            else if (_type == eDistanceType.furthest)
            {
                // Walks backward from the largest distance. With 5 entries and _num 2, indices 4
                // and 3 are taken.
                var vIndex = vCalcList.Count - 1;
                for (int i = 0; i < _num; ++i)
                {
                    if (vIndex - i < 0)
                        break;
                    vFindList.Add(vCalcList[vIndex - i]._role);
                }
            }
            // The target only has to appear among the selected roles. Its position within them
            // does not matter.
            return vFindList.Contains(target);
        }
    }
}
