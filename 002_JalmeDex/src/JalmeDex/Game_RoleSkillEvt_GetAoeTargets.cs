/*
 * Finds the roles inside an area and fires a per-target event on each one, in up to three keyed
 * phases. The start key fixes a check position, reads the radius from the skill, stores these
 * values in the skill's temp fire data and launches a coroutine. If a done key is set, that
 * coroutine waits until the done key arrives. It then gathers allies and enemies with a forward
 * rectangle or a sector, waits _delayFireTarget seconds and fires the target event for each living
 * target. Any key that is neither the start key nor the done key stops all coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_GetAoeTargets : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart = "run";
        [SerializeField]
        private string _keyOnDone;
        [SerializeField]
        private string _keyOnEnd;
        [SerializeField]
        private eCheckPosBase _posBase;
        /// <summary>
        /// Values up to 1 select a forward rectangle whose width is this fraction of the radius;
        /// values above 1 are a sector angle passed to CheckAngleBetween.
        /// </summary>
        [SerializeField,Range(0,180),Tooltip("0-1之间是宽长比，1-180是扇形角度")]
        private float _checkFloat = 180;
        [SerializeField]
        private eChoseType _checkLayer = eChoseType.enemy;
        [Tooltip("起始点特效事件")]
        [SerializeField]
        private string _fireStartWithPosBase;
        [Tooltip("结束点特效事件")]
        [SerializeField]
        private string _fireEndWithPosBase;
        [Tooltip("对目标生效事件")]
        [SerializeField]
        private string _fireEvtWithTarget;
        [SerializeField]
        private float _delayFireTarget;
        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// Cleared by the start key and set by the done key; it is only read when a done key is
        /// configured.
        /// </summary>
        private bool _isDone;
        private List<Game_Role> _targetList = new List<Game_Role>();
        private float _aoeRadius;

        private void Awake()
        {
            _onKey = $"{_keyOnStart} {_keyOnDone} {_keyOnEnd}";
        }
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key.Equals(_keyOnStart))
            {
                // Without a done key, _isDone is never read and the coroutine continues without
                // waiting.
                if (CommonCode.Ex.isNotNull(_keyOnDone))
                {
                    _isDone = false;
                }

                Vector3 checkPos = caster.rTrans.position;
                // The check position defaults to the caster. The target case keeps the caster
                // position when there is no target, and exPos reads element 0 of exData with the
                // caster position as its default.
                switch (_posBase)
                {
                    case eCheckPosBase.target:
                        if (target)
                        {
                            checkPos = target.rTrans.position;
                        }
                        break;
                    case eCheckPosBase.exPos:
                        checkPos = exData.getVal(0, checkPos);
                        break;
                }

                _aoeRadius = skill.rRunData.getProp(eRoleSkillPropType.radius, true);

                //分别获取数值
                skill.rwSkillTempFireData._checkPos = checkPos;
                skill.rwSkillTempFireData._aoeRadius = _aoeRadius;
                skill.rwSkillTempFireData._checkFloat = _checkFloat;

                if (CommonCode.Ex.isNotNull(_fireStartWithPosBase))
                {
                    skill.fireEvts(_fireStartWithPosBase, caster, target, skill, checkPos,_aoeRadius);
                }

                // Each start launches a separate coroutine, and those coroutines share _targetList
                // and _isDone.
                StartCoroutine(coFireWithTarget(checkPos));
            }
            else if (key.Equals(_keyOnDone))
            {
                if (CommonCode.Ex.isNotNull(_keyOnDone))
                {
                    _isDone = true;
                }
            }
            else
            {
                // This stops every coroutine on this component, including target fires still
                // waiting on the done key or the delay.
                StopAllCoroutines();
            }
        }

        /// <summary>
        /// Uses the _role and _skill cached in Start, not the caster and skill that were passed to
        /// fire.
        /// </summary>
        private IEnumerator coFireWithTarget(Vector3 checkPos)
        {
            if (CommonCode.Ex.isNotNull(_keyOnDone))
            {
                while (!_isDone)
                {
                    yield return null;
                }
            }

            if (CommonCode.Ex.isNotNull(_fireEndWithPosBase))
            {
                _skill.fireEvts(_fireEndWithPosBase, _role, null, _skill, checkPos,_aoeRadius);
            }

            _targetList.Clear();

            //基础数据
            Game_Role[] allyList = getTargets(_role, _skill, checkPos, _aoeRadius, _role.getSelfLayerE());
            // Both area lists are always computed; for allTeam they are then replaced by the full
            // teams, and the area is ignored.
            Game_Role[] enemyList = getTargets(_role, _skill, checkPos, _aoeRadius, _role.getOppositeLayerE());
            if (_posBase == eCheckPosBase.allTeam)
            {
                allyList = _role.getSelfTeam().ToArray();
                enemyList = _role.getOppositeTeam().ToArray();
            }

            // eChoseType values outside these three cases leave the target list empty.
            switch (_checkLayer)
            {
                case eChoseType.ally:
                    _targetList.AddRange(allyList);
                    break;
                case eChoseType.enemy:
                    _targetList.AddRange(enemyList);
                    break;
                case eChoseType.both:
                    _targetList.AddRange(allyList);
                    _targetList.AddRange(enemyList);
                    break;
            }

            yield return new WaitForSeconds(_delayFireTarget);

            //范围命中特效
            float overlap = _skill.getOverlapDamage(_targetList.Count);
            foreach (var targetOne in _targetList)
            {
                if (targetOne == null || !targetOne.rIsAlive)
                {
                    continue;
                }
                // The direction from the check position to each target is written into the shared
                // temp data just before that target's event fires.
                Vector3 hitPos = targetOne.rTrans.position - checkPos;
                _skill.rwSkillTempFireData._overlapDamege = overlap;
                _skill.rwSkillTempFireData._hitDir = hitPos;

                if (CommonCode.Ex.isNotNull(_fireEvtWithTarget))
                {
                    _skill.fireEvts(_fireEvtWithTarget, _role, targetOne, _skill);
                }
            }
        }
        /// <summary>
        /// Example: _checkFloat 0.5 with radius 4 passes width 2 and radius 4 to
        /// getTargetListByForward along caster.rwDir, while _checkFloat 90 takes every role within
        /// radius 4 and keeps those that CheckAngleBetween accepts for 90.
        /// </summary>
        private Game_Role[] getTargets(Game_Role caster, Game_RoleSkill skill, Vector3 checkPos, float radius, eLayer layer)
        {
            if (_checkFloat <= 1)
            {
                //宽长比
                float width = _checkFloat * radius;
                return skill.getTargetListByForward(layer, checkPos, width, caster.rwDir, radius, true);
            }
            else
            {
                //扇形
                var roleArr = skill.getTargetListByArea(layer, radius, checkPos);
                List<Game_Role> result = new List<Game_Role>();
                foreach (var one in roleArr)
                {
                    if (Game_ExFunc.CheckAngleBetween(checkPos, one, caster.rwDir, _checkFloat))
                    {
                        result.Add(one);
                    }
                }
                return result.ToArray();
            }
        }
    }
}
