/*
 * Lets a role possess one of its own summons. It picks the living, non-immortal summon with the
 * most current HP, shrinks and hides itself, flies a spirit effect onto the summon, then stays
 * pinned to it while adding scaled copies of its own stats to the summon. coAction drives the
 * whole lifetime and runs until the summon dies or is fake-killed, or until the skill is used
 * again, which clears _onSummon. It then removes the bonuses recorded in _oriData and calls
 * moveOut to put the role back on a free spot nearby. When moveOut runs with _isMoveOut still
 * false, as on a cancel, a watcher coroutine waits for loading, level-over checks, pauses and
 * screen locks to pass, then casts again without paying mana or resetting cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 灵魂巫师召唤技能
    /// </summary>
    public class Game_RoleSkill_SpiritOnSummon : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private eRolePropType[] _mainPropList;                // 从主角获得的属性列表

        [SerializeField]
        private float _rateFromMainProp;

        [SerializeField]
        private float _rateMainPerAscendAdd;

        [SerializeField]
        private eRolePropType[] _otherPropList;               // 从主角获得的属性列表

        [SerializeField]
        private float _rateFromOtherProp;

        [SerializeField]
        private RefGameObject _pfbAniAttachOnSum;           // 附着在召唤物上的特效预设体

        [SerializeField]
        private RefGameObject _fxPfbStart;                  // 技能开始时特效

        [SerializeField]
        private RefGameObject _fxPfbFly;                    // 灵魂飞行奇偶

        [SerializeField]
        private RefGameObject _fxPfbGet;                    // 灵魂到达时的特效

        [SerializeField]
        private RefGameObject _fxPfbEnd;                    // 离开时的特效

        [Header("---Audio---")]
        [SerializeField]
        private Game_RoleAudio _sndStart;                      // 开始声音

        [SerializeField]
        private Game_RoleAudio _sndAttach;                     // 附着声音

        [SerializeField]
        private Game_RoleAudio _sndLeave;                      // 离开声音

        private SkeletonAnimation _aniAttchOnSum;              // 召唤物上的动画

        /// <summary>
        /// Set true for the whole possession; a second use() clears it, which ends both waiting
        /// loops in coAction.
        /// </summary>
        private bool _onSummon;                                // 是否正在召唤状态
        private Game_Role _summonRole;                         // 召唤物
        private Game_Fx _fxFly;                                // 飞行特效
        private bool _isRestartSkills;                         // 是不是从关卡重启之后重新执行的技能
        private bool _isMoveOut;                               // 是否做主动离开动作
        /// <summary>
        /// True while bonuses from transPropToSummon sit on the summon; guards against adding them
        /// twice or removing them twice.
        /// </summary>
        private bool _isTransmit;                              // 是否传递过属性

        /// <summary>
        /// Per-property amounts added to the summon, sized to the summon's rRunData;
        /// backPropToSummon reads them back so exactly what was added is removed.
        /// </summary>
        private Game_Role_Property[] _oriData;               // 原始数据


        protected void Update()
        {
            // Ticks the cooldown every frame, including while possessing.
            updateCd();
        }

        /// <summary>
        /// 是不是按键技能还是行动技能
        /// </summary>
        public override bool isActionSkill()
        {
            return true;
        }

        public override bool canUse()
        {
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            // A possessing role may press again to leave without enough mana, but the cooldown
            // still has to be ready.
            if (!isCdOK()) return false;
            if (_onSummon) return true;
            if (!isManaOk()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // Form-based use hands the skill to the role's action system directly, without
            // choosing a summon.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
                return true;
            }

            if (!isKeyDown) return false;
            if (!_onSummon)
            {
                //寻找最近可用的target, 若找不到，则给出提示
                var target = chooseTarget();
                if (target == null)
                {
                    Game_ExFunc.popHintMsg("hint_noTarget", _role.rHitPos, default(Color), default(Vector3), _role);
                    return false;
                }
                if (!_role.action(this, target)) return false;
            }
            else
                _onSummon = false;
            return true;
        }

        /// <summary>
        /// Scans a radius of 100 on the role's own team layer: team_0 if the role is on team_0,
        /// otherwise team_1.
        /// </summary>
        private Game_Role chooseTarget()
        {
            var hitRadius = 100f;
            var checkType = (_role.gameObject.layer == Ex.toInt(eLayer.team_0)) ? eLayer.team_0 : eLayer.team_1;
            Game_Role target = null;
            getRole_closest(_role.rTrans.position, checkType, hitRadius, hitOne =>
            {
                // The callback returns false for every role it is handed, so it only records a
                // choice; among the accepted roles the one with the highest rtHp wins.
                if (hitOne == _role) return false;
                if (hitOne.rMisc._isImmortal) return false;
                if (!_role.mySummon(hitOne, eRoleType.summon)) return false;
                if (target == null) target = hitOne;
                if (Ex.getProp(hitOne.getFData(), eRolePropType.rtHp) > Ex.getProp(target.getFData(), eRolePropType.rtHp)) target = hitOne;
                return false;
            });
            return target;
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            fireEvts("run", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "run");
            Ex.fmod_play(_sndStart, _role, Vector3.zero, null);
            // A restart from CheckChangeLevelMoveOut skips the mana cost and cooldown reset, since
            // the cast that was interrupted already paid them.
            if (!_isRestartSkills)
            {
                costMana();
                cdReset(true);
            }
            _isMoveOut = false;
            _isRestartSkills = false;
            _onSummon = true;
            _role.rwStealth = true;
            _role.faceTo(target);
            _summonRole = target;
            setBeenAttach(true);
            transPropToSummon();
            var startPos = _role.rTrans.position;
            _role.disappear(true);
            _role._isShowStatus = false;
            // A scale of .001 plus disappear hides the role while it rides inside the summon;
            // moveOut restores _originalScale.
            _role.rTrans.localScale = Vector3.one * .001f;
            _role.rTrans.position = _summonRole.rTrans.position;
            _role.setVisibleForStatus(false);
            if (_fxPfbStart.loaded != null) Game_ExFunc.instFxNormal(_fxPfbStart, _role, this, startPos);
            var time = .5f;
            var timeStamp = 0f;
            _fxFly = Game_ExFunc.instFxNormal(_fxPfbFly, _role, this, startPos);
            _role.rwSpiritSummon = _summonRole;
            // Tweens val from 0 to 1 over 0.5s and lerps the fly effect toward the summon's hit
            // position, which keeps being re-read; at val 0.5 the effect sits halfway between
            // startPos and the summon.
            DOTween.To(() => { return 0f; }, val =>
            {
                if (_summonRole != null)
                {
                    var tempPos = startPos + (_summonRole.rHitPos - startPos) * val;
                    if (_fxFly) _fxFly.transform.position = tempPos;
                }
            }, 1f, time).OnComplete(() =>
            {
                if (_fxFly) _fxFly.end();
                _role.setVisibleForStatus(true);
            });
            // Waits out the 0.5s flight in game time, ending early if the skill is pressed again
            // or the summon is lost.
            while (_onSummon && timeStamp < time && _summonRole != null && _summonRole.rIsAlive)
            {
                timeStamp += Glb.rGameDTime;
                yield return null;
            }

            // -------判定召唤物消失----------
            if (_summonRole == null || !_summonRole.rIsAlive)
            {
                stopAction(true);
                yield break;
            }

            if (_fxPfbGet.loaded != null)
                Game_ExFunc.instFx(_fxPfbGet.loaded, _summonRole.rHitPos);
            // The attach animation is created once and reused on later casts; moveOut only parks
            // it at Const._objInitPos.
            if (_aniAttchOnSum == null)
            {
                var pfb = _pfbAniAttachOnSum.loaded;

                var go = Game_ExFunc.instFx(pfb, _summonRole.getBonePos(_boneName)).GetComponent<SkeletonAnimation>();
                _aniAttchOnSum = go;
            }
            else
            {
                _aniAttchOnSum.gameObject.transform.position = _summonRole.getBonePos(_boneName);
            }

            Ex.fmod_play(_sndAttach, _role, Vector3.zero, null);
            // Plays the one-shot "rc" clip, then switches to the looping "xh" clip only if the
            // possession is still active when it completes.
            _aniAttchOnSum.state.SetAnimation(0, "rc", false).Complete += delegate
            {
                if (_onSummon && _summonRole != null && _summonRole.rIsAlive)
                {
                    _aniAttchOnSum.state.SetAnimation(0, "xh", true);
                }
            };
            // Each frame keeps the hidden role on the summon and the attach animation on the
            // summon's "fu_1" bone, facing the summon's direction.
            while (_onSummon && _summonRole != null && _summonRole.rIsAlive && !_summonRole.rwFakeKill)
            {
                _role.rTrans.position = _summonRole.rTrans.position;
                var bonePos = _summonRole.getBonePos(_boneName);
                _aniAttchOnSum.gameObject.transform.position = bonePos;
                changeAniDir(_summonRole.rwDir);
                yield return null;
            }
            // Marks this as a voluntary leave, so moveOut will not start the restart watcher.
            _isMoveOut = true;
            backPropToSummon();
            setBeenAttach(false);
            _summonRole = null;
            _role.rwSpiritSummon = _summonRole;
            moveOut();
            stopAction(false);
        }

        private void setBeenAttach(bool isAttach)
        {
            // Flags the summon's AI as attached, or clears the flag; this does nothing if no
            // summon is set or the summon has no AI.
            if (_summonRole != null && _summonRole.rAi != null)
                _summonRole.rAi.rwBeenAttached = isAttach;
        }

        /// <summary>
        /// 离开要做的操作
        /// </summary>
        private void moveOut()
        {
            Ex.fmod_play(_sndLeave, _role, Vector3.zero, null);
            _role.setVisibleForStatus(true);
            // Searches for a free spot around the role's current position, which is the summon's
            // position while possessing.
            var outPos = getOutPos(_role.rTrans.position);
            // 小游戏特殊处理
            if (Game_Level.rwInst is SeasonActivity.Game_Level_SAMarksman)
                outPos = Game_Level.rwInst.getPlayerStartPos();
            _role.disappear(false);
            _role._isShowStatus = true;
            _role.rTrans.localScale = _originalScale;
            _role.rTrans.position = outPos;
            if (_fxPfbEnd.loaded != null)
                Object.Instantiate(_fxPfbEnd.loaded, outPos, Quaternion.identity);
            if (_aniAttchOnSum != null)
            {
                _aniAttchOnSum.state.SetAnimation(0, "tc", false).Complete += delegate
                {
                    if (_aniAttchOnSum != null)
                        _aniAttchOnSum.gameObject.transform.position = Const._objInitPos;
                };
            }

            // _isMoveOut is still false on a cancel path, including when the summon died
            // mid-flight, so the skill tries to re-cast.
            if (!_isMoveOut)
                StartCoroutine(CheckChangeLevelMoveOut());
        }

        /// <summary>
        /// 检查出关卡结束还是被外部移出，重新继续召唤
        /// </summary>
        /// <returns></returns>
        private IEnumerator CheckChangeLevelMoveOut()
        {
            // Skips one frame, then waits while a level is loading or being checked for its end,
            // time is nearly paused, the screen is locked or the role's AI is off.
            yield return null;
            while (Game_Level.isInLoading() ||
                   Game_Level.isCheckingLvOver ||
                   Time.timeScale <= .1f ||
                   Game_GlbFunc.isScreenLocked() ||
                   !_role.rAi.enabled)
            {
                yield return null;
            }

            // A normal leave in the meantime cancels the re-cast.
            if (_isMoveOut)
                yield break;
            _isRestartSkills = true;
            // use() picks a new target again; if none is found it shows the no-target hint.
            use();
        }

        /// <summary>
        /// 获取移动后的释放地点
        /// </summary>
        /// <returns></returns>
        private Vector3 getOutPos(Vector3 rolePos)
        {
            // Tries 8 directions spaced 45° apart, starting from the facing direction, each
            // reaching up to 3 units and clipped at the first blocking line.
            const int _rotateTime = 8;
            var _rotateRad = 360f / _rotateTime;
            var vPos = rolePos;
            var dir = _role.rwDir;
            for (int trys = 0; trys < _rotateTime; trys++)
            {
                if (trys != 0)
                {
                    dir = dir.rotateY(-_rotateRad);
                }

                var tempPos = vPos + dir * 3;                                              // 找到能移动到的最远距离
                tempPos = Game_ExFunc.findLineBlockedPos(vPos, tempPos);
                tempPos = Game_ExFunc.fitOnTerrain(tempPos, float.MinValue);
                // If the clipped point stands on a blocked grid, findMovePos is asked for an
                // alternative; if that is blocked too, the next direction is tried.
                if (Ex.isBlocked(Game_TileMap.getStandGrid(tempPos)))                      // 到达的位置不行，重新寻找
                {
                    tempPos = Game_ExFunc.findMovePos(vPos, tempPos);
                    tempPos = Game_ExFunc.fitOnTerrain(tempPos, float.MinValue);
                    if (Ex.isBlocked(Game_TileMap.getStandGrid(tempPos))) continue;
                }

                return tempPos;
            }
            // If all 8 directions fail, the role reappears where it is.
            return rolePos;
        }

        /// <summary>
        /// 停止动作(时间用完了角色还活着则正常结束)
        /// </summary>
        /// <param name="isCancel"></param>
        public override void stopAction(bool isCancel)
        {
            // Only a cancel restores stats and moves the role out here; the normal end in coAction
            // has already done both before calling stopAction(false).
            if (isCancel)
            {
                backPropToSummon();
                setBeenAttach(false);
                if (_summonRole != null && _summonRole.rIsAlive)
                    _summonRole.reCalRoleData(true);
                _summonRole = null;
                _role.rwSpiritSummon = _summonRole;
                moveOut();
            }
            if (_fxFly) _fxFly.end();
            _onSummon = false;
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        #region 属性相关
        /// <summary>
        /// 换位，计算属性
        /// </summary>
        private void transPropToSummon()
        {
            // Removes any bonus still applied before adding the new one, so repeated calls do not
            // stack.
            if (_isTransmit)
                backPropToSummon();
            if (_oriData == null)
                _oriData = new Game_Role_Property[_summonRole.rRunData.Length];
            var _singleAscend = Ex.getPropInt(rRunData, eRoleSkillPropType.ascend, true);
            // Main-list rate grows with the skill's ascend level: with ascend 2,
            // _rateMainPerAscendAdd 0.1 and _rateFromMainProp 0.3 the rate is 0.5; an owner attack
            // of 200 at power 0.2 then adds 200 × 0.5 × 1.2 = 120.
            var _singleRate = _rateMainPerAscendAdd * _singleAscend + _rateFromMainProp;
            foreach (var tempType in _mainPropList)
            {
                var value = Ex.getProp(_role.getFData(), tempType, _role) * _singleRate * (1 + Ex.getProp(rRunData, eRoleSkillPropType.power));
                Ex.setProp(_oriData, tempType, value);
                Ex.mod(_summonRole.rRunData, _summonRole.rRunData, eOp.add, tempType, value, true, _summonRole);
            }

            foreach (var tempType in _otherPropList)
            {
                // Other-list properties use the flat _rateFromOtherProp, with no ascend scaling,
                // and the same power multiplier.
                var value = Ex.getProp(_role.getFData(), tempType, _role) * _rateFromOtherProp * (1 + Ex.getProp(rRunData, eRoleSkillPropType.power));
                Ex.setProp(_oriData, tempType, value);
                Ex.mod(_summonRole.rRunData, _summonRole.rRunData, eOp.add, tempType, value, true, _summonRole);
            }
            _isTransmit = true;
            // Unsubscribing first keeps exactly one processSkillData handler on the summon.
            _summonRole.onProcessSkillData -= processSkillData;
            _summonRole.onProcessSkillData += processSkillData;
        }

        /// <summary>
        /// 还原数据
        /// </summary>
        private void backPropToSummon()
        {
            // Unhooks the event even when nothing was transmitted.
            if (_summonRole != null)
                _summonRole.onProcessSkillData -= processSkillData;
            if (!_isTransmit) return;
            // The flag is cleared before the alive check, so bonuses on a dead summon are simply
            // dropped.
            _isTransmit = false;
            if (_oriData == null || _summonRole == null || !_summonRole.rIsAlive)
                return;
            foreach (var tempType in _mainPropList)
            {
                var value = Ex.getProp(_oriData, tempType);
                // Passes each recorded amount back through Ex.mod with the flag false, the
                // counterpart of the true used in transPropToSummon.
                Ex.mod(_summonRole.rRunData, _summonRole.rRunData, eOp.add, tempType, value, false, _summonRole);
            }

            foreach (var tempType in _otherPropList)
            {
                var value = Ex.getProp(_oriData, tempType);
                Ex.mod(_summonRole.rRunData, _summonRole.rRunData, eOp.add, tempType, value, false, _summonRole);
            }
            _oriData = null;
        }
        #endregion

        #region 辅助方法
        private Vector3 _originalScale = Vector3.one;
        private static readonly string _boneName = "fu_1";
        /// <summary>
        /// 动画角度改变
        /// </summary>
        /// <param name="dir"></param>
        private void changeAniDir(Vector3 dir)
        {
            // Brings the direction into camera-local space; a dead zone of ±0.1 on x keeps the
            // last flip when movement runs nearly along the camera's view.
            var rot = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * dir.normalized;
            if (rot.x > .1f)
            {
                _aniAttchOnSum.Skeleton.FlipX = true;
            }
            else if (rot.x < -.1f)
            {
                _aniAttchOnSum.skeleton.FlipX = false;
            }
        }

        /// <summary>
        /// 获取所有队友的引用
        /// </summary>
        /// <returns></returns>
        private List<Game_Role> generateSummonList()
        {
            var team = Game_ExFunc.getSelfTeam(_role);
            var summonList = new List<Game_Role>();
            foreach (var role in team)
            {
                if (role == _role) continue;
                if (role == null) continue;
                if (!role.rIsAlive) continue;
                if (!_role.mySummon(role, eRoleType.summon)) continue;
                summonList.Add(role);
            }
            return summonList;
        }
        #endregion

        #region 系统
        /// <summary>
        /// Destroys the reusable attach animation and detaches from the summon; this is skipped
        /// entirely if no attach animation was ever created.
        /// </summary>
        private void OnDestroy()
        {
            if (_aniAttchOnSum == null) return;
            CommonCode.Ex_GameObject.safeDestory(_aniAttchOnSum.gameObject);
            _aniAttchOnSum = null;
            setBeenAttach(false);
            if (_summonRole != null)
                _summonRole.onProcessSkillData -= processSkillData;
        }
        #endregion

        /// <summary>
        /// Subscribed on the summon; clears the recorded state so transPropToSummon treats the old
        /// bonus as already gone, then adds a fresh one from the owner's current stats.
        /// </summary>
        public void processSkillData()
        {
            if (_summonRole == null || _role == null) return;
            _isTransmit = false;
            _oriData = null;
            transPropToSummon();
        }
    }
}
