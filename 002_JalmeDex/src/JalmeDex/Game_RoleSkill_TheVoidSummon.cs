/*
 * A summon skill that takes the role held in SeasonTheVoidBattle's Shou, switches off its AI,
 * hides it from checks and shrinks it to zero scale. It then plays cast clips and spawns
 * summon_num summons fanned out from a cast point. It waits until every summon from this cast has
 * been killed, or the key is released, before restoring that role. coAction drives the phases and
 * coGenerateSummon spawns into _splitList. onMsg removes killed summons from the list, and
 * stopAction restores the Shou role's AI, flags, scale and animation.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using CommonCode;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    public class Game_RoleSkill_TheVoidSummon : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private string _clipStart;
        [SerializeField] private string _clipName;
        [SerializeField] private string _clipEnd;
        [SerializeField] private RandRefPack _summon;
        
        [SerializeField] private RefGameObject _summonFxPfb;
        [SerializeField] private RefGameObject _generateFxPfb;
        /// <summary>
        /// Total spawn time; each spawn is followed by a wait of _summonDuration divided by
        /// summon_num.
        /// </summary>
        [SerializeField] private float _summonDuration;

        [SerializeField] private string _castBone;
        [SerializeField] private string _summonClipStart;
        [SerializeField] private Vector3 _offsetPos;

        /// <summary>
        /// Cleared by use on key release or when _splitList empties; the wait loop in coAction runs
        /// while it is true.
        /// </summary>
        private bool _keepAction;
        private Game_Fx _summonFx;

        /// <summary>
        /// Summons from this cast that are still alive; onMsg removes each one reported killed.
        /// </summary>
        private LinkedList<Game_Role> _splitList = new LinkedList<Game_Role>();

        private Game_Role _shou;
        
        /// <summary>
        /// The Shou role's scale before shrinking, restored at the end of coAction and in
        /// stopAction.
        /// </summary>
        private Vector3 _startScale;
        private Vector3 _castPos;
        
        
        protected void Update()
        {
            updateCd();
        }
        
        public override bool isActionSkill()
        {
            return true;
        }
        
        public override bool canUse()
        {
            // Unlike the other skills, this checks only cooldown and mana.
            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
                return false;

            return true;
        }
        
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if(isKeyDown)
            {
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                    return false;

                // Returns the action result, so a successful start reports true.
                return _role.action(this, target);
            }
            else
            {
                // Key release ends the wait-for-summons loop early.
                _keepAction = false;
                return false;
            }
        }
        
        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are spent at the very start of the cast.
            cdReset(true);
            costMana();
            _shou = Glb<SeasonTheVoidBattle>.Inst.Shou;

            // The Shou role is disabled and its current action stopped before it plays "ji_tc".
            _shou.rAi.to(false);
            _shou.rwStealth = true;
            _shou.rMisc._isCheckRole = false;
            _shou.actionStop();
            _startScale = _shou.rTrans.localScale;
            
            var shouOutToIdleDura =  playAniWithEvts(_shou, "ji_tc");
            yield return new WaitForSeconds(shouOutToIdleDura);
            
            // Multiplying by zero shrinks the Shou role to nothing once "ji_tc" has finished.
            _shou.rTrans.localScale *= 0f;
            // Set only after the "ji_tc" wait, so a key release before this point is overwritten.
            _keepAction = true;
            
            if (CommonCode.Ex.isNotNull(_clipStart))
            {
                float useWaitTime = playAniWithEvts(_role, _clipStart);
                yield return new WaitForSeconds(useWaitTime);
            }
            
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            var sprAni = _role.changeAni(_clipName, true, true);
            sprAni.Event += (trackEntry, e) =>
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };

            // The cast point is the bone position raised by a fixed (1,6,0) plus _offsetPos;
            // summons spawn here.
            _castPos = _role.getBonePos(_castBone) + new Vector3(1f, 6f, 0f) + _offsetPos;
            // The extra half-second wait happens only when the summon fx exists.
            if (_summonFxPfb.loaded)
            {
                _summonFx = Game_ExFunc.instFx(_summonFxPfb.loaded, _castPos).GetComponent<Game_Fx>();
                yield return new WaitForSeconds(0.5f);
            }
            
            yield return coGenerateSummon();
            
            if (_summonFx)
            {
                _summonFx.selfEnd();
            }
            
            if (CommonCode.Ex.isNotNull(_clipEnd))
            {
                float endWaitTime = playAniWithEvts(_role, _clipEnd);
                yield return new WaitForSeconds(endWaitTime);
            }
            
            _role.changeAni("huxi", true, true);
            // If the caster dies, stopAction runs and the coroutine exits, skipping the "done"
            // events and "ji_rc".
            while (_keepAction)
            {
                if (_role == null || !_role.rIsAlive)
                {
                    stopAction(false);
                    yield break;
                }

                // An empty list, including when no summon could be placed, ends the wait on this
                // check.
                if (_splitList.Count == 0)
                {
                    _keepAction = false;
                }

                yield return null;
            }
            
            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");
            // Scale is restored before "ji_rc" plays, so that clip is visible.
            _shou.rTrans.localScale = _startScale;
            
            shouOutToIdleDura =  playAniWithEvts(_shou, "ji_rc");
            yield return new WaitForSeconds(shouOutToIdleDura);
            
            stopAction(false);
        }

        IEnumerator coGenerateSummon()
        {
            var casterPos = _castPos;
            int summonNum = Ex.getPropInt(rRunData, eRoleSkillPropType.summon_num);
            const float angleMax = 90f;
            // For example, summon_num 3 gives 30 degrees, with directions at 0, -30 and -60 from
            // facing. A count of 0 skips the loop, and the float division raises no error.
            float angleInv = angleMax / summonNum;
            var initDir = _role.rwDir;
            float roleEnterTime = -1f;
            for (int i = 0; i < summonNum; ++i)
            {
                // The first summon uses the facing as is; each later one rotates a further
                // -angleInv about Y.
                if (i != 0)
                {
                    initDir = CommonCode.Ex.rotateY(initDir, -angleInv);
                }
                
                // Despite its name, dir is a point 10 units from the cast point, snapped to
                // terrain.
                Vector3 dir = casterPos + initDir * (10f);
                
                dir = Game_ExFunc.fitOnTerrain(dir);
                // If the point is blocked, one alternative from findMovePos is tried. If that is
                // still blocked, this summon is skipped along with its spawn wait.
                if (Game_TileMap.getStandGrid(dir).isBlocked())
                {
                    dir = Game_ExFunc.findMovePos(casterPos, dir, 1f);
                    dir = Game_ExFunc.fitOnTerrain(dir);
                    if (Game_TileMap.getStandGrid(dir).isBlocked())
                    {
                        continue;
                    }
                }
                
                // Each summon spawns at the cast point and then moves out to dir.
                var summonRole = Game_ExFunc.generateSummon(_summon.randChoose().loaded, casterPos, _role, this);
                summonRole.addCell(this);
                _splitList.AddLast(summonRole);
                if (_generateFxPfb.loaded)
                {
                    Game_ExFunc.instFx(_generateFxPfb.loaded, casterPos);
                }
                
                var summonInitDir = dir - casterPos;
                summonInitDir.y = 0;
                // When the summon initialises, its AI, collider and role checks are switched off,
                // it is made stealthed and faced outward. The move's OnComplete switches them
                // back.
                summonRole._evtInit += () =>
                {
                    if (summonRole.rAi != null)
                        summonRole.rAi.to(false);
                    summonRole.rMisc._col.enabled = false;
                    summonRole.rMisc._isCheckRole = false;
                    summonRole.rwDir = summonInitDir.normalized;
                    summonRole.rwStealth = true;
                };
                

                Spine.TrackEntry curAni = summonRole.changeAni(_summonClipStart, false, true);
                // Taken from the first placed summon's clip and reused for the rest, e.g. a 1.5 s
                // clip gives a 0.9 s move for every summon.
                if (roleEnterTime < 0f)
                {
                    roleEnterTime = curAni.Animation.Duration * 0.6f;
                }
                summonRole.rTrans.DOMove(dir, roleEnterTime).SetEase(Ease.Linear).OnComplete(() =>
                {
                    if (summonRole.rAi != null)
                        summonRole.rAi.to(true);
                    summonRole.rMisc._col.enabled = true;
                    summonRole.rMisc._isCheckRole = true;
                    summonRole.rwStealth = false;
                });
                // Checked after spawning, so the summon created in the iteration where the caster
                // died is not added to the level buffs and skills.
                if (_role == null || !_role.rIsAlive)
                {
                    stopAction(false);
                    yield break;
                }
            
                Game_Level.rwInst.addLevelBuff(summonRole);
                Game_Level.rwInst.addLevelSkill(summonRole);

                yield return new WaitForSeconds(_summonDuration / summonNum);
            }
        }
        

        /// <summary>
        /// Runs on normal end, on caster death and on cancel; the Shou role is restored only if it
        /// was obtained.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (_shou)
            {
                _shou.rTrans.DOKill();
                _shou.rAi.to(true);
                _shou.rwStealth = false;
                _shou.rMisc._isCheckRole = true;
                _shou.rTrans.localScale = _startScale;
                _shou.changeAni("", true, true);
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        public override object onMsg(params object[] rawData)
        {
            string msg = CommonCode.Ex.getVal(rawData, 0, "");
            // On a kill message, element 2 is the killed role. It is removed only if it is this
            // role's summon, which lets the wait loop end once all are gone.
            if (msg.Equals("msg_on_kill"))
            {
                Game_Role tar = CommonCode.Ex.getVal(rawData, 2, (Game_Role)null);
                if (tar != null && _role.mySummon(tar, eRoleType.summon))
                {
                    _splitList.Remove(tar);
                }
            }
            return null;
        }

    }
}
