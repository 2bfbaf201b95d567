/*
 * Runs a damage strip whose reach grows over time. Start picks a duration and launches coCheck,
 * which loops once per frame. At each check interval it hits opposite-layer roles within radius of
 * a strip running from the object's position along _dir. The strip's length is _length scaled by
 * elapsed time over _progressTime, so it reaches full length after _progressTime seconds. When the
 * duration runs out, the coroutine calls onEnd and destroys the object; a negative _time keeps it
 * looping.
 */
using System.Collections;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_CheckAreaWithProgressLength : Game_CastObj
    {
        //总存活时间
        [SerializeField]
        float _time = 5f;
        //进度时间
        [SerializeField]
        float _progressTime = 1f;
        //检查间隔
        [SerializeField]
        float _checkInv = 0.5f;
        //瞬移到目标位置
        [SerializeField]
        bool _warpToTarget;
        //适配地形
        [SerializeField]
        bool _fitTerrain;
        //前方长度
        [SerializeField]
        float _length;


        Vector3 _dir;
        bool _eternity;

        /// <summary>
        /// Sets up position, scale, check interval and direction the same way as the
        /// constant-length strip.
        /// </summary>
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
            if (_skill.getAniScale() > 0.001f)
            {
                _checkInv /= _skill.getAniScale();
            }
            _dir = _exData.getVal(0, Vector3.up);
            _trans.right = _dir;
        }

        public float getRadius()
        {
            return Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
        }

        void Start()
        {
            // A _time of 0.001 or less falls back to 0.5 seconds. A negative _time also sets
            // _eternity, so the loop ignores the countdown.
            float time = 0.5f;
            if (_time > 1e-3f) { time = _time; }
            else if (_time < 0f) { _eternity = true; }

            StartCoroutine(coCheck(time));
        }

        IEnumerator coCheck(float time)
        {
            float timeStamp = time;
            // Starting at -1 makes the first frame check immediately, with a strip of length 0.
            float checkStamp = -1f;
            while (timeStamp > 0f || _eternity)
            {
                if (checkStamp > 0f) { checkStamp -= Glb.rGameDTime; }
                else
                {
                    // After a check, the next one waits roughly one interval of game time.
                    checkStamp = Ex.max(_checkInv, 0.1f);

                    //计算距离占比
                    float elapsed = time - timeStamp;
                    // Example: with time 5, _progressTime 1 and _length 10, at 0.4 s elapsed the
                    // scale is 0.4 and the check covers 4 units. From 1 s onward it covers the
                    // full 10.
                    float distanceScale = elapsed < _progressTime ? elapsed / _progressTime : 1f;
                    hitCheck(distanceScale * _length);
                }

                // The countdown drops every frame, after any check, and the yield moves the loop
                // to the next frame.
                timeStamp -= Glb.rGameDTime; 
                yield return null;
            }

            //onhit包含播放fx  在move前先播放fx | 没有命中  也播放 结束fx
            if (_trans != null)
            {
                onEnd(this, _trans.position);
            }
            gameObject.safeDestory();
        }

        //获取当前长度内的目标
        void hitCheck(float length)
        {
            // The length comes from the caller and the start point is read fresh on each check, so
            // a moving object carries the strip with it.
            if (_caster == null) { return; }
            float radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);

            //施加伤害      
            var firstPos = _trans.position;
            eLayer layer = Game_ExFunc.getOppositeLayerE(_caster);
            var roleList = _skill.getTargetListByForward(layer, firstPos, radius, _dir, length);
            if (roleList.Length == 0) { return; }

            foreach (var target in roleList)
            {
                if (target != null && target.rIsAlive) { onHit(this, target.rHitPos, target); }
            }
        }
    }
}
