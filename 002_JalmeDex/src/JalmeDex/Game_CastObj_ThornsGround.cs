/*
 * Places an area on the ground that periodically gives a buff to enemies inside it, then ends.
 * onInit optionally moves the area onto the target, snaps it to the terrain, and sizes it from the
 * skill radius. Start picks the lifetime. Update counts the lifetime down, runs hitCheck every
 * check interval, and finally calls onEnd and destroys the object.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_CastObj_ThornsGround : Game_CastObj
    {
        [SerializeField]
        private bool _warpToTarget;//传送到目标
        [SerializeField]
        private bool _fitTerrain;//贴合地面
        [SerializeField]
        private float _time = 5f;//生命周期
        [SerializeField]
        private float _checkInv = 0.5f;//测试周期
        [SerializeField]
        private CommonCode.ValMinMax _randomTime;//随机时间范围
        [SerializeField]
        private CommonCode.RefGameObject _buffPfb;//buff预制
        [SerializeField]
        private CommonCode.RefGameObject _hitPfb;//击中特效预制
        
        /// <summary>
        /// _realTime is the lifetime in seconds, _timeStamp is the time elapsed, and
        /// _checkTimeStamp counts down to the next hitCheck.
        /// </summary>
        private float _realTime;
        private float _timeStamp;
        private float _checkTimeStamp;
        private bool _eternity;
        public override void onInit()
        {
            if (_caster == null)
            {
                return;
            }
            
            if (_warpToTarget && _target != null)
            {
                _trans.position = _target.rTrans.position;
            }
            
            if (_fitTerrain)
            {
                _trans.position = Game_ExFunc.fitOnTerrain(_trans.position, _trans.position.y);
            }

            // Scale equals the radius property, the same value hitCheck uses as its check radius.
            _trans.localScale = Vector3.one * _skill.rRunData.getProp(eRoleSkillPropType.radius);
            
            // A faster animation scale shortens the check interval: 0.5 / 2 = 0.25 seconds. The
            // threshold keeps a zero scale from dividing.
            if (_skill.getAniScale() > 0.001f)
            {
                _checkInv /= _skill.getAniScale();
            }
        }

        private void Start()
        {
            // A positive _time is a fixed lifetime, a negative _time never ends, and zero draws a
            // random lifetime from _randomTime.
            if (_time > 0.001f)
            {
                _realTime = _time;
            }
            else if(_time < 0)
            {
                _eternity = true;
            }
            else
            {
                _realTime = _randomTime.RandVal;
            }
        }

        private void Update()
        {
            if (_timeStamp < _realTime || _eternity)
            {
                _timeStamp += CommonCode.Glb.rGameDTime;

                // _checkTimeStamp starts at 0, so the first Update checks immediately. Leftover
                // time is not carried into the next interval.
                if (_checkTimeStamp > 0)
                {
                    _checkTimeStamp -= CommonCode.Glb.rGameDTime;
                }
                else
                {
                    _checkTimeStamp = _checkInv.max(0.1f);
                    hitCheck();
                }
            }
            else
            {
                onEnd(this, _trans.position);
                CommonCode.Ex_GameObject.safeDestory(gameObject);
            }
        }

        private void hitCheck()
        {
            if (_caster == null)
            {
                return;
            }
            
            float checkRadius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            Game_Role[] role_arr = _skill.getTargetListByArea(_caster.getOppositeLayerE(),
                checkRadius, _trans.position);
            
            if (role_arr.Length > 0)
            {
                foreach (Game_Role role in role_arr)
                {
                    if (role == null || role.rCanChoose == false)
                    {
                        continue;
                    }

                    // A role that already has the buff is skipped, so repeated checks neither
                    // restack the buff nor replay the hit effect.
                    if (_buffPfb.loaded != null && role.hasBuff(_buffPfb.rResName) == null)
                    {
                        if (_hitPfb.loaded != null)
                        {
                            Instantiate(_hitPfb.loaded, role.rHitPos, Quaternion.identity);
                        }
                        // The buff duration is the area's remaining lifetime. For an eternal area
                        // _realTime stays 0, so this difference is zero or negative before
                        // max(0f).
                        role.addBuff(_buffPfb.loaded, _caster, _skill, 0, (_realTime - _timeStamp).max(0f), true, 
                            false);
                    }
                    
                    
                }
            }
        }
    }
}
