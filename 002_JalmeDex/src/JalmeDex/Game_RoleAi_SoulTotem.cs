/*
 * Drives a summoned totem role that orbits its summoner and casts one skill at nearby enemies. On
 * init it spawns its effects, copies attack and cast speeds plus the listed properties from the
 * summoner, and starts an orbit coroutine. That coroutine also deletes the totem once _existTime
 * seconds have passed or the summoner is gone. Separately, activation starts an idle routine that
 * waits for a valid target in range, faces it and hands off through changeAi to one of four cast
 * routines chosen by the skill's icon type; each of those returns to idle when done. The orbit
 * handle is kept so onDel can end it.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleAi_SoulTotem: IGame_RoleAi
    {
        /// <summary>
        /// Radius of the orbit around the summoner, in world units.
        /// </summary>
        [SerializeField]  float _disToRole = 2f;
        /// <summary>
        /// World y the totem is held at while orbiting, whatever the summoner's height.
        /// </summary>
        [SerializeField]  float _flyHeight = 1f;
        [SerializeField]  RefGameObject _fxEnter;
        [SerializeField]  RefGameObject _fxStay;
        /// <summary>
        /// Property types read from the summoner's final data and written into this role's level
        /// data on init.
        /// </summary>
        [SerializeField]  eRolePropType[] _rolePropAllowedList;
        [SerializeField]  Game_RoleSkill _castSkill;
        /// <summary>
        /// Lifetime in seconds of game time, counted by the orbit coroutine and also exposed
        /// through rwExistTime.
        /// </summary>
        [SerializeField]  float _existTime;
        Game_Role _summoner;
        /// <summary>
        /// Orbit phase, advanced by 100 per second of game time.
        /// </summary>
        float _angle;

        /// <summary>
        /// Factory entry: reads the GameObject at index 0 of msg, returns null when there is none,
        /// otherwise adds this AI to it as a component.
        /// </summary>
        static IProduct create(object[] msg)
        {
            var gameObject = Ex.getVal<GameObject>(msg, 0);
            if(gameObject == null)
            {
                return null;
            }

            return gameObject.AddComponent<Game_RoleAi_SoulTotem>();
        }

        public bool rwSkillNoCost
        {
            get; 
            set;
        }

        /// <summary>
        /// Spreads several totems around one summoner, because each step of this ID shifts the
        /// orbit angle by 30.
        /// </summary>
        public int rwRoleID
        {
            get;
            set;
        }

        public float rwExistTime
        {
            get { return _existTime; }
            set { _existTime = value; }
        }

        protected override void onInit()
        {
            base.onInit();

            // The enter effect spawns at the role's position and is parented to it, so it follows
            // the orbit.
            if (_fxEnter.loaded != null)
            {
                var fx = Instantiate(_fxEnter.loaded, _role.rTrans.position, Quaternion.identity);
                fx.transform.parent = _role.rTrans;
            }

            if(_fxStay.loaded != null)
            {
                // The stay effect sits 0.65 units above the role.
                var posDis = new Vector3(0f, 0.65f);
                var fx = Instantiate(_fxStay.loaded, _role.rTrans.position + posDis, Quaternion.identity);
                fx.transform.parent = _role.rTrans;
            }

            _summoner = _role.rwSummoner;
            // Without a living summoner the method stops here: no stats are copied and the orbit
            // coroutine never starts, so nothing moves the totem or deletes it by time.
            if(_summoner == null || !_summoner.rIsAlive)
            {
                return;
            }

            _role.rwOriginalAtkSpd = _summoner.rwOriginalAtkSpd;
            _role.rwOirginalCastSpd = _summoner.rwOirginalCastSpd;

            // Each listed type is read from the summoner's final data, with the summoner passed as
            // context, and written into this role's level data. reCalRoleData then rebuilds the
            // derived stats from that data.
            foreach (var type in _rolePropAllowedList)
            {
                Ex.setProp(_role.rLvData, type, Ex.getProp(_summoner.getFData(), type, _summoner));
            }

            _role.reCalRoleData();
            // The enumerator is stored before it starts, so onDel can stop this exact instance.
            _coAroundRole = coAroundRole();

            Glb.startCo(_coAroundRole);
        }

        void initCastSkill(string skillName, Game_RoleSkill parentSkill)
        {
            var pfb = Game_RoleSkill.getPfb(skillName);
            if (pfb == null)
            {
                Ex.logError(skillName, Color.red, "没找到技能：");
                return;
            }

            var clone = Instantiate(pfb);
            clone.name = skillName;
            clone.init(_role);

            var trans = clone.transform;
            trans.parent = _role.rTrans;
            trans.localScale = Vector3.one;
            trans.localPosition = Vector3.zero;
            clone.rwParentSkill = parentSkill;

            clone.setRuneData(parentSkill.getRuneData());
            parentSkill.rRunData.CopyTo(clone.rBaseData, 0);

            Ex.setProp(clone.rBaseData, eRoleSkillPropType.zFormType, 0);
            float totemAtkDis = _role.rwSummoner? Game_GlbRtData.rGlbRoleConditionData(_role.rwSummoner, "totemAtkDis"):0;
            Ex.mod(clone.rBaseData, clone.rBaseData, eOp.mul, eRoleSkillPropType.atkDis, totemAtkDis);

            _castSkill = clone;

            if(rwSkillNoCost)
            {
                _castSkill._skillNoCost = true;
            }

            bool totemNoManaCost = _role.rwSummoner? Game_GlbRtData.rGlbRoleConditionData(_role.rwSummoner, "totemNoManaCost") >=1:false;
            if(totemNoManaCost)
            {
                _castSkill._skillNoCost = true;
            }
        }

        /// <summary>
        /// Enabling restarts the cast cycle from idle, and disabling clears the current AI routine.
        /// </summary>
        public override void to(bool bActive)
        {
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
        IEnumerator _coAroundRole;

        /// <summary>
        /// Compares horizontal distance only (y zeroed) against the skill's totem attack distance
        /// plus both collider sizes, with a floor of 1. Squared values avoid a square root.
        /// Example: attack distance 3 and sizes of 0.5 each give a limit of 4, or 16 squared. A
        /// target offset by (3, 0, 3) has 18 and is out of range.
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

        /// <summary>
        /// Adopts a notified target only when none is held, so a notification never replaces the
        /// current target.
        /// </summary>
        public override void onNotify(Game_Role target, Game_Role sender)
        {
            if (_target != null)
            {
                return;
            }

            _target = target;
        }

        /// <summary>
        /// An explicit lock overrides any held target and restarts the cycle from idle.
        /// </summary>
        protected override void onLockTarget(Game_Role target)
        {
            _target = target;
            changeAi(coIdle());
        }

        /// <summary>
        /// Each frame places the totem on a circle of radius _disToRole around the summoner, at
        /// angle _angle plus 30 per rwRoleID, and pins y to _flyHeight. It then advances both the
        /// phase and the elapsed time by game delta. Example: after 0.5 s of game time, _angle has
        /// grown by 50. With _existTime at zero the loop never runs and the totem is deleted
        /// without orbiting.
        /// </summary>
        IEnumerator coAroundRole()
        {
            float time = 0;
            while(_summoner != null && _summoner.rIsAlive && time < _existTime)
            {
                var offside = 30f * rwRoleID;
                var dis = _summoner.rTrans.position + Ex.rotateY(Vector3.right, _angle + offside) * _disToRole;
                dis.y = _flyHeight;
                if(_role)
                {
                    _role.rTrans.position = dis;
                }

                _angle += Glb.rGameDTime * 100f;
                time += Glb.rGameDTime;
                // Damage immunity and stealth are set again every frame while orbiting, so other
                // code that clears them only holds until the next step.
                _role.rwIgnoreDamage = true;
                _role.rwStealth = true;
                yield return null;
            }

            // The loop ends when the summoner is null or dead or the lifetime is used up, and the
            // totem then deletes itself.
            if(_role)
            {
                _role.del();
            }
        }

        IEnumerator coIdle()
        {
            // Without a cast skill the cycle ends here and the totem never attacks.
            if(_castSkill == null)
            {
                yield break;
            }

            _role.changeAni("", true, true);
            _role.updateGrid();

            while (true)
            {
                // Polls every 0.2 s. An invalid target triggers a search for the closest one, and
                // a valid target still waits until the skill can be used.
                if (!checkTarget(_target, _castSkill))
                {
                    yield return new WaitForSeconds(0.2f);
                    searchTarget_closest();
                    continue;
                }
                else
                {
                    if (_castSkill.canUse())
                        break;
                }

                yield return new WaitForSeconds(0.2f);
            }
            // One frame passes before casting, so the target and role are checked again
            // afterwards.
            yield return null;

            if(_target == null || _role == null)
            {
                yield break;
            }

            var posDis = _target.rTrans.position - _role.rTrans.position;
            posDis.y = 0f;
            _role.rwDir = posDis.normalized;

            // Each branch swaps the AI to a cast routine that ends by returning to idle. An icon
            // type outside these four matches no case, and no routine follows.
            switch(_castSkill.rSkillIconType)
            {
                case eSkillIconType.normal:
                    changeAi(coNormal());
                break;
                case eSkillIconType.active:
                    changeAi(coActive());
                break;
                case eSkillIconType.press:
                    changeAi(coPress());
                break;
                case eSkillIconType.hold:
                    changeAi(coHold());
                break;
            }
        }

        /// <summary>
        /// Fires once, waits until the role can act again, then waits the skill's cooldown if it
        /// exceeds 0.001 s before going back to idle.
        /// </summary>
        IEnumerator coNormal()
        {
            _castSkill.use(true, "AIMode");

            while(!_role.canAction(false))
            {
                yield return null;
            }

            float cd = Ex.getProp(_castSkill.rRunData, eRoleSkillPropType.cd);
            if (cd > 0.001f)
            {
                yield return new WaitForSeconds(cd);
            }

            changeAi(coIdle());
        }

        /// <summary>
        /// Activates the cast skill unless it is already active. While it stays usable, the role
        /// attacks with its base skill whenever the target is valid for the base skill's range;
        /// otherwise it searches every 0.2 s.
        /// </summary>
        IEnumerator coActive()
        {
            if(!_castSkill.isActived())
            {
                _castSkill.use(true, "AIMode");
            }

            while (_role != null && _role.rIsAlive && _castSkill.canUse())
            {
                if (checkTarget(_target, _role.rBaseSkill))
                {
                    _role.rBaseSkill.use(true, "AIMode");

                    while(!_role.canAction(false))
                    {
                        yield return null;
                    }

                    // One extra frame after each base attack before checking again.
                    yield return null;
                }
                else
                {
                    yield return new WaitForSeconds(0.2f);
                    searchTarget_closest();
                }
            }
            
            changeAi(coIdle());
        }

        /// <summary>
        /// Press and release: the skill is held for getTotemPressTime seconds and released. The
        /// role then waits until it can act and for the cooldown before going back to idle.
        /// </summary>
        IEnumerator coPress()
        {
            _castSkill.use(true, "AIMode");

            yield return new WaitForSeconds(_castSkill.getTotemPressTime());

            _castSkill.use(false);

            while (!_role.canAction(false))
            {
                yield return null;
            }

            yield return new WaitForSeconds(Ex.getProp(_castSkill.rRunData, eRoleSkillPropType.cd));
            changeAi(coIdle());
        }

        /// <summary>
        /// Keeps the skill held as long as some target stays valid. When the current one is lost it
        /// searches for the closest, and the outer loop continues if that one is valid. Release
        /// follows 0.5 s after no valid target is found.
        /// </summary>
        IEnumerator coHold()
        {
            _castSkill.use(true, "AIMode");

            while (checkTarget(_target, _castSkill))
            {
                while (checkTarget(_target, _castSkill))
                {
                    yield return null;
                }

                searchTarget_closest();
            }

            yield return new WaitForSeconds(0.5f);

            _castSkill.use(false);
            changeAi(coIdle());
        }

        /// <summary>
        /// Rejects null, dead, stealthed and fake-killed targets, then applies the range test for
        /// the given skill.
        /// </summary>
        bool checkTarget(Game_Role target, Game_RoleSkill skill)
        {
            if (target == null)
            {
                return false;
            }

            if (!target.rIsAlive)
            {
                return false;
            }

            if(target.rwStealth)
            {
                return false;
            }

            if (target.rwFakeKill)
            {
                return false;
            }

            if (!isTargetInAtkRange(target, skill))
            {
                return false;
            }

            return true;
        }

        protected override void onDel()
        {
            // Stops the orbit coroutine together with the role, if it was started.
            if(_coAroundRole != null)
            {
                Glb.endCo(_coAroundRole);
            }
        }
    }
}
