/*
 * A toggled, channelled teleport skill. The first use starts coProcess, which drains mana every
 * frame while a ground point is chosen, and a second use stops it. Pointer or touch input from the
 * battle UI picks the point by raycast (on press in pointer mode, on release in joystick mode),
 * while a role that isn't the player copies its AI lock position in Update. Once a point is set
 * and no motion is running, the coroutine places a mark effect and asks the role to act, which
 * runs coAction; that moves the role at the clip's trigger event. endMarkFx resets _teleportPos to
 * Vector3.zero, the value every step treats as "no target".
 */
using System.Collections;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalmeDex
{
    // 释放技物点击目标然后释放位移
    public class Game_RoleSkill_ClickMarkTeleport : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] string _clipName;
        [SerializeField] string _triggerEvt;               // 位移动作特效触发事件
        [SerializeField] RefGameObject _markFxPfb;         // 点击后标记特效预制
        [SerializeField] RefGameObject _fxFrom;            // 位移起始特效
        [SerializeField] RefGameObject _fxTo;              // 位移至特效
        Game_Fx _markFx;
        Vector3 _markPos;                                  // 标记位置

        bool _result = false;                // 是否操作
        bool _incontroled = false;           // 是否操作过位移按钮

        IEnumerator _coProcess;
        bool _isMotion = false;              // 位移动作播放中

        Vector3 _teleportPos = new Vector3(0,0,0);

        /// <summary>
        /// Returns false, so this skill is not an action skill.
        /// </summary>
        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// A form-type skill is always usable. Mana is checked only while the channel is not
        /// running, so a running channel can still be toggled off with no mana left. Cooldown is
        /// checked in both cases.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)           // 形态技能
                return true;
            
            if (_coProcess == null && !isManaOk())
                return false;
            if (!isCdOK())
                return false;
            return true;
        }

        /// <summary>
        /// Works as a toggle on key-down only. If the channel is running, stopAction ends it;
        /// otherwise it fires "ready" and starts coProcess.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)           // 形态技能
            {
                if (!_role.action(this))
                    return false;

                return true;
            }
                
            // 直接仅使用接鼠标操作！
            if (!isKeyDown)
                return false;

            if (_coProcess != null)
            {
                stopAction();
            }
            else
            {
                fireEvts("ready", _role, null, this);
                
                // Storing the enumerator marks the skill as running for canUse, isActived and
                // Update, and lets stopAction stop this exact coroutine. The fields below are
                // reset after the coroutine's first segment has run, before its loop reads them on
                // the next frame.
                StartCoroutine(_coProcess = coProcess());

                _result = false;
                _incontroled = false;
                _teleportPos = Vector3.zero;
            }

            return true;
        }

        /// <summary>
        /// Hooks the battle UI's touch events; unInit removes the same handlers, so the two calls
        /// must stay paired.
        /// </summary>
        public override void init(Game_Role role)
        {
            base.init(role);
            if (Glb<Ui_Battle>.hasInst)
                Glb<Ui_Battle>.Inst._touchDown += touchDown;
            if (Glb<Ui_Battle>.hasInst)
                Glb<Ui_Battle>.Inst._touchUp += touchUp;
        }

        public override void unInit()
        {
            base.unInit();
            if (Glb<Ui_Battle>.hasInst)
                Glb<Ui_Battle>.Inst._touchDown -= touchDown;
            if (Glb<Ui_Battle>.hasInst)
                Glb<Ui_Battle>.Inst._touchUp -= touchUp;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        void Update()
        {
            if (_coProcess == null)
                return;

            // A role that isn't the player has no input of its own, so its target simply follows
            // the AI lock position every frame.
            if (Game_Level.rwInst != null && _role != Game_Level.rwInst.rPlayer)
            {
                _teleportPos = _role.rAi.rwLockPos;
                
                return;
            }

            if (_role == null)
                return;
            
            // In joystick mode, _result acts as the confirm flag. A press clears it, moving the
            // stick during the press marks the press as steering, and a release without steering
            // confirms the target.
            if (Game_SaveLoad.isJoystick)
            {
                // 每刻开始
                if (Input.GetMouseButtonDown(0))
                {
                    _result = false;
                    _incontroled = false;
                    _teleportPos = Vector3.zero;
                }

                // 点击遥感算作操作过位移
                if (((Game_RoleAi_Player) _role.rAi).incontrol)
                    _incontroled = true;

                // 遥感抬起、未操作过位移
                if (Input.GetMouseButtonUp(0) && !_incontroled)
                {
                    _result = true;
                }
            }
        }

        /// <summary>
        /// Each loop pass starts with a yield, so mana is first spent on the frame after the
        /// channel starts. The loop exits only on death or lack of mana; toggling off stops the
        /// coroutine from outside instead.
        /// </summary>
        IEnumerator coProcess()
        {
            fireEvts("run", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "run");

            while (true)
            {
                yield return null;
                if (!_role.rIsAlive || !isManaOk(Glb.rGameDTime))
                    break;
                
                costMana(Glb.rGameDTime);

                // 目标点有效
                if (_teleportPos != Vector3.zero)
                {
                    if (!_isMotion)
                    {
                        // 手柄操作
                        if (Game_SaveLoad.isJoystick)
                        {
                            // 不响应
                            if (!_result)
                                continue;
                            _result = false;
                        }
                        
                        _markPos = _teleportPos;
                        calculateSkillSpd();          // 计算技能播放速度

                        // 实例化预制
                        if (_markFx == null)
                        {
                            // 检查标记位置是否被阻挡
                            if (!Game_ExFunc.checkStandPosValid(_markPos))
                            {
                                _markPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, _markPos);
                            }
                            
                            _markFx = Instantiate(_markFxPfb.loaded, _markPos, Quaternion.identity).GetComponent<Game_Fx>();

                            // 播放动作
                            _role.action(this);
                            yield return new WaitForEndOfFrame();
                        }

                        // If no motion is running after the action request, the mark and target
                        // are dropped, so the next pass waits for a fresh point.
                        if (!_isMotion)
                        {
                            endMarkFx();
                        }
                    }
                }
            }
            
            stopAction();
        }

        /// <summary>
        /// _isMotion blocks coProcess from placing a new mark while the clip plays. The move itself
        /// happens inside the animation-event callback, and only for the event named _triggerEvt,
        /// so the role jumps at that moment rather than at the start.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            _isMotion = true;
            fireEvts("fakeBody", _role, null, this);
            var time = playAniWithEvts(_role, _clipName, null, (key) =>
            {
                if (key != _triggerEvt)
                    return;

                if (_fxFrom.loaded != null)
                    Instantiate(_fxFrom.loaded, _role.rTrans.position, Quaternion.identity).GetComponent<Game_Fx>().setDir(_role.rwDir);
                if (_fxTo.loaded != null)
                    Instantiate(_fxTo.loaded, _markPos, Quaternion.identity).GetComponent<Game_Fx>().setDir(_role.rwDir);

                // Uses _markPos, the possibly pulled-back point, not the raw click.
                _role.rTrans.position = _markPos;
                endMarkFx();
            });
            yield return new WaitForSeconds(time);
            
            _isMotion = false;
        }

        /// <summary>
        /// Being cancelled by another skill only clears the mark and the motion flag, and the
        /// channel keeps running. A normal stop ends the coroutine and clears its reference, so
        /// isActived turns false and canUse checks mana again.
        /// </summary>
        public override void stopAction(bool isCancel = false)
        {
            // 被技能打断
            if (isCancel)
            {
                endMarkFx();
                _isMotion = false;
                return;
            }
            
            if (_coProcess != null)
                StopCoroutine(_coProcess);
            _coProcess = null;
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        void endMarkFx()
        {
            if (_markFx != null)
            {
                _markFx.end();
                _markFx = null;
            }

            _teleportPos = Vector3.zero;
            // The bool casts use Unity's destroyed-object check. Clearing rwLockPos stops a role
            // that isn't the player from copying the same point again in Update.
            if ((bool)_role && (bool)_role.rAi)
                _role.rAi.rwLockPos = Vector3.zero;
        }

        void OnDisable()
        {
            endMarkFx();
        }

        void touchDown(UnityEngine.EventSystems.BaseEventData eventData)
        {
            // 手柄操作
            if (Game_SaveLoad.isJoystick)
                return;
            
            _teleportPos = getTeleportPos(eventData);
        }

        void touchUp(UnityEngine.EventSystems.BaseEventData eventData)
        {
            // 指点操作
            if (!Game_SaveLoad.isJoystick)
                return;
            
            _teleportPos = getTeleportPos(eventData);
        }

        // 射线检测触点
        Vector3 getTeleportPos(UnityEngine.EventSystems.BaseEventData eventData)
        {
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
                return Vector3.zero;

            // 主角的伤害技能正在结算，不对技能进行响应
            if (Game_GlbRtData._gStopCalDamage)
                return Vector3.zero;

            // Casts a ray from the camera through the pointer's screen position against the scene
            // and UI layers.
            RaycastHit[] hits = Physics.RaycastAll(Glb<Game_CamMgr>.Inst.rCam.ScreenPointToRay((eventData as UnityEngine.EventSystems.PointerEventData).position), float.MaxValue, Ex.toFlag(eLayer.scene) | Ex.toFlag(eLayer.ui));

            if (hits.Length > 0)
            {
                // Terrain hits win over touch-plane hits, whatever their order in the hit array.
                foreach (var hit in hits)
                {
                    // 寻找地形
                    if (hit.collider.tag != eTag.col_terrain.ToString())
                        continue;
                    
                    return hit.point;
                }

                foreach (var hit in hits)
                {
                    // 与平面碰撞体对齐位置
                    if (hit.collider.tag != eTag.col_touchPlane.ToString())
                        continue;
                    
                    // A touch-plane hit is turned into a reachable position relative to the
                    // player.
                    return Game_ExFunc.findMovePos(hit.point, player.rTrans.position);
                }
            }
            
            return Vector3.zero;
        }
    }
}
