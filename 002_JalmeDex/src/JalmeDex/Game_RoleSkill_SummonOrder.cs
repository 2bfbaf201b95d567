/*
 * Runs a boss skill that hides the caster and drops a numbered set of summons around the player
 * start point, which must be defeated in list order. Each summon gets skin "1", "2" and so on,
 * matching its index in _summonList. onMsg receives each summon kill and compares the victim's
 * index with _order. A kill in order advances _order and rolls that summon away. A kill out of
 * order resets _order to 0 and starts recoveryAll, which knocks the summons back, lifts them and
 * restores them. coAction waits until _order reaches _summonNum, then removes every summon and
 * restores the caster in stopAction.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSkill_SummonOrder : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipReady;
        [SerializeField]
        private string _clipLoop;
        [SerializeField]
        private string _clipEnd;
        [SerializeField]
        private int _summonNum;
        [SerializeField]
        private CommonCode.RefGameObject _summonPfb;
        [SerializeField]
        private string _summonStartBoneName;
        [SerializeField]
        private string _clipSummonReady;
        [SerializeField]
        private string _clipSummonStart;
        [SerializeField]
        private string _clipSummonRise;
        [SerializeField]
        private string _clipSummonRecovery;
        [SerializeField]
        private string _clipSummonFly;
        [SerializeField]
        private string _clipSummonDead;
        [SerializeField]
        private CommonCode.RefGameObject _summonStartBuff;
        [SerializeField]
        private CommonCode.RefGameObject _summonRecoveryBuff;
        [SerializeField]
        private CommonCode.RefGameObject _fallFx;
        [SerializeField]
        private CommonCode.RefGameObject _appearFx;
        [SerializeField]
        private CommonCode.RefGameObject _disappearFx;
        [SerializeField]
        private CommonCode.RefGameObject _riseFx;
        [SerializeField]
        private CommonCode.RefGameObject _recoveryFx;
        [SerializeField]
        private AnimationCurve _fallCurve;
        /// <summary>
        /// Packs the knock-back for recoveryAll and flyToDead: x is the flight duration in seconds,
        /// y is the extra height, and z is the horizontal distance, each varied by up to ±20%.
        /// </summary>
        [SerializeField]
        private Vector3 _killVec;
        /// <summary>
        /// Used by rollToDead: x is the roll duration and y is the horizontal distance, each varied
        /// by up to ±20%.
        /// </summary>
        [SerializeField]
        private Vector3 _rollVec;
        [SerializeField]
        private AnimationCurve _rollCurve;

        [Space(10)]
        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndShout;
        [SerializeField]
        private Game_RoleAudio _sndRecovery;

        /// <summary>
        /// Counts how many summons have been killed in the right order since the last reset;
        /// coAction finishes once it equals _summonNum.
        /// </summary>
        private int _order = 0;

        private List<Game_Role> _summonList = new List<Game_Role>(8);
        /// <summary>
        /// Holds the running roll tween per summon so a later knock-back can kill it first; only
        /// rollToDead adds entries.
        /// </summary>
        private Dictionary<Game_Role, Tweener> _summonTweenerDic = new Dictionary<Game_Role, Tweener>();

        private Game_TileMap _map;

        private List<Vector3> _posList = new List<Vector3>(10);
        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// A non-none form type skips every check below; otherwise the disable prop (for non-base
        /// skills), cooldown and mana must all pass.
        /// </summary>
        public override bool canUse()
        {
            if(getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            //基础技能
            if (_role.rBaseSkill != this)
            {
                var v = _role.getFData().getProp(eRolePropType.disableActionSkill, _role);
                if (v > 0.5f)
                {
                    return false;
                }
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk(-1))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In the non-form path only a key-down press acts, and the target is the AI's current
        /// target, which may be null when there is no AI.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (!isKeyDown)
            {
                return false;
            }

            var target = _role.rAi != null ? _role.rAi.rwTarget : null;
            if(!checkUseCondition(target))
            {
                return false;
            }

            if (!_role.action(this, target))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the ready and end clips count toward the skill duration; the loop phase is left out
        /// because its length depends on how quickly the summons are killed.
        /// </summary>
        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipReady);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        /// <summary>
        /// Order matters here. The caster is hidden and _order is reset before the ready clip,
        /// whose "jineng" event spawns the summons. The loop clip then runs until onMsg has counted
        /// _summonNum in-order kills. There is no timeout, so the coroutine stays in the loop until
        /// that happens. After a 1.5 s pause, delAll plays each summon's dead clip before the end
        /// clip.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            _map = Game_TileMap.getStandGrid(target.rTrans.position).rMap;
            roleStateTo(false);
            _order = 0;
            setSkillSpd();

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");
            if (CommonCode.Ex.isNotNull(_clipReady))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipReady, null, (key) =>
                {
                    if(key == "jineng")
                    {
                        generateSummon();
                        _sndShout.fmod_play(_role);
                    }
                }));
            }

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            if (CommonCode.Ex.isNotNull(_clipLoop))
            {
                _role.changeAni(_clipLoop, true);
            }
            while (_order < _summonNum)
            {
                yield return null;
            }
            yield return new WaitForSeconds(1.5f);
            delAll();

            if (CommonCode.Ex.isNotNull(_clipEnd))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd));
            }
            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            roleStateTo(true);

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// Passing false turns off the caster's collider and role checks, sets stealth and hides
        /// the boss status UI; stopAction passes true to undo all four.
        /// </summary>
        private void roleStateTo(bool open)
        {
            _role.rMisc._col.enabled = open;
            _role.rMisc._isCheckRole = open;
            _role.rwStealth = !open;
            CommonCode.Ex_GameObject.to(CommonCode.Glb<Ui_BossStatus>.Inst.gameObject, open);
        }

        /// <summary>
        /// Picks a random direction and a distance of 10–30 units from the player start position.
        /// If that spot is not a valid stand position, findLineBlockedPos takes the blocked point
        /// along the line instead. The result is snapped to the terrain.
        /// </summary>
        private Vector3 getPos()
        {
            var pos = Game_Level.rwInst.getPlayerStartPos();
            var dirVec = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(0f, 360f));
            var dis = UnityEngine.Random.Range(10f, 30f);
            var endVec = pos + dirVec * dis;
            if (!Game_ExFunc.checkStandPosValid(endVec))
            {
                endVec = Game_ExFunc.findLineBlockedPos(pos, endVec, 1);
            }
            return Game_ExFunc.fitOnTerrain(endVec);
        }

        private bool checkPosAvaible(Vector3 pos)
        {
            var val = true;
            var disBg = 15f;
            foreach (var vec in _posList)
            {
                if((vec - pos).sqrMagnitude < (disBg * disBg))
                {
                    val = false;
                    break;
                }
            }
            if (val)
            {
                _posList.Add(pos);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each summon is created 20 units above its target ground point. Its setup runs in
        /// _evtInit: the summon is shrunk to zero scale and grown back over 0.5 s. It then falls to
        /// the ground in 0.5 s after a random 0–1 s delay and waits 1 s before playing the start
        /// clip. AI, collider and visibility come back only when that clip completes.
        /// </summary>
        private void generateSummon()
        {
            _summonList.Clear();
            _summonTweenerDic.Clear();
            var dir = _role.rwDir;
            dir.y = 0;
            // The fall effect is placed 15 units ahead of the caster along its facing, with the
            // vertical part of the facing dropped.
            var pos = _role.rTrans.position + dir * 15;
            var fallfx = GameObject.Instantiate(_fallFx.loaded, Game_ExFunc.fitOnTerrain(pos), Quaternion.identity).GetComponent<Game_Fx>();
            fallfx.setDir(dir);
            for (int i = 0; i < _summonNum; i++)
            {
                var endPos = getPos();
                var startPos = endPos;
                startPos.y += 20;
                var summonRole = Game_ExFunc.generateSummon(_summonPfb.loaded, startPos, _role, this);
                summonRole.addCell(this);
                summonRole.addBuff(_summonStartBuff.loaded, _role, this);
                summonRole.rAni.Skeleton.SetSkin((i + 1) + "");

                _summonList.Add(summonRole);

                // The original scale is read here, before _evtInit zeroes it, so the grow tween
                // has a non-zero size to return to.
                var oriScale = summonRole.rTrans.localScale;

                summonRole._evtInit += () =>
                {
                    if (summonRole.rAi != null)
                    {
                        summonRole.rAi.to(false);
                    }
                    summonRole.rMisc._col.enabled = false;
                    summonRole.rMisc._isCheckRole = false;
                    summonRole.rwStealth = true;

                    summonRole.rTrans.localScale = Vector3.zero;
                    summonRole.changeAni(_clipSummonReady, true, false);
                    summonRole.rTrans.DOScale(oriScale, 0.5f);

                    summonRole.rTrans.position = startPos;
                    summonRole.changeAni(_clipSummonReady);
                    summonRole.rTrans.DOMove(endPos, 0.5f).SetEase(Ease.InCirc).SetDelay(UnityEngine.Random.Range(0f, 1f)).OnComplete(() =>
                    {
                        GameObject.Instantiate(_appearFx.loaded, Game_ExFunc.fitOnTerrain(summonRole.rTrans.position), Quaternion.identity);
                        CommonCode.Ex.delayCall(summonRole, 1f, () =>
                         {
                             var trackEntry = summonRole.changeAni(_clipSummonStart, false, false);
                             trackEntry.Complete += (e) =>
                             {
                                 if (summonRole != null)
                                 {
                                     if (summonRole.rAi != null)
                                     {
                                         summonRole.rAi.to(true);
                                     }
                                     summonRole.rMisc._col.enabled = true;
                                     summonRole.rMisc._isCheckRole = true;
                                     summonRole.rwStealth = false;
                                 }
                             };
                         });
                    });
                };
            }
        }

        /// <summary>
        /// Goes backwards through the list. Each summon shows the optional disappear effect and
        /// plays its dead clip, and the object is destroyed only when that clip completes.
        /// </summary>
        private void delAll()
        {
            for (int i = _summonList.Count - 1; i > -1; i--)
            {
                var delOne = _summonList[i];
                if (_disappearFx.loaded != null)
                {
                    GameObject.Instantiate(_disappearFx.loaded, delOne.rTrans.position, Quaternion.identity);
                }
                var trackEntry = delOne.changeAni(_clipSummonDead, false, false);
                trackEntry.Complete += (e) =>
                 {
                     CommonCode.Ex_GameObject.safeDestory(delOne.gameObject);
                 };
            }
        }

        /// <summary>
        /// The summon just hit, and every summon not already flagged as fake-killed, is flagged,
        /// cleared of debuffs and freezes, and knocked away from the caster. After that wait, every
        /// summon in the list rises 2 units over 1.5 s and plays the recovery clip.
        /// </summary>
        private IEnumerator recoveryAll(Game_Role currentOne, Game_Role caster)
        {
            foreach (var one in _summonList)
            {
                if (!one.rwFakeKill || one == currentOne)
                {
                    one.rwFakeKill = true;
                    one.delBuffByTag("debuff");
                    one.clearFreeze();
                    one.actionStop();
                    if (one.rAi != null)
                    {
                        one.rAi.to(false);
                    }
                    flyToDead(one, one.rTrans.position - caster.rTrans.position, _killVec);
                }
            }
            // _killVec.x plus one second covers the ±20% spread of the flight time whenever x is
            // under 5. For example, x = 2 gives flights of at most 2.4 s against a 3 s wait.
            var wait = _killVec.x + 1;
            yield return new WaitForSeconds(wait);
            CommonCode.Ex.delayCallLite(1.5f, () =>
                {
                    _sndRecovery.fmod_play(_role);
                });
            foreach (var one in _summonList)
            {
                var mon = one;
                var wait2 = mon.rTrans.position.y;
                var rPos = mon.rTrans.position;
                // The rise effect starts half a unit below the summon but never below the terrain
                // under it.
                rPos.y -= .5f;
                var grounPos = Game_ExFunc.fitOnTerrain(mon.rTrans.position);
                rPos = rPos.y > grounPos.y ? rPos : grounPos;
                var fx = GameObject.Instantiate(_riseFx.loaded, rPos, Quaternion.identity).GetComponent<Game_Fx>();
                mon.transform.DOMoveY(wait2 + 2, 1.5f).SetEase(Ease.InOutQuad).OnComplete(() =>
                {
                    fx.end();
                    CommonCode.Ex.delayCall(mon, .5f, () =>
                     {
                         var rTrackEntry = mon.changeAni(_clipSummonRecovery, false);
                         rTrackEntry.Event += (trackEntry, e) =>
                         {
                             // Event names may carry a suffix after '#', so only the part before
                             // it is compared. "da" spawns the recovery effect, and "go" drops the
                             // summon to the ground before its stats are reset.
                             var names = e.Data.Name.Split('#');
                             var name = names[0];
                             if (name == "da")
                             {
                                 GameObject.Instantiate(_recoveryFx.loaded, mon.rTrans.position, Quaternion.identity);
                             }
                             else if (name == "go")
                             {
                                 mon.transform.DOMoveY(Game_ExFunc.fitOnTerrain(mon.transform.position).y, 0.4f).SetEase(Ease.InCirc).OnComplete(() =>
                                 {
                                     resetMonData(mon);
                                 });
                             }
                         };
                         rTrackEntry.Complete += (e) =>
                         {
                         };
                     });
                });
            }
        }

        /// <summary>
        /// Refills runtime HP, mana and shield from their max props and turns AI, collider and
        /// visibility back on. It also clears the kill flags and adds the recovery buff, so the
        /// summon can be killed again.
        /// </summary>
        private void resetMonData(Game_Role mon)
        {
            mon.getFData().setProp(eRolePropType.rtHp, mon.getFData().getProp(eRolePropType.hp, mon));
            mon.getFData().setProp(eRolePropType.rtMana, mon.getFData().getProp(eRolePropType.mana, mon));
            mon.getFData().setProp(eRolePropType.rtShield, mon.getFData().getProp(eRolePropType.shield, mon));
            if (mon.rAi != null)
            {
                mon.rAi.to(true);
            }
            mon.rMisc._col.enabled = true;
            mon.rMisc._isCheckRole = true;
            mon.clearArrowStacks();
            mon.rwStealth = false;
            mon.rwFakeKill = false;
            mon.rwIsKilled = false;
            mon.addBuff(_summonRecoveryBuff.loaded, _role, this);
        }

        /// <summary>
        /// First kills any roll tween still running on this summon so two tweens do not move it at
        /// once. It then flies the summon away from the caster on the horizontal plane.
        /// </summary>
        private void flyToDead(Game_Role mon, Vector3 vec, Vector3 killVec)
        {
            if (_summonTweenerDic.ContainsKey(mon))
            {
                if (_summonTweenerDic[mon] != null)
                {
                    _summonTweenerDic[mon].Kill();
                    _summonTweenerDic[mon] = null;
                }
            }
            mon.freeze(this, eRoleFreezeType.forceEx, true, this);
            mon.rMisc._col.enabled = false;
            mon.rMisc._isCheckRole = false;
            mon.rwStealth = true;
            mon.changeAni(_clipSummonFly, false, false);
            vec.y = 0;
            var nDir = vec.normalized;
            var disZ = killVec.z;
            var disFloat = disZ * 0.2f;
            disZ += UnityEngine.Random.Range(-disFloat, disFloat);
            var endPos = mon.transform.position + nDir * disZ;
            endPos = Game_ExFunc.fitOnTerrain(endPos);
            var flyHeight = killVec.y;
            disFloat = flyHeight * 0.2f;
            flyHeight += UnityEngine.Random.Range(-disFloat, disFloat);
            var durTime = killVec.x;
            disFloat = durTime * 0.2f;
            durTime += UnityEngine.Random.Range(-disFloat, disFloat);
            var startHeight = mon.rTrans.position.y;

            Game_ExFunc.fitOnTerrain(mon.rTrans.position);
            var startPos = mon.rTrans.position;
            // The tween runs from 0 to 0.8, so the summon covers at most 80% of the way to endPos.
            // Below 0.5 the height rises from the start height by flyHeight times the curve. From
            // 0.5 on it blends between the ground under the path and that peak. A missing grid, or
            // a blocked one not held by Const._objTemp, keeps the current horizontal position so
            // the summon does not pass through obstacles.
            DOTween.To(() =>
            {
                return 0;
            }, (val) =>
            {
                var oriPos = startPos + (endPos - startPos) * val;
                oriPos = Game_ExFunc.fitOnTerrain(oriPos);
                float curHeight;
                if (val < 0.5f)
                {
                    curHeight = startHeight + flyHeight * _fallCurve.Evaluate(val);
                }
                else
                {
                    curHeight = oriPos.y + (startHeight + flyHeight - oriPos.y) * _fallCurve.Evaluate(val);
                }
                var gird = Game_TileMap.getStandGrid(oriPos);
                if (gird == null || (Ex.isBlocked(gird) && gird.rwObj != Const._objTemp))
                {
                    oriPos = mon.rTrans.position;
                }
                oriPos.y = curHeight;
                mon.rTrans.position = oriPos;
            }, 0.8f, durTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                // The grid occupant is cleared only when it still points to this summon, so
                // another role standing there keeps its place.
                var grid = Game_TileMap.getStandGrid(mon.rTrans.position);
                if (grid != null && grid.rwObj == mon)
                {
                    grid.rwObj = null;
                }
            });
        }

        /// <summary>
        /// Rolls a correctly killed summon away from the caster over _rollVec.x seconds, following
        /// _rollCurve. The tween is stored in _summonTweenerDic so a later recoveryAll knock-back
        /// can stop it.
        /// </summary>
        private void rollToDead(Game_Role mon, Vector3 vec)
        {
            mon.freeze(this, eRoleFreezeType.forceEx, true, this);
            mon.rMisc._col.enabled = false;
            mon.rMisc._isCheckRole = false;
            mon.rwStealth = true;
            mon.changeAni(_clipSummonFly, false, false);
            vec.y = 0;
            var nDir = vec.normalized;
            var disZ = _rollVec.y;
            var disFloat = disZ * 0.2f;
            disZ += UnityEngine.Random.Range(-disFloat, disFloat);
            var startPos = mon.transform.position;
            var endPos = mon.transform.position + nDir * disZ;
            endPos = Game_ExFunc.fitOnTerrain(endPos);
            var durTime = _rollVec.x;
            disFloat = durTime * 0.2f;
            durTime += UnityEngine.Random.Range(-disFloat, disFloat);
            var end = new Action(() =>
            {
                var grid = Game_TileMap.getStandGrid(mon.rTrans.position);
                if (grid != null && grid.rwObj == mon)
                {
                    grid.rwObj = null;
                }
            });
            if (_summonTweenerDic.ContainsKey(mon))
            {
                if (_summonTweenerDic[mon] != null)
                {
                    _summonTweenerDic[mon].Kill();
                }
                _summonTweenerDic[mon] = null;
            }
            else
            {
                _summonTweenerDic.Add(mon, null);
            }
            _summonTweenerDic[mon] = DOTween.To(() =>
            {
                return 0;
            }, (val) =>
            {
                var oriPos = startPos + (endPos - startPos) * val;
                oriPos = Game_ExFunc.fitOnTerrain(oriPos);
                var gird = Game_TileMap.getStandGrid(oriPos);
                // On hitting a missing or blocked grid, the tween kills itself and calls end
                // directly. DOTween's Kill does not run OnComplete by default, so end runs once
                // and the tween is nulled to avoid a second call.
                if (gird == null || (Ex.isBlocked(gird) && gird.rwObj != Const._objTemp))
                {
                    if (_summonTweenerDic[mon] != null)
                    {
                        _summonTweenerDic[mon].Kill();
                        _summonTweenerDic[mon] = null;
                        end();
                    }
                }
                mon.rTrans.position = oriPos;
            }, 1f, durTime).SetEase(_rollCurve).OnComplete(() =>
            {
                end();
            });
        }

        /// <summary>
        /// Example with three summons and _order at 0: a kill of index 0 raises _order to 1 and
        /// rolls it away. A later kill of index 2 does not match 1, so _order drops to 0 and all
        /// summons recover. A target missing from the list gives an index of -1 and also resets.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            if(CommonCode.Ex.getVal<string>(rawData, 0, "").Equals("msg_spSummonNumKill"))
            {
                var caster = CommonCode.Ex.getVal<Game_Role>(rawData, 1, null);
                var target = CommonCode.Ex.getVal<Game_Role>(rawData, 2, null);
                if (_summonList.IndexOf(target) == _order)
                {
                    _order += 1;
                    rollToDead(target, target.rTrans.position - caster.rTrans.position);
                }
                else
                {
                    _order = 0;
                    StartCoroutine(recoveryAll(target, caster));
                }
            }
            return null;
        }
    }
    /// <summary>
    /// 每一个目标的信息
    /// </summary>
    public class TargetInfo
    {
        public Game_Role _target;
        public int _num;//当前击打次数
        public TargetInfo(Game_Role target)
        {
            _target = target;
            _num = 0;
        }

    }
}
