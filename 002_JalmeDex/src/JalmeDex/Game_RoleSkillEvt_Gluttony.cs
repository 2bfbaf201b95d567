/*
 * Implements a skill that swallows a nearby role and later spits it out. canUse must run first: it
 * scans the caster's area for eligible roles and stores the one with the lowest _HpRate in
 * _target, which every later step reads. The start key disables the target, spins it and draws it
 * into the caster through two chained tweens. The done key holds it hidden at the caster for
 * _duration, then releseTarget and doRelese throw it forward and restore it. _lifeTween is
 * reassigned at each phase, so Update and OnDestroy can cancel whichever stage is running and hand
 * control back to both roles.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Spine.Unity;
using Spine;
using CommonCode;
namespace JalmeDex
{
    public class Game_RoleSkillEvt_Gluttony : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition
    {
        /// <summary>
        /// _readinessTime is the whole draw-in time. _upTime of it lifts the target to _readyBone,
        /// and the remaining _readinessTime - _upTime pulls it toward _releseBone while it shrinks.
        /// The spin speed is also derived from this value.
        /// </summary>
        [SerializeField]
        float _readinessTime;
        [SerializeField]
        float _upTime;
        /// <summary>
        /// Number of full spins spread over _readinessTime; see the spin tween in fire.
        /// </summary>
        [SerializeField]
        float _rotateTimes;
        [SerializeField]
        string _readyBone;
        [SerializeField]
        float _duration;
        [SerializeField]
        RefGameObject _byHitBuffPfb;
        [SerializeField]
        string _releseBone;
        [SerializeField]
        string _releseClip;
        [SerializeField]
        float _releseTime;
        [SerializeField]
        float _releseDis;
        [SerializeField] string _releseFire;
        [SerializeField] RefGameObject _takeFxPfb;//捕食的特效
        Game_Fx _takeFx;

        Game_Role _target;

        Game_Role _role;
        Game_RoleSkill _skill;

        Tweener _lifeTween;
        Tweener _rotTween;
        /// <summary>
        /// Target scale captured at the start key. It is restored on release or teardown, after the
        /// target has been shrunk to zero.
        /// </summary>
        Vector3 _preScale;



        private void Start()
        {
            // Caches the skill and caster and subscribes to the caster's death, so a swallowed
            // target is freed if the caster dies mid-skill.
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.rEvtManager._onDead += onDead;
        }

        public bool canUse(params object[] rawData)
        {
            // Candidates come from the skill's radius around the caster, on the layer returned by
            // getSelfLayerE. An empty result means the skill cannot be used.
            float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true);
            var targets = _skill.getTargetListByArea(Game_ExFunc.getSelfLayerE(_role), radius, _role.rTrans.position);
            if (targets.Length == 0)
            {
                return false;
            }
            List<Game_Role> list = new List<Game_Role>();
            for (int i = 0; i < targets.Length; i++)
            {
                var one = targets[i];
                // Skips the caster itself and any role sharing its name, plus dead, stealthed or
                // damage-immune roles and bosses. Stealth and damage immunity are the flags fire
                // sets on a swallowed role, so a role already being held is not picked again.
                if (one.name.Equals(_role.name) || one == _role || one == null)
                {
                    continue;
                }
                if (!one.rIsAlive)
                {
                    continue;
                }
                if (one.rwStealth)
                {
                    continue;
                }
                if (one.rwIgnoreDamage)
                {
                    continue;
                }
                if (one.rMisc._roleType == eRoleType.boss)
                {
                    continue;
                }
                list.Add(one);
            }
            if (list.Count == 0)
            {
                return false;
            }
            // Ascending sort by _HpRate, so list[0] is the weakest; rates 0.8, 0.3 and 0.5 pick
            // the 0.3 role.
            list.Sort((x, y) => { return x._HpRate.CompareTo(y._HpRate); });
            _target = list[0];
            return true;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key.Equals(_key_start))
            {
                // Registers this event as a cell on the caster until release, turns the caster
                // toward the target and stops the target's AI. Ignore-damage and stealth keep the
                // target from being hit or re-targeted while it is held.
                _role.addCell(this);
                _role.faceTo(_target);
                _target.rAi.to(false);
                _target.rwIgnoreDamage = true;
                _target.rwStealth = true;
                _preScale = _target.rTrans.localScale;

                Vector3 startPos = _target.rTrans.position;
                // Period of one full turn: 2 s of readiness with 4 rotations gives 0.5 s per 360
                // degrees. The loop count is -1, so it only ends when the done key kills it.
                float rotatePerTime = (_readinessTime) / _rotateTimes;
                _rotTween = _target.rTrans.DORotate(new Vector3(0, 0, 360), rotatePerTime, RotateMode.WorldAxisAdd).SetEase(Ease.Linear).SetLoops(-1);

                // Second draw-in phase, chained by OnComplete. It samples both bones on every
                // update, so the target follows the caster's animation while shrinking to zero
                // scale.
                void begRele()
                {

                    _lifeTween = DOTween.To(() =>
                    {
                        return 0f;
                    },
                    (val) =>
                    {
                        if (_target && _role)
                        {
                            _target.rTrans.position = Vector3.Lerp(_role.getBonePos(_readyBone), _role.getBonePos(_releseBone), val);
                            _target.rTrans.localScale = Vector3.Lerp(_preScale, Vector3.zero, val);
                        }
                    }, 1f, (_readinessTime - _upTime)).SetEase(Ease.OutSine);
                }
                // First phase: lifts the target from where it stood to _readyBone over _upTime.
                _lifeTween = DOTween.To(() =>
                {
                    return 0f;
                },
                (val) =>
                {
                    if (_target && _role)
                    {
                        _target.rTrans.position = Vector3.Lerp(startPos, _role.getBonePos(_readyBone), val);
                    }
                }, 1f, _upTime).SetEase(Ease.InSine).OnComplete(begRele);
            }
            if (key.Equals(_key_done))
            {
                // Stops the spin and draw-in tweens wherever they are. Rotation is then reset and
                // scale forced to zero, so the target stays invisible even if the draw-in had not
                // finished.
                _rotTween.Kill(false);
                _lifeTween.Kill(false);
                //播放吸取特效
                if (_takeFxPfb.loaded)
                {
                    _takeFx = Game_ExFunc.instFx(_takeFxPfb.loaded, _role.getBonePos("shenti")).GetComponent<Game_Fx>();
                }
                if (_target)
                {
                    _target.rTrans.rotation = Quaternion.identity;
                    _target.rTrans.localScale = Vector3.zero;
                }

                // Hold phase: each update pins the target, and the take effect at the "shenti"
                // bone, to the caster. The target therefore travels with the caster for _duration
                // before release.
                _lifeTween = DOTween.To(() =>
                {
                    return 0f;
                },
                (val) =>
                {
                    if (_target && _role)
                    {
                        _target.rTrans.position = _role.rTrans.position;
                        if (_takeFx)
                        {
                            _takeFx.rTrans.position = _role.getBonePos("shenti");
                        }
                    }
                }, 1f, _duration).OnComplete(() =>
                {
                    releseTarget();
                });
            }
        }
        /// <summary>
        /// Only acts while the caster lives. It stops the caster's current action and pauses its
        /// AI. If a release clip plays, the spit-out waits for the clip's event; with no clip or no
        /// track, the release happens at once.
        /// </summary>
        void releseTarget()
        {
            if (_role && _role.rIsAlive)
            {
                _role.actionStop(null);
                _role.rAi.to(false);
                TrackEntry track = null;
                if (Ex.isNotNull(_releseClip))
                {
                    track = _role.changeAni(_releseClip, false, false);
                }
                if (track != null)
                {
                    track.Event += (t, e) =>
                    {
                        // Event names are compared on the part before '#', so "ji_fang" and
                        // "ji_fang#2" both trigger the release. The take effect ends at the same
                        // moment.
                        if (e.Data.Name.Split('#')[0].Equals("ji_fang"))
                        {
                            doRelese();
                            if (_takeFx)
                            {
                                _takeFx.selfEnd();
                            }
                        }
                    };
                }
                else
                {
                    doRelese();
                }
            }
        }

        void doRelese()
        {
            if (_role && _role.rIsAlive)
            {
                // Landing point is the release bone plus facing times _releseDis. A bone at
                // (0,1,0), facing (1,0,0) and distance 3 give (3,1,0) before snapping to terrain.
                // An invalid stand spot is replaced by findLineBlockedPos along the line from the
                // bone.
                Vector3 startPos = _role.getBonePos(_releseBone);
                Vector3 relesePos = startPos + _role.rwDir * _releseDis;
                relesePos = Game_ExFunc.fitOnTerrain(relesePos);
                if (!Game_ExFunc.checkStandPosValid(relesePos))
                {
                    relesePos = Game_ExFunc.findLineBlockedPos(startPos, relesePos, 1);
                }
                // Grows the target back from zero to _preScale while moving it out over
                // _releseTime.
                _lifeTween = DOTween.To(() =>
                {
                    return 0f;
                },
                (val) =>
                {
                    if (_target && _target.rIsAlive)
                    {
                        _target.rTrans.position = Vector3.Lerp(startPos, relesePos, val);
                        _target.rTrans.localScale = Vector3.Lerp(Vector3.zero, _preScale, val);
                    }
                }, 1f, _releseTime).OnComplete(
                () =>
                {
                    // Final state: the target is placed, made visible and given its AI back, and
                    // the caster resumes its AI and drops this cell. _releseFire events fire even
                    // if either role died in the meantime.
                    if (_target && _target.rIsAlive)
                    {
                        _target.rTrans.position = relesePos;
                        _target.rTrans.localScale = _preScale;
                        _target.disappear(false);
                        _target.rAi.to(true);
                    }
                    if (_role && _role.rIsAlive)
                    {
                        _role.rAi.to(true);
                        _role.removeCell(this);
                    }
                    _skill.fireEvts(_releseFire, _role, _target, _skill);
                });
            }
        }


        /// <summary>
        /// Runs the teardown early when the caster dies, freeing any held target. Unity's own
        /// OnDestroy call later finds _lifeTween null and only repeats the unsubscribe.
        /// </summary>
        void onDead(Game_Role caster, Game_RoleSkill skill)
        {
            OnDestroy();
        }

        private void Update()
        {
            // A destroyed target reads as null through Unity's object comparison. The running
            // tween is dropped, and the caster's action, AI and cell are released so it is not
            // left stuck in the skill.
            if (_lifeTween != null && _target == null)
            {
                _lifeTween.Kill(false);
                _lifeTween = null;
                if (_role && _role.rIsAlive)
                {
                    _role.actionStop(_skill);
                    _role.rAi.to(true);
                    _role.removeCell(this);
                }
            }
        }

        private void OnDestroy()
        {
            // With no tween recorded, only the unsubscribe is done. Otherwise the target is
            // snapped onto terrain at its current position, rescaled, shown and re-enabled. The
            // caster's cell and the take effect are then cleared.
            _role.rEvtManager._onDead -= onDead;
            if (_lifeTween != null)
            {
                _lifeTween.Kill(false);
                _lifeTween = null;
            }
            else
            {
                return;
            }
            if (_target && _target.rIsAlive)
            {
                _target.rTrans.position = Game_ExFunc.fitOnTerrain(_target.rTrans.position, 1f);
                _target.rTrans.localScale = _preScale;
                _target.disappear(false);
                _target.rAi.to(true);
            }
            if (_role)
            {
                _role.removeCell(this);
            }
            if (_takeFx)
            {
                _takeFx.selfEnd();
            }
        }
    }
}
