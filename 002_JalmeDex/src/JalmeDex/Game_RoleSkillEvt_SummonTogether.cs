/*
 * Groups members of the caller's team by game name each time the event fires, and once a group
 * holds _synthesisNum valid members it merges them. The other members shrink and are deleted while
 * their effects fly to the last-added one, which is enlarged, settled onto the terrain and buffed.
 * Landing starts a second coroutine that hides the owner, pins it to a bone on the merged summon
 * with a Spine overlay, and releases it through stopAction and moveOut. While that coroutine is
 * set, fire does nothing; a per-name merge coroutine blocks repeat merges.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using FMODUnity;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_SummonTogether : Game_RoleSkillEvt
    {
        #region 聚合
        /// <summary>
        /// Buff added to the merged summon after it lands, with the owner and skill as its source.
        /// </summary>
        [UnityEngine.SerializeField]
        private RefGameObject _buffPfb;
        /// <summary>
        /// Spawned 3 units above the terrain point under the merged summon.
        /// </summary>
        [UnityEngine.SerializeField]
        private RefGameObject _appearFxPfb;
        [UnityEngine.SerializeField]            // 缩小消失的特效
        private RefGameObject _disappearFxPfb;
        /// <summary>
        /// Evaluated on a 0..1 tween to blend the whole position from the absorbed summon toward
        /// the survivor; LerpUnclamped lets values above 1 overshoot.
        /// </summary>
        [UnityEngine.SerializeField]            // 召唤物被吸收时的速度
        private AnimationCurve _flySpeedCurve = null;
        [UnityEngine.SerializeField] 
        private float _flyHeight;                     // 飞行特效弧线高度
        /// <summary>
        /// Blends only Y between the same two points, so height is shaped apart from horizontal
        /// progress.
        /// </summary>
        [UnityEngine.SerializeField]            // 召唤物被吸收时的动画
        private AnimationCurve _flyHeightCurve = null;
        /// <summary>
        /// Seconds each absorbed summon takes to shrink to zero; coSynthesis waits this plus
        /// _flyTime before enlarging the survivor.
        /// </summary>
        [UnityEngine.SerializeField]
        private float _scaleTime;
        [UnityEngine.SerializeField]
        private float _flyTime;
        [UnityEngine.HeaderAttribute("---聚合音效---")]
        [UnityEngine.SerializeField] 
        private Game_RoleAudio _sndMerge;          // 聚合的音效
        [UnityEngine.HeaderAttribute("---聚合---")]
        [UnityEngine.SerializeField]
        private int _synthesisNum = 3;
        [UnityEngine.SerializeField]
        private float _scale = 2.0f;                               // 召唤物和聚合怪的关系
        private Game_Role _role;
        /// <summary> 被变大的那个召唤物 </summary>
        private Game_Role _bigSummon;
        private Game_RoleSkill _skill;
        /// <summary>
        /// Keyed by rGameName; getSummonCount removes a table once its pruned list is empty.
        /// </summary>
        private Dictionary<string, SynthesisTable> _synthesisDick = new Dictionary<string, SynthesisTable>();        

        /// <summary>
        /// Members collected under one name, plus the merge coroutine while it runs; a non-null
        /// _coSynthesis makes fire return without starting another merge.
        /// </summary>
        private class SynthesisTable
        {
            public List<Game_Role> _summonList;
            public IEnumerator _coSynthesis;

            public SynthesisTable()
            {
                _summonList = new List<Game_Role>();
            }
        }
        #endregion

        #region 依附
        [UnityEngine.HeaderAttribute("---依附---")]
        [UnityEngine.SerializeField]
        private RefGameObject _pfbAniAttachOnSum;       // 召唤物身上的骨骼动画        
        // 角色生成的特效
        [UnityEngine.SerializeField] 
        private RefGameObject _fxPfbStart;
        // 从角色飞出时的特效
        [UnityEngine.SerializeField] 
        private RefGameObject _fxPfbFly;
        // 飞到召唤物身上时的特效
        [UnityEngine.SerializeField]
        private RefGameObject _fxPfbGet;
        // 角色飞回自己时的特效
        [UnityEngine.SerializeField] 
        private RefGameObject _fxPfbEnd;
        [UnityEngine.SerializeField] 
        private RefGameObject _attachBuffPfb;
        [UnityEngine.HeaderAttribute("---Audio---")]
        [UnityEngine.SerializeField]
        private Game_RoleAudio _sndStart;          // 召唤音效        
        [UnityEngine.SerializeField]
        private Game_RoleAudio _sndAttach;          // 附着音效        
        [UnityEngine.SerializeField]
        private Game_RoleAudio _sndLeave;          // 离开音效        
        [UnityEngine.SerializeField]
        private string _attachBone;     // 依附的骨骼点

        /// <summary>
        /// Created on the first attach and reused later; moveOut parks it at _outScreenPos instead
        /// of destroying it, and OnDestroy removes it.
        /// </summary>
        private SkeletonAnimation _aniAttchOnSum;

        /// <summary>
        /// True while the owner is attached; stopAction checks it, so only the first stop call has
        /// effect.
        /// </summary>
        private bool _onSummon;
        private Game_Role _summonRole;
        private Game_Fx _fxFly;
        /// <summary>
        /// Set when the merge lands and cleared in stopAction; while non-null, fire returns at
        /// once.
        /// </summary>
        private IEnumerator _coSpirit;

        private static readonly Vector3 _outScreenPos = new Vector3(0f, 1000f, 0f);

        /// <summary>
        /// 偏移量
        /// </summary>
        private Vector3 _attachOffset = new Vector3(0, 1.0f, 0);
        /// <summary>
        /// The hidden owner is held one unit below the attach bone.
        /// </summary>
        private static readonly Vector3 _offset = new Vector3(0.0f, -1.0f, 0);

        /// <summary>
        /// 角色原始的Scale,出去时需要用到
        /// </summary>
        private Vector3 _originalScale = Vector3.zero;
        #endregion
        
        /// <summary>
        /// Caches the sibling skill and its role; fire, both coroutines and moveOut use _role, so
        /// this must run before the first fire.
        /// </summary>
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_coSpirit != null)
            {
                return;
            }

            // Iterates over a copy of the team list.
            List<Game_Role> teamRoles = new List<Game_Role>(Game_ExFunc.getSelfTeam(role));
            for (int i = 0; i < teamRoles.Count; ++i)
            {
                Game_Role item = teamRoles[i];
                if (item == _role) 
                {
                    continue;
                }

                if (item == null) {
                    continue;
                }

                if (!item.rIsAlive) {
                    continue;
                }

                string summonName = item.rGameName;
                // Counting first prunes null, dead, immortal or unchecked entries, so num covers
                // only valid members.
                int num = getSummonCount(summonName);
                // Counts are taken before the role is added, so with _synthesisNum 3 one fire can
                // add three same-named roles (counts 0, 1, 2); the merge starts on a later fire
                // when one of them sees 3, and fire returns right after, leaving later roles
                // unscanned.
                if (num >= _synthesisNum)
                {
                    if (_synthesisDick[summonName]._coSynthesis != null)
                    {
                        return;
                    }
                    StartCoroutine(_synthesisDick[summonName]._coSynthesis = coSynthesis(summonName, _synthesisNum - 1));
                    return;
                }
                else
                {
                    // getSummonCount drops empty tables, so a zero count means no table for
                    // summonName exists at this point.
                    if (num == 0 && !_synthesisDick.ContainsKey(this.name))
                    {
                        _synthesisDick.Add(summonName, new SynthesisTable());
                    }

                    // Roles are only added while the count is below _synthesisNum, so a list holds
                    // at most _synthesisNum entries.
                    if (_synthesisDick[summonName]._summonList.Contains(item)) {
                        continue;
                    }

                    _synthesisDick[summonName]._summonList.Add(item);
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift unvisited entries; returns 0 for an unknown
        /// name and removes the table when nothing valid remains.
        /// </summary>
        private int getSummonCount(string name)
        {
            int num = 0;
            if (_synthesisDick.ContainsKey(name))
            {
                List<Game_Role> list = _synthesisDick[name]._summonList;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    Game_Role role = list[i];
                    if (role == null || !role.rIsAlive || role.rMisc._isImmortal || !role.rMisc._isCheckRole)
                    {
                        list.RemoveAt(i);
                    }
                }
                num = list.Count;
                if (num == 0)
                {
                    _synthesisDick.Remove(name);
                }
            }
            return num;
        }

        /// <summary>
        /// Tweens a value from 0 to 1 linearly over _flyTime, moving fx from the absorbed summon's
        /// hit position to the survivor's center, which is re-read each step while the survivor
        /// exists; the effect is destroyed at the end.
        /// </summary>
        private void fxShow(Game_Role role, Game_Role target, Game_Fx fx) {
            var startPos = target.rHitPos;
            var backPos = role.rCenterPos;

            DOTween.To(() => 0.0f, val =>
                {
                    if (role != null){
                        backPos = role.rCenterPos;
                    }
                    // Lerp XZ
                    Vector3 pos =  Vector3.LerpUnclamped(startPos, backPos, _flySpeedCurve.Evaluate(val));
                    // Lerp Y
                    pos.y = Mathf.LerpUnclamped(startPos.y, backPos.y, _flyHeightCurve.Evaluate(val));
                    // The effect can be destroyed mid-flight; Unity's null check skips the move
                    // then.
                    if (fx) {
                        fx.transform.position = pos;
                    }
                }, 1.0f, _flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    if (fx != null) {
                        Destroy(fx.gameObject);
                    }
                });
        }

        /// <summary>
        /// The last list entry survives; removals come from the front and each one counts against
        /// delCount. Example: [A, B, C] with delCount 2 removes A and B and keeps C.
        /// </summary>
        private IEnumerator coSynthesis(string name, int delCount)
        {
            List<Game_Role> summonList = _synthesisDick[name]._summonList;
            Game_Role bigSummon = summonList[summonList.Count - 1];
            // The survivor is stopped, stealthed and set to ignore damage until it lands.
            bigSummon.actionStop();

            if (bigSummon.rAi != null)
            {
                bigSummon.rAi.to(false);
            }
            
            bigSummon.rwStealth = true;
            bigSummon.rwIgnoreDamage = true;

            while (delCount > 0 && summonList.Count > 1)
            {
                Game_Role sum = summonList[0];
                // Entries already dead or destroyed are dropped without using up delCount.
                if (sum == null || !sum.rIsAlive) {
                    summonList.RemoveAt(0);
                    continue;
                }
                summonList.RemoveAt(0);
                
                delCount--;
                Game_Fx disappearFx = null;
                if (_disappearFxPfb.loaded != null) {
                    disappearFx = Game_ExFunc.instFx(_disappearFxPfb.loaded, sum.rTrans.position, 1.0f).GetComponent<Game_Fx>();
                }
                if (sum.rAi != null)
                {
                    sum.rAi.to(false);
                }

                sum.rwStealth = true;
                sum.rwIgnoreDamage = true;

                // Once the shrink ends, the role is detached from its summoner and deleted, and
                // its disappear effect flies to the survivor.
                sum.rTrans.DOScale(0.0f, _scaleTime).OnComplete(() =>
                {
                    summonList.Remove(sum);
                    sum.rwSummoner = null;
                    sum.del();
                    if (disappearFx) {
                        fxShow(bigSummon, sum, disappearFx);
                    }
                });
            }
            // All absorbed summons start shrinking together, so this covers every shrink plus the
            // fly that follows it.
            yield return new WaitForSeconds(_scaleTime + _flyTime);
            Ex.fmod_play(_sndMerge, _role, default(Vector3), null);
            //特效
            Vector3 startPos = bigSummon.rTrans.position;
            if (_disappearFxPfb.loaded != null)
            {
                Instantiate(_disappearFxPfb.loaded, startPos, Quaternion.identity);
            }

            // Scales the "body" child when present, otherwise the root transform.
            Transform bigTrans = bigSummon.transform.Find("body");
            if (bigTrans == null)
            {
                bigTrans = bigSummon.transform;
            }
            Vector3 scale = bigTrans.localScale;
                        
            bigSummon.isMergeRole = true;
            _bigSummon = bigSummon;

            // aimY is the terrain height under the survivor; the appear effect goes 3 units above
            // it.
            startPos = Game_ExFunc.fitOnTerrain(startPos, float.MinValue);
            float aimY = startPos.y;
            startPos.y += 3.0f;
            
            if (_appearFxPfb.loaded != null)
            {
                Instantiate(_appearFxPfb.loaded, startPos, Quaternion.identity);
            }
            
            // Multiplies the current scale, so a summon merged again grows again.
            bigTrans.localScale = scale * CommonCode.Ex.max(_scale, 1.0f);            
            bigSummon.rwStateHeight = bigSummon.rwStateHeight * CommonCode.Ex.max(_scale * 0.75f, 1.0f);
            bigSummon.changeAni(bigSummon.getBaseAni(eAniTypeBase.hitFly), true, true);
            
            // Moves the survivor to terrain height over 0.3 s; only then are AI and the initial
            // stealth and damage flags restored, the buff added, the attach coroutine started and
            // the merge marker cleared, so no second merge for this name starts before landing.
            bigSummon.rTrans.DOMoveY(aimY, 0.3f, false).OnComplete(() =>
            {
                if (bigSummon.rAi != null)
                {
                    bigSummon.rAi.to(true);
                }

                bigSummon.rwStealth = bigSummon.rInitStealth;
                bigSummon.rwIgnoreDamage = bigSummon.rInitIgnoreDamage;
                if (_buffPfb.loaded != null) {
                    bigSummon.addBuff(_buffPfb.loaded, _role, _skill, 0, 0.0f, true, false, 0, false, null);
                }
                if (_coSpirit == null) {
                    StartCoroutine(_coSpirit = coSpirit(bigSummon));
                }
                _synthesisDick[name]._coSynthesis = null;
            });
        }

        /// <summary>
        /// Stops this component's coroutines, kills tweens on the merged summon's transform and
        /// removes the overlay.
        /// </summary>
        private void OnDestroy() {
            StopAllCoroutines();
            if (_bigSummon) {
                _bigSummon.rTrans.DOKill();
            }
            if (_aniAttchOnSum != null) {
                Ex_GameObject.safeDestory(_aniAttchOnSum.gameObject);
            }
        }
        
        /// <summary>
        /// Waits until the owner's Spine state reports a completed entry, then aborts if the target
        /// died meanwhile.
        /// </summary>
        private IEnumerator coSpirit(Game_Role target)
        {
            bool curAniEnd = false;
            _role.rAni.AnimationState.Complete += entryFailed => {
                curAniEnd = true;
            };

            while (!curAniEnd) {
                yield return null;
            }
            
            // 召唤物死掉了
            if (target == null || !target.rIsAlive) {
                yield break;
            }

            _skill.fireEvts(_key_start, _role, null, _skill);
            _role.notify("msg_on_skillEvt", _role, null, this, _key_start);            
            Ex.fmod_play(_sndStart, _role, default(Vector3), null);
            
            // From here stopAction can take effect; before this it returns at its guard.
            _onSummon = true;
            _role.rAi.to(false);
            _role.rwStealth = true;
            
            _role.faceTo(target);
            _summonRole = target;
            // The scale is saved before it is zeroed so moveOut can restore it; the overlay height
            // uses the target's state height, already raised by the merge.
            _originalScale = _role.rTrans.localScale;
            _attachOffset.y = target.rwStateHeight;
            
            Vector3 startPos = _role.rTrans.position;
            _role.disappear(true);
            _role.rTrans.localScale = Vector3.zero;
            _role.rTrans.position = _summonRole.getBonePos(_attachBone);
            _role.setVisibleForStatus(false);
            
            if (_fxPfbStart.loaded != null)
            {
                Game_ExFunc.instFxNormal(_fxPfbStart, _role, _skill, startPos);
            }
            if (_attachBuffPfb.loaded) {
                _summonRole.addBuff(_attachBuffPfb.loaded, _role, _skill, 0, 0.0f, true, false, 0, false, null);
            }
            
            // 飞行特效
            float time = 0.5f;
            float timeStamp = 0;
            // The fly effect moves over 0.5 s toward the target's current hit position; if the
            // target is lost mid-flight, the tween calls stopAction(true).
            _fxFly = Game_ExFunc.instFxNormal(_fxPfbFly, _role, _skill, startPos);
            DOTween.To(() => 0.0f, val =>
            {
                if (_summonRole == null 
                    || !_summonRole.rIsAlive) {
                    stopAction(true);
                    return;
                }
                Vector3 pos = startPos + (_summonRole.rHitPos - startPos) * val;
                _fxFly.transform.position = pos;
            }, 1.0f, time).OnComplete(() =>
            {
                if (_fxFly != null) {
                    _fxFly.end();
                }
                _role.setVisibleForStatus(true);
            });
            
            // Mirrors the tween with game delta time. If the tween already called stopAction,
            // _onSummon is false, the check below finds _summonRole null, and the second
            // stopAction returns at its guard.
            while (_onSummon && timeStamp < time && _summonRole != null && _summonRole.rIsAlive) {
                timeStamp += Glb.rGameDTime;
                yield return null;
            }

            if (_summonRole == null || !_summonRole.rIsAlive) {
                stopAction(true);
                yield break;
            }
            
            // 骨骼动画
            if (_fxPfbGet.loaded != null) {
                Instantiate(_fxPfbGet.loaded, _summonRole.rHitPos, Quaternion.identity);
            }
            // The overlay is made once and only moved on later attaches.
            if (_aniAttchOnSum == null) {
                _aniAttchOnSum = Instantiate(_pfbAniAttachOnSum.loaded, _summonRole.getBonePos(_attachBone), Quaternion.identity).GetComponent<SkeletonAnimation>();
            }
            else
            {
                _aniAttchOnSum.gameObject.transform.position = _summonRole.getBonePos(_attachBone);
            }
            Ex.fmod_play(_sndAttach, _role, default(Vector3), null);

            // Plays "rc" once, then loops "xh" only if the owner is still attached when it
            // completes.
            _aniAttchOnSum.state.SetAnimation(0, "rc", false).Complete += entry => {
                if (_onSummon && _summonRole != null && _summonRole.rIsAlive) {
                    _aniAttchOnSum.state.SetAnimation(0, "xh", true);
                }
            };
            
            // 跟随
            while(_onSummon && _summonRole != null && _summonRole.rIsAlive) {
                // Each frame the hidden owner sits just below the bone and the overlay sits above
                // it by the summon's state height, flipped to the summon's facing.
                _role.rTrans.position = _summonRole.getBonePos(_attachBone) + _offset;
                _aniAttchOnSum.gameObject.transform.position = _summonRole.getBonePos(_attachBone) + _attachOffset;
                this.changeAniDir(_summonRole.rwDir);
                yield return null;
            }

            // Takes the attach buff back off the summon before the owner leaves.
            if (_attachBuffPfb.loaded && _summonRole.hasBuff(_attachBuffPfb.rResName)) {
                _summonRole.delBuff(_attachBuffPfb.rResName);
            }
            
            stopAction(false);
            yield break;
        }

        /// <summary>
        /// Ends an attach once: clears the target, moves the owner out, re-enables AI and clears
        /// _coSpirit so fire can group again, then sends end events; isCancel is true when the
        /// target was lost during the fly phase.
        /// </summary>
        public void stopAction(bool isCancel) {
            if (!_onSummon) return;
            _summonRole = null;
            this.moveOut();
            _role.rAi.to(true);
            _onSummon = false;
            _coSpirit = null;
            _skill.fireEvts(_key_end, _role, null, _skill, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, _key_end);
        }
        
        /// <summary>
        /// 改变骨骼方向
        /// </summary>
        /// <param name="dir"></param>
        private void changeAniDir(Vector3 dir) {
            // Converting to Vector4 sets w to 0, so the camera's translation is ignored. Local x
            // above 0.1 flips the overlay and below -0.1 unflips it; values between keep the last
            // facing.
            Vector4 localDir = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * dir.normalized;
            if (localDir.x > 0.1f) {
                _aniAttchOnSum.Skeleton.FlipX = true;
            }else if (localDir.x < -0.1f) {
                _aniAttchOnSum.skeleton.FlipX = false;
            }
        }
        
        /// <summary>
        /// Puts the owner, at its saved scale, on a free point near the attach spot. The overlay
        /// then plays "tc" and is parked at _outScreenPos for reuse.
        /// </summary>
        private void moveOut()
        {
            Ex.fmod_play(_sndLeave, _role, default(Vector3), null);
            _role.setVisibleForStatus(true);
            Vector3 aimPos = getOutPos(_role.rTrans.position);
            
            _role.disappear(false);
            _role.rTrans.localScale = _originalScale;
            _role.rTrans.position = aimPos;

            if (_fxPfbEnd.loaded != null)
            {
                Instantiate(_fxPfbEnd.loaded, aimPos, Quaternion.identity);
            }
            
            if (_aniAttchOnSum != null)
            {
                _aniAttchOnSum.state.SetAnimation(0, "tc", false).Complete += entry =>
                {
                    if (_aniAttchOnSum != null) {
                        _aniAttchOnSum.gameObject.transform.position = _outScreenPos;
                    }
                };
            }
        }

        /// <summary>
        /// 获取退出的位置
        /// </summary>
        /// <param name="rolePos"></param>
        /// <returns></returns>
        private Vector3 getOutPos(Vector3 rolePos)
        {
            // Tries 8 directions 45 degrees apart, starting from the owner's facing and rotating
            // by -45 degrees about Y each step. Each candidate is 3 units out, cut at line blocks
            // and fitted to the terrain; a blocked grid gets one retry through findMovePos. If all
            // 8 fail, the start position is returned.
            float singleAngle = 360.0f / 8;
            
            Vector3 dir = _role.rwDir;
            for (int i = 0; i < 8; i++)
            {
                if (i != 0)
                {
                    dir = dir.rotateY(-singleAngle);
                }

                Vector3 aimPos = rolePos + dir * 3.0f;
                aimPos = Game_ExFunc.findLineBlockedPos(rolePos, aimPos);
                aimPos = Game_ExFunc.fitOnTerrain(aimPos, float.MinValue);
                if (Ex.isBlocked(Game_TileMap.getStandGrid(aimPos)))
                {
                    aimPos = Game_ExFunc.findMovePos(rolePos, aimPos);
                    aimPos = Game_ExFunc.fitOnTerrain(aimPos, float.MinValue);
                    if (Ex.isBlocked(Game_TileMap.getStandGrid(aimPos)))
                    {
                        continue;
                    }
                }

                return aimPos;
            }
            return rolePos;
        }
    }
}
