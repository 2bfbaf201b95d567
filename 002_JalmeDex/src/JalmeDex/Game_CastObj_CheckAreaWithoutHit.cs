/*
 * Runs a timed, ring-shaped damage area. onInit places the object, scales it for aoe skills and
 * shortens its check interval by the skill's animation scale. Update counts game time and runs
 * hitCheck once per interval. hitCheck damages living opposite-layer roles within the skill radius
 * of the object's position, skipping those inside the inner-ring fraction of that radius. Once the
 * lifetime is spent, the object calls onEnd and destroys itself.
 */
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_CheckAreaWithoutHit : Game_CastObj
    {
        //环内限外算法
        [SerializeField]
        float _ringInner;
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

        float _realTime;
        float _timeStamp;
        float _checkTimeStamp;
        bool _eternity;

        public override void onInit()
        {
            if (_caster == null) { return; }
            if (_warpToTarget && _target != null) { _trans.position = _target.rTrans.position; }
            if (_fitTerrain) { _trans.position = Game_ExFunc.fitOnTerrain(_trans.position, _trans.position.y); }


            if (_skill.rRuneTypeAllowed.Contains("aoe"))
            {
                float scale = Ex.getScaleBaseRadius(_skill);
                _trans.localScale = new Vector3(scale, scale, scale);
            }
            // Faster animations check more often: 0.5 at scale 2 becomes 0.25. A scale of 0.001 or
            // less leaves the interval as set.
            if (_skill.getAniScale() > 0.001f)
            {
                _checkInv /= _skill.getAniScale();
            }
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
            if ((_timeStamp < _realTime) || _eternity)
            {
                _timeStamp += Glb.rGameDTime;
                // This early return holds hitCheck to about once per interval while the lifetime
                // keeps counting.
                if (_checkTimeStamp > 0f) { _checkTimeStamp -= Glb.rGameDTime; return; }
                _checkTimeStamp = Ex.max(_checkInv, 0.1f);
                hitCheck();
            }
            else
            {
                //onhit包含播放fx  在move前先播放fx | 没有命中  也播放 结束fx
                if (_trans != null) { onEnd(this, _trans.position); }
                gameObject.safeDestory();
            }
        }

        void hitCheck()
        {
            if (_caster == null) { return; }
			float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
            var ringInner = _ringInner * radius;
            var sqrInnerSize = ringInner * ringInner;

            eLayer layer = Game_ExFunc.getOppositeLayerE(_caster);
            // The query and the ring test both use the transform position without terrain fitting.
            var roleList = _skill.getTargetListByArea(layer, radius, _trans.position);
            if (roleList.Length == 0) { return; }

            // Overlap damage is based on the count the query returns, so roles later skipped by
            // the ring test still count toward it.
            float damage = _skill != null ? _skill.getOverlapDamage(roleList.Length) : 0;
            
            foreach (var target in roleList) 
            {
				if (target == null || !target.rIsAlive) continue;
                //检测环内限外
                if (_ringInner > 0.1f)
                {
                    Vector3 checkDir = target.rTrans.position - _trans.position;
                    checkDir.y = 0f;
                    if (checkDir.sqrMagnitude < sqrInnerSize)
                    { continue; }
                }
                onHit(this, target.rHitPos, target, null, damage); 
            }
        }
    }
}
