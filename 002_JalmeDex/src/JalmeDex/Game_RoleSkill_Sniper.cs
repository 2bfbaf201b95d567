/*
 * Runs a sniper's aim-then-shoot cast against one target. `use` aims at the level's player while
 * that player is alive and not fake-killed; otherwise it uses the AI's target. Once the use
 * conditions pass, it starts the action that runs `coAction`. The coroutine spends mana and resets
 * the cooldown. It plays a start clip whose Spine events become skill events, then aims for
 * `_shootTime`. During the aim, three effects track the target: a line from a bone, a lock marker
 * and a shrinking timer. Next come a wait of `_doneTime`, a "shoot" event and an end clip. If the
 * target is gone, stealthed or out of range at any checkpoint, the cast stops. The effects are
 * removed by `endFx`, whether the cast finishes, is cancelled or the component is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using CommonCode;


/// <summary>
/// 使用基本下，需要空格+目标搭配使用.
/// 狙击手
/// 1.(毫无察觉+瞄准)
/// 2.(射击)
/// 3.(取消目标)  
/// </summary>

namespace JalmeDex
{
    public class Game_RoleSkill_Sniper : Game_RoleSkill
    {
        //瞄准
        private static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);

        [Header("------")]
        [SerializeField]
        string _clipStart;

        [SerializeField]
        string _clipLoop;

        [SerializeField]
        string _clipEnd;

        [SerializeField]
        string _boneName;

        /// <summary>
        /// Length of the aim phase in game time.
        /// </summary>
        [SerializeField]
        float _shootTime;

        /// <summary>
        /// Wait in game time between the "done" event and the final target check before "shoot".
        /// </summary>
        [SerializeField]
        float _doneTime;

        [SerializeField]
        RefGameObject _lineFxPfb;

        /// <summary>
        /// World distance that one unit of the line effect's z scale covers.
        /// </summary>
        [SerializeField]
        float _linePerUnit;

        [SerializeField]
        RefGameObject _lockFxPfb;

        [SerializeField]
        RefGameObject _timeFxPfb;

        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndHit;
        [SerializeField]
        Game_RoleAudio _sndShout;


        private Game_Fx _lockFx;
        private Game_Fx _lineFx;
        private Game_Fx _timeFx;

        //< 协程，在skill中维持协程的行为
        protected void Update()
        {
            updateCd();
        }

        //< 技能是否是手动可操作技能
        public override bool isActionSkill()
        { return true; }

        //< 检测技能是否能使用
        public override bool canUse()
        {
            // Skills with a form type are always usable and skip the property, cooldown and mana
            // checks.
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;

            //检测
            if (!isCdOK())
                return false;

            //法术不足
            if (!isManaOk())
                return false;

            return true;
        }

        //< 使用技能
        public override bool use(bool isKeyDown = true
            , params object[] msgData
            )
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;
                return true;
            }

            //唯一的基本技能
            if (isKeyDown)
            {
                // The level's player is preferred. The AI's current target is used only when there
                // is no player, or the player is dead or fake-killed.
                Game_Role target = Game_Level.rwInst.rPlayer;
                if (target == null || !target.rIsAlive || target.rwFakeKill)
                {
                    target = _role.rAi.rwTarget;
                }

                //条件检测，true表示除非目标死亡否则都是检测可见性
                if (!checkUseCondition(target, false, true, true))
                    return false;

                if (!_role.action(this, target))
                    return false;

                return true;
            }
            // Key release never starts or affects the base skill.
            return false;
        }    

        //< 协程的方式持续技能，在few_time_skill中使用
        public override IEnumerator coAction(Game_Role target)
        {
            costMana();

            //重置技能cd
            cdReset();

            fireEvts("ready", _role, target);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            if (_clipStart.isNotNull())
            {
                TrackEntry teTemp = _role.changeAni(_clipStart, false, false);

                teTemp.Event += delegate (TrackEntry trackEntry, Spine.Event e) 
                {
                    // An event name such as "key#a#b" fires skill event "key" and passes the whole
                    // split array as extra data. The raw name goes to `notify`.
                    string[] eventArgs = e.Data.Name.Split('#');

                    fireEvts(eventArgs[0], _role, target, this, eventArgs);
                    _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                };

                yield return new WaitForSeconds(teTemp.Animation.Duration);
            }

            fireEvts("run", _role, target);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");


            //如果目标瞬间效果则取消技能,射击的时候检测更准确
            if (target == null || !target.rIsAlive || target.rwStealth || !isPosInRange(target))
            {
                _role.changeAni("", true);
                stopAction();
                yield break;
            }

            if (_clipLoop.isNotNull())
            {
                _role.changeAni(_clipLoop, true);

                if (_lineFxPfb.loaded)
                {
                    _lineFx = Game_ExFunc.instFx(_lineFxPfb.loaded, _role.getBonePos(_boneName), 1, null).GetComponent<Game_Fx>();
                }

                if (_lockFxPfb.loaded)
                {
                    _lockFx = Game_ExFunc.instFx(_lockFxPfb.loaded, target.rHitPos, 1, null).GetComponent<Game_Fx>();
                }

                if (_timeFxPfb.loaded)
                {
                    _timeFx = Game_ExFunc.instFx(_timeFxPfb.loaded, target.rTrans.position).GetComponent<Game_Fx>();
                }

                // Begins as the lock effect's scale, or one if there is no lock effect. Each aim
                // frame its z is then set from the distance.
                Vector3 oriScale = Vector3.one;
                if (_lockFx)
                {
                    oriScale = _lockFx.rTrans.localScale;
                }

                float _shootTimeStamp = 0;
                while (_shootTimeStamp < _shootTime)
                {
                    _shootTimeStamp += Glb.rGameDTime;
                    yield return null;

                    // Catches this component being destroyed during the yield. The aim is then
                    // dropped and the skill stopped.
                    if (this == null)
                    {
                        _role.changeAni("", true);
                        stopAction();
                        yield break;
                    }

                    // An invalid target does not end the aim. The line and lock effects are parked
                    // off screen and the timer keeps running, and the target is judged again after
                    // the `_doneTime` wait.
                    if (target == null || !target.rIsAlive || target.rwStealth || !isPosInRange(target))
                    {
                        _lineFx.rTrans.position = _outScreenPos;
                        if (_lockFx)
                        {
                            _lockFx.rTrans.position = _outScreenPos;
                        }
                    }
                    else
                    {
                        //计算线的距离
                        Vector3 originPos = target.rHitPos - _role.getBonePos(_boneName);
                        float mag = originPos.magnitude;

                        // For example, a bone-to-target distance of 6 with `_linePerUnit` of 2
                        // gives a z scale of 3.
                        oriScale.z = mag / _linePerUnit;

                        _lineFx.rTrans.localScale = oriScale;
                        _lineFx.rTrans.right = originPos.normalized;
                        _lineFx.rTrans.position = _role.getBonePos(_boneName);

                        if (_lockFx)
                        {
                            _lockFx.rTrans.position = target.rHitPos;
                        }
                        if (_timeFx)
                        {
                            _timeFx.rTrans.position = target.rTrans.position;
                            // The timer effect shrinks linearly from full size to zero. At half of
                            // `_shootTime` its scale is 0.5.
                            _timeFx.rTrans.localScale = Vector3.one * Mathf.Lerp(1, 0, _shootTimeStamp / _shootTime);
                        }
                    }                    
                }
            
            }
            endFx();

            fireEvts("done", _role, target);

            //默认哪里配哪里好了
            float doneTimeStamp = 0;
            while (doneTimeStamp < _doneTime)
            {
                doneTimeStamp += Glb.rGameDTime;
                yield return null;
            }

            // This is the last check before firing. A target that became invalid during the aim or
            // the wait cancels the shot with no "shoot" event.
            if (target == null || !target.rIsAlive || target.rwStealth || !isPosInRange(target))
            {
                _role.changeAni("", true);
                stopAction();
                yield break;
            }

            fireEvts("shoot", _role, target);

            if (_clipEnd.isNotNull())
            {
                TrackEntry teTemp = _role.changeAni(_clipEnd, false, false);

                if (teTemp != null)
                {
                    teTemp.Event += delegate (TrackEntry trackEntry, Spine.Event e)
                    {
                        string[] eventArgs = e.Data.Name.Split('#');

                        fireEvts(eventArgs[0], _role, target, this, eventArgs);
                        _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                    };

                    yield return new WaitForSeconds(teTemp.Animation.Duration);
                }
            }

            yield return null;

            //完成技能
            stopAction();
        }

        //< 停止持续技能
        public override void stopAction(bool isCancel = false)
        {
            // A cancel skips the normal path, so this branch removes the effects and fires "done"
            // before "end".
            if (isCancel)
            {
                endFx();
                fireEvts("done", _role, null);
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void OnDestroy()
        {
            endFx();
        }

        void endFx()
        {
            if (_lockFx != null)
            {
                _lockFx.gameObject.safeDestory();
            }
            if (_lineFx != null)
            {
                _lineFx.gameObject.safeDestory();
            }
            if (_timeFx != null)
            {
                _timeFx.gameObject.safeDestory();
            }
        }
    }
}
