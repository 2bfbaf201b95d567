/*
 * Runs an action skill in which the role flies off the field and crashes down onto its target.
 * coAction spends mana and cooldown first, then plays the fly clip and waits for its _flyEvent.
 * The role slides across the screen while scaling, then tweens to a point in front of the camera
 * and is hidden. After _hoverTime it shows a landing hint, reappears a fixed distance to one side
 * of the landing point, and plays the fall clip. That clip's "down" event drives the drop, the
 * landing events and the hit effect. Original position and scale are stored at the start for the
 * scale tweens and for the fallback landing spot, and stopAction clears the hint effect.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    //-------------------------------------------------------------------------------------
    //炮击
    public class Game_RoleSkill_AtkFromSky : Game_RoleSkill
    {
        //-------------------------------
        [Header("------")]
        [SerializeField] private string _clipFly;       // 飞出场外动作
        [SerializeField] private string _flyEvent;     // 飞出场外动画事件
        [SerializeField] private string _clipFall;     // 下落动作

        [SerializeField] private float _moveTime;      // 飞行前行时间
        [SerializeField] private float _moveScale;     // 飞行前行时的缩放

        [SerializeField] private float _flyTime;       // 飞行时间
        [SerializeField] private float _flyScale;      // 飞出场外时候的缩放
        [SerializeField] private float _disFromCam;    // 距离镜头位置

        [SerializeField] private float _fallTime;      // 下落时间
        [SerializeField] private float _fallScale;     // 下落过程中的缩放

        [SerializeField] private float _hoverTime;  // 飞出场外后停留时间
        [SerializeField] private RefGameObject _hintPfb = null;     // 脚底提示Pfb
        [SerializeField] private float _hintTime;      // 提示Pfb的持续时间

        [SerializeField] private RefGameObject _hitPfb;            // 技能命中特效
        [SerializeField] private bool _isUseRadius;        // 是否使用技能半径, 否则使用命中特效自带碰撞
        [SerializeField] private float _distance;           // 距离来源方向的距离（落地目标）
        [SerializeField] private Vector3 _dir;             // 技能释放方向
        /// <summary>
        /// Landing hint effect. It is kept so that stopAction can end it on any exit.
        /// </summary>
        private Game_Fx _hintFx;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndFly = null;
        [SerializeField] private Game_RoleAudio _sndFall = null;
        [SerializeField] private Game_RoleAudio _sndHit;

        private Vector3 _originalPosition;
        private Vector3 _originalScale;
        //-------------------------------
        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        //此技能能否使用
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;


            if (!isCdOK())
                return false;

            //扣除药剂
            if (!isManaOk(-1))
                return false;

            return true;
        }

        //使用此技能
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null, false))
                    return false;

                return true;
            }

            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                    return false;

                return _role.action(this, target, false);
            }

            return false;
        }

        //执行
        public override IEnumerator coAction(Game_Role target)
        {
            // Mana and cooldown are spent before anything can fail, including the early exits
            // below when the role dies.
            costMana(-1);
            cdReset(true);
            _originalPosition = _role.rTrans.position;
            _originalScale = _role.rTrans.localScale;
            var _cam = Glb<Game_CamMgr>.Inst.rCam;

            //触发事件
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            Ex.fmod_play(_sndFly, _role);
            var isFly = false;
            if (_clipFly.isNotNull())
            {
                playAniWithEvts(_role, _clipFly, target, key =>
                {
                    if (key == _flyEvent)
                        isFly = true;
                });
            }

            // With a _flyEvent name set, the coroutine waits until the fly clip emits that key
            // before moving on.
            if (_flyEvent.isNotNull())
            {
                while (!isFly)
                    yield return null;
            }

            // Projects a point 10 pixels lower on screen back into the world at the same depth.
            // The flattened direction to it is the role's path when _dir is zero.
            var tempScreenPos = _cam.WorldToScreenPoint(_role.rTrans.position);
            tempScreenPos.y -= 10;
            var temp = _cam.ScreenToWorldPoint(tempScreenPos);

            var dir = _dir;
            if (dir == Vector3.zero)
            {
                dir = temp - _role.rTrans.position;
                dir.y = 0;
                dir = dir.normalized;
            }

            var moveTimeStamp = 0f;
            // The slide runs at a fixed 50 units per second while the scale blends linearly from
            // the original to _moveScale times it. With _moveTime 0.5, the scale is halfway at
            // 0.25 seconds.
            var speed = 50f;
            var finalScale = _moveScale * _originalScale;
            // Unity's bool conversion on _role also ends the slide if the role object has been
            // destroyed.
            while (moveTimeStamp < _moveTime && (_role && _role.rIsAlive))
            {
                _role.rTrans.localScale = _originalScale + (finalScale - _originalScale) * (moveTimeStamp / _moveTime);
                _role.rTrans.position = _role.rTrans.position + speed * dir * Glb.rGameDTime;
                moveTimeStamp += Glb.rGameDTime;
                yield return null;
            }


            if (_role == null || _role.rIsAlive == false)
            {
                stopAction(false); 
                yield break;
            }

            // Points from the camera toward the player. The role heads for the spot _disFromCam
            // units along that line, raised 10 units.
            dir = Game_Level.rwInst.rPlayer.rTrans.position -
                        _cam.transform.position;

            dir = dir.normalized;
            var finalPos = dir * _disFromCam + _cam.transform.position;
            var begPos = finalPos;
            begPos.y -= 10;
            var endPos = finalPos;
            endPos.y += 10;

            // Scale is snapped back to the original and then tweened to _moveScale times it over
            // _flyTime, alongside the DOTween move.
            _role.rTrans.localScale = _originalScale;
            finalScale = _originalScale * _moveScale;
            _role.rTrans.DOMove(endPos, _flyTime);
            _role.rTrans.DOScale(finalScale, _flyTime);

            yield return new WaitForSeconds(_flyTime);

            if (_role == null || _role.rIsAlive == false)
            {
                stopAction(false);
                yield break;
            }
            // The role is hidden for the hover and stays hidden until the fall branch or
            // stopAction(true) shows it again.
            _role.disappear(true);
            yield return new WaitForSeconds(_hoverTime);

            // The landing point is fixed now. It is the target's terrain-fitted position if the
            // target is still alive, and otherwise the place where the skill started.
            var fallPosition = target != null && target.rIsAlive ? Game_ExFunc.fitOnTerrain(target.rTrans.position) : _originalPosition;
            if (_hintPfb.loaded)
            {
                // The hint is sized by the skill's radius property and is kept in _hintFx so that
                // stopAction can end it.
                _hintFx = Game_ExFunc.instFxAOE(_hintPfb.loaded, Ex.getProp(rRunData, eRoleSkillPropType.radius, true),
                    fallPosition);
            }

            yield return new WaitForSeconds(_hintTime);

            Ex.fmod_play(_sndFall, _role);
            if (_clipFall.isNotNull())
            {
                _role.disappear(false);
                var track = _role.changeAni(_clipFall, false, true);
                var randDir = _cam.transform.position - _role.rTrans.position;
                randDir.y = 0;
                // Chooses either side at even odds. The horizontal direction toward the camera is
                // turned by 20 to 30 or by 330 to 340 degrees about y, and the role is placed
                // _distance from the landing point that way, at its current height, facing the
                // point.
                var sector = UnityEngine.Random.Range(0f, 1f) > 0.5f ? new ValMinMax(20, 30) : new ValMinMax(330, 340);
                var tDir = (Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(sector._min, sector._max), 0)) * randDir).normalized;
                tDir.y = 0;
                var pos = fallPosition + tDir.normalized * _distance;
                pos.y = _role.rTrans.position.y;
                _role.rTrans.position = pos;
                dir = fallPosition - _role.rTrans.position;
                dir.y = 0;
                _role.rwDir = dir.normalized;
                if (track == null)
                    yield break;

                track.Event += (trackEntry, e) =>
                {
                    // Event names may carry a suffix after '#'. Only the part before it is
                    // compared.
                    var key = e.Data.Name.Split('#');
                    if (key[0] == "down" && _role)
                    {
                        // On "down", the scale jumps to _fallScale times the original and tweens
                        // back while the role moves to fallPosition with an InCubic ease, so the
                        // drop speeds up toward the ground. Landing events, the sound and the hit
                        // effect run when the move completes.
                        _role.rTrans.localScale = _originalScale * _fallScale;
                        _role.rTrans.DOScale(_originalScale, _fallTime);
                        _role.rTrans.DOMove(fallPosition, _fallTime).SetEase(Ease.InCubic).OnComplete(() =>
                        {
                            Ex.fmod_play(_sndHit, _role);
                            fireEvts("land", _role, target, this);
                            if (_isUseRadius)
                            {
                                var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
                                if (_hitPfb.loaded)
                                    Game_ExFunc.instFxAOE(_hitPfb.loaded, Ex.getProp(rRunData, eRoleSkillPropType.radius, true), fallPosition);
                            }
                            else if (_hitPfb.loaded)
                                Game_ExFunc.instFx(_hitPfb.loaded, fallPosition);
                        });
                    }
                };
                // Waits the fall clip's length, not the tween's, before ending the action.
                yield return new WaitForSeconds(track.Animation.Duration);
            }
            else if (_role)
            {
                // Without a fall clip, the role simply reappears at the landing point at its
                // original scale.
                _role.rTrans.localScale = _originalScale;
                _role.rTrans.position = fallPosition;
                _role.disappear(false);
            }
            stopAction(false);
        }

        //停止行为
        public override void stopAction(bool isCancel)
        {
            // A cancel can come while the role is hidden mid-hover, so it is made visible again.
            if (isCancel)
            {   
                _role.disappear(false);
            }
            // Ends the landing hint if one is still shown, and clears the field so that a later
            // stop does not end it twice.
            if (_hintFx != null)
            {
                _hintFx.end();
                _hintFx = null;
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

    }

}
