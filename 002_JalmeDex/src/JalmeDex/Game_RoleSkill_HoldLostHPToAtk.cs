/*
 * Runs a charge skill that drains the caster's current HP each frame while the key is held, then
 * turns the held time into bonus damage. The drain rate and the charge clock are both sped up by
 * _chargeUpRate, clamped to at least 0.1×.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_HoldLostHPToAtk : Game_RoleSkill_PressBase
    {
        /// <summary>
        /// Fraction of max HP lost per second at normal charge speed.
        /// </summary>
        [SerializeField] float _HPCastPerSec = 0.2f; //每秒掉多少血

        float _HPLostPerSec = 0;
        public override IEnumerator coAction(Game_Role target){
            this.openInput();

            _keepAction = true;
            this.setSkillSpeed(_clipStart, _clipEnd);

            // With 0.2 and _chargeUpRate 0.5 the drain is 0.3 of max HP per second. A factor below
            // 0.1 is raised to 0.1.
            _HPLostPerSec = _HPCastPerSec * (1 + this._chargeUpRate).max(0.1f);


            this.fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");
            if (_clipStart.isNotNull()){
                yield return new WaitForSeconds(this.playAniWithEvts(_role, _clipStart, target));
            }

            this.fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");


            var pressTime = this.rRunData.getProp(eRoleSkillPropType.pressTime, true);
            _waitTime = 0;

            while (_keepAction){
                yield return null;
                // _waitTime stops growing once it reaches pressTime, so it can overshoot by at
                // most one step.
                if (_waitTime < pressTime){
                    _waitTime += Glb.rGameDTime * (1 + this._chargeUpRate).max(0.1f);
                }

                move(false);
                // The HP drain continues for as long as the key is held, even after pressTime is
                // reached.
                HPProcess(Glb.rGameDTime * (1 + this._chargeUpRate).max(0.1f));
            }

            this.fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            calculateDamage(_waitTime);

            if (_clipEnd.isNotNull()){
                yield return new WaitForSeconds(this.playAniWithEvts(_role, _clipEnd, target, (string evt) => {
                }));
            }

            stopAction(false);
        }
        
        
        public override void stopAction(bool isCancel){
            base.stopAction(isCancel);
        }
        
        //加上本次蓄力要消耗的血量，如果不够，则不消耗，返回false
        bool HPProcess(float time)
        {
            var fData = _role.getFData();
            var hp = Ex.getProp(fData, eRolePropType.rtHp, _role);
            var hpmax = Ex.getProp(fData, eRolePropType.hp, _role);
            // With max HP 1000, a rate of 0.3 and a step of 0.02 s, this removes 6 HP.
            float minus = _HPLostPerSec * hpmax * time;
            var res = hp - minus;
            // A drain that would leave 1 HP or less is not applied at all, so the hold never kills
            // the caster.
            if (res > 1)
            {
                Ex.setProp(fData, eRolePropType.rtHp, res);
                return true;
            }
            else
                return false;
        }
        
        void calculateDamage(float holdTime)
        {
            var hp = Ex.getProp(_role.getFData(), eRolePropType.hp, _role);
            // With holdTime 2 and rate 0.3 the bonus is 0.6 × max HP. It is capped at 1 × max HP
            // however long the hold lasts.
            var res = hp * ((holdTime * _HPLostPerSec).min(1));
            this.addDynamicVal(eRoleSkillPropType.damage_ex_p, res);
        }
    }
}
