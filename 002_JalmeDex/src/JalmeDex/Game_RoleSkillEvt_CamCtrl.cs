/*
 * Camera tweens driven by skill events. Awake subscribes the event to every key. When the end key
 * arrives with a true first exData value, fire calls camTween at int.MaxValue with zero offsets
 * and times. For any other key, it plays the first _tweenList entry whose _key matches, at level
 * _camLv.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	[Serializable]
	public class Came_RoleSkillEvt_CamTween
	{
		public string _key;
		public float _time;

		/// <summary>
		/// The default curve is linear from (0,0) to (1,1).
		/// </summary>
		public AnimationCurve _curve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 1.0f, 1), new Keyframe(1f, 1f, 1f, 1));
				            
		public Vector3 _lookOffsetFrom;
		public Vector3 _lookOffsetTo;
		public Vector2 _anglesFrom;
        public Vector2 _anglesTo;
        public float _backTime;
    }
	public class Game_RoleSkillEvt_CamCtrl : Game_RoleSkillEvt
	{
		[SerializeField]
		private int _camLv;
		[SerializeField]
		private Came_RoleSkillEvt_CamTween[] _tweenList;

		private Tweener _mixTween;

		private bool _mixUsed = false;

		void Awake()
        {
			_onKey = _key_all;         
        }

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			if (key.Equals(_key_end) && CommonCode.Ex.getVal<bool>(exData, 0))
			{
				Glb<Game_CamMgr>.Inst.camTween(int.MaxValue, role, Vector3.zero, Vector3.zero, Vector2.zero, Vector2.zero, 0f, null, 0f);
				return;
			}
            // Fake players never move the camera. The end-key call above runs before this check.
            if (role == null || role.isFakePlayer())
            {
				return;
            }
			var itemTween = CommonCode.Ex.find(_tweenList, (val)=>val._key.Equals(key));
			if (itemTween != null)
            {
				  Glb<Game_CamMgr>.Inst.camTween(_camLv, role, itemTween._lookOffsetFrom, itemTween._lookOffsetTo, itemTween._anglesFrom, itemTween._anglesTo, itemTween._time, itemTween._curve, itemTween._backTime);
            }

		} 

	}
}
