/*
 * Moves this object each frame around a horizontal circle of _radius at fixed _height in its
 * parent's local space, starting at _initAngle degrees and advancing angleSpeed degrees per second
 * of game time. For example, radius 2 at angle 90 gives (0, height, 2).
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_Surround : Game_CastObj
    {
        [SerializeField]
        private float _radius;//半径
        [SerializeField]
        private float _height;//高度
        [SerializeField]
        private float angleSpeed;//速度
        [SerializeField]
        private float _initAngle;//初始角度
        
        private float _angle;

        public override void onInit()
        {
        }

        private void Start()
        {
            _angle = _initAngle;
            transform.localPosition = new Vector3(_radius * Mathf.Cos(_angle * Mathf.Deg2Rad), _height, _radius * Mathf.Sin(_angle * Mathf.Deg2Rad));
        }

        private void Update()
        {
            _angle += angleSpeed * CommonCode.Glb.rGameDTime;
            transform.localPosition = new Vector3(_radius * Mathf.Cos(_angle * Mathf.Deg2Rad), _height, _radius * Mathf.Sin(_angle * Mathf.Deg2Rad));
        }

    }
}
