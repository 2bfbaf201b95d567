/*
 * Recalls arrows lodged in enemy roles. canUse collects opposing-team roles within reach that
 * carry stacked arrows. fire then hits each collected role with an attack rate boosted by its
 * stack count, plays a recall effect, fires the _fireCast event once per stacked arrow from points
 * fanned around the caster-to-target direction, and clears the stacks. The roles fire acts on are
 * the ones stored by the latest canUse call. With _isUseArrowInStack off, canUse always passes,
 * and fire hits the given target once and fires a single event from one edge of the fan.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ArrowTheRecall : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition
    {
        [SerializeField]
        float _fanAngleInv = 10f;
        [SerializeField]
        float _fanAngle = 60f;
        [SerializeField]
        float _firstAddAtkRate = 0.5f;
        [SerializeField]
        float _perAddAtkRate = 0.3f;
        [SerializeField]
        bool _isUseArrowInStack = true;
        /// <summary>
        /// Filled by canUse and read by UseArrowInStack, so it holds the enemies found by the most
        /// recent canUse call.
        /// </summary>
        List<Game_Role> _targets = new List<Game_Role>();

        [SerializeField]
        RefGameObject _recallFxPfb;
        [SerializeField]
        float _heightToColSize;
        [SerializeField]
        float _disToTarget;
        [SerializeField]
        string _fireCast;
        Game_Role _role;
        Game_RoleSkill _skill;
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public bool canUse(params object[] rawData)
        {
            if (_isUseArrowInStack)
            {
                float _recallDis = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis);
                _targets.Clear();
                // A caster on layer team_0 searches rTeam_1_temp; a caster on any other layer
                // searches rTeam_0_temp.
                var _team = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_1_temp : GameRolesManager.rTeam_0_temp;
                foreach (Game_Role _one in _team)
                {
                    if (_one != null && null != _one.wArrowInStack && _one.wArrowInStack.Count > 0)
                    {
                        // Reach is the skill's atkDis plus both collision sizes, measured between
                        // terrain-fitted positions; for example, atkDis 5 with sizes 0.5 and 1
                        // admits roles up to 6.5 apart.
                        if (Vector3.Distance(_one.rTrans.position.fitOnTerrain(), _role.rTrans.position.fitOnTerrain()) <= (_recallDis + _role.rMisc._colSize + _one.rMisc._colSize))
                        {
                            _targets.Add(_one);
                        }
                    }
                }
                return _targets.Count > 0;
            }
            else
            {
                return true;
            }
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Nothing happens when _fireCast is empty, since both branches fire that key.
            if (CommonCode.Ex.isNotNull(_fireCast))
            {
                if (_isUseArrowInStack)
                {
                    UseArrowInStack(caster, target, skill, exData);
                }
                else
                {
                    NotUseArrowInStack(caster, target, skill, exData);
                }
            }
        }

        protected void UseArrowInStack(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            float _rate = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkP_roleRate);
            foreach (Game_Role _target in _targets)
            {
                if (null != _target.wArrowInStack && _target.wArrowInStack.Count > 0)
                {
                    // Bonus rate from stacks: with the defaults, 4 arrows give 4 * 0.3 = 1.2, so
                    // this hit uses the base atkP_roleRate plus 1.2 plus the 0.5 first bonus.
                    float _statcks = _target.wArrowInStack.Count * _perAddAtkRate;
                    // The boosted rate is added only around this single onHit and removed right
                    // after, so the next target starts again from the base rate.
                    skill.addDynamicVal(eRoleSkillPropType.atkP_roleRate, _rate + _statcks + _firstAddAtkRate);
                    Game_RoleSkill.onHit(caster, _target, skill);
                    skill.removeDynamicVal(eRoleSkillPropType.atkP_roleRate);

                    if (_recallFxPfb.loaded)
                    {
                        _skill.getRepFx(_recallFxPfb).loaded.instFx(_target.rHitPos, 1f);
                    }

                    Vector3 _recallDir = _target.rTrans.position - caster.rTrans.position;
                    float _distance = _recallDir.magnitude;
                    int _num = _target.wArrowInStack.Count;
                    // The fan widens by _fanAngleInv for each extra arrow and is capped at
                    // _fanAngle; with the defaults, 4 arrows give 30 degrees and 8 arrows hit the
                    // 60 cap.
                    float _totalAngle = _fanAngleInv * (_num - 1) > _fanAngle ? _fanAngle : (_fanAngleInv * (_num - 1));
                    float _posDeltaAngle = _num > 1 ? _totalAngle / (_num - 1) : 0f;
                    // The first direction is turned by half the fan, and each later arrow steps
                    // back by the gap angle, so 4 arrows sit at 15, 5, -5 and -15 degrees; a
                    // single arrow keeps the straight direction.
                    Vector3 _tempDir = _num > 1 ? _recallDir.rotateY(_totalAngle * 0.5f) : _recallDir;
                    _tempDir = _tempDir.normalized;
                    for (int j = 0; j < _target.wArrowInStack.Count; ++j)
                    {
                        if (0 != j)
                        {
                            _tempDir = _tempDir.rotateY(-_posDeltaAngle);
                        }
                        // Each spawn point lies past the target along its fan direction, at the
                        // caster-target distance plus a collision size plus _disToTarget, and is
                        // raised by _heightToColSize plus that size.
                        Vector3 _position = caster.rTrans.position + _tempDir * (_distance + target.rMisc._colSize + _disToTarget);
                        _position.y += _heightToColSize + target.rMisc._colSize;
                        // The bonus rate from the stacks is passed along with each event as extra
                        // data.
                        _skill.fireEvts(_fireCast, caster, _target, skill, _position, _statcks);
                    }
                    // Stacks are cleared only after the loop, because the loop count is read from
                    // them.
                    _target.clearArrowStacks();
                }
            }
        }

        protected void NotUseArrowInStack(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            Game_RoleSkill.onHit(caster, target, skill);
            if (_recallFxPfb.loaded)
            {
                _skill.getRepFx(_recallFxPfb).loaded.instFx(target.rHitPos, 1f);
            }

            Vector3 _recallDir = target.rTrans.position - caster.rTrans.position;
            float _distance = _recallDir.magnitude;
            float _totalAngle = _fanAngle;
            // Without stacks there is only one point, turned by half of _fanAngle, so the event
            // comes from one edge of the fan (30 degrees with the default).
            Vector3 _tempDir = _recallDir.rotateY(_totalAngle * 0.5f);
            _tempDir = _tempDir.normalized;
            Vector3 _position = caster.rTrans.position + _tempDir * (_distance + target.rMisc._colSize + _disToTarget);
            _position.y += _heightToColSize + target.rMisc._colSize;
            _skill.fireEvts(_fireCast, caster, target, skill, _position);
        }
    }
}
