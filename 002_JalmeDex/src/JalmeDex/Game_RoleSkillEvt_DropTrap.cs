/*
 * Forces the caster's main attack skill to summon traps when that skill's form type matches
 * _checkType, and animates each summon dropping into place. With _isDropMax, forceSummonMax is
 * called and every summon in the returned list is animated; otherwise one summon is placed 1.5
 * units behind the caster. exEffect moves each summon to 1 unit above the caster's position, then
 * tweens it back to its placed spot in 0.1 seconds and spawns _onDropFx there.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
	/// 丢陷阱
	/// </summary>
    public class Game_RoleSkillEvt_DropTrap : Game_RoleSkillEvt
    {
        [SerializeField]
        /// <summary>
        /// 检测是否该丢陷阱
        /// </summary>
        private eRoleSkill_FormType _checkType = eRoleSkill_FormType.trap;

        [SerializeField]
        private RefGameObject _onDropFx;

        [SerializeField]
        private bool _isDropMax;

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (caster == null)
            {
                return;
            }

            // Nothing happens without a caster, a main attack skill, or a matching form type.
            Game_RoleSkill mainTrap = caster.rMainAttckSkill;

            if (mainTrap == null)
            {
                return;
            }

            if (mainTrap.getFormType() != this._checkType)
            {
                return;
            }
            // The point 1.5 units opposite the caster's facing is used only for the single-summon
            // path.
            Vector3 startPos = caster.rTrans.position - caster.rwDir * 1.5f;
            if (this._isDropMax)
            {
                Action<List<Game_Role>> onSummon = (List<Game_Role> summons) =>
                {
                    foreach (var item in summons)
                    {
                        exEffect(caster, item);
                    }
                };
                mainTrap.forceSummonMax(onSummon);
            }
            else
            {
                Action<Game_Role> onSummon = (Game_Role summon) =>
                {
                    exEffect(caster, summon);
                };
                mainTrap.forceSummon(startPos, onSummon);
            }
        }

        private void exEffect(Game_Role caster, Game_Role summon)
        {
            // The placed position is captured before the summon is moved, so the tween returns it
            // to where the summon call put it.
            Vector3 endPos = summon.rTrans.position;

            Vector3 startPos = caster.rTrans.position;
            startPos.y += 1;

            summon.rTrans.position = startPos;

            summon.rTrans.DOMove(endPos, 0.1f).SetEase(Ease.InSine).OnComplete(() =>
            {
                // The drop effect appears only after the 0.1-second drop finishes, at the final
                // position.
                if (_onDropFx.loaded != null)
                {
                    GameObject.Instantiate(_onDropFx.loaded, endPos, Quaternion.identity);
                }
            });
        }
    }
}
