/*
 * Summons a decoy of the caster in front of it, with a chance equal to the skill's fakeBody
 * property. The decoy may get a share of the caster's hp. On init it is kept inert and hidden
 * while its "rc" animation plays. The first event or the end of that animation activates it, makes
 * nearby AI roles lock onto it, and schedules its removal after _lifeTime. Removal plays "si",
 * spawns an effect on that animation's event and deletes the role when it completes. When
 * _limitNum is positive, a new decoy removes the earlier tracked ones; OnDestroy removes them too.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using Spine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FakeBody : Game_RoleSkillEvt
    {
        /// <summary>
        /// Radius shared by the hint effect, the taunt effect and the taunt area.
        /// </summary>
        private static readonly float _radius = 5f;

        [SerializeField]
        private RefGameObject _hintFxPfb;
        [SerializeField]
        private bool _hintFxFitOnTerrain;
        [SerializeField]
        private float _hintFxDuration;
        [SerializeField] 
        private RefGameObject _fakeBodyPfb;
        [SerializeField] 
        private RefGameObject _tauntFxPfb;
        [SerializeField]
        private bool _tauntFxFitOnTerrain;
        [SerializeField]
        private float _tauntFxDuration;
        [SerializeField] 
        private RefGameObject _rcFxPfb;
        [SerializeField]
        private RefGameObject _tcFxPfb;
        
        [SerializeField]
        private float _forwardLen;

        [SerializeField]
        private float _transHpRate;

        [SerializeField]
        private int _limitNum;

        [SerializeField]
        private float _lifeTime = 5f;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            try
            {
                if (skill == null)
                {
                    return;
                }

                if (role == null)
                {
                    return;
                }

                // fakeBody acts as a probability. Example: 0.3 lets a roll in [0,1] below 0.3
                // through, about 30% of fires. Values under 0.0001 never spawn.
                float fakeBody = Ex.getProp(skill.rRunData, eRoleSkillPropType.fakeBody);
                if (fakeBody < 0.0001f)
                {
                    return;
                }
                var rnd = Random.Range(0.0f, 1.0f);
                if (rnd >= fakeBody)
                {
                    return;
                }

                var pos = SummonUtil.getSummonForwardPos(role, _forwardLen);
                playHintEffect(skill, pos);

                var fakeBodyRole = SummonUtil.CreateFakeBodyImp(role, skill, _fakeBodyPfb.loaded, pos);

                // Example: caster hp 1000 and rate 0.5 give the decoy 500 hp; rtHp is scaled the
                // same way, then the role data is recalculated.
                if (_transHpRate > 0.000001f)
                {
                    Ex.setProp(fakeBodyRole.rLvData, eRolePropType.hp, Ex.getProp(role.getFData(), eRolePropType.hp, null) * _transHpRate);
                    Ex.setProp(fakeBodyRole.rLvData, eRolePropType.rtHp, Ex.getProp(role.getFData(), eRolePropType.rtHp, null) * _transHpRate);
                    fakeBodyRole.reCalRoleData();
                }

                // Runs when the decoy fires _evtInit, not at once.
                fakeBodyRole._evtInit += () => {
                    if (fakeBodyRole == null || fakeBodyRole.gameObject == null)
                    {
                        return;
                    }

                    if (!fakeBodyRole.rIsAlive)
                    {
                        fakeBodyRole.del();
                    }

                    // During the entrance the decoy has no AI, is stealthed and has rwIgnoreDamage
                    // set.
                    if (fakeBodyRole.rAi != null)
                    {
                        fakeBodyRole.rAi.to(false);
                    }
                    fakeBodyRole.rwIgnoreDamage = true; //----让他失去攻击力----
                    fakeBodyRole.rwStealth = true;
                    //------播放进入假身效果------
                    var trackEntry = fakeBodyRole.changeAni("rc", false);
                    if (trackEntry == null)
                    {
                        fakeBodyRole.del();
                        return;
                    }

                    // Both the first Spine event and the end of the animation call onRCEnd; hasEnd
                    // makes only the first call act.
                    bool hasEnd = false;
                    var onRCEnd = new System.Action(() => {
                        if (hasEnd)
                        {
                            return;
                        }
                        hasEnd = true;
                        if (fakeBodyRole == null || fakeBodyRole.gameObject == null ||
                            !fakeBodyRole.rIsAlive)
                        {
                            return;
                        }

                        if (fakeBodyRole.rAi != null)
                        {
                            fakeBodyRole.rAi.to(true);
                        }

                        fakeBodyRole.rwIgnoreDamage = false;
                        fakeBodyRole.rwStealth = false;
                        var finalPos = Game_ExFunc.fitOnTerrain(fakeBodyRole.rTrans.position);
                        if (_rcFxPfb.loaded != null)
                        {
                            Object.Instantiate<GameObject>(_rcFxPfb.loaded, finalPos, Quaternion.identity);
                        }

                        taunt(skill, fakeBodyRole);

                        // The lifetime countdown starts only after the entrance finishes.
                        killSelf(fakeBodyRole, _lifeTime);
                    });
                    trackEntry.Event += delegate(TrackEntry t, Spine.Event e) {
                        onRCEnd();
                    };

                    trackEntry.End += delegate(TrackEntry t) {
                        onRCEnd();
                    };
                };



                // Called right after the init handler is attached, so older decoys are cleared
                // before this one initializes.
                ReplaceOldIfNeed(fakeBodyRole);
            }
            catch (System.Exception ex)
            {
                // Any failure while spawning is logged instead of being passed to the caller.
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Shows the taunt effect and makes every live AI role within _radius of the decoy lock
        /// onto it.
        /// </summary>
        private void taunt(Game_RoleSkill skill, Game_Role role)
        {
            // This if covers only the effect block; the area taunt below runs even without a taunt
            // prefab.
            if(_tauntFxPfb.loaded)
            try
            {
                var fx = Game_ExFunc.instFxAOE(_tauntFxPfb.loaded, _radius, _tauntFxFitOnTerrain? Game_ExFunc.fitOnTerrain(role.rCenterPos): role.rCenterPos);
                if (_tauntFxDuration > 0.01f)
                {
                    CommonCode.Ex.delayCallLite(_tauntFxDuration, () =>
                    {
                        if (fx != null)
                        {
                            fx.selfEnd();
                        }
                    });
                }
            }
            catch (System.Exception)
            {
            }

            // Roles without AI are filtered out, so they are never locked onto the decoy.
            skill.checkArea(role, _radius, role.rTrans.position, (hitOne) =>
            {
                if (hitOne == null || !hitOne.rIsAlive)
                {
                    return false;
                }

                if (hitOne.rAi == null)
                {
                    return false; //----固定动物 不受影响
                }

                return true;
            },(hitOne, hitList) => {
                if (hitOne.rAi != null)
                {
                    hitOne.rAi.rwLockTarget = role;
                }
            });
        }

        /// <summary>
        /// Shows the hint effect at the spawn point and ends it after _hintFxDuration when that is
        /// above 0.01.
        /// </summary>
        private void playHintEffect(Game_RoleSkill skill, Vector3 pos)
        {
            if(_hintFxPfb.loaded)
            try
            {
                var fx = Game_ExFunc.instFxAOE(_hintFxPfb.loaded, _radius, _hintFxFitOnTerrain? Game_ExFunc.fitOnTerrain(pos) : pos);
                if (_hintFxDuration > 0.01f)
                {
                    CommonCode.Ex.delayCallLite(_hintFxDuration, () =>
                    {
                        if (fx != null)
                        {
                            fx.selfEnd();
                        }
                    });
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void killSelf(Game_Role role, float time)
        {
            // The timer is scheduled on the decoy itself.
            role.delayCall(time, () =>
            {
                //----------失效------
                DelFakeImp(role);
            });
        }

        /// <summary>
        /// Ends a live decoy by stopping its AI, actions, buffs and freeze, then playing "si".
        /// Without "si" it is deleted at once; otherwise deletion waits for the animation to
        /// complete.
        /// </summary>
        private void DelFakeImp(Game_Role role)
        {
            try
            {
                if (role == null || !role.rIsAlive)
                {
                    return;
                }

                if (role.rAi != null)
                {
                    role.rAi.to(false);
                }

                role.actionStop();
                role.clearBuffs();
                role.clearFreeze();
                var si_trackEntry = role.changeAni("si", false);
                if (si_trackEntry == null)
                {
                    role.del();
                    return;
                }

                // Each event of "si" spawns the _tcFxPfb effect at the decoy's center.
                si_trackEntry.Event += delegate(TrackEntry t, Spine.Event e) {
                    if (role == null)
                    {
                        return;
                    }

                    var pos = role.rCenterPos;
                    if (_tcFxPfb.loaded != null)
                    {
                        Object.Instantiate<GameObject>(_tcFxPfb.loaded, pos, Quaternion.identity);
                    }
                };

                si_trackEntry.Complete += delegate(TrackEntry e) {
                    if (role != null)
                    {
                        role.del();
                    }
                };
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Decoys tracked for replacement; it holds only the most recent one.
        /// </summary>
        private List<Game_Role> _manualList = new List<Game_Role>();


        /// <summary>
        /// When _limitNum is positive, every tracked decoy is removed before the new one is
        /// recorded, whatever the value of _limitNum. When it is not positive, nothing is tracked.
        /// </summary>
        private void ReplaceOldIfNeed(Game_Role role)
        {
            if (_limitNum <= 0)
            {
                return;
            }

            RemoveAllManual();
            _manualList.Add(role);
        }

        private void RemoveAllManual()
        {
            // Only decoys still alive are ended; the list is cleared either way.
            for (var i = _manualList.Count - 1; i >= 0; --i)
            {
                var inst = _manualList[i];
                if (inst != null && inst.rIsAlive)
                {
                    DelFakeImp(inst);
                }
            }

            _manualList.Clear();
        }

        /// <summary>
        /// Ends every tracked decoy when this event component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            RemoveAllManual();
        }
    }
}
