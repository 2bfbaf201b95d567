/*
 * Runs a death-triggered action that hides the fallen role and, for the totem form, revives it if
 * its summoned clones survive a countdown. use marks the role fake-killed and queues coAction at
 * once. coAction hides and shrinks the body, moves it onto a standable grid and has the main
 * attack skill summon its maximum clones. The summon callback starts waitEnd, which counts down,
 * drops dead clones and hands off to OnActionEnd. OnActionEnd then either revives the role with HP
 * scaled by surviving clones, or kills it through kill. _hintTime is both the displayed count and
 * the flag stopAction and OnActionEnd read to tell a running countdown from a finished one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;

namespace JalmeDex
{
    public class Game_RoleSkill_DeadSplit_Player : Game_RoleSkill
    {
        [Header("------")]
        // 主技能复制类型
        [SerializeField] eRoleSkill_FormType _mainSkillType;
        // fx
        [SerializeField] RefGameObject _fxSplit;
        [SerializeField] RefGameObject _fxRevive;
        // 倒数提示
        [SerializeField] Color _hintColor;
        [SerializeField] float _hintHeight;
        /// <summary>
        /// Substrings tested against the main attack skill's name; any match makes canUse fail.
        /// </summary>
        [SerializeField] string[] _banSkill;

        [Header("---snd---")]
        [SerializeField][FMODUnity.EventRef] string _audioSplit;
        [SerializeField][FMODUnity.EventRef] string _audioRevive;

        // 常驻特效
        Game_Fx_Par _fxStay;
        /// <summary>
        /// Filled by the forceSummonMax callback; waitEnd prunes destroyed or dead entries, and
        /// OnActionEnd sets HP from how many remain.
        /// </summary>
        List<Game_Role> _splitList = new List<Game_Role>(3);
        /// <summary>
        /// Captured in coAction before the body is shrunk to zero; stopAction restores it only once
        /// it has been captured.
        /// </summary>
        Vector3 _originalScale = Vector3.zero; // 原始大小
        Vector3 _hintPos;
        [SerializeField] float _keepTime = 10f; // 持续时间
        [SerializeField] float _hintScale = 3f;
        /// <summary>
        /// -1 means no countdown is running; a countdown that ends at -1 with clones alive is what
        /// OnActionEnd treats as success.
        /// </summary>
        int _hintTime = -1; // 剩余倒数时间
        #region --------action--------
        public override bool canUse()
        {
            if (_role.rMainAttckSkill == null)
                return false;
            if (_mainSkillType != eRoleSkill_FormType.none && _role.rMainAttckSkill.getFormType() != _mainSkillType)
                return false;
            if (CommonCode.Ex.find(_banSkill, (string val) => { return _role.rMainAttckSkill.name.Contains(val); }) != null)
                return false;
            return true;
        }
        public override bool isDeadTriggerSkill() { return true; }
        public override bool isActionSkill() { return true; }
        /// <summary>
        /// Clears any existing freeze, sets rwFakeKill and queues coAction immediately; rwFakeKill
        /// stays set until the revive callback or stopAction clears it.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            _role.clearFreeze();
            _role.rwFakeKill = true;
            _role.action(this, null, true);
            return true;
        }
        IEnumerator _waitEnd;
        public override IEnumerator coAction(Game_Role target)
        {
            // -- 大招开始
            var grid = Game_TileMap.getStandGrid(_role.rTrans.position);
            // Releases the grid cell only if this role is the one occupying it.
            if (grid != null && grid.rwObj == _role)
                grid.rwObj = null;
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // -- 身体进入硬直
            _role.freeze(this, eRoleFreezeType.selfFreeeze, true, "none");
            // -- 身体不可见
            _role.setVisibleForStatus(false);
            _role.disappear(true);
            _originalScale = _role.rTrans.localScale;
            // Zero scale hides the body; the revive in OnActionEnd tweens it back up to
            // _originalScale.x.
            _role.rTrans.localScale = Vector3.zero;
            // -- 分裂身体
            var rolePos = _role.rTrans.position;
            // An invalid death spot is replaced by the centre of the closest standable grid, and
            // both clones and the revived body use that point.
            if (!Game_ExFunc.checkStandPosValid(rolePos))
            {
                var square = Game_TileMap.getCloseMap(rolePos);
                var grid1 = square.getClosetStandGrid(rolePos);
                rolePos = grid1.rCenterPos;
            }
            _role.rTrans.position = rolePos;
            // ---图腾系需要召唤分身
            if (_mainSkillType == eRoleSkill_FormType.totem)
            {
                // Clones and the countdown exist only for the totem form; any other form starts no
                // waitEnd and is resolved in the else branch below.
                _role.rMainAttckSkill.forceSummonMax((List<Game_Role> list) =>
                {
                    _splitList = list;
                    if (_fxSplit.loaded != null)
                    {
                        if (_fxStay != null) // 关闭上一个fx
                            _fxStay.selfEnd();
                        var newFx = GameObject.Instantiate(_fxSplit.loaded, rolePos, Quaternion.identity);
                        _fxStay = newFx.GetComponent<Game_Fx_Par>();
                    }
                    Ex.fmod_play("", _audioSplit);
                    // 分裂点
                    _hintPos = rolePos + Vector3.up * _hintHeight;

                    foreach (var split in list)
                    {
                        // From() makes each clone start at the death point and slide out to its
                        // summoned position over 0.2 s.
                        split.rTrans.DOMove(rolePos, 0.2f).From().SetEase(Ease.InSine);
                    }

                    // Kept in _waitEnd so stopAction can stop the countdown on cancel.
                    StartCoroutine(_waitEnd = waitEnd());
                }, true);
            }
            else
            {
                // Other forms summon no clones, so the pending death resolves as a failed revive.
                stopAction(false);
                kill();
            }
            yield return null;
        }

        IEnumerator waitEnd()
        {
            var waitTime = _keepTime;
            _hintTime = (int)waitTime;
            while (waitTime > 0)
            {
                waitTime -= Glb.rGameDTime;
                // A level change ends the countdown with _hintTime -1, which sends OnActionEnd to
                // the revive branch regardless of clones.
                if (Game_Level.rwInst.isInChange())
                {
                    _hintTime = -1;
                    break;
                }
                if (_splitList.Count > 0)
                {
                    // With _keepTime 10: the first frame drops waitTime below 10, so _hintTime
                    // becomes 9 and "10" pops; below 1 it becomes 0 and "1" pops; once waitTime
                    // goes negative it becomes -1 with no popup.
                    if (waitTime < _hintTime)
                    {
                        _hintTime--;
                        if (_hintTime >= 0)
                            Game_ExFunc.popStayMsg((_hintTime + 1).ToString(), _hintPos, _hintColor, null, _hintScale);
                    }
                    // Pruning runs after the yield, so clones lost during the frame are gone
                    // before the next count check.
                    yield return null;
                    // -- 移除GG分身
                    for (int i = _splitList.Count - 1; i >= 0; i--)
                        if (_splitList[i] == null || !_splitList[i].rIsAlive)
                            _splitList.RemoveAt(i);
                }
                else
                {
                    // All clones died before time ran out; _hintTime is still 0 or more, so unless
                    // a level change is under way OnActionEnd kills the role.
                    OnActionEnd();
                    yield break;
                }
            }
            OnActionEnd();
        }

        public void OnActionEnd()
        {
            // 停止持续特效
            if (_fxStay != null)
                _fxStay.selfEnd();
            if (Game_Level.rwInst.isInChange() || (_splitList.Count > 0 && _hintTime < 0)) // 切换关卡或倒数结束时仍有存活分身：复苏
            {
                var originPos = _role.rTrans.position;
                // During a level change the tweens get zero duration so the revive completes at
                // once.
                var time = Game_Level.rwInst.isInChange() ? 0f : 0.2f;
                foreach (var sum in _splitList)
                    sum.rTrans.DOMove(originPos, time).SetEase(Ease.OutSine).OnComplete(() => { sum.del(); });
                // fx
                if (_fxRevive.loaded) GameObject.Instantiate(_fxRevive.loaded, originPos, Quaternion.identity);
                Ex.fmod_play("", _audioRevive);
                _role.setVisibleForStatus(true);
                time = Game_Level.rwInst.isInChange() ? 0f : 0.25f;
                // Freeze and kill flags clear only when the scale tween finishes, so the role
                // stays frozen while growing back.
                _role.rTrans.DOScale(_originalScale.x, time).OnComplete(() => { _role.clearFreeze(); _role.disappear(false); _role.refreshRtSkin(); _role.rwFakeKill = false; _role.rwIsKilled = false; });
                // 按存活分身数设置血量
                var mhp = Ex.getProp(_role.getFData(false), eRolePropType.hp, _role);
                // Each surviving clone restores 20% of max HP, capped at max: with max 1000, 3
                // clones give 600 and 6 clones give 1000.
                var damageHp = mhp * 0.2f * _splitList.Count;
                Ex.setProp(_role.getFData(false), eRolePropType.rtHp, CommonCode.Ex.min(damageHp, mhp));
                // 怒气值设为上限的90%
                Ex.setProp(_role.getFData(false), eRolePropType.rtAngry, Ex.getProp(_role.getFData(false), eRolePropType.angry, _role) * 0.9f);
            }
            else // 存活分身消失，复苏失败
            {
                stopAction(false);
                kill();
                _hintTime = -1;
            }
            // Cleared in both branches so a later cancel does not try to stop a coroutine that has
            // ended.
            _waitEnd = null;
        }
        void kill()
        {
            // In arena or S7 modes only arena players get the level kill message and arena_kill;
            // everyone else dies normally with no extra event.
            if (Check.isInArena() || Check.isInS7())
            {
                if (Check.isArenaPlayer(_role))
                {
                    Game_Level.rwInst.onMsg("msg_on_kill", null, _role);
                    _role.arena_kill(this, Vector3.up, rKillType);
                }
                else
                {
                    _role.kill(Vector3.up, eKillType.normal);
                }
            }
            else
            {
                _role.kill(Vector3.up, eKillType.normal);
                // Outside those modes the death is also reported to Game_Event with no killer.
                Game_Event.onRoleKilled(null, _role, 0, eDamageType.anyType);
            }
        }
        public override void stopAction(bool isCancel)
        {
            // Only a cancel arriving when no countdown runs sets this false, which skips
            // refreshRtSkin.
            var cancel = true;
            if (isCancel)
            {
                // Cancelling mid-countdown stops waitEnd and schedules kill through delayDoWhile,
                // with a check on Time.timeScale, instead of killing at once.
                if (_hintTime >= 0)
                {
                    if (_waitEnd != null)
                    {
                        StopCoroutine(_waitEnd);
                        _waitEnd = null;
                    }
                    _hintTime = -1;
                    CommonCode.Ex.delayDoWhile(0.1f, (float val) => { return Time.timeScale > val; }, () => { kill(); });
                }
                else
                {
                    cancel = false;
                }
            }
            // 还原
            if (_originalScale != Vector3.zero)
                _role.rTrans.localScale = _originalScale;
            _role.disappear(false);
            if (cancel)
                _role.refreshRtSkin();
            _role.rwFakeKill = false;
            _role.rwIsKilled = false;
            fireEvts("end", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
        #endregion
    }
}
