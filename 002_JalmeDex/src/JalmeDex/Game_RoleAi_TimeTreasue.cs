/*
 * Drives a treasure role that sleeps until it notifies itself, then wanders at random and escapes
 * off the tiles when a shared countdown ends. onInit registers it in a static set and starts the
 * sleep loop. A notify with target equal to sender switches to wandering once, and starts a
 * countdown shown in the battle UI if no treasure's countdown is already running. When the
 * countdown ends, the treasure becomes stealthed and damage-immune and loses its buffs and freeze.
 * It then runs coGoOut: it sprints to the edge of the tiles, jumps out along an arc, reports a
 * kill to the level and is deleted.
 */
using CommonCode;
using DG.Tweening;
using FMODUnity;
using Spine;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleAi_TimeTreasue: IGame_RoleAi
    {
        /// <summary>
        /// Countdown length in seconds once the treasure is woken.
        /// </summary>
        [SerializeField]  float _timeDisappear = 15f;
        [SerializeField]  string _awakeAni;
        [SerializeField]  Game_Fx _fxSleep;
        /// <summary>
        /// Multiplier on move speed while escaping.
        /// </summary>
        [SerializeField]  float _runSpdMul = 5f;
        [SerializeField]  string _runAni;
        [SerializeField]  string _jumpOutAni;
        [SerializeField]  string _jumpFallAni;
        [EventRef]
        public string _sndAwake;
        [EventRef]
        public string _sndEscape;

        /// <summary>
        /// Every initialised treasure not yet deleted: added in onInit, removed in onDel.
        /// </summary>
        static HashSet<Game_RoleAi_TimeTreasue> _aliveList = new HashSet<Game_RoleAi_TimeTreasue>();
        Vector3 _dir;
        int _lastDirI = -1;
        /// <summary>
        /// Set on the first self-notify. Later notifies are ignored, and reactivation resumes
        /// wandering instead of sleeping.
        /// </summary>
        bool _startDisapper = false;
        /// <summary>
        /// Static, so only one countdown runs at a time across all treasures. It is cleared when
        /// the countdown finishes.
        /// </summary>
        static IEnumerator _coTimeCount;
        /// <summary>
        /// This treasure's own countdown, compared with the shared one so onDel only frees a
        /// countdown it started.
        /// </summary>
        IEnumerator _myTimeCount;
        static IProduct create(object[] msg)
        {
            var gameObject = Ex.getVal<GameObject>(msg, 0);
            if (gameObject == null)
            {
                return null;
            }

            return gameObject.AddComponent<Game_RoleAi_TimeTreasue>();
        }

        protected override void onInit()
        {
            base.onInit();

            _aliveList.Add(this);

            changeAi(coSleep());
        }
        protected override void onDel()
        {
            _aliveList.Remove(this);
            // The countdown runs on the treasure that started it and stops with it, so its guard
            // is freed here or no later treasure could start one.
            if (_myTimeCount != null && _coTimeCount == _myTimeCount)
            {
                _coTimeCount = null;
            }
        }
        public override void to(bool bActive)
        {
            // Before the escape, activation resumes wandering or sleeping according to
            // _startDisapper, and deactivation clears the routine. During the escape, deactivation
            // changes nothing, while activation stops coGoOut, reports a kill, deletes the role
            // and resets the time display.
            enabled = bActive;

            if (bActive)
            {
                if (!isGoOut)
                {
                    if (_startDisapper)
                    {
                        changeAi(coMove());
                    }
                    else
                    {
                        changeAi(coSleep());
                    }
                }
                else
                {
                    // Stopped by name, matching the string-based StartCoroutine that launched it.
                    StopCoroutine("coGoOut");
                    Game_Level.rwInst.onMsg("msg_on_kill");
                    _role.del();
                    
                    if (Glb<Ui_Battle>.hasInst && Glb<Ui_Battle>.Inst.gameObject.activeSelf)
                    {
                        Glb<Ui_Battle>.Inst.rEvtState.showTimeUp();
                    }
                }
            }
            else
            {
                if(!isGoOut)
                {
                    changeAi(null);
                }     
            }
        }

        public override void onNotify(Game_Role target, Game_Role sender)
        {
            // Only a notify the role sends to itself wakes the treasure.
            if (target != sender)
            {
                return;
            }

            if(_startDisapper)
            {
                return;
            }
            _startDisapper = true;

            changeAi(coMove());

            if (_coTimeCount == null)
            {
                // The callback first checks whether this component was destroyed during the
                // countdown. coGoOut is started by name so that to() can stop it.
                StartCoroutine(_coTimeCount = _myTimeCount = coTimeCount(_timeDisappear, () => {
                    if(this == null)
                    {
                        return;
                    }

                    _role.rwStealth = true;
                    _role.rwIgnoreDamage = true;

                    _role.clearBuffs();
                    _role.clearFreeze();

                    StartCoroutine("coGoOut");
                }));
            } 
        }

        /// <summary>
        /// Each second, while the battle UI is shown, displays the remaining time, sets the flag
        /// when it is under 3.1, and subtracts 1. The value is kept through Sec_Bit encode and
        /// decode between uses. Example: from 15 it shows 15 down to 1, with the flag on at 3, 2
        /// and 1, then ends. While the UI is hidden the count does not advance. At the end it runs
        /// onEnd, resets the display and frees the shared guard.
        /// </summary>
        static IEnumerator coTimeCount(float timeLeft, Action onEnd)
        {
            var codeTime = Sec_Bit.encode(timeLeft);
            while (Sec_Bit.decode(codeTime) > 0)
            {
                if (Glb<Ui_Battle>.hasInst && Glb<Ui_Battle>.Inst.gameObject.activeSelf)
                {
                    Glb<Ui_Battle>.Inst.rEvtState.showTimeUp(Sec_Bit.decode(codeTime), Sec_Bit.decode(codeTime) < 3.1f);
                    codeTime = Sec_Bit.encode(Sec_Bit.decode(codeTime) - 1);
                }

                yield return new WaitForSeconds(1);
            }

            if(onEnd != null)
            {
                onEnd();
            }

            if (Glb<Ui_Battle>.hasInst && Glb<Ui_Battle>.Inst.gameObject.activeSelf)
            {
                Glb<Ui_Battle>.Inst.rEvtState.showTimeUp();
            }
            _coTimeCount = null;
        }

        IEnumerator coSleep()
        {
            // Repeats the animation call every frame, holding the role idle until a new routine
            // replaces this one.
            while(true)
            {
                _role.changeAni("", true, true);
                yield return null;
            }
        }

        IEnumerator coMove()
        {
            //TimeTreasureSound
            Ex.fmod_play("", _sndAwake, default(Vector3), null);

            if (_fxSleep != null)
            {
                _fxSleep.end();
            }
            // Plays the wake animation once and waits its full duration before moving.
            var ani = _role.changeAni(_awakeAni, false, false);
            yield return new WaitForSeconds(ani.Animation.Duration);

            randDir();

            while (true)
            {
                // Frames where the role can't act pass without moving.
                if (!_role.canAction(false))
                {
                    yield return null;
                    continue;
                }

                if (_role.rCanStep)
                {
                    var dis = _role.getMoveSpd(true) * Glb.rGameDTime;
                    var targetPos = _role.rTrans.position + _dir * dis;
                    targetPos = Game_ExFunc.fitOnTerrain(targetPos);

                    var posGrid = Game_TileMap.getStandGrid(targetPos);
                    // A step onto a missing, blocked or map-less grid is refused and a new
                    // direction is drawn, so the treasure turns at obstacles.
                    if(posGrid == null || Ex.isBlocked(posGrid) || posGrid.rMap == null)
                    {
                        randDir();
                    }
                    else
                    {
                        _role.rTrans.position = targetPos;
                        _role.rwDir = _dir;
                        _role.updateGrid();
                    }
                }

                _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);

                yield return null;
            }
        }
        bool isGoOut = false;
        IEnumerator coGoOut()
        {
            isGoOut = true;

            //TimeTreasureSound
            Ex.fmod_play("", _sndEscape, default(Vector3), null);

            // Outer loop: pick a direction and sprint until the next step would land off the
            // tiles.
            while (true)
            {
                randDir();
                while (true)
                {
                    if (_role.rCanStep)
                    {
                        // Move speed times _runSpdMul, clamped at 0, then scaled by game delta.
                        var dis = _role.getMoveSpd(true) * _runSpdMul;
                        dis = Mathf.Max(0, dis) * Glb.rGameDTime;
                        var targetPos = _role.rTrans.position + _dir * dis;
                        targetPos = Game_ExFunc.fitOnTerrain(targetPos);
                        var posGrid = Game_TileMap.getStandGrid(targetPos);
                        if (posGrid == null || posGrid.rwTile == null)
                        {
                            break;
                        }
                        _role.rTrans.position = targetPos;
                        _role.rwDir = _dir;
                        _role.updateGrid();
                    }

                    _role.changeAni(_runAni, true, true);
                    yield return null;
                }

                _role.rwDir = _dir;
                var jumpStartPos = _role.rTrans.position;
                // The jump happens only if the point 12 units ahead is also off the tiles;
                // otherwise a new direction is tried.
                var jumpOutPos = jumpStartPos + _dir * 12;
                var outPosGrid =  Game_TileMap.getStandGrid(jumpOutPos);
                if (outPosGrid != null && outPosGrid.rwTile != null)
                {
                    continue;
                }

                // The landing point lies 12 units out and 10 units below the edge point.
                jumpOutPos.y -= 10;

                // Waits for any Spine event or the end of the jump-out animation, with a 1-second
                // fallback, before the fall.
                var ent = _role.changeAni(_jumpOutAni, false, false);
                bool bStop = false;
                if (ent != null)
                {
                    bStop = true;
                    ent.Event += (TrackEntry e, Spine.Event t) => { bStop = false; };
                    ent.End += (TrackEntry t) => {
                        bStop = false;
                    };
                    Ex.delayCallAbsLite(1, () => { bStop = false; });
                    while (bStop)
                    {
                        yield return null;
                    }
                }
                _role.changeAni(_jumpFallAni, true, true);
                var posDis = jumpOutPos - jumpStartPos;
                // Tweens from 0 to 1 over 1 second, moving along the straight line from start to
                // landing and lifted by the default curve times 4.5. Example: at 0.5 the role is
                // halfway, raised by 4.5 times the curve's value at 0.5.
                var floatTween = DOTween.To(
                    () => { return 0f; }, 
                    val => 
                    { 
                        if(_role == null)
                        {
                            return;
                        }

                        var pos = jumpStartPos + posDis * val;
                        pos.y += Vals.Inst._curves._defCurve.Evaluate(val) * 4.5f;
                        _role.rTrans.position = pos;
                     }, 1, 1).
                    OnComplete(() => 
                    {
                        bStop = false;
                    });
                // This fallback ends the wait after 1 second even if the tween never completes.
                Ex.delayCallLite(1, () => { bStop = false; });
                bStop = true;
                while (bStop)
                {
                    yield return null;
                }

                if(_role == null)
                {
                    yield break;
                }

                // Reports the escaped treasure as a kill and removes the role.
                Game_Level.rwInst.onMsg("msg_on_kill");
                _role.del();
                yield break;
            }
        }

        /// <summary>
        /// Picks right, left, forward or back at random. Drawing the same index as last time
        /// reverses the direction, so index 0 drawn twice gives right, then left.
        /// </summary>
        void randDir()
        {
            int randI = UnityEngine.Random.Range(0, 4);
            if(randI == 0)
            {
                _dir = Vector3.right;
            }
            else if(randI == 1)
            {
                _dir = Vector3.left;
            }
            else if(randI == 2)
            {
                _dir = Vector3.forward;
            }
            else
            {
                _dir = Vector3.back;
            }

            if(randI == _lastDirI)
            {
                _dir = -_dir;
            }

            _lastDirI = randI;
        }
    }
}
