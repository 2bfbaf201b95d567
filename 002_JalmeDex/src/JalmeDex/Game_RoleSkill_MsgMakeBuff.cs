/*
 * A toggled skill, not an action skill, that stays on while mana lasts. A key press starts
 * coBuffArea, which adds the skill to the role as a cell, plays its clip at the computed skill
 * speed, then drains mana each frame. A second press, or running out of mana, fires "end", removes
 * the cell and clears the handle. isActived reports whether the toggle is on.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_MsgMakeBuff : Game_RoleSkill
    {
        [Header("------")] [SerializeField] private RefGameObject[] _targetBuffs;

        [SerializeField] private RefGameObject[] _casterBuffs;

        [SerializeField] private string _clip;

        private IEnumerator _coBuff;

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none) return true;
            // Mana is needed only to switch on; switching off is always allowed.
            if (_coBuff == null && !isManaOk()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null)) return false;
                return true;
            }

            if (!isKeyDown) return false;

            if (_coBuff != null)
            {
                fireEvts("end", _role, null, this);
                _role.removeCell(this);
                StopCoroutine(_coBuff);
                _coBuff = null;
            }
            else
            {
                fireEvts("ready", _role, null, this);
                // The handle is assigned before StartCoroutine runs the first step, so isActived
                // is already true during that step.
                StartCoroutine(_coBuff = coBuffArea());
            }

            return true;
        }

        public override bool isActived()
        {
            return _coBuff != null;
        }

        private IEnumerator coBuffArea()
        {
            _role.addCell(this);
            setSkillSpd();
            yield return new WaitForSeconds(playAniWithEvts(_role, _clip));
            // One more frame passes after the clip before the mana drain begins.
            yield return null;
            while (true)
            {
                if (!_role.rIsAlive) yield break;
                // Mana is checked and charged with the frame's game delta time, so the cost
                // follows elapsed time, not frame count.
                if (isManaOk(Glb.rGameDTime))
                {
                    costMana(Glb.rGameDTime);
                }
                else
                {
                    fireEvts("end", _role, null, this);
                    _role.removeCell(this);
                    _coBuff = null;
                    yield break;
                }

                yield return null;
            }
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clip);
            calculateSkillSpd();
        }

        private void OnDestroy()
        {
            _role.removeCell(this);
        }

        /// <summary>
        /// Gives each caster buff to the caster and each target buff to the target, all with the
        /// same power and buff time from the run data.
        /// </summary>
        private void addBuffs(Game_Role caster, Game_Role target)
        {
            int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
            var buffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
            foreach (var rgo in _casterBuffs)
                caster.addBuff(rgo.loaded, caster, this, power, buffTime);
            foreach (var rgo in _targetBuffs)
                target.addBuff(rgo.loaded, caster, this, power, buffTime);
        }
    }
}
