/*
 * Places a scaling area at the centre of the boss grid cell on the last map, then changes its
 * radius each frame at _zoomSpeed until it reaches _endScale. On a fixed interval it applies a
 * buff to opposing roles, either inside the radius around the first child or outside it. onInit
 * must run before Update, because it sets the start radius, the interval scaling and the buff
 * power and time that every later check passes on. When the radius reaches its end value, rotation
 * mode can move the first child outward and spin the whole object without end. The object ends
 * itself once the caster dies or the player is gone.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using Spine.Unity;
using UnityEngine;
using Logger = UnityEngine.Logger;

namespace JalmeDex
{
    public class Game_CastObj_CheckScaleArea : Game_CastObj
    {
        [SerializeField] private float _endScale = 10;  // 结束时的缩放比例（终值）
        [SerializeField] private float _zoomSpeed = 1;  // 缩放速度
        /// <summary>
        /// Start value for _radius; it is also applied as the uniform local scale in onInit.
        /// </summary>
        [SerializeField] private float _initScale; // 初始缩放比
        
        [SerializeField] private float _checkInv = 0.5f;    // 检查间隔
        [SerializeField] private bool _checkInner = true;   // 检查区域时是检查内部还是外部
        
        [SerializeField] private RefGameObject _buffOnTarget;  // 施加在目标上的Buff
        
        [SerializeField] private Vector3 _offsetVec = new Vector3(5f, 0f, 0f);   // 瞄点对现有位置的偏移比
        [SerializeField] private float _rotDuration = 5f;   // 周围旋转时的时长
        [SerializeField] private bool _isRotate;    // 是否需要旋转
        /// <summary>
        /// Countdown to the next check. It starts at 0, so the first Update already runs a check.
        /// </summary>
        private float _checkTimeStamp;
        /// <summary>
        /// Current radius. It is used both as the uniform local scale and as the check distance in
        /// world units.
        /// </summary>
        private float _radius;
        
        /// <summary>
        /// Read from the skill's run data once in onInit and passed to every addBuff call, together
        /// with _exTime.
        /// </summary>
        private int _exPower;  // 额外附加的永久Buff等级
        private float _exTime;  // 额外附加的永久Buff时间

        public override void onInit()
        {
            if(_caster == null) return;
            Game_TileMap tileMap = Game_Level.rwInst.rLastMap;
            // The spawn position is replaced by the boss grid centre of the last map, snapped to
            // the terrain.
            Vector3 targetPos = Game_ExFunc.fitOnTerrain(tileMap.getGrid(tileMap.rData._bossGridPos.x, tileMap.rData._bossGridPos.y).rCenterPos);
            _trans.position = targetPos;
            _radius = _initScale;
            _trans.localScale = Vector3.one * _radius;
            // Faster animation shortens the check interval: an animation scale of 2 turns 0.5 s
            // into 0.25 s. The guard skips a near-zero divisor.
            if (_skill.getAniScale() > 0.001f)
            {
                _checkInv /= _skill.getAniScale();
            }

            _exPower = _skill.rRunData.getPropInt(eRoleSkillPropType.power);
            _exTime = _skill.rRunData.getProp(eRoleSkillPropType.buff_time);
        }

        private void Update()
        {
            if(_trans == null) return;
            //轮巡检查
            if (_checkTimeStamp > 0)
            {
                _checkTimeStamp -= Glb.rGameDTime;
            }
            else
            {
                // The interval is floored at 0.1 s, so a scaled value of 0.05 still waits 0.1 s.
                _checkTimeStamp = CommonCode.Ex.max(_checkInv, 0.1f);
                if (_checkInner) //检查内部
                {
                    checkInner();
                }
                else //检查外部
                {
                    checkOutter();
                }
            }
            
            
            //伸缩
            if (_radius != _endScale)
            {
                // Linear change per game second. With an initial scale of 1, an end scale of 10
                // and a speed of 1, the end value is reached after about 9 s.
                _radius += Glb.rGameDTime * _zoomSpeed;  // 伸缩
                // Overshoot is clamped only in the direction of the speed's sign. A speed that
                // points away from _endScale keeps moving the radius away from it.
                if ((_zoomSpeed > 0 && _radius > _endScale) || (_zoomSpeed < 0 && _radius < _endScale)) //如果伸缩达到了目标值
                {
                    _radius = _endScale;    //设置为目标值
                    if (!_isRotate) return;   //如果不需要旋转则直接退出

                    // The child sits in this object's scaled local space, so the offset is divided
                    // by the radius. With an offset of (5,0,0) and a radius of 10, the local
                    // position is (0.5,0,0), which is 5 world units.
                    Vector3 aimPos = _offsetVec / _radius;  // 设置瞄点位移（因为是挂在物体上，所以需要用相对坐标）
                    _trans.GetChild(0).DOLocalMove(aimPos, 1);  // 移动瞄点
                    int dir = _zoomSpeed > 0 ? 1 : -1;  // 旋转方向
                    Vector3 rotVec = new Vector3(0, 360 * dir, 0); // 设置旋转角度（如果要逆时针旋转只需要把正旋改为反旋）
                    // Adds 360° about the local Y axis every _rotDuration seconds and loops
                    // without end. The spin direction follows the sign of the zoom speed.
                    _trans.DORotate(rotVec, _rotDuration, RotateMode.LocalAxisAdd).SetLoops(-1); // 设置自身旋转
                }
                _trans.localScale = Vector3.one * _radius;  //应用缩放
            }
            
            if(_caster == null || !_caster.rIsAlive || Game_Level.rwInst.rPlayer == null) // 自检
            {
                selfEnd(); // 自销毁
            }
        }

        private void OnDestroy()
        {
            // Stops the move and rotate tweens started on this transform.
            _trans.DOKill();    // 销毁DOTween动画
        }

        private void checkInner()
        {
            if(_caster == null) return;
            float checkRange = _radius;
            // The check centre is the first child (the aim point) snapped to the terrain, not the
            // object's own position.
            Vector3 centerPos = Game_ExFunc.fitOnTerrain(_trans.GetChild(0).position);
            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(_caster);
            Game_Role[] targets = _skill.getTargetListByArea(checkLayer, checkRange, centerPos);
            if (targets.Length == 0) return;
            foreach (Game_Role target in targets)
            {
                target.addBuff(_buffOnTarget.loaded, _caster, _skill, _exPower, _exTime);
            }
        }
        
        /// <summary>
        /// Walks the whole opposing team instead of an area query, because the test is distance
        /// from the centre. The set is copied to an array before the loop.
        /// </summary>
        private void checkOutter()
        {
            if(_caster == null) return;
            float sqRadius = _radius * _radius;
            HashSet<Game_Role> rToAttList = Game_ExFunc.getOppositeTeam(_caster);
            Game_Role[] _list = new Game_Role[rToAttList.Count];
            rToAttList.CopyTo(_list);
            if (_list.Length == 0) return;

            Vector3 offset;
            foreach (Game_Role target in _list)
            {
                if (target == null || !target.rIsAlive || target.rwIgnoreDamage) continue;
                offset = target.rTrans.position - Game_ExFunc.fitOnTerrain(_trans.GetChild(0).position);
                offset.y = 0;
                // Only horizontal distance counts. A role strictly inside the radius is skipped,
                // while one exactly on the edge gets the buff.
                if(offset.sqrMagnitude < sqRadius) continue;
                target.addBuff(_buffOnTarget.loaded, _caster, _skill, _exPower, _exTime);
            }
        }
    }
}
