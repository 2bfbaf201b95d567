/*
 * Splits the role into several summoned copies that fly out around it, then regroups them. The
 * role hides, gives up collision and its tile, spawns up to _splitNum copies in evenly spaced
 * directions, then waits _reGroupDelay seconds or until every copy is gone. onMsg removes a copy
 * from _splitList when a "msg_on_kill" message names it, so the list's count is the number of
 * survivors. If any survive, they are deleted and their souls fly back; the role is then healed by
 * a share of max HP and given the regroup buff, optionally stacked once per survivor. Last, the
 * end clip plays, the tile is reclaimed and stopAction turns collision back on.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 分裂技能
    /// </summary>
    public class Game_RoleSkill_Split: Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private string _startClipName;
        [SerializeField] private string _clipName;
        [SerializeField] private string _endClipName;

        [SerializeField] private RefGameObject _splitRole;          // 分裂产生的角色  
        [SerializeField] private RefGameObject _splitRoleBuff;      // 分裂角色附加的buff
        [SerializeField] private string _splitRoleEnter;            // 分裂角色的进场动画名
        [SerializeField] private ValMinMax _splitRaidus;            // 分裂产生距离
        [SerializeField] private float _reGroupDelay;                 // 重组所需要的总时间(根据分裂产生的总数按比例减少-静止移动)
        [SerializeField] private float _reGroupHpAddRate;
        [SerializeField] private RefGameObject _reGroupBuff;                // 重组后添加的buff
        [SerializeField] private bool _buffOverlapByNum;            // 如果能够叠加，附加层数 = 没有杀死的个数

        [SerializeField] private RefGameObject _fxSoulExplode;      // 灵魂爆炸特效
        [SerializeField] private RefGameObject _fxSoul;                 // 灵魂特效
        [SerializeField] private RefGameObject _fxSoulHit;
        [SerializeField] private RefGameObject _fxReGroup;          // 重组特效

        [SerializeField] private int _splitNum = 3;                      // 产生分裂角色的个数
        /// <summary>
        /// Live copies from the current cast; coAction fills it and onMsg shrinks it as copies are
        /// killed.
        /// </summary>
        private LinkedList<Game_Role> _splitList = new LinkedList<Game_Role>();            // 分裂体链表


        protected void Update()
        {
            // Ticks the cooldown every frame.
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
            if (!isCdOK()) return false;
            if (!isManaOk()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (!isKeyDown) return false;
            // Uses the AI's current target; without AI or target the skill does nothing.
            var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
            if (target == null) return false;
            if (!_role.action(this, target)) return false;
            return true;
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset(true);      // 因为时间太长，cd需要提前重置
            costMana();
            // Turns off collision and role checks and frees the standing tile, but only if the
            // role holds it; grid is kept to reclaim it at the end.
            _role.rMisc._col.enabled = false;
            _role.rMisc._isCheckRole = false;
            var grid = Game_TileMap.getStandGrid(_role.rTrans.position);
            if (grid != null && grid.rwObj == (object)_role) grid.rwObj = null;                // 取消占位
            _role.rwStealth = true;
            Spine.TrackEntry track = _role.changeAni(_startClipName, false, false);
            yield return null;
            // Waits out the start clip; the role may die meanwhile, so it is checked before going
            // on.
            yield return new WaitForSeconds(track.Animation.Duration);
            if (_role == null || !_role.rIsAlive)
            {
                stopAction(false);
                yield break;
            }
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // ----二阶段开始--技能持续阶段---
            track = _role.changeAni(_clipName, true, true);
            // Forwards every Spine event of the looping clip as a skill event named after it.
            track.Event += delegate(Spine.TrackEntry trackEntry, Spine.Event e)
            {
                fireEvts(e.Data.Name, _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };

            var start = _role.rTrans.position;
            // At least one copy; directions are 360/count apart, so 3 copies go out at 0°, -120°
            // and -240° from the facing direction, each at a random distance from _splitRaidus.
            var count = Ex.max(_splitNum, 1);
            var gapRad = 360f / count;
            var dir = _role.rwDir;
            float flyTime = -1;                                     // 飞行所需要的时间

            for (int i = 0; i < count; i++)
            {
                if (i != 0)
                {
                    dir = dir.rotateY(-gapRad);
                }
                var tempPos = start + dir * _splitRaidus.RandVal;
                tempPos = Game_ExFunc.fitOnTerrain(tempPos, float.MinValue);
                if (Ex.isBlocked(Game_TileMap.getStandGrid(tempPos)))              // 到达的位置不行，重新寻找
                {
                    tempPos = Game_ExFunc.findMovePos(start, tempPos);
                    tempPos = Game_ExFunc.fitOnTerrain(tempPos, float.MinValue);
                    // A direction whose spot stays blocked after findMovePos is skipped, so fewer
                    // than _splitNum copies can appear.
                    if (Ex.isBlocked(Game_TileMap.getStandGrid(tempPos))) continue;
                }

                // --------生成角色-------
                var summonRole = Game_ExFunc.generateSummon(_splitRole.loaded, start, _role, this);
                summonRole.addCell(this);
                summonRole.addBuff(_splitRoleBuff.loaded, _role, this, 0);
                _splitList.AddLast(summonRole);
                var summonInitDir = tempPos - start;
                summonInitDir.y = 0;
                // On init each copy starts inert: AI off, no collision, stealthed, facing outward.
                summonRole._evtInit += delegate
                {
                    if (summonRole.rAi != null)
                        summonRole.rAi.to(false);
                    summonRole.rMisc._col.enabled = false;
                    summonRole.rMisc._isCheckRole = false;
                    summonRole.rwDir = summonInitDir.normalized;
                    summonRole.rwStealth = true;
                };
                // --------播放进场动画-----
                track = summonRole.changeAni(_splitRoleEnter, false, true);
                // The flight time is fixed by the first copy's entry clip, at 60% of its length,
                // and shared by all copies: a 1s clip gives 0.6s.
                if (flyTime < 0)
                    flyTime = track.Animation.Duration * .6f;
                // When it lands, the copy becomes active: AI, collision, role checks and
                // visibility come back.
                summonRole.rTrans.DOMove(tempPos, flyTime).SetEase(Ease.Linear).OnComplete(delegate
                {
                    if (summonRole.rAi != null)
                        summonRole.rAi.to(true);
                    summonRole.rMisc._col.enabled = true;
                    summonRole.rMisc._isCheckRole = true;
                    summonRole.rwStealth = false;
                });
                // -----将角色添加当前关卡相关------
                Game_Level.rwInst.addLevelBuff(summonRole);
                Game_Level.rwInst.addLevelSkill(summonRole);
            }

            var timeLeft = _reGroupDelay;
            // Ends early once every copy has been killed.
            while (timeLeft > 0 && _splitList.Count > 0)
            {
                timeLeft -= Time.smoothDeltaTime;
                yield return null;
            }

            if (_role == null || !_role.rIsAlive)
            {
                stopAction(false);
                yield break;
            }

            // remainNum is the number of copies still alive; it drives whether to regroup and how
            // many buff stacks to give.
            var remainNum = _splitList.Count;
            if (remainNum > 0)      // 还有剩余=> 重组
            {
                foreach (var one in _splitList)
                {
                    if (one == null) continue;
                    Object.Instantiate<GameObject>(_fxSoulExplode.loaded, one.rTrans.position, Quaternion.identity);
                    var flySoul = Object.Instantiate<GameObject>(_fxSoul.loaded, one.rCenterPos, Quaternion.identity);
                    var flySoulTrans = flySoul.transform;
                    one.del();
                    // Each soul takes 2s to reach the role's centre; the 3s wait below lets all of
                    // them arrive first.
                    flySoulTrans.DOMove(_role.rCenterPos, 2f).SetEase(Ease.InSine).OnComplete(delegate
                    {
                        Ex_GameObject.safeDestory(flySoulTrans.gameObject);
                        Object.Instantiate<GameObject>(_fxSoulHit.loaded, _role.rCenterPos, Quaternion.identity);
                    });
                }
                _splitList.Clear();
                yield return new WaitForSeconds(3f);
                if (_role == null || !_role.rIsAlive)
                {
                    stopAction(false);
                    yield break;
                }
                Object.Instantiate<GameObject>(_fxReGroup.loaded, _role.rTrans.position, Quaternion.identity);
                if (_reGroupHpAddRate > .001f)
                {
                    var hpLimit = Ex.getProp(_role.getFData(), eRolePropType.hp, _role);
                    var hp = Ex.getProp(_role.getFData(), eRolePropType.rtHp, _role);
                    // Heals by a share of max HP, capped at max: hpLimit 1000, hp 400 and a rate
                    // of 0.3 give min(1000, 700) = 700; the popup shows the uncapped +300.
                    hp = Mathf.Min(hpLimit, hp + hpLimit * _reGroupHpAddRate);
                    Ex.setProp(_role.getFData(), eRolePropType.rtHp, hp);
                    // The format rounds to a whole number with an explicit sign.
                    var hpStr = (hpLimit * _reGroupHpAddRate).ToString("+#0;-#0");
                    Game_ExFunc.popRiseMsgHitHpRestore(hpStr, _role.rHitPos, Vals.Inst._colorAddHp, default(Vector3), _role);
                }

                callBuffsOnHit(_role, null);            //重新添加buff会让挂在自己身上的buff数量变化，导致遍历出现问题
                // With _buffOverlapByNum the buff gets remainNum stacks; otherwise 0 is passed.
                _role.addBuff(_reGroupBuff.loaded, _role, this, 0, 0, true, false, _buffOverlapByNum ? remainNum : 0);
            }

            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");
            track = _role.changeAni(_endClipName, false, true);
            yield return new WaitForSeconds(track.Animation.Duration);
            if (_role == null || !_role.rIsAlive)
            {
                stopAction(false);
                yield break;
            }
            _role.rwStealth = false;
            // Takes the tile back only if no one else has stood on it meanwhile.
            if (grid != null && grid.rwObj == null) grid.rwObj = _role;
            stopAction(false);
        }

        /// <summary>
        /// 停止动作(时间用完了角色还活着则正常结束)
        /// </summary>
        /// <param name="isCancel"></param>
        public override void stopAction(bool isCancel)
        {
            // Restores collision and role checks only; stealth and the tile are handled by
            // coAction's normal end.
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            _role.rMisc._col.enabled = true;
            _role.rMisc._isCheckRole = true;
        }

        public override object onMsg(params object[] rawData)
        {
            // Reads the message key from index 0 and the killed role from index 2; removing that
            // role from _splitList shortens the regroup wait.
            var key = rawData.getVal<string>(0, "");
            if (key.Equals("msg_on_kill"))
            {
                var role = rawData.getVal<Game_Role>(2, null);
                if (role != null)
                {
                    _splitList.Remove(role);
                }
            }

            return null;
        }
    }
}
