/*
 * Creates ghost attack objects for a portal and keeps a target list for them. coSummon caps the
 * count by the summon property and by Vals' checked value, destroys the oldest ghost when the list
 * is full, and gives each new ghost an angle based on the ghost count. _targetList is passed to
 * each ghost at creation. It is refreshed on every spawn and, while the portal lives and ghosts
 * exist, every _checkInv seconds. A refresh drops invalid entries, adds new targets in attack
 * range once, and sorts the list by distance to the portal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using static JalmeDex.Ex;

using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_Ghost : Game_RoleSkillEvt_Summon
    {
        /// <summary>
        /// Counts down by game delta time; at or below zero, the target list is refreshed and the
        /// counter resets to _checkInv.
        /// </summary>
        private float _timeStamp;
        [SerializeField]
        private float _checkInv = 1;    //target列表检查间隔

        private List<Game_RoleSkill_GhostAtk_ghost> _ghostList = new List<Game_RoleSkill_GhostAtk_ghost>();
        private List<TargetInfo> _targetList = new List<TargetInfo>(30);

        private void Awake()
        {
            _onKey += " portal";
        }

        protected override IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            int summonMax = Ex.getPropInt(skill.rRunData,eRoleSkillPropType.summon,true);
            // Uses the smaller of the property and Vals.checkSkillPropVal's result for it.
            summonMax = summonMax.min((int)Vals.Inst.checkSkillPropVal(summonMax,eRoleSkillPropType.summon));

            int summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(skill.rRunData,eRoleSkillPropType.summon_num,true);         //每次释放数
            //召唤总量
            summonPerCast = summonPerCast.min(summonMax);
            _summonPerTotal = summonPerCast;

            // The angle is -30 degrees times the ghosts already present: 0, -30, then -60 for the
            // first three in an empty list. After an eviction the angle follows the reduced count.
            var angleInv = 30f;
            for(int i = 0;i < summonPerCast;i++)
            {
                //角色死亡 退出循环
                if (role == null || !role.rIsAlive)
                    break;
                // When the list is full, the oldest ghost is destroyed and removed first, so the
                // list does not grow beyond summonMax.
                if (_ghostList.Count >= summonMax)
                {
                    _ghostList[0].destroy();
                    _ghostList.RemoveAt(0);
                }
                //召唤弹幕
                createNewSummon(-angleInv * _ghostList.Count, role, skill);
                //进场间隔
                if (rEnterInv > 0.0f)
                    yield return new WaitForSeconds(rEnterInv);
            }
        }

        /// <summary>
        /// Takes an angle instead of a position and always returns null. It picks a random fhu
        /// entry and swaps in its rune variant from _runeSummonList when summonType names one.
        /// </summary>
        protected Game_Role createNewSummon(float angle, Game_Role role, Game_RoleSkill skill)
        {
            RefGameObject rpfb = fhu.randChoose();
            GameObject pfb = null;
            int skillType = JalmeDex.Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summonType, true);
            if (_runeSummonList.Length > 0 && skillType > 0 && skillType <= typeList.Length)
            {
                //召唤物路径
                string sumPath = rpfb.rResName + typeList[skillType - 1];
                foreach (var i in _runeSummonList)
                {
                    if (i.rResName == sumPath)
                    {
                        pfb = i.loaded;
                        break;
                    }
                }
            }
            if (pfb == null)
                pfb = rpfb.loaded;
            
            var summon = GameObject.Instantiate(pfb).GetComponent<Game_RoleSkill_GhostAtk_ghost>();
            // Refreshing before initialize gives the new ghost the current target list.
            refreshTargetList();
            summon.initialize(skill, angle, _targetList, _portal);
            _ghostList.Add(summon);
            
            if (_existTime > 0.001f)
            {
                // After _existTime the ghost is removed and destroyed, but only if the caster is
                // still alive; otherwise it is left in place.
                Ex.delayCall(summon, _existTime, () =>
                {
                    //若本体死亡不触发
                    if (role == null || !role.rIsAlive)
                        return;
                    if (summon == null)
                        return;
                    if (_ghostList.Contains(summon))
                        _ghostList.Remove(summon);
                    //销毁特效
                    summon.destroy();
                });
            }

            return null;
        }

        private void Update()
        {
            if (_portal == null)
                return;
            if (!_portal.rIsAlive)
                return;
            if (_ghostList.Count > 0)
            {
                if (_timeStamp <= 0)
                {
                    _timeStamp = _checkInv;
                    refreshTargetList();
                }
                else
                    _timeStamp -= Glb.rGameDTime;
            }
        }

        private void refreshTargetList()
        {
            processRemoveNullObj();
            checkTarget();
            sortTargetList();
        }

        private void processRemoveNullObj()
        {
            // Iterates backwards so RemoveAt does not shift entries that are still unvisited.
            for (int i = _targetList.Count - 1; i > -1; i--)
            {
                Game_Role tmp = _targetList[i]._target;
                if (!isValidTarget(tmp))
                    _targetList.RemoveAt(i);
            }
        }

        private bool isValidTarget(Game_Role target)
        {
            if (target == null)
                return false;
            if(!target.rIsAlive)
                return false;
            if (target.rwFakeKill)
                return false;
            if (target.rwStealth)
                return false;
            if (target.rwIgnoreDamage)
                return false;
            return true;
        }

        private void checkTarget()
        {
            // Area query centered on the portal, using the skill's atkDis as its radius.
            float distance = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis, true);
            _skill.checkArea(_portal, 
            distance, _portal.transform.position, 
                null,
                (Game_Role hitOne, Game_Role[] hitList) =>
                {
                    // Applies the fake-kill, stealth and ignore-damage exclusions of
                    // isValidTarget; aliveness is not tested here.
                    if (hitOne.rwFakeKill)
                        return;
                    if (hitOne.rwStealth)
                        return;
                    if (hitOne.rwIgnoreDamage)
                        return;
                    //去重，目标列表不包含此目标

                    foreach (var i in _targetList)
                    {
                        if (i._target == hitOne)
                            return;
                    }

                    _targetList.Add(new TargetInfo(hitOne));
                }, true);
        }

        private void sortTargetList()
        {
            // Sorts by ascending distance: a target 2 units from the portal comes before one 5
            // units away.
            _targetList.Sort((TargetInfo x, TargetInfo y) =>
            {
                //距离传送门
                var dx = Vector3.Distance(x._target.rTrans.position, _portal.transform.position);
                var dy = Vector3.Distance(y._target.rTrans.position, _portal.transform.position);

                return dx.CompareTo(dy);
            });
        }

        private void OnDestroy()
        {
            // Destroys every listed ghost that still exists, then clears the list.
            if (_ghostList.Count > 0)
            {
                foreach (Game_RoleSkill_GhostAtk_ghost t in _ghostList)
                {
                    if (t == null)
                        continue;
                    Ex_GameObject.safeDestory(t.gameObject);
                }
                _ghostList.Clear();
            }
        }
    }
}
