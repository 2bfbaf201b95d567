using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleSkillEvt_ChangeTarget : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition {
        [SerializeField] private RefGameObject _rolePfb;
        [SerializeField] private RefGameObject _targetBuffPfb;
        [SerializeField] private RefGameObject _changeFxPfb;
        [SerializeField] private RefGameObject _portalFxPfb;
        [SerializeField] private bool _targetOnlyPlayer;

        private Game_Role _role;
        private Game_Role _target;
        /// <summary>
        /// Set while the coroutine runs and cleared at its end. OnDestroy checks it to undo the
        /// takeover when this object goes away mid-run.
        /// </summary>
        private Game_Role _changedTarget;
        private Game_RoleSkill _skill;
        private Game_Role _bodyPig;
        private Game_Fx _selfPortalFx;
        private Game_Fx _targetPortalFx;
        private string _currentAni;

        /// <summary>
        /// The running coroutine, or null when idle. fire starts a new one only when this is null,
        /// so repeated fires during a takeover only overwrite _target.
        /// </summary>
        private IEnumerator _coChangeTarget;

        void Start() {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        /// <summary>
        /// Repeats the coroutine's teardown for the case where this object is destroyed before the
        /// loop ends. It always re-enables the guide flag when the guide instance exists.
        /// </summary>
        private void OnDestroy() {
            if (null != _coChangeTarget && _changedTarget)
            {
                _changedTarget.rEvtManager._onAtk -= onAtk;
                _changedTarget.rEvtManager._byAtk -= byAtk;
                _changedTarget.rAniComp.SetSpineAlpha(1);
                _changedTarget.rTrans.localScale = Vector3.one;
                _changedTarget.delBuff(_targetBuffPfb.rResName);
                // Releases the temporary base skill that was set from the target's first runtime
                // skill.
                _changedTarget.setTempBaseSkill(_changedTarget.rRtSkills[0].gameObject, false);
                if (_role)
                {
                    _changedTarget.removeImmuneRole(_role.rwSummoner);
                }

                if (_changedTarget.rIsAlive)
                {
                    _changedTarget.reCalRoleData(false);
                }
            }

            if (_selfPortalFx)
            {
                _selfPortalFx.selfEnd();
            }

            if (_targetPortalFx)
            {
                _targetPortalFx.selfEnd();
            }

            if (_bodyPig)
            {
                _bodyPig.del();
            }

            if (Vals_GuideMan.Inst)
            {
                Vals_GuideMan.Inst.rwCanCreateGuideMan = true;
            }
        }

        /// <summary>
        /// Refuses use without a caster AI or a live player, or while the player is fake-killed or
        /// carries buff_revive.
        /// </summary>
        public bool canUse(params object[] rawData) {
            if (_role == null)
            {
                return false;
            }

            if (_role.rAi == null)
            {
                return false;
            }

            if (GameRolesManager.rwPlayer == null)
            {
                return false;
            }

            if (!GameRolesManager.rwPlayer.rIsAlive)
            {
                return false;
            }

            if (GameRolesManager.rwPlayer.rwFakeKill)
            {
                return false;
            }

            if (GameRolesManager.rwPlayer.hasBuff("buff_revive"))
            {
                return false;
            }

            return true;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
                                  params object[] exData) {
            // With _targetOnlyPlayer, the passed target is ignored and the player is taken over
            // instead.
            if (_targetOnlyPlayer)
            {
                target = GameRolesManager.rwPlayer;
            }

            _target = target;

            if (null == _coChangeTarget)
            {
                _coChangeTarget = coChangeTarget(_target);
                StartCoroutine(_coChangeTarget);
            }
        }

        private IEnumerator coChangeTarget(Game_Role target) {
            _changedTarget = target;
            if (_changeFxPfb.loaded)
            {
                _changeFxPfb.loaded.instFx(target.rTrans.position);
            }

            if (_portalFxPfb.loaded)
            {
                _selfPortalFx = _portalFxPfb.loaded.instFx(_role.rTrans.position).GetComponent<Game_Fx>();
                _targetPortalFx = _portalFxPfb.loaded.instFx(target.rTrans.position).GetComponent<Game_Fx>();
            }

            target.addBuff(_targetBuffPfb.loaded, _role, _skill);
            // The target is stopped, made fully transparent and scaled to one hundredth, so it
            // keeps acting without being seen at normal size.
            target.actionStop();
            target.rAniComp.SetSpineAlpha(0);
            target.rTrans.localScale = Vector3.one * 0.01f;
            target.rEvtManager._onAtk += onAtk;
            target.rEvtManager._byAtk += byAtk;
            target.setTempBaseSkill(target.rRtSkills[0].gameObject, true);
            target.addImmuneRole(_role.rwSummoner);
            target.reCalRoleData(false);
            if (Vals_GuideMan.Inst)
            {
                Vals_GuideMan.Inst.rwCanCreateGuideMan = false;
            }

            // Iterates a HashSet copy of the team, which also drops duplicates. Each other member
            // is deleted through delayCallLite with rGameDTime, not inside this loop.
            foreach (var member in new HashSet<Game_Role>(Game_ExFunc.getSelfTeam(target)))
            {
                if (member == null || member == target)
                {
                    continue;
                }

                CommonCode.Ex.delayCallLite(CommonCode.Glb.rGameDTime, () => { member.del(); });
            }

            var lRolePfb = _rolePfb.loaded;
            _bodyPig = GameObject.Instantiate(lRolePfb,
                                              Const._objInitPos,
                                              Quaternion.identity).GetComponent<Game_Role>(); //创建替身
            _bodyPig.name = lRolePfb.name;
            _bodyPig.gameObject.layer = target.gameObject.layer;
            _bodyPig.setLv(_role.rwSummoner.rLv, _role.rwSummoner.rQuality,
                           _role.rwSummoner.rExPower, _role.rwSummoner.rEquipPower);
            _bodyPig.initSkills();
            _bodyPig.rwDropTpye = eRoleDropType.normal;
            _bodyPig.rTrans.position = target.rTrans.position;
            _bodyPig.changeAni(_bodyPig.getBaseAni(eAniTypeBase.stand), true, true);
            _bodyPig.rwStealth = true;
            _bodyPig.rwIgnoreDamage = true;
            _bodyPig.setVisibleForStatus(false);

            // Its AI state is cleared and the component destroyed, so it only moves as the loop
            // below sets it.
            var lGoAi = _bodyPig.GetComponent<IGame_RoleAi>();

            lGoAi.clearState();
            Object.Destroy(lGoAi);

            _role.addImmuneRole(target);
            _role.rwSummoner.addImmuneRole(target);
            _bodyPig.getFData().setProp(eRolePropType.rtHp, _bodyPig.getFData().getProp(eRolePropType.hp, _bodyPig) * target._HpRate);
            while (_role && _role.rIsAlive && _bodyPig && _bodyPig.rIsAlive && target && target.rIsAlive)
            {
                if (_selfPortalFx)
                {
                    _selfPortalFx.rTrans.position = _role.rTrans.position;
                }
                target.getFData().setProp(eRolePropType.rtHp, target.getFData().getProp(eRolePropType.hp, target) * _bodyPig._HpRate);
                _bodyPig.rTrans.position = target.rTrans.position;
                _bodyPig.rwDir = target.rwDir;
                if (_targetPortalFx)
                {
                    _targetPortalFx.rTrans.position = target.rTrans.position;
                }

                if (target.rCurAniName != null && (_currentAni != target.rCurAniName.Split('_')[0] ||
                    _bodyPig.rCurAniName != _currentAni))
                {
                    _currentAni = target.rCurAniName.Split('_')[0];
                    if (_bodyPig.hasAni(_currentAni))
                    {
                        _bodyPig.changeAni(_currentAni, true, true);
                    }
                }

                yield return null;
            }

            // Undoes the setup step by step. The target's data is recalculated only when it
            // survived.
            target.rEvtManager._onAtk -= onAtk;
            target.rEvtManager._byAtk -= byAtk;
            target.rAniComp.SetSpineAlpha(1);
            target.rTrans.localScale = Vector3.one;
            target.delBuff(_targetBuffPfb.rResName);
            target.setTempBaseSkill(target.rRtSkills[0].gameObject, false);
            target.removeImmuneRole(_role.rwSummoner);

            if (target.rIsAlive)
            {
                target.reCalRoleData(false);
            }

            _role.removeImmuneRole(target);
            _role.rwSummoner.removeImmuneRole(target);
            if (_bodyPig)
            {
                _bodyPig.del();
            }

            if (_changeFxPfb.loaded)
            {
                _changeFxPfb.loaded.instFx(target.rTrans.position);
            }

            if (_selfPortalFx)
            {
                _selfPortalFx.selfEnd();
            }

            if (_targetPortalFx)
            {
                _targetPortalFx.selfEnd();
            }

            if (!_bodyPig.rIsAlive)
            {
                Game_Event.processDead(_role, target, _skill);
            }

            _changedTarget = null;
            // The caster is deleted after every takeover, and the coroutine field is cleared last.
            _role.del();
            _coChangeTarget = null;
        }

        private void onAtk(Game_Role target, Game_RoleSkill skill) {
            if (_bodyPig && _bodyPig.rIsAlive)
            {
                Game_RoleSkill.onHit(_bodyPig, target, _bodyPig.rBaseSkill);
            }
        }

        private void byAtk(Game_Role caster, Game_RoleSkill skill) {
            if (_bodyPig && _bodyPig.rIsAlive)
            {
                Game_RoleSkill.onHit(caster, _bodyPig, skill);
            }
        }
    }
}
