/*
 * A teleport strike: the role opens a hole, vanishes, reappears at the player's position and hits
 * the player if they are within _atkDis. The coAction coroutine pays mana and restarts the
 * cooldown at once, then steps through the make-hole, disappear and appear clips with timed waits.
 * Animation events named "ji_fang" spawn the hole and later the blade and hit. Update keeps the
 * trail effect on the role's bone while _fxTrail is set. stopAction ends the trail and, on cancel,
 * reveals the role and removes the landing effects.
 */
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_fallenKnight_portal : Game_RoleSkill
    {
        #region play
        [SerializeField] private float _atkDis = 6f;
        [SerializeField] private float _timeDisappear = 0.5f;
        [SerializeField] private float _timeHint = 2f;
        #endregion

        [Header("------")]
        [SerializeField] private string _clipMakeHole;
        [SerializeField] private string _clipDisappear;
        [SerializeField] private string _clipAppear;
        [SerializeField] private RefGameObject _pfbFxHole;
        [SerializeField] private RefGameObject _pfbFxLight;
        [SerializeField] private RefGameObject _pfbFxHint;
        [SerializeField] private RefGameObject _pfbFxTrail;
        [SerializeField] private RefGameObject _pfbFxBlade;
        [SerializeField] private RefGameObject _pfbFxHit;

        [SerializeField] private Game_RoleAudio _sndCreateHole;
        [SerializeField] private Game_RoleAudio _sndJumpIn;
        [SerializeField] private Game_RoleAudio _sndJumpOut;

        /// <summary>
        /// The trail is set by makeFxTrail after the reappearance and cleared in stopAction; Update
        /// only moves it while it is non-null.
        /// </summary>
        private Game_Fx _fxTrail;
        private Game_Fx _fxHint;
        private Game_Fx _fxLight;

        private const string _boneName = "bone";

        protected void Update()
        {
            updateCd();
            if (_fxTrail != null && _role != null)
            {
                _fxTrail.transform.position = _role.getBonePos(_boneName);

                var dir = _fxTrail.rTrans.localEulerAngles;
                // The trail's yaw follows the skeleton transform and turns 180° more when the
                // skeleton is not flipped; the Z tilt is always -16.
                if (_role.rAni.Skeleton.FlipX == false)
                    dir.y = _role.rSkTrans.localEulerAngles.y + 180f;
                else
                    dir.y = _role.rSkTrans.localEulerAngles.y;

                dir.z = -16;

                _fxTrail.rTrans.localEulerAngles = dir;
            }
        }
        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;

            if (!isCdOK())
                return false;

            if (!isManaOk())
                return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;

                return true;
            }

            if (isKeyDown)
            {
                // The target is always the level's player, not an AI target, and no range check
                // happens before acting.
                var target = Game_Level.rwInst.rPlayer;
                if (target == null || !target.rIsAlive)
                    return false;


                return _role.action(this, target);
            }

            return false;
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Mana and cooldown are paid at the start, so they are spent even if the action is
            // cancelled later.
            costMana();
            cdReset();

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            var retTime = playAniWithEvts(_role, _clipMakeHole, null, (key) =>
            {
                if (key.Equals("ji_fang"))
                {
                    Ex.fmod_play(_sndCreateHole, _role);
                    makeHole();
                }
            });

            yield return new WaitForSeconds(retTime);

            toStealth(true);
            Ex.fmod_play(_sndJumpIn, _role);
            retTime = playAniWithEvts(_role, _clipDisappear);
            yield return new WaitForSeconds(retTime);

            _role.disappear(true);
            yield return new WaitForSeconds(_timeDisappear);

            // If there is no target, the role lands where it stands. An invalid landing spot is
            // replaced by the blocked point that findLineBlockedPos returns on the line from the
            // role to the target, with 1f.
            var targetPos = target != null ? target.rTrans.position : _role.rTrans.position;
            if (!Game_ExFunc.checkStandPosValid(targetPos))
            {
                targetPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, targetPos, 1f);
            }

            setAppearFx(targetPos);
            // During this wait the light and the AOE hint mark the landing spot, while the role
            // stays hidden and stealthed.
            yield return new WaitForSeconds(_timeHint);

            _role.rTrans.position = targetPos;
            _role.disappear(false);

            // The landing markers are swapped for the trail just as the role reappears.
            endFxLight();
            makeFxTrail();

            Ex.fmod_play(_sndJumpOut, _role);

            retTime = playAniWithEvts(_role, _clipAppear, null, (key) =>
            {
                if (key.Equals("ji_fang"))
                {
                    if (_pfbFxBlade.loaded != null)
                    {
                        var fxBlade = Instantiate(_pfbFxBlade.loaded, _role.getBonePos("atk"), Quaternion.identity);
                        var fxScript = fxBlade.GetComponent<Game_Fx>();
                        fxScript.setDir(_role.rwDir);
                    }
                    // The strike is decided at the appear-clip event, against the target's current
                    // position, so a target that moved out of range during the hint takes no hit.
                    hitTarget(target);
                }
            });

            yield return new WaitForSeconds(retTime);
            yield return null;
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // Only a cancel needs to reveal the role and clear the landing effects, since the
            // normal path has already done both.
            if (isCancel)
            {
                _role.disappear(false);
                endFxLight();
            }

            if (_fxTrail != null)
                _fxTrail.end();
            _fxTrail = null;

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        private void toStealth(bool open)
        {
            // Stealth turns off the collider and role checks.
            _role.rMisc._col.enabled = !open;
            _role.rMisc._isCheckRole = !open;
            _role.rwStealth = open;
        }    

        private void endFxLight()
        {
            if (_fxLight != null)
            {
                _fxLight.end();
                _fxLight = null;
            }

            if (_fxHint != null)
            {
                _fxHint.end();
                _fxHint = null;
            }
        }

        private void makeHole()
        {
            Vector3 bonePos = _role.getBonePos("atk");
            Instantiate(_pfbFxHole.loaded, bonePos, Quaternion.identity);
        }
        private void setAppearFx(Vector3 targetPos)
        {
            var fxObj = Instantiate(_pfbFxLight.loaded, targetPos, Quaternion.identity);
            _fxLight = fxObj.GetComponent<Game_Fx>();
            _fxLight.setDir(_role.rwDir);

            // The hint is built with _atkDis as its size, so it shows the same radius hitTarget
            // uses.
            _fxHint = Game_ExFunc.instFxAOE(_pfbFxHint.loaded, _atkDis, targetPos);
        }

        private void makeFxTrail()
        {
            if (_pfbFxTrail.loaded == null)
                return;

            var obj = Instantiate(_pfbFxTrail.loaded, _role.getBonePos(_boneName), Quaternion.identity);
            _fxTrail = obj.GetComponent<Game_Fx>();
        }

        private bool checkTargetInRange(Game_Role target, float dis)
        {
            if (target == null || !target.rIsAlive)
                return false;

            // Distance is measured on the horizontal plane only, with a strict bound. For example,
            // with dis 6, an offset of (3, 5, 4) gives 9 + 16 = 25, which is under 36, so it hits
            // whatever the height.
            var dir = target.rTrans.position - _role.rTrans.position;
            dir.y = 0;
            return dir.sqrMagnitude < (dis * dis);
        }

        private void hitTarget(Game_Role target)
        {
            if (!checkTargetInRange(target, _atkDis))
                return;

            if (_pfbFxHit.loaded != null)
                Game_ExFunc.instFxHit(_pfbFxHit.loaded, target, _role);

            onHit(_role, target, this);
        }
    }
}
