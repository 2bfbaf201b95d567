/*
 * Runs a timed, line-shaped damage zone. onInit places the object, scales it for aoe skills,
 * shortens the check interval by the skill's animation scale, and turns the object's right axis to
 * the direction taken from _exData. Update counts game time, and once per interval hits each
 * living opposite-layer role the skill finds within radius of a strip of _length along that
 * direction. When the lifetime is spent, the object calls onEnd and destroys itself.
 */
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_CheckAreaWithLength : Game_CastObj
    {
        //总存活时间
        [SerializeField]
        float _time = 5f;
        //检查间隔
        [SerializeField]
        float _checkInv = 0.5f;
        //瞬移到目标位置
        [SerializeField]
        bool _warpToTarget;
        //适配地形
        [SerializeField]
        bool _fitTerrain;
        //随机时间
        [SerializeField]
        ValMinMax _randomTime;
        //前方长度
        [SerializeField]
        float _length;

        Vector3 _dir;
        float _realTime;
        float _timeStamp;
        float _checkTimeStamp;
        bool _eternity;

        public override void onInit()
        {            
            if (_caster == null) { return; }

            if (_warpToTarget && _target != null) 
            { 
                _trans.position = _target.rTrans.position; 
            }
            if (_fitTerrain) 
            { 
                _trans.position = Game_ExFunc.fitOnTerrain(_trans.position, _trans.position.y); 
            }

            // The object is scaled only when the skill's allowed rune types include "aoe".
            if (_skill.rRuneTypeAllowed.Contains("aoe"))
            {
                float scale = Ex.getScaleBaseRadius(_skill);
                _trans.localScale = new Vector3(scale, scale, scale);
            }
            // Faster animations check more often: 0.5 at scale 2 becomes 0.25. A scale of 0.001 or
            // less leaves the interval unchanged, which avoids dividing by a near-zero value.
            if (_skill.getAniScale() > 0.001f)
            {
                _checkInv /= _skill.getAniScale();
            }
            // Vector3.up is passed as getVal's default. Setting _trans.right then lines the
            // object's x axis up with the strip.
            _dir = _exData.getVal(0, Vector3.up);
            _trans.right = _dir;
        }

        public float getRadius()
        {
            return Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
        }

        /// <summary>
        /// A _time above 0.001 is used directly, a negative _time never expires, and a _time
        /// between 0 and 0.001 draws a random lifetime from _randomTime.
        /// </summary>
        void Start()
        {            
            if (_time > 0.001f)
            {
                _realTime = _time;
            }            
            else if (_time < 0f)
            {
                _eternity = true;
            }
            else
            {
                _realTime = _randomTime.RandVal;
            }
        }

        void Update()
        {
            // Only time ends this object. It has no check on the caster's or the skill's lifetime.
            if ((_timeStamp < _realTime) || _eternity)
            {
                _timeStamp += Glb.rGameDTime;
                if (_checkTimeStamp > 0f) { _checkTimeStamp -= Glb.rGameDTime; return; }
                _checkTimeStamp = Ex.max(_checkInv, 0.1f);
                hitCheck();
            }
            else
            {
                //onhit包含播放fx  在move前先播放fx | 没有命中  也播放 结束fx
                if (_trans != null) 
                { 
                    onEnd(this, _trans.position); 
                }
                gameObject.safeDestory();
            }
        }

        void hitCheck()
        {
            if (_caster == null) { return; }
            float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);


            //施加伤害      
            eLayer layer = Game_ExFunc.getOppositeLayerE(_caster);
            // The strip starts at the current position and runs _length along _dir, with width set
            // by the skill radius.
            var roleList = _skill.getTargetListByForward(layer, _trans.position, radius, _dir, _length);
            if (roleList.Length == 0) { return; }

            foreach (var target in roleList) 
            {
                if (target != null && target.rIsAlive) 
                { 
                    onHit(this, target.rHitPos, target); 
                } 
            }
        }
    }
}
