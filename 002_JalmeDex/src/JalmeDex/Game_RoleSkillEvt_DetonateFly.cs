/*
 * Redirects the role's own flying projectiles into nearby enemies and detonates them. canUse must
 * run first. It collects non-stealthed enemies within the atkDis range, and this role's cast
 * objects whose skill allows the "fly" rune type and that lie within the same range. It fails when
 * either list is empty. fire then stops each projectile's tweens and coroutines and tweens it to
 * an enemy's hit point. On arrival it spawns a blast effect, hits every living role in the radius,
 * fires "hit" for each, and ends or destroys the projectile.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 引爆飞行物
    /// </summary>
    public class Game_RoleSkillEvt_DetonateFly : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition
    {
        [SerializeField] float _flySpeed;
        [SerializeField] RefGameObject _detonateFxPfb;
        [SerializeField] bool _noHint;

        Game_Role _role;
        Game_RoleSkill _skill;
        Game_Role[] _targetList;

        List<Game_CastObj> _flyObjList = new List<Game_CastObj>();

        // Start is called before the first frame update
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public bool canUse(params object[] rawData)
        {
            // Both lists are rebuilt on every check and read by the next fire, so fire acts on the
            // state left by the last canUse.
            _flyObjList.Clear();
            var village = Ex.getProp(_skill.rRunData, eRoleSkillPropType.atkDis);
            _targetList = _skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(_role), village, _role.rTrans.position, (hitOne) => !hitOne.rwStealth);
            if(_targetList.Length == 0)
            {
                if(!_noHint)
                {
                    Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, role:_role);
                }
                return false;
            }
            // Scans every cast object in the scene; the filters below keep only flying ones cast
            // by this role and within range.
            var objs = GameObject.FindObjectsOfType<Game_CastObj>();
            foreach (var flyObj in objs)
            {
                if(flyObj.rSkill == null)
                {
                    continue;
                }
                if(!flyObj.rSkill.rRuneTypeAllowed.Contains("fly"))
                {
                    continue;
                }
                if (flyObj.rSkill.rRole != _role)
                {
                    continue;
                }
                if(Vector3.Distance(flyObj.rTrans
                    .position.fitOnTerrain(),_role.rTrans.position.fitOnTerrain()) > village)
                {
                    continue;
                }
                _flyObjList.Add(flyObj);
            }
            // When no projectile qualifies, canUse returns false without a hint message, unlike
            // the no-target case.
            return _flyObjList.Count > 0;
        }

        public override void fire(string key, Game_Role role, Game_Role target,
            Game_RoleSkill skill, params object[] exData)
        {
            float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
            // Shared by every projectile's blast: each role hit is damaged by onHit and then fires
            // the skill's "hit" event with that role as target.
            Action<Game_Role, Game_Role[]> eachAction = (hitOne, hitList) =>
            {
                Game_RoleSkill.onHit(_role, hitOne, _skill);
                _skill.fireEvts("hit", _role, hitOne, _skill);
            };
            for (int i = 0; i < _flyObjList.Count; i++)
            {
                Game_CastObj flyObj = _flyObjList[i];

                if (flyObj == null)
                {
                    continue;
                }
                flyObj.rTrans.DOKill();
                flyObj.StopAllCoroutines();
                flyObj.to(false);
                // Targets are assigned round-robin, so 5 projectiles and 2 enemies give enemies 0,
                // 1, 0, 1, 0. The target parameter is overwritten here.
                target = _targetList[i % _targetList.Length];
                Vector3 endPos = target.rHitPos;
                Vector3 dir = endPos - flyObj.transform.position;
                // The duration uses the distance minus the target's collision size, while the
                // tween still ends at the hit point. For example, distance 10, size 1 and speed 18
                // give 0.5 s.
                float time = (dir.magnitude - target.rMisc._colSize) / _flySpeed;
                flyObj.rTrans.DOMove(endPos, time).OnComplete(() =>
                {
                    //调通用event
                    if (_role && _skill)
                    {
                        if(_detonateFxPfb.loaded)
                        {
                            Game_ExFunc.instFxAOE(_skill.getRepFx(_detonateFxPfb).loaded, radius, endPos);
                        }
                        _skill.checkArea(_role, radius, endPos, (hitOne) =>
                        {
                            if (hitOne == null || !hitOne.rIsAlive)
                            {
                                return false;
                            }
                            return true;
                        }, eachAction);
                    }

                    if (flyObj)
                    {
                        // to(true) reverses the to(false) made at launch, before onEnd is called.
                        flyObj.to(true);
                        flyObj.onEnd(flyObj, endPos);
                        Game_Fx fx = flyObj.GetComponent<Game_Fx>();
                        // Projectiles with a Game_Fx end through it; others are destroyed
                        // directly.
                        if (fx != null)
                        {
                            fx.end();
                        }
                        else
                        {
                            flyObj.gameObject.safeDestory();
                        }
                    }
                });
            }
        }
    }
}
