/*
 * Toggles a decoy summon that copies the role's main attack skill: the first press starts
 * coProcess and the next one stops it. While the toggle is active, coProcess drains mana every
 * frame, keeps the decoy on the role's position, and swaps it out whenever the main attack skill
 * changes. genSubstitute spawns the decoy, marks it as a substitute (the press base class then
 * routes its end events to the summoner), and on its init plays an intro clip while it is
 * untouchable and its AI is off. endSubstitute plays an outro clip and deletes the decoy
 * afterwards, and stopAction tears the whole process down.
 */
using System.Collections;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    // 替身
    public class Game_RoleSkill_PressSubstitute : Game_RoleSkill
    {
        [SerializeField]
        RefGameObject _substitute;

        [SerializeField]
        SkeletonDataAsset[] _substituteAnis;
        [SerializeField]
        string _substituteStartClip;
        [SerializeField]
        string _substituteEndClip;

        [SerializeField]
        Game_RoleSkill_PropMod[] _substituteExProp;

        /// <summary>
        /// The live decoy, or null when none exists.
        /// </summary>
        Game_Role _substituteRole;
        /// <summary>
        /// The main attack skill the current decoy was built for; a mismatch with the role's skill
        /// triggers a rebuild.
        /// </summary>
        Game_RoleSkill _curMainAtkSkill;
        /// <summary>
        /// Handle to the running toggle loop; non-null means the skill is active.
        /// </summary>
        IEnumerator _coProcess;

        [SerializeField] string[] _banSkillList;

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            switch (getFormType())
            {
                case eRoleSkill_FormType.none:
                    {
                        // Mana is checked only when starting, so turning the skill off is never
                        // blocked by low mana; cooldown is checked in both cases.
                        if (_coProcess == null)
                        {
                            //mana
                            if (isManaOk() == false)
                            {
                                return false;
                            }
                        }
                        //cd
                        if (isCdOK() == false)
                        {
                            return false;
                        }
                        break;
                    }
                default:
                    break;
            }
            return true;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            switch (getFormType())
            {
                default:
                    {
                        //do action
                        if (_role.action(this) == false)
                        {
                            return false;
                        }
                        break;
                    }
                case eRoleSkill_FormType.none:
                    {
                        // Key releases are ignored; only presses toggle.
                        if (isKeyDown == false)
                        {
                            return false;
                        }

                        if (_coProcess != null)
                        {
                            stopAction(false);
                        }
                        else
                        {
                            fireEvts("ready", _role, null, this);
                            //
                            StartCoroutine(_coProcess = coProcess());
                        }

                        break;
                    }
            }
            return true;
        }
        //--
        IEnumerator coProcess()
        {

            // The role registers this skill as a cell while the toggle is active; stopAction
            // unregisters it.
            fireEvts("run", _role, null, this);
            _role.addCell(this);

            float timeStamp = -1;

            while (true)
            {
                // Yields first, so the first checks and the first mana payment happen one frame
                // after the press.
                yield return null;

                // The loop ends if the role dies or one frame's mana cannot be paid.
                if (_role.rIsAlive == false || isManaOk(Glb.rGameDTime) == false)
                {
                    break;
                }

                //process mana
                costMana(Glb.rGameDTime); // mana
                //change role
                if (_curMainAtkSkill != _role.rMainAttckSkill || _substituteRole == null)
                {
                    _curMainAtkSkill = _role.rMainAttckSkill;
                    //del
                    if (_substituteRole)
                    {
                        _substituteRole.del();
                    }
                    //
                    if (checkMainAttckSkill())
                    {
                        //gen
                        genSubstitute();
                    }
                }
                //
                if (_curMainAtkSkill == null && _substituteRole)
                {
                    // Losing the main attack skill retires the decoy through its outro clip
                    // instead of deleting it at once.
                    endSubstitute();
                }
                //update pos
                if (_substituteRole)
                {
                    // The decoy is pinned to the role's position every frame.
                    _substituteRole.transform.position = _role.rTrans.position;
                }
                //update timestamp
                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                }
            }
            stopAction(false);
        }

        void genSubstitute()
        {
            // The decoy is created as a special summon of portal type at the role's position, with
            // this role as its owner.
            var substitute = Game_ExFunc.generateSpeicalSummon(_substitute.loaded, _role.rTrans.position, _role, this, eRoleType.portal);
            // The IsSubstitute flag makes the base press skills send their end events to the
            // summoner's main attack skill.
            substitute._misc.IsSubstitute = true;
            // 记录数据：存在替身
            Glb.IsExistSubstitute = true;

            substitute.addCell(this);

            // The setup below runs when the decoy raises its init event, not during this call.
            substitute._evtInit += () =>
            {
                if (substitute == null)
                {
                    return;
                }
                //AI Stop
                if (substitute.rAi != null)
                {
                    substitute.rAi.to(false);
                }
                //
                substitute.rwIgnoreDamage = true;
                substitute.rwStealth = true;
                //ani
                setAni(substitute);
                float waitTime = 0;
                var aniTrack = substitute.changeAni(_substituteStartClip.isNotNull() ? _substituteStartClip : substitute.getBaseAni(eAniTypeBase.stand), false);
                if (aniTrack != null)
                {
                    // The intro wait is the clip length divided by its playback rate. Example: a
                    // 1.2 s clip at a time scale of 2 gives 0.6 s.
                    waitTime = aniTrack.Animation.Duration / aniTrack.TimeScale;
                }
                //
                substitute.delayCall(waitTime, () =>
                {
                    //AI Start
                    if (substitute != null)
                    {
                        substitute.rAi.to(true);
                        //
                        substitute.rwIgnoreDamage = substitute.rInitIgnoreDamage;
                        substitute.rwStealth = substitute.rInitStealth;
                    }
                });
                //hard code reinit: main attack skill and exprop
                _substituteRole.rAi.exInit(_curMainAtkSkill, _substituteExProp);
            };
            // The field is set right after spawning, so the next frame of coProcess sees a decoy
            // and does not spawn another.
            _substituteRole = substitute;
        }

        void setAni(Game_Role substitute)
        {
            ExSpine_RtSkinChange aniComp = substitute.rAniComp.skinChange;
            // The decoy's skeleton is picked by the weapon subtype words: bow uses entry 0, hammer
            // 1, staff 2, and sword or anything else 3. The array needs at least four entries.
            if (_role.rwMainAniWP.rSubType.hasMatchWords("bow", ' '))
            {
                aniComp.setAni(_substituteAnis[0]);
            }
            else if (_role.rwMainAniWP.rSubType.hasMatchWords("hammer", ' '))
            {
                aniComp.setAni(_substituteAnis[1]);
            }
            else if (_role.rwMainAniWP.rSubType.hasMatchWords("staff", ' '))
            {
                aniComp.setAni(_substituteAnis[2]);
            }
            // 刀剑都行
            else if (_role.rwMainAniWP.rSubType.hasMatchWords("sword", ' '))
            {
                aniComp.setAni(_substituteAnis[3]);
            }
            else
            {
                //sword default
                aniComp.setAni(_substituteAnis[3]);
            }
            // The skin change takes effect only after apply.
            aniComp.apply();
        }

        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this);
            if (_coProcess != null)
            {
                // Stopping the coroutine is fine when stopAction is called from inside coProcess
                // itself, since it is that loop's last step.
                StopCoroutine(_coProcess);
            }
            _coProcess = null;
            _role.removeCell(this);
            _curMainAtkSkill = null;
            //endSubstitute

            if (_substituteRole == null)
            {
                return;
            }
            // A decoy that still exists leaves through its outro clip.
            endSubstitute();
        }

        void endSubstitute()
        {
            float waitTime = 0;
            //AI Stop
            var substitute = _substituteRole;
            // The decoy's AI, coroutines and current action are all stopped first, so it does
            // nothing while the outro plays.
            _substituteRole.rAi.to(false);
            _substituteRole.StopAllCoroutines();
            _substituteRole.actionStop();
            //ani
            var aniTrack = substitute.changeAni(_substituteEndClip.isNotNull() ? _substituteEndClip : substitute.getBaseAni(eAniTypeBase.stand), false);
            // The outro is forced to normal speed so its wait equals the clip's length.
            aniTrack.TimeScale = 1f;
            waitTime = aniTrack.Animation.Duration;
            //
            substitute.delayCall(waitTime, () => { substitute.del(); });
            // The field is cleared at once, so a new decoy can spawn while the old one is still
            // playing its outro.
            _substituteRole = null;
        }

        void OnDestroy()
        {
            // Destroying the component tears down the loop and any decoy.
            stopAction(true);
        }

        //other methods
        bool checkMainAttckSkill()
        {
            if (_role.rMainAttckSkill == null)
            {
                return false;
            }
            if (_role.rMainAttckSkill.rRuneTypeAllowed.hasMatchWords("cast_wait", ' ') == false)
            {
                return false;
            }
            if (_role.rMainAttckSkill.canUse() == false)
            {
                return false;
            }
            // Any main skill whose name starts with an entry in _banSkillList is rejected; an
            // empty list bans nothing.
            foreach (var banSkillName in _banSkillList)
            {
                if (_role.rMainAttckSkill.name.StartsWith(banSkillName))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
