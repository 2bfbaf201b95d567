/*
 * Toggles a buff aura. Each key press starts or stops a coroutine that drains mana every frame
 * and, every _timeInv seconds, applies the _addBuffs prefabs either to the caster alone or to
 * roles found in a radius around this component. The running coroutine is kept in _coBuffArea,
 * which also serves as the on/off state read by canUse and isActived. Running out of mana ends the
 * aura and raises "end". With _alwaysOn, Start launches a loop that costs no mana and runs while
 * the role lives, and key presses are ignored.
 */
using UnityEngine;
using System.Collections;
using System;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_SwitchSkill : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        float _timeInv = 1;

        [SerializeField]
        RefGameObject[] _addBuffs;

        [SerializeField]
        bool _affectEnemy;

        [SerializeField]
        bool _alwaysOn;

        [SerializeField]
        bool _skipCaster;

        [SerializeField]
        string _clip;

        IEnumerator _coBuffArea;
        Transform _trans;

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            // Mana is checked only when switching on, so an active aura can always be switched
            // off.
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (_coBuffArea == null && !isManaOk())
                return false;
            return true;
        }

		/// <summary>
		/// The first pulse clears this flag and nothing sets it again, so only the component's very
		/// first pulse skips the clip and the "run" event.
		/// </summary>
		bool _isFirstActive = true;
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
	 		if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;
                return true;
            }

            if (!isKeyDown)
                return false;
            if(_alwaysOn)
                return false;

            // A press while the aura runs stops it; a press while it is off starts it, with the
            // first pulse one frame later.
            if (_coBuffArea != null)
            {
                fireEvts("end", _role, null, this);

                StopCoroutine(_coBuffArea);
                _coBuffArea = null;
            }
            else
            {
                fireEvts("ready", _role, null, this);

                // The coroutine is stored in the field before StartCoroutine runs it, so isActived
                // already reports true.
                StartCoroutine(_coBuffArea = coBuffArea());
            }
            return true;
        }

        public override bool isActived()
        {
            return _coBuffArea != null;
        }

        void buff_affect()
        {
            _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
            if (Ex.isNotNull(_clip) && !_isFirstActive)
            {
                var tk = _role.changeAni(_clip, false, true);
                tk.Complete += e => { _role.changeAni(_role.getBaseAni(eAniTypeBase.stand), true, true); };
            }

            if (_isFirstActive)
            {
                _isFirstActive = false;
            }
            else fireEvts("run", _role, null, this);

            var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            // A radius under 0.1 means a self-buff: each non-null entry is added to the caster
            // with the power and buff_time values, and no area search happens.
            if (radius < 0.1f)
            {
                var power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
                var exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
                foreach (var l in _addBuffs)
                {
                    if (l == null)
                        continue;
                    _role.addBuff(l.loaded, _role, this, power, exBuffTime);
                }

                return;
            }

            var areaPower = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
            var overlapPower = Ex.getPropInt(rRunData, eRoleSkillPropType.buff_overlapPower);
            var areaBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);

            // Candidates must be alive; with _skipCaster, the caster is left out of its own aura.
            System.Func<Game_Role, bool> pred = hitOne =>
            {
                if (hitOne == null || !hitOne.rIsAlive)
                    return false;
                if (_skipCaster && hitOne == _role)
                    return false;
                return true;
            };
            System.Action<Game_Role, Game_Role[]> eachDo = (hitOne, hitList) =>
            {
                foreach (var l in _addBuffs)
                {
                    if (l.loaded == null)
                        continue;

                    // With buff_overlapPower above 0, each role's power grows by the number of
                    // roles hit: power 3 and four roles in range give 7 to each.
                    hitOne.addBuff(l.loaded, _role, this, overlapPower > 0 ? areaPower + hitList.Length : areaPower, areaBuffTime);
                }
            };

            // The area is centred on this component's transform, cached in Awake, not on the
            // role's position; _affectEnemy is passed through to checkArea.
            checkArea(_role, radius, _trans.position, pred, eachDo, _affectEnemy);
        }

        IEnumerator coBuffArea()
        {
            // Skipping one frame means the aura begins on the frame after the toggle.
            yield return null;
            float timeStamp = 0;
            while (true)
            {
                if (!_role.rIsAlive)
                    break;

                // Mana is charged every frame, scaled by game delta time, so the drain is per
                // second, not per pulse.
                if (isManaOk(Glb.rGameDTime))
                {
                    costMana(Glb.rGameDTime);

                    // timeStamp starts at 0, so the first pulse fires on the first loop frame.
                    // After that, with _timeInv 1 and frames of 0.02 s, the next pulse comes once
                    // the countdown reaches zero, about 50 frames later.
                    if (timeStamp > 0)
                    {
                        timeStamp -= Glb.rGameDTime;
                    }
                    else
                    {
                        timeStamp = _timeInv;

                        buff_affect();
                    }
                }
                else
                {
                    fireEvts("end", _role, null, this);
                    _coBuffArea = null;
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Same pulse timing as coBuffArea, but with no mana cost and no exit other than the role
        /// dying.
        /// </summary>
        IEnumerator coBuffArea_always()
        {
            yield return null;
            float timeStamp = 0;
            while (true)
            {
                if (!_role.rIsAlive)
                    break;
                
                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                }
                else
                {
                    timeStamp = _timeInv;

                    buff_affect();
                }

                yield return null;
            }
        }

        void Awake()
        {
            _trans = transform;
        }

        void Start()
        {
            if (_alwaysOn)
            {
                StartCoroutine(_coBuffArea = coBuffArea_always());
            }
        }
    }
}
