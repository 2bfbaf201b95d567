/*
 * A hold-to-charge attack built on the press base skill. coAction plays an optional start clip,
 * then on each frame while the hold lasts and mana holds out, it drains mana and raises a charge
 * rate toward its maximum. It shows that rate as a percentage on a number UI. On release it shows
 * the final value, retargets the closest opposing role and plays the end clip, whose "da" event
 * adds the charge to the attack rate. The UI is made once per skill and destroyed with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_MulAtk_Press : Game_RoleSkill_PressBase
    {
        [SerializeField] private float _atkRateMax;
        [SerializeField] private float _atkRateAddPreSec;
        [SerializeField] private RefGameObject _rateUIPfb;
        [SerializeField] private string _fire_full_event = null; // 预留为了触发引导事件

        private Ui_Skill_ExNumber _rateUI;

        public override void init(Game_Role role)
        {
            base.init(role);
            if (_rateUI == null)
            {
                _rateUI = Instantiate(_rateUIPfb.loaded).GetComponent<Ui_Skill_ExNumber>();
                _rateUI.init(this, "%");
            }

            // Roles whose name starts with "substitute" get their UI text moved 100 units up.
            if (role.name.StartsWith("substitute"))
            {
                _rateUI.setTextOffsetPos(Vector2.up * 100);
            }
        }

        public override IEnumerator coAction(Game_Role target)
        {
            openInput();
            _keepAction = true;
            setSkillSpeed(new[] { _clipStart, _clipEnd });
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");
            if (!string.IsNullOrEmpty(_clipStart))
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart, target));
            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");
            _rateUI.numUITo(true, "0");
            var atkRate = 0f;
            var pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime, true);
            _waitTime = 0;
            var fire_full_event = false;
            while (_keepAction)
            {
                if (!isManaOk(Glb.rGameDTime)) break;
                costMana(Glb.rGameDTime);
                if (_waitTime < pressTime)
                {
                    // Charging speeds up with the charge-up rate but never drops below a tenth of
                    // normal speed: with pressTime 2, a maximum of 1.5 and no bonus, one second
                    // gives a rate of 0.75 and shows 75; a bonus of 1 doubles the speed.
                    _waitTime += Glb.rGameDTime * (1f + _chargeUpRate).max(0.1f);
                    atkRate = Mathf.Lerp(0, _atkRateMax, _waitTime / pressTime);
                    _rateUI.UpdateText(string.Format("{0}", (int)(100f * atkRate)));
                }
                else if (!fire_full_event && _fire_full_event.isNotNull())
                {
                    fire_full_event = true;
                    fireEvts(_fire_full_event, _role, target, this);
                }

                move(false);
                yield return null;
            }

            atkRate = atkRate.min(_atkRateMax);
            _rateUI.endNumFx(string.Format("{0}", (int)(100f * atkRate)));

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // The target is chosen again at release as the closest role on the opposing layer.
            target = Game_ExFunc.getRole_closest(_role.rTrans.position, Game_ExFunc.getOppositeLayerE(_role));
            if (_clipEnd.isNotNull())
            {
                var rTime = playAniWithEvts(_role, _clipEnd, target, evt =>
                {
                    if (evt == "da")
                        changeAtk(atkRate, _waitTime);
                });
                yield return new WaitForSeconds(rTime);
            }

            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            // Only a cancel hides the number UI; a normal end leaves it as endNumFx set it.
            if (isCancel && _rateUI != null)
                _rateUI.numUITo(false, "");

            base.stopAction(isCancel);
        }

        private void OnDestroy()
        {
            if (_rateUI == null) return;
            CommonCode.Ex_GameObject.safeDestory(_rateUI.gameObject);
        }

        private void changeAtk(float rate, float time)
        {
            // The charge is added to the skill's own attack rate: a base of 1.2 plus a charge of
            // 0.75 stores 1.95 as a dynamic value, and a substitute writes it to its summoner's
            // main attack skill instead.
            var atkRate = Ex.getProp(rRunData, eRoleSkillPropType.atkP_roleRate, true) + rate;
            if (_role._misc.IsSubstitute)
            {
                _role.rwSummoner?.rMainAttckSkill?.addDynamicVal(eRoleSkillPropType.atkP_roleRate, atkRate);
            }
            else
            {
                addDynamicVal(eRoleSkillPropType.atkP_roleRate, atkRate);
            }
        }
    }
}
