/*
 * Performs a dive attack: an optional channel, a dive clip, a sink underground, then resurfacing
 * at the target to play the attack clip. canUse and use gate on cooldown, mana, the
 * disableActionSkill property and target range, and use queues coAction through the role. Cooldown
 * and mana are spent only after the channel. One second into the dive clip the role becomes immune
 * and stealthed and frees its grid cell. stopAction, reached at the end or on cancel, lifts those
 * flags and, if the role is still sunk, puts it back where the sink began.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Spine;
using CommonCode;
using static CommonCode.Ex;
using static JalmeDex.Game_ExFunc;

namespace JalmeDex
{
    public class Game_RoleSkill_Dive : Game_RoleSkill
    {
        [HeaderAttribute("------")]
        [SerializeField] protected string _readyClipName;
        [SerializeField] protected float _readyTime;
        [SerializeField] protected string _diveClipName;
        [SerializeField] protected float _diveTime;
        [SerializeField] protected RefGameObject _hintPfb;
        [SerializeField] protected float _hintTime;
        [SerializeField] protected string _clipName;
        Game_Fx _hintFx;
        DG.Tweening.Tween _sinkTween;
        bool _isSunk;
        Vector3 _sinkStartPos;

        #region --------life--------
        protected void Update()
        {
            updateCd();
        }
        #endregion

        #region --------action--------
        public override bool isActionSkill() { return true; }
        public override bool canUse()
        {
            if (getFormType() == eRoleSkill_FormType.none)
            {
                // The property is read as a flag: any value above 0.5 blocks the skill.
                if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
                    return false;
                if (!isCdOK())
                    return false;
                if (!isManaOk())
                    return false;
                return true;
            }
            else
            {
                return true;
            }
        }
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() == eRoleSkill_FormType.none)
            {
                if (!isKeyDown)
                    return false;

                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null) return false;
                if (!isPosInRange(target))
                {
                    // The out-of-range hint pops only while the "hint_outOfRange" key is not
                    // locked.
                    if (!CommonCode.Ex.isLocked("hint_outOfRange"))
                        Game_ExFunc.popHintMsg("hint_outOfRange", _role.rHitPos, (Color)default, default, _role);
                    return false;
                }
                if (!_role.action(this, target, false))
                    return false;
                return true;
            }
            else // 加入执行队列
            {
                if (!_role.action(this, null, false))
                    return false;
                return true;
            }
        }
        /// <summary>
        /// The channel runs only when a ready clip is named and its time exceeds 0.01 s.
        /// </summary>
        protected bool rNeedReady { get { return _readyClipName.Length > 0 && _readyTime > 0.01f; } } // 判定是否需要读条
        public override IEnumerator coAction(Game_Role target)
        {
            if (rNeedReady)
            {
                var modify = (float)Ex.getProp(rRunData, eRoleSkillPropType.ready_x, true);
                // ready_x scales the channel: _readyTime 2 with ready_x -0.25 gives 1.5 s, with
                // the ready clip re-applied each frame.
                var time = _readyTime + _readyTime * modify;
                if (time > 0)
                    fireEvts("ready", _role, target, this);
                while (time > 0)
                {
                    _role.changeAni(_readyClipName, true);
                    time -= Glb.rGameDTime;
                    yield return null;
                }
            }

            // 重置冷却时间
            cdReset();
            // 消耗法力
            costMana();
            // 获得朝向
            var dir = target != null ? target.rTrans.position - _role.rTrans.position : Vector3.zero;
            dir.y = 0;
            if (dir != Vector3.zero)
                _role.rwDir = dir.normalized;
            // 播放俯冲动作
            var track = _role.changeAni(_diveClipName, false);
            CommonCode.Ex.assert(track, "change clip failed :" + _clipName);
            track.Event += (TrackEntry trackEntry, Spine.Event e) =>
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            // The role stays hittable and visible for the first second of the dive clip.
            yield return new WaitForSeconds(1f);
            _role.rwIgnoreDamage = true;
            _role.rwStealth = true;
            // 消除地格
            var currentGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
            if (currentGrid != null && currentGrid.rwObj == _role)
                currentGrid.rwObj = null;
            _isSunk = true;
            // Saved before sinking; stopAction returns the role here if the dive is cut short.
            _sinkStartPos = _role.rTrans.position;

            // The sink fills the rest of the dive clip: a 1.8 s clip sinks 6 units over 0.8 s.
            var slideTime = track.Animation.Duration - 1;
            _sinkTween = _role.rTrans.DOMoveY(_role.rTrans.position.y - 6, slideTime).SetEase(Ease.InQuad);
            yield return new WaitForSeconds(slideTime);

            // 等待下潜持续时间
            yield return new WaitForSeconds(_diveTime);

            // 计算落点
            var targetPos = (target != null && target.rIsAlive) ? target.rTrans.position : _role.rTrans.position;
            targetPos = Game_ExFunc.fitOnTerrain(targetPos, targetPos.y);

            // 在落点创建提示
            if (_hintPfb.loaded != null)
                _hintFx = Game_ExFunc.instFxAOE(_hintPfb.loaded, (float)Ex.getProp(rRunData, eRoleSkillPropType.radius, true), targetPos, null);

            // 等待hint时间
            yield return new WaitForSeconds(_hintTime);
            if (_hintFx) _hintFx.end();

            _role.rTrans.position = targetPos;
            // Cleared before the attack so a later stopAction does not pull the role back to where
            // it sank.
            _isSunk = false;

            // 播放动作
            track = _role.changeAni(_clipName, false);
            CommonCode.Ex.assert(track, "change clip failed :" + _clipName);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            track.Event += (TrackEntry trackEntry, Spine.Event e) =>
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            currentGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
            // Claims the landing cell only if no one holds it.
            if (currentGrid != null && currentGrid.rwObj == null)
                currentGrid.rwObj = _role;
            // 等待结束
            yield return new WaitForSeconds(track.Animation.Duration);
            stopAction(false);
        }
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            // Immunity and stealth last through the attack clip and are lifted only here.
            _role.rwIgnoreDamage = false;
            _role.rwStealth = false;
            if (_sinkTween != null) _sinkTween.Kill();
            _sinkTween = null;
            if (_isSunk)
            {
                _isSunk = false;
                // Only a dive cut short while underground returns to the surface point and retakes
                // a free cell.
                _role.rTrans.position = _sinkStartPos;
                var grid = Game_TileMap.getStandGrid(_role.rTrans.position);
                if (grid != null && grid.rwObj == null)
                    grid.rwObj = _role;
            }
        }
        #endregion
    }
}
