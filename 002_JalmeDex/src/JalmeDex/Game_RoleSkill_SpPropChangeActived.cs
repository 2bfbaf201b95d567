/*
 * A toggled channel skill. A key-down press starts a coroutine that drains mana every frame and
 * applies the configured buffs once per interval. Another press, or running out of mana, ends it
 * with an "end" event and takes the skill back off the role's cells. Skills whose form type is not
 * none skip all of this and go through the role's action instead. Each buff tick either buffs only
 * the caster or hits every role found in a radius, depending on the radius property.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_SpPropChangeActived : Game_RoleSkill
    {
        #region vars
        [SerializeField]
        private float _timeInv = 1f;
        [Header("------")]
        [SerializeField]
        private RefGameObject[] _addBuffs;
        [SerializeField]
        private bool _affectEnemy;
        [SerializeField]
        private bool _skipCaster;
        [SerializeField]
        private string _clip;

        private bool _isFirstActive = true;
        private Transform _trans;
        private IEnumerator _coProcess;
        private int _lastUpdateFrame = -1;

        [Header("---spPropChange---")]
        [SerializeField]
        private Game_RolePropChange[] _changes;
        #endregion

        public override bool isActionSkill()
        {
            return false;
        }
        /// <summary>
        /// Form-type skills are always usable. Mana is checked only while the channel is not
        /// running, so the toggle-off press is not blocked by low mana. The cooldown is checked in
        /// both cases.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            if (_coProcess == null)
            {
                if (!isManaOk())
                    return false;

            }
            if (!isCdOK())
                return false;
            return true;
        }
        /// <summary>
        /// Key-up presses are ignored. A key-down press stops the running channel or starts a new
        /// one.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null))
                    return false;
                return true;
            }

            if (!isKeyDown)
                return false;

            if (_coProcess != null)
            {
                fireEvts("end", _role, null, this);
                StopCoroutine(_coProcess);
                _coProcess = null;
                _role.removeCell(this);
            }
            else
            {
                _role.addCell(this);

                fireEvts("ready", _role, null, this);

                // The coroutine is stored before it starts, so isActived reports true from this
                // call on.
                StartCoroutine(_coProcess = coProcess());
            }
            return true;
        }
        public override bool isActived()
        {
            return _coProcess != null;
        }
        private void Awake()
        {
            _trans = transform;
        }

        /// <summary>
        /// On the very first tick in this component's lifetime, the clip and the "run" event are
        /// skipped. _isFirstActive is only ever cleared, so every later tick plays the clip and
        /// fires "run".
        /// </summary>
        private void buff_affect()
        {
            _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);

            if (Ex.isNotNull(_clip) && !_isFirstActive)
            {
                var track = _role.changeAni(_clip, false, true);
                // When the clip finishes, the animation is changed to the empty clip name with
                // looping on.
                track.Complete += (e) =>
                {
                    _role.changeAni("", true, true);
                };
            }
            if (_isFirstActive)
                _isFirstActive = false;
            else
                fireEvts("run", _role, null, this);

            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            // A radius below 0.1 means the buffs go only onto the caster. A larger radius switches
            // to the area search below.
            if (radius < 0.1f)
            {
                int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
                float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
                foreach (var one in _addBuffs)
                {
                    if (one != null)
                    {
                        _role.addBuff(one.loaded, _role, this, power, exBuffTime);
                    }
                }
            }
            else
            {
                int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
                int overlapPower = Ex.getPropInt(rRunData, eRoleSkillPropType.buff_overlapPower);
                float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);

                checkArea(_role, radius, _trans.position, 
					(Game_Role hitOne) => {
						// The area filter drops null and dead roles, and drops the caster too when
						// _skipCaster is set.
						if (hitOne == null || !hitOne.rIsAlive)
							return false;
						if (_skipCaster && hitOne == _role)
							return false;
						return true;
					}
						,
					(Game_Role hitOne, Game_Role[] hitList) =>
					{
						foreach (var one in _addBuffs)
						{
							if (one.loaded == null)
								continue;
							// With a positive overlapPower, power grows by the number of roles
							// hit. For example, power 2 with 3 roles hit gives 5.
							hitOne.addBuff(one.loaded, _role, this,
								overlapPower > 0 ? (power + hitList.Length) : power, exBuffTime);
						}
					}, _affectEnemy);
            }
        }

        /// <summary>
        /// The cooldown resets as the channel starts, and the first check waits one frame.
        /// timeStamp starts at 0, so the first buff lands on the first tick. With _timeInv 1 and a
        /// frame delta of 0.25, timeStamp goes 1, 0.75, 0.5, 0.25, 0, and the next buff comes one
        /// frame after it reaches 0, which is 1.25s later.
        /// </summary>
        private IEnumerator coProcess()
        {
            cdReset(true);

            yield return null;
            float timeStamp = 0f;
            while (true)
            {
                if (!_role.rIsAlive)
                    yield break;
                // Mana is checked and spent against this frame's game delta, so the drain scales
                // with time rather than with frame count.
                if (isManaOk(Glb.rGameDTime))
                {
                    costMana(Glb.rGameDTime);
                    if (timeStamp > 0f)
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
                    // Running out of mana does the same teardown as a manual stop in use.
                    fireEvts("end", _role, null, this);
                    _coProcess = null;
                    _role.removeCell(this);
                    yield break;
                }
                yield return null;
            }
        }
    }
}
