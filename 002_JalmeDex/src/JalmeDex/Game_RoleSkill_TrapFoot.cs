/*
 * Teleports the role to its nearest idle trap and throws the roles around its old position over to
 * that trap. use starts the action only when the role's main attack skill has at least one
 * inactive trap on standable ground, and it stores the nearest one in _trapPos. coAction plays the
 * clip; on the clip's event, nearby roles are launched up, moved above the trap and dropped near
 * it, and the role itself is placed on the trap. Mana and cooldown are charged in stopAction once
 * the clip ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    //--------------------------------------------
    //捕兽踏板-翘翘板
    public class Game_RoleSkill_TrapFoot : Game_RoleSkill
    {
        //------
        [SerializeField]
        private string _clipName;
        [SerializeField]
        private RefGameObject _fxPfbDisappear;
        [SerializeField]
        private RefGameObject _fxPfbAppear;
        //-audio-
        [SerializeField]
        private Game_RoleAudio _sndShoot; //技能二施放（带目标状态）特效音效
        //--------

        private Vector3 _trapPos = Vector3.zero;

        //--------------------------------------------
        public override Boolean isActionSkill()
        {
            return true;
        }
        
        //--------------------------------------------
        protected void Update()
        {
            updateCd();
        }

        //--------------------------------------------
        public override Boolean canUse()
        {
            // Any form other than none skips the disable, cooldown and mana checks.
            if (this.getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            //
            if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
            {
                return false;
            }
            //
            return true;
        }

        //--------------------------------------------
        public override Boolean use(Boolean isKeyDown = true, params System.Object[] msgData)
        {
            if (this.getFormType() != eRoleSkill_FormType.none)
            {
                return _role.action(this, null) ? true : false;
            }
            //
            if (isKeyDown)
            {
                Game_Role tTarget = _role.rAi != null ? _role.rAi.rwTarget : null;
                // The trap check runs after the target check; when it fails, a hint is shown and
                // nothing starts.
                if (checkUseCondition(tTarget, false, true) == false)
                {
                    return false;
                }
                if (checkTrapCondition() == false)
                {
                    Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, default, default, _role);
                    return false;
                }

                return _role.action(this, tTarget) ? true : false;
            }
            //
            return false;
        }

        //--------------------------------------------
        private void setSkillSpd()
        {
            resetSkillDuration();
            //
            addAniDurInSkillDur(_role, _clipName);
            //
            calculateSkillSpd();
        }

        //--------------------------------------------
        public override IEnumerator coAction(Game_Role target)
        {
            setSkillSpd();
            //
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            //
            if (_clipName.isNotNull())
            {
                // The start point is taken before the clip plays, so the area that gets pulled is
                // where the role began.
                Vector3 startPos = _role.rTrans.position;

                System.Action<String> actionWithKey = (key) =>
                {
                    // All movement happens on this animation event. If the clip never fires it,
                    // nothing moves, but mana and cooldown are still charged.
                    if (key == "ji_shanshuo")
                    {
                        _sndShoot.fmod_play(_role);
                        Instantiate(getRepFx(_fxPfbDisappear).loaded, startPos.fitOnTerrain(), Quaternion.identity);
                        moveTarget(startPos);
                        moveRole();
                        playFx(_fxPfbAppear, _trapPos);
                    }
                };
                Single aniDur = playAniWithEvts(_role, _clipName, null, actionWithKey);

                yield return new WaitForSeconds(aniDur);
            }
            //
            stopAction(false);
        }

        //--------------------------------------------
        public override void stopAction(Boolean isCancel)
        {
            // Mana is charged here at the end, whether the action finished or was cancelled.
            costMana();
            cdReset(true);
            //
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        //--------------------------------------------
        private void moveRole()
        {
            // updateGrid follows the direct position change.
            _role.rTrans.position = _trapPos;
            _role.updateGrid();
        }

        //--------------------------------------------
        private void moveTarget(Vector3 checkPos)
        {
            // Pulls the roles within the skill radius of checkPos and drops them around the trap.
            float radius = rRunData.getProp(eRoleSkillPropType.radius, true);
            //
            Func<Game_Role, Boolean> checkFunc = (Game_Role hitOne) =>
            {
                if (hitOne == null || hitOne.rIsAlive == false)
                {
                    return false;
                }
                //
                hitOne.freeze(this, eRoleFreezeType.forceEx, true, this, false);
                // The forceEx freeze is tried on every living candidate. Only those whose force
                // affector is this skill afterwards are moved, so roles already held by another
                // force are left out.
                if (hitOne.rForceAffector != this)
                {
                    return false;
                }
                return true;
            };

            Vector3 centerPos = _trapPos.fitOnTerrain();

            // Victims rise to height 9 and are moved above the trap at that height before they
            // fall.
            centerPos.y = 9f;
            Action<Game_Role, Game_Role[]> hitFunc = (hitOne, hitList) =>
            {
                hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true, true);

                // The rise takes 0.5 seconds and eases out.
                DG.Tweening.Tweener tw = hitOne.transform.DOMoveY(9, 0.5f);
                tw.SetEase(Ease.OutCubic);
                tw.OnComplete(() =>
                {
                    // The landing point is 0.1 to 0.5 units from the trap in a random direction,
                    // projected onto the terrain.
                    Vector3 dir = Vector3.forward.rotateY(Random.Range(0f, 360f));
                    dir = dir.normalized;
                    float fDis = Random.Range(0.1f, 0.5f);
                    Vector3 fPos = centerPos + dir * fDis;
                    hitOne.rTrans.position = fPos;
                    Vector3 flyTarget = fPos.fitOnTerrain();
                    //当前位置无法站立的情况下，拜访在陷阱位置与目标当前位置之间与目标最接近的击退无障碍点。 
                    if (flyTarget.checkStandPosValid() == false)
                    {
                        // If that spot cannot be stood on, the landing moves to the blocked point
                        // found on the line from the trap toward it.
                        flyTarget = _trapPos.findLineBlockedPos(flyTarget);
                    }
                    Tweener flyTween = hitOne.transform.DOMove(flyTarget, 0.6f);
                    flyTween.SetEase(Ease.InCubic);
                    flyTween.OnComplete(() =>
                    {
                        // Unfreezing when the 0.6-second fall completes releases the forceEx hold
                        // on the victim.
                        hitOne.freeze(this, eRoleFreezeType.forceEx, false, this, false);
                    });
                });
            };
            checkArea(_role, radius, checkPos, checkFunc, hitFunc);
        }

        //--------------------------------------------
        private void playFx(RefGameObject fxPfb, Vector3 pos)
        {
            if (fxPfb.loaded != null)
            {
                // The prefab actually spawned is the one getRepFx returns for the given prefab.
                GameObject go = Instantiate(getRepFx(fxPfb).loaded, pos, Quaternion.identity);
                go.GetComponent<Game_Fx>().setDir(_role.rwDir);
            }
        }

        //--------------------------------------------
        private Boolean checkTrapCondition()
        {
            // Scans the main attack skill's summon list for the nearest trap that is inactive and
            // stands on valid ground, comparing squared horizontal distances.
            Game_RoleSkill activeTrap = _role.rMainAttckSkill;
            if (activeTrap == null)
            {
                return false;
            }

            LinkedList<Game_Role> trapList = activeTrap.getTotemTrapPortalList();
            if (trapList.Count == 0)
            {
                return false;
            }

            LinkedListNode<Game_Role> node = trapList.First;
            Single minVal = 1000000f;

            Vector3 selfPos = _role.rTrans.position;

            while (node != null)
            {
                Game_Role trapOne = node.Value;

                //
                if (trapOne == null)
                {
                    node = node.Next;
                    continue;
                }
                //
                if (trapOne.rMisc._roleType != eRoleType.trap)
                {
                    node = node.Next;
                    continue;
                }

                Game_RoleAi_Trap rAiTrap = trapOne.transform.GetComponent<Game_RoleAi_Trap>();
                // Traps that are already active are passed over.
                if (rAiTrap.risActive == true)
                {
                    node = node.Next;
                    continue;
                }

                Vector3 checkPos = trapOne.rTrans.position.fitOnTerrain();
                if (checkPos.checkStandPosValid() == false)
                {
                    // The node is advanced before del, so the walk continues even if the deletion
                    // changes the list.
                    node = node.Next;
                    trapOne.del();
                    continue;
                }

                // Height is zeroed so that only horizontal distance counts. Traps 3 and 5 units
                // away give 9 and 25, and the first one wins.
                Vector3 disV3 = checkPos - selfPos;
                disV3.y = 0f;
                if (disV3.sqrMagnitude < minVal)
                {
                    minVal = disV3.sqrMagnitude;
                    _trapPos = checkPos;
                }
                node = node.Next;
            }

            // 1000000 is the no-trap starting value, so a result below 999999 means a trap was
            // found; traps about 1000 or more units away are not counted. When none is found,
            // _trapPos keeps its previous value.
            return minVal < 999999 ? true : false;
        }
    }
}
