/*
 * Runs a charged press skill built on Game_RoleSkill_PressBase. While the press lasts, it drains
 * mana each frame, lets the role move, and accumulates charge time faster with a higher
 * _chargeUpRate. The charge stops when _keepAction is cleared, when pressTime is exceeded, or when
 * mana runs out. The role holds this skill as a cell from the start of coAction until stopAction.
 * When the end clip emits "ji_fang", makeDamage scales _totalDamage by a charge-dependent rate,
 * stores the result as damage_ex_p, and hits every role in the radius around the caster.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    //-------------------------------------------------------------------------------------
    public class Game_RoleSkill_AssimilateDamage : Game_RoleSkill_PressBase
    {
        //-------------------------------
        [SerializeField] private float _damageUpRate = 0.2f;
        [SerializeField] private ValMinMax _damageRate;
        [SerializeField] private CommonCode.RefGameObject _hitFxPfb = null;
        [SerializeField] private Game_RoleAudio _sndHit;

        //-------------------------------
        private float _totalDamage;

        //-------------------------------
        //执行
        public override IEnumerator coAction(Game_Role target)
        {
            openInput();

            // The loop below keeps running until _keepAction is cleared elsewhere or one of the
            // break conditions is met.
            _keepAction = true;

            _role.addCell(this);

            setSkillSpeed(_clipEnd);

            // Zeroed on each activation, so the damage that makeDamage stores starts from 0 every
            // time the skill is cast.
            _totalDamage = 0;

            //----------------------
            //触发事件
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this,"press");

            var pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime, true);
            _waitTime = 0;
            while (_keepAction)
            {
                if (_waitTime > pressTime)
                    break;

                //扣除药剂
                if (!isManaOk(Glb.rGameDTime))
                    break;

                costMana(Glb.rGameDTime);

                move(false);
                // Charge grows faster with _chargeUpRate: at 0.5 it grows 1.5 times per second of
                // real time. The factor never drops below 0.1, so the charge always advances.
                _waitTime += Glb.rGameDTime * (1+ _chargeUpRate).max(0.1f) ;
                yield return null;

            }

            // The final frame can overshoot, so the charge is capped at pressTime before it is
            // used for damage.
            _waitTime = _waitTime.min(pressTime);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            if (_clipEnd.isNotNull())
            {
                var time = playAniWithEvts(_role, _clipEnd, target, key =>
                {
                    if (key == "ji_fang")
                    {
                        makeDamage(_waitTime);
                    }
                });

                yield return new WaitForSeconds(time);
            }

            stopAction(false);
        }

        //造成伤害
        private void makeDamage(float waitTime)
        {
           
            Ex.fmod_play(_sndHit, _role);

            var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            var targetPos = _role.rTrans.position;

            // Uses this skill's own hit effect when it is loaded, and otherwise the replacement
            // hit effect.
            var pfb = _hitFxPfb.loaded != null ? _hitFxPfb : getRepHitFx();
            var hitFxReplace = getRepFx(pfb);

            Action<Game_Role, Game_Role[]> onHitOneFunc = (Game_Role hitOne, Game_Role[] hitList) => 
            {
                //特效
                Game_ExFunc.instFxHit(hitFxReplace, hitOne, _role);

                var dir = hitOne.rTrans.position - targetPos;
                // A role standing exactly on the caster's position would have no push direction,
                // so the caster's facing is used instead.
                if (dir == Vector3.zero)
                    dir = _role.rwDir;

                // The damage depends on how many roles the same area check hit.
                var damage = getOverlapDamage(hitList.Length);

                onHit(_role, hitOne, this, damage, dir);
            };

            //算damage_ex_p
            //ex_p为战斗力补正，这里要增幅
            //包括chargeupRate，每秒增加0.2
            Ex.setProp(rRunData, eRoleSkillPropType.damage_ex_p, _totalDamage.max(0) * calcuateDamageRate(waitTime), false);

            checkArea(_role, radius, targetPos, null, onHitOneFunc, true);

        }

        private float calcuateDamageRate(float time)
        {
            // The rate grows linearly with charge time and is capped at the maximum. Example: _min
            // 1, time 2, _chargeUpRate 0, _damageUpRate 0.2 gives 1 + 2 × 0.2 = 1.4; with _max 1.3
            // the result is 1.3.
            return (_damageRate._min+time *((1+_chargeUpRate)*_damageUpRate)).min(_damageRate._max);
        }

        //停止行为
        public override void stopAction(bool isCancel)
        {

            // Removes the cell that coAction added before base.stopAction runs.
            _role.removeCell(this);
            base.stopAction(isCancel);
        }

    }

}
