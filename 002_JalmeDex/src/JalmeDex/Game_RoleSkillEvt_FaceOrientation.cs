/*
 * Fires a configured set of skill events once the player has kept facing this role long enough.
 * The boss-enter message starts a coroutine. It waits until damage calculation resumes, then each
 * frame checks whether the role lies within _checkAngle of the player's facing. Facing from the
 * inBack state starts a chain of delayed calls through start, fill and control. The chain ends by
 * firing _fireKey, unless the player holds a cancelling buff. Looking away kills the pending tween
 * and returns to inBack. A new chain can start only from inBack.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FaceOrientation : Game_RoleSkillEvt
    {
        [SerializeField] 
        private float _time_start = 1;
        [SerializeField] 
        private float _time_fill = 2;
        [SerializeField] 
        private float _time_ctrl = 5;
        
        [SerializeField]
        private string _fireKey;
        [SerializeField]
        private float _checkAngle;
        [SerializeField] private RefGameObject[] _targetNotHasBuff;

        /// <summary>
        /// Defaults to inBack, the first enum value, so the first frame of facing starts a chain.
        /// </summary>
        private eOrientationState _magicState;
        private Game_Role _role;
        private Game_Role _target;
        private Game_RoleSkill _skill;
        private Tweener _timeTween;
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        public override object onMsg(params object[] rawData)
        {
            // Only the "msg_on_bossEnter" tag is handled; any other message is ignored.
            var tag = CommonCode.Ex.getVal<string>(rawData, 0, "");
            if (tag.Equals("msg_on_bossEnter"))
            {
                StartCoroutine(coMagicDoll());
            }
            return null;
        }

        IEnumerator coMagicDoll()
        {
            // Holds the loop back while damage calculation is stopped globally.
            while (Game_GlbRtData._gStopCalDamage)
            {
                yield return null;
            }

            while (_role && _role.rIsAlive)
            {
                _target = Game_Level.rwInst.rPlayer;
                if (_target && _target.rIsAlive)
                {
                    // Takes the direction from the player to the role on the horizontal plane. Its
                    // angle to the player's facing ranges from 0 to 180, so a role directly behind
                    // gives 180.
                    var diffDir = _role.rTrans.position - _target.rTrans.position;
                    diffDir.y = 0;
                    var angle = Vector3.Angle(_target.rwDir, diffDir);
                    if (angle> _checkAngle)
                    {
                        // Looking away kills the pending tween without completing it, so the next
                        // stage never runs.
                        if (_magicState != eOrientationState.inBack)
                        {
                            _magicState = eOrientationState.inBack;
                            if (_timeTween!=null)
                            {
                                _timeTween.Kill(false);
                            }
                            _timeTween = null;
                        }
                    }
                    else
                    {
                        // Only a switch from inBack starts a chain; in any other state the running
                        // chain continues.
                        if (_magicState == eOrientationState.inBack)
                        {
                            _magicState = eOrientationState.inFace_start;
                            // With the defaults, the player must keep facing for 1 + 2 seconds
                            // before the events fire. Control then lasts 5 seconds before the
                            // state returns to inBack.
                            _timeTween = CommonCode.Ex.delayCall(_time_start, () =>
                            {
                                _magicState = eOrientationState.inFace_fill;
                                _timeTween = CommonCode.Ex.delayCall(_time_fill, () =>
                                {
                                    _magicState = eOrientationState.inCtrl;
                                    //------如果角色被其他buff屏蔽，则取消//
                                    if (_targetNotHasBuff.Length>0)
                                    {
                                        // Any one of the listed buffs on the player cancels the
                                        // firing and returns the state to inBack.
                                        bool isExistCancelBuff = false;
                                        foreach (var refBuff in _targetNotHasBuff)
                                        {
                                            var lhasBuff = _target.hasBuff(refBuff.rResName);
                                            if (lhasBuff!=null)
                                            {
                                                isExistCancelBuff = true;
                                            }
                                        }

                                        if (isExistCancelBuff)
                                        {
                                            _magicState = eOrientationState.inBack;
                                            return;
                                        }
                                    }

                                    if (_fireKey.isNotNull())
                                    {
                                        // Fires the events under _fireKey and broadcasts
                                        // msg_on_skillEvt with the same key.
                                        _skill.fireEvts(_fireKey, _role, _target, _skill);
                                        _role.notify("msg_on_skillEvt" , _role, _target, _skill, _fireKey);
                                    }
                                    var useTime = _time_ctrl;
                                    _timeTween = CommonCode.Ex.delayCall(useTime, () =>
                                    {
                                        _magicState = eOrientationState.inBack;
                                    });
                                });
                            });
                        }
                    }
                }
                yield return null;
            }
            // Reached when the role is gone or dead; kills any pending stage.
            endFx();
        }

        private void endFx()
        {
            if (_timeTween != null)
            {
                _timeTween.Kill(false);
            }
        }

        /// <summary>
        /// Unregisters from the role, if it still exists, and stops any pending stage.
        /// </summary>
        private void OnDestroy()
        {
            if (_role)
            {
                _role.removeCell(this);
            }
            endFx();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            
        }

        /// <summary>
        /// Stages of one facing cycle; inBack is the idle state that allows a new cycle.
        /// </summary>
        private enum eOrientationState
        {
            inBack,
            inFace_start,
            inFace_fill,
            inCtrl,
        }
    }
}
