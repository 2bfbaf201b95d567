/*
 * A held action skill that lifts the caster, grows a charge radius while the key is held and mana
 * lasts, then releases an expanding wave that damages each role inside it once per cast. use
 * starts coAction on key down, and on key up it clears _keepAction, which ends the charge loop.
 * coAction runs three phases in order: ready, charge and fire. The fire clip's "da" event starts
 * makeDamage, which widens the hit radius over time and calls hitCheck every frame. _hitList is
 * shared by coAction and hitCheck, and stopAction undoes the lift and hidden state if the cast is
 * cancelled while airborne.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkill_TheVoidPowerBox : Game_RoleSkill
    {
        [SerializeField] private string _clipStart;
        [SerializeField] private string _clipLoop;
        [SerializeField] private string _clipName;
        [SerializeField] private string _clipEnd;
        [SerializeField] private string _boneName;
        /// <summary>
        /// Caps the charged radius and also scales the wave length in makeDamage.
        /// </summary>
        [SerializeField] private float _radiusMax;
        /// <summary>
        /// Radius growth per second before the chargeUpRate prop multiplier is applied.
        /// </summary>
        [SerializeField] private float _radiusAddPreSec;
        /// <summary>
        /// Wave duration for a full-radius charge; smaller charges get a proportionally shorter
        /// wave.
        /// </summary>
        [SerializeField] private float _waveTime;
        [SerializeField] private float _addPosY;

        [SerializeField] private RefGameObject _readyHandFxPfb;
        [SerializeField] private RefGameObject _waveFxPfb;
        [SerializeField] private RefGameObject _hitFxPfb;



        /// <summary>
        /// Roles already damaged by the current cast. It is cleared at the start of each coAction,
        /// so repeated hitCheck calls hit a role at most once per cast.
        /// </summary>
        private HashSet<Game_Role> _hitList = new HashSet<Game_Role>();


        /// <summary>
        /// Set true when the action starts and cleared by use on key release; the charge loop stops
        /// on the first frame it is false.
        /// </summary>
        private bool _keepAction;
        private Game_Fx _readyHandFx;
        private Game_Role _shenti;
        /// <summary>
        /// _isFloating and _floatStartPosY let stopAction return a cancelled, still-lifted role to
        /// its starting height.
        /// </summary>
        private bool _isFloating;
        private float _floatStartPosY;

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }


        public override bool canUse()
        {
            // While a form type is set, the skill is usable regardless of the disable prop,
            // cooldown and mana.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
                return false;

            return true;
        }
        
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // In a form, the action starts without a target and skips checkUseCondition.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (isKeyDown)
            {
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;

                if (!checkUseCondition(target))
                    return false;

                return _role.action(this, target);
            }
            else
            {
                // Key release only ends the charge through _keepAction and starts nothing, so it
                // reports false.
                _keepAction = false;
                return false;
            }
        }

        /// <summary>
        /// Resets the skill duration, adds the fire clip's length to it, then recalculates skill
        /// speed from that total.
        /// </summary>
        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            _keepAction = true;
            _hitList.Clear();
            setSkillSpd();
            // Captured here so stopAction can reset that role's animation when the skill ends.
            _shenti = Glb<SeasonTheVoidBattle>.Inst.Shenti;
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");

            var startPosY = _role.rTrans.position.y;
            //...1 Ready
            if (CommonCode.Ex.isNotNull(_clipStart))
            {
                float readyTime = playAniWithEvts(_role, _clipStart);
                // The role is hidden from targeting and role checks while airborne; both are
                // restored after the fire clip plays or when the action is cancelled.
                _role.rwStealth = true;
                _role.rMisc._isCheckRole = false;
                _floatStartPosY = startPosY;
                _isFloating = true;
                // The lift lasts exactly the ready clip; DOKill after the wait stops any tween
                // still running.
                _role.rTrans.DOLocalMoveY(startPosY + _addPosY, readyTime).SetEase(Ease.InBounce);
                yield return new WaitForSeconds(readyTime);
                _role.rTrans.DOKill();
            }
            
            
            startFx();
            if (CommonCode.Ex.isNotNull(_clipLoop))
            {
                _role.changeAni(_clipLoop, true, false);
            }

            //...2 Charge
            float radiusCurrent = 0f;
            // The charge target is the smaller of the radius prop and _radiusMax, e.g. prop 8 and
            // _radiusMax 6 give 6.
            float radiusMax = CommonCode.Ex.min((Ex.getProp(rRunData, eRoleSkillPropType.radius)), _radiusMax);
            float waitTime = 0f;
            while (_keepAction && radiusCurrent < radiusMax)
            {
                // The chargeUpRate multiplier is floored at 0.1. For example, _radiusAddPreSec 4
                // with rate 0.5 grows 6 per second, while rate -2 is clamped to 0.1 and grows 0.4
                // per second.
                radiusCurrent += Glb.rGameDTime * (_radiusAddPreSec * CommonCode.Ex.max(1f + Ex.getProp(rRunData, eRoleSkillPropType.chargeUpRate), 0.1f));
                waitTime += Glb.rGameDTime;
                // Mana is checked before each frame's cost, so running out ends the charge at the
                // radius reached so far.
                if (!isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                costMana(Glb.rGameDTime);
                yield return null;
            }
            
            //...3 Fire
            endFx();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            if (CommonCode.Ex.isNotNull(_clipName))
            {
                // The callback captures the final radiusCurrent. If the key is released before any
                // charge frame, the radius stays 0 and no wave starts.
                float hitTime = playAniWithEvts(_role, _clipName, target, (key) =>
                {
                    if(key == "da" && radiusCurrent > 0.0001f)
                        StartCoroutine(makeDamage(radiusCurrent));
                });
                // The drop back to the starting height lasts for the fire clip.
                _role.rTrans.DOLocalMoveY(startPosY, hitTime).SetEase(Ease.OutBounce);
                yield return new WaitForSeconds(hitTime);
                _role.rTrans.DOKill(); 
                
                _role.rwStealth = false;
                _role.rMisc._isCheckRole = true;
                _isFloating = false;
            }

            if (CommonCode.Ex.isNotNull(_clipEnd))
            {
                float endTime = playAniWithEvts(_role, _clipEnd);
                yield return new WaitForSeconds(endTime);
            }
            
            // Normal completion passes false, so the cancel-only restore in stopAction is skipped.
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // On cancel, coAction's own restore never runs. The ready fx is ended, and a lifted
            // role is snapped back to _floatStartPosY with stealth and role checks restored.
            if (isCancel)
            {
                endFx();
                if (_isFloating)
                {
                    _role.rTrans.DOKill();
                    var p = _role.rTrans.localPosition;
                    p.y = _floatStartPosY;
                    _role.rTrans.localPosition = p;
                    _role.rwStealth = false;
                    _role.rMisc._isCheckRole = true;
                    _isFloating = false;
                }
            }

            if (_shenti)
                _shenti.changeAni("", true, true);
            
            // The cooldown restarts on both normal end and cancel.
            cdReset(true);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
        
        
        private IEnumerator makeDamage(float radius)
        {
            float waveTimeStamp = 0f;
            var pos = _role.getBonePos(_boneName);
            // The wave duration scales with the charged radius, e.g. _waveTime 1, radius 3 and
            // _radiusMax 6 give 0.5 s.
            float waveTime = _waveTime * radius / _radiusMax;
            if (_waveFxPfb.loaded != null)
            {
                var tar = GameObject.Instantiate(getRepFx(_waveFxPfb).loaded, Game_ExFunc.fitOnTerrain(pos), Quaternion.identity);
                // The wave fx is placed on the terrain below the bone and scaled by the radius.
                tar.transform.localScale = Vector3.one * radius;
            }
            // Each frame the check radius lerps from 0 toward the full radius. The final call
            // guarantees the full radius is checked even if the last frame stops short, or if
            // waveTime is 0 and the loop never runs.
            while (waveTimeStamp < waveTime)
            {
                waveTimeStamp += Glb.rGameDTime;
                float rate = waveTimeStamp / waveTime;
                
                hitCheck(Mathf.Lerp(0f, radius, rate), pos);
                yield return null;
            }
            hitCheck(radius, pos);
        }

        void hitCheck(float radius, Vector3 pos)
        {
            // Accepts only living roles not yet in _hitList.
            System.Func<Game_Role, bool> excludeFunc = (hitOne) =>
            {
                if (hitOne == null || !hitOne.rIsAlive)
                    return false;
                if (_hitList.Contains(hitOne))
                    return false;
                return true;
            };
            System.Action<Game_Role, Game_Role[]> hitFunc = (hitOne, hitList) =>
            {
                _hitList.Add(hitOne);
                // Uses the skill's own hit fx if loaded, otherwise getRepHitFx.
                RefGameObject effRef = _hitFxPfb.loaded != null ? _hitFxPfb : getRepHitFx();
                Game_ExFunc.instFxHit(getRepFx(effRef), hitOne, _role);
                Vector3 dir = hitOne.rTrans.position - pos;
                // A role standing exactly at the wave centre would give a zero direction, so the
                // caster's facing is used instead.
                if (dir == Vector3.zero)
                    dir = _role.rwDir;
                // Damage comes from getOverlapDamage with the number of roles found in this check.
                var dmg = getOverlapDamage(hitList.Length);
                onHit(_role, hitOne, this, dmg, dir);
            };
            checkArea(_role, radius, pos, excludeFunc, hitFunc, true);
        }

        private void startFx()
        {
            if (_readyHandFxPfb.loaded != null)
            {
                var readyFxRef = getRepFx(_readyHandFxPfb);
                // Spawned at bone "quan1" and kept in _readyHandFx so endFx can end it.
                _readyHandFx = GameObject.Instantiate(readyFxRef.loaded, _role.getBonePos("quan1"), Quaternion.identity).GetComponent<Game_Fx>();
            }
        }

        private void endFx()
        {
            // The reference is cleared after ending, so a later call, such as from stopAction on
            // cancel, does nothing.
            if (_readyHandFx != null)
            {
                _readyHandFx.end();
                _readyHandFx = null;
            }
        }
    }
}
