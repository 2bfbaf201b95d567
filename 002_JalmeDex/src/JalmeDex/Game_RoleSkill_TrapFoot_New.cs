/*
 * Gathers the caster's idle trap roles that lie within the skill radius and, on an animation
 * event, pulls them all to a point near where the caster stood when the skill began. Outside the
 * form path, use runs checkTrapCondition to fill the shared traps list and only starts the action
 * when that list is non-empty; coAction reads the same list when the event fires. Mana and
 * cooldown are spent in stopAction, which coAction calls once the animation's duration has
 * elapsed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spine;
using Spine.Unity;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSkill_TrapFoot_New : Game_RoleSkill
    {
        [SerializeField] private float _posOffset = 1.5f;
        [SerializeField] private float _moveTime = 0.2f;
        [SerializeField] private string _clipName = null;
        [SerializeField] private RefGameObject _fxPfbDisappear;
        [SerializeField] private Game_RoleAudio _sndShoot;
        /// <summary>
        /// Filled by checkTrapCondition on each key press and read later by moveTarget; it is
        /// cleared at the start of every check, so it only holds the traps found by the latest use.
        /// </summary>
        List<Game_Role> traps = new();

        public override bool isActionSkill()
        {
            return true;
        }

        protected virtual void Update()
        {
            updateCd();
        }

        public override bool canUse()
        {
            // While the skill is in a non-none form it reports usable without checking the disable
            // property, cooldown or mana.
            if (getFormType() != eRoleSkill_FormType.none) return true;
            // -------------------
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5) return false;
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            // -------------------
            if (isKeyDown == false) return false;

            checkTrapCondition();
            if (traps.Count < 1) return false;

            return _role.action(this);
        }

        void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            setSkillSpd();

            // invoke actionskill start event
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (CommonCode.Ex.isNotNull(_clipName))
            {
                // Captured before the animation starts, so traps are pulled to where the caster
                // stood at cast time even if the caster moves before the event fires.
                Vector3 playerPos = _role.rTrans.position;
                // start ani
                float dur = playAniWithEvts(_role, _clipName, null, key =>
                {
                    switch (key)
                    {
                        case "ji_shanshuo":
                            {
                                Ex.fmod_play(_sndShoot, _role);
                                // The disappear effect is scaled uniformly by the radius property,
                                // e.g. a radius of 3 gives a scale of (3, 3, 3).
                                GameObject.Instantiate(_fxPfbDisappear.loaded, Game_ExFunc.fitOnTerrain(playerPos, float.MinValue), Quaternion.identity).transform.localScale = Vector3.one * rRunData.getProp(eRoleSkillPropType.radius);
                                moveTarget(playerPos);
                            }
                            break;
                    }
                });

                yield return new WaitForSeconds(dur);
            }

            // end skill
            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            costMana();
            cdReset();

            // invoke actionskill end event
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        private void moveTarget(Vector3 endPos)
        {
            // One destination is computed per call, so every trap in the list is tweened to the
            // same point, offset on x and z by Ex.rand of _posOffset and snapped back onto the
            // terrain.
            endPos = Game_ExFunc.fitOnTerrain(endPos + new Vector3(Ex.rand(_posOffset), 0, Ex.rand(_posOffset)), float.MinValue);

            foreach (Game_Role player in traps)
            {
                player.transform.DOMove(endPos, _moveTime).SetEase(Ease.InCubic).OnComplete(() =>
                {
                });
            }
        }

        /// <summary>
        /// Only instantiates when the given prefab is loaded, but the object spawned is the one
        /// getRepFx returns for it; the effect is turned to the caster's current facing.
        /// </summary>
        private void playFx(RefGameObject fxPfb, Vector3 pos)
        {
            if (fxPfb.loaded != null)
            {
                var fx = GameObject.Instantiate(getRepFx(fxPfb).loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();
                fx.setDir(_role.rwDir);
            }
        }

        private void checkTrapCondition()
        {
            traps.Clear();

            // Without a main attack skill the list stays empty, so use returns false without
            // showing a hint.
            if (_role.rMainAttckSkill == null) return;//Catcher＝null!!

            var portalList = _role.rMainAttckSkill.getTotemTrapPortalList();
            if (portalList.Count == 0)
            {
                Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, default, default, _role);
                return;
            }

            float radius = rRunData.getProp(eRoleSkillPropType.radius, true);
            // Comparing squared lengths avoids a square root: radius 3 gives 9, and a trap offset
            // (2, 0, 2) has squared length 8, so it is kept; the strict less-than drops a trap
            // lying exactly on the edge.
            radius = radius * radius;

            LinkedListNode<Game_Role> node = portalList.First;
            Vector3 roleP = _role.rTrans.position;
            while (node != null)
            {
                Game_Role check = node.Value;
                // Traps that are already active are left alone, so only idle traps are moved.
                if (check == null || check.rMisc._roleType != eRoleType.trap || check.transform.GetComponent<Game_RoleAi_Trap>().risActive)
                {
                    node = node.Next;
                    continue;
                }
                var otherPos = check.rTrans.position.fitOnTerrain();
                if (!otherPos.checkStandPosValid())
                {
                    // The node is advanced before check.del() so the walk continues from the next
                    // entry whatever del does to the current one; traps standing on invalid ground
                    // are removed rather than moved.
                    node = node.Next;
                    check.del();
                    continue;
                }
                Vector3 vec = otherPos - roleP;
                // Height is dropped so the range test is horizontal only.
                vec.y = 0;
                if (vec.sqrMagnitude < radius)
                {
                    traps.Add(check);
                }
                node = node.Next;
            }
            if (traps.Count < 1)
            {
                Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, default, default, _role);
                return;
            }
        }
    }
}
