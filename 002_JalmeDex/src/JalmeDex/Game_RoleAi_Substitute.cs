/*
 * Drives a summoned substitute role that keeps charging and releasing a press-type skill. After
 * init spawns its effects, activation enters an idle step that waits at least the skill's
 * cooldown, then a press loop. Each press starts the skill with no target and waits for the charge
 * to finish and a valid target, searching for the closest each frame. It then faces the target,
 * releases, waits until the role can act, and starts the next press directly. Around each press it
 * raises the summoner's main attack charge-up rate and takes the raise back afterwards, tracking
 * the applied amount in the shared Glb.SubstituteShowPress.
 */
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Game_RoleAi_Substitute: IGame_RoleAi
    {
        [SerializeField]  RefGameObject _fxEnter;
        [SerializeField]  RefGameObject _fxStay;
        [SerializeField]  Game_RoleSkill_PressBase _castSkill;
        /// <summary>
        /// Skill names for which the range check is skipped, compared with _castSkill's object
        /// name.
        /// </summary>
        [SerializeField]  List<string> _ignoreSkill;

        /// <summary>
        /// Property mods scanned for a chargeUpRate entry when boosting the summoner's main attack
        /// skill.
        /// </summary>
        Game_RoleSkill_PropMod[] _exSkillProp;

        static IProduct create(object[] msg)
        {
            var gameObject = Ex.getVal<GameObject>(msg, 0);
            if (gameObject == null)
            {
                return null;
            }

            return gameObject.AddComponent<Game_RoleAi_Substitute>();
        }

        protected override void onInit()
        {
            base.onInit();

            // The enter effect goes at the role and the stay effect 0.65 units above it, both
            // parented so they move with the role.
            if (_fxEnter.loaded != null)
            {
                var fx = Instantiate(_fxEnter.loaded, _role.rTrans.position, Quaternion.identity);
                fx.transform.parent = _role.rTrans;
            }

            if (_fxStay.loaded != null)
            {
                var posDis = new Vector3(0f, 0.65f);
                var fx = Instantiate(_fxStay.loaded, _role.rTrans.position+posDis, Quaternion.identity);
                fx.transform.parent = _role.rTrans;
            }
        }

        void CloneProp()
        {
            Game_Role rwSummoner = _role.rwSummoner;
            if (rwSummoner == null || !rwSummoner.rIsAlive)
            {
                return;
            }

            _role.rwOriginalAtkSpd = rwSummoner.rwOriginalAtkSpd;
            _role.rwOirginalCastSpd = rwSummoner.rwOirginalCastSpd;

            Game_Role_Property[] mainPlayerProp = rwSummoner.getFData();
            int mainPlayerProp_n = mainPlayerProp.Length;
            int copyProp_n = _role.rLvData.Length;
            for (int i = 0; i < mainPlayerProp_n; ++i)
            {
                var name = mainPlayerProp[i];
                float value = Ex.getProp(mainPlayerProp, name._type, rwSummoner);
                if (i < copyProp_n)
                {
                    Ex.setProp(_role.rLvData, name._type, value);
                }
            }
        }

        /// <summary>
        /// 技能蓄力提升
        /// </summary>
        void RoleSkillChargeUpRate(int typ)
        {
            // typ 1 applies the boost before a press and typ 2 removes it after.
            // Glb.SubstituteShowPress holds the applied amount, and non-zero means a boost is in
            // place. So a second typ 1, or a typ 2 with nothing applied, returns early.
            Game_RoleSkill rMainAttckSkill = _role.rwSummoner.rMainAttckSkill;

            // With no mod list, any recorded boost is subtracted from the main attack skill (only
            // while its rate is still positive), and the record is cleared.
            if (_exSkillProp == null && Glb.SubstituteShowPress!=0)
            {
                if (rMainAttckSkill.rBaseData[(int)eRoleSkillPropType.chargeUpRate]._val > 0)
                {
                    Ex.mod(rMainAttckSkill.rBaseData, rMainAttckSkill.rBaseData, eOp.add, eRoleSkillPropType.chargeUpRate, -Glb.SubstituteShowPress);
                }
                Glb.SubstituteShowPress = 0;
                return;
            }

            if (typ == 1 && Glb.SubstituteShowPress != 0)
            {
                return;
            }

            if (typ == 2 && Glb.SubstituteShowPress == 0)
            {
                return;
            }

            foreach (var it_exSkill in _exSkillProp)
            {
                //技能蓄力提升
                if (it_exSkill._prop._type == eRoleSkillPropType.chargeUpRate && rMainAttckSkill != null)
                {
                    // typ 1 records the mod's value and applies it with the mod's own operation;
                    // typ 2 applies the same operation with the negated value. Example: an add mod
                    // of 0.3 adds 0.3 on press and adds -0.3 on release, which restores the
                    // starting rate.
                    if(typ == 1)
                    {
                        Glb.SubstituteShowPress = it_exSkill._prop._val;
                        Ex.mod(rMainAttckSkill.rBaseData, rMainAttckSkill.rBaseData, it_exSkill._op, it_exSkill._prop._type, Glb.SubstituteShowPress);
                    }
                    else if(typ == 2)
                    {
                        // The removal is skipped when the rate is not positive, but the record is
                        // cleared either way.
                        if (rMainAttckSkill.rBaseData[(int)it_exSkill._prop._type]._val > 0)
                        {
                            Ex.mod(rMainAttckSkill.rBaseData, rMainAttckSkill.rBaseData, it_exSkill._op, it_exSkill._prop._type, -Glb.SubstituteShowPress);
                        }
                        Glb.SubstituteShowPress = 0;
                    }
                    break;
                }
            }
        }

        public override void to(bool bActive)
        {
            // Enabling restarts from idle, and disabling clears the current AI routine.
            enabled = bActive;

            if (bActive)
            {
                changeAi(coIdle());
            }
            else
            {
                changeAi(null);
            }
        }

        /// <summary>
        /// Horizontal range test: totem attack distance plus both collider sizes, at least 1,
        /// compared squared against the flat distance.
        /// </summary>
        bool isTargetInAtkRange(Game_Role target, Game_RoleSkill currSkill)
        {
            if (target == null)
            {
                return false;
            }

            if (currSkill == null)
            {
                return false;
            }

            var posDis = target.rTrans.position - _role.rTrans.position;
            posDis.y = 0;
            var sqrDis = posDis.sqrMagnitude;
            float atkDis = currSkill.getTotemAtkDis() + _role.rMisc._colSize + target.rMisc._colSize;
            atkDis = Mathf.Max(1f, atkDis);
            if (sqrDis > atkDis * atkDis)
            {
                return false;
            }

            return true;
        }

        public override void onNotify(Game_Role target, Game_Role sender)
        {
            // A notified target is taken only when none is held.
            if (_target != null)
            {
                return;
            }

            _target = target;
        }

        /// <summary>
        /// Locking a target restarts from idle, so the cooldown wait runs again before the next
        /// press.
        /// </summary>
        protected override void onLockTarget(Game_Role target)
        {
            _target = target;
            changeAi(coIdle());
        }

        IEnumerator coIdle()
        {
            _role.changeAni("", true, true);
            _role.updateGrid();

            // Waits the skill's cooldown but never less than 0.2 s: a cooldown of 1.5 waits 1.5,
            // and a cooldown of 0 waits 0.2.
            float wait = Ex.max(Ex.getProp(_castSkill.rRunData, eRoleSkillPropType.cd), 0.2f);
            yield return new WaitForSeconds(wait);

            changeAi(coPress());
        }

        IEnumerator coPress()
        {
            // The range check is dropped when the cast skill's name appears in _ignoreSkill.
            bool isIgnoreAtkRange = false;
            if (_ignoreSkill.Count > 0)
            {
                for (int i = 0; i < _ignoreSkill.Count; i++)
                {
                    if (_ignoreSkill[i] == _castSkill.name)
                    {
                        isIgnoreAtkRange = true;
                        break;
                    }
                }
            }

            RoleSkillChargeUpRate(1);
            // Charging starts without a target; a target is only required once the charge is full.
            _castSkill.use(true, "AIMode", "NoTarget");
            // The loop exits when the skill object is destroyed (Unity null check) or once a fully
            // charged skill has a valid target. Each pass yields a frame first.
            while (_castSkill)
            {
                yield return null;

                if (_castSkill.rIsFinishCharge)
                {
                    if(!checkTarget(_target, _castSkill, isIgnoreAtkRange))
                    {
                        // A full charge with no valid target keeps the skill held while the
                        // closest target is searched each frame.
                        searchTarget_closest();
                        continue;
                    }
                    else
                    {
                        var posDis = _target.rTrans.position - _role.rTrans.position;
                        posDis.y = 0f;
                        _role.rwDir = posDis.normalized;
                        break;
                    }
                }
            }

            // Release and the follow-up only happen if the skill still exists; otherwise the
            // routine ends with no next state.
            if (_castSkill)
            {
                _castSkill.use(false);
                while (!_role.canAction(false))
                {
                    yield return null;
                }
                // The charge-up boost is taken back only after the role can act again. The routine
                // then chains straight into the next press, skipping the idle cooldown wait.
                RoleSkillChargeUpRate(2);
                _role.updateGrid();
                changeAi(coPress());
            }
        }

        /// <summary>
        /// Rejects null, dead, stealthed and fake-killed targets, and out-of-range ones unless the
        /// range check is ignored.
        /// </summary>
        bool checkTarget(Game_Role target, Game_RoleSkill skill, bool isIgnoreAtkRange)
        {
            if (target == null)
            {
                return false;
            }

            if (!target.rIsAlive)
            {
                return false;
            }

            if (target.rwStealth)
            {
                return false;
            }

            if (target.rwFakeKill)
            {
                return false;
            }

            if (!isIgnoreAtkRange && !isTargetInAtkRange(target, skill))
            {
                return false;
            }

            return true;
        }
    }
}
