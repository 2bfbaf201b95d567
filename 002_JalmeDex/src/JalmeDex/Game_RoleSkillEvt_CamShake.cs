/*
 * Shakes the camera through hitShake for every config whose _key equals the fired key. Awake
 * subscribes the event to all keys.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	[Serializable]
	public class Game_RoleSkillEvt_CamShakeCfg
	{
		public string _key = "da";
				        
		public float _time = 1;
		public UnityEngine.Vector3 _power = new UnityEngine.Vector3(1, 1, 1);
		public int _shakeRate = 18;
    }
	
	public class Game_RoleSkillEvt_CamShake : Game_RoleSkillEvt
	{
		[SerializeField]
		private Game_RoleSkillEvt_CamShakeCfg[] _shakeCfgs;

		void Awake()
        {
			_onKey = _key_all;         
        }
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			//位移受技能的攻速影响
			float aniScale = CommonCode.Ex.max((skill.getAniScale() / 3), 1);
            foreach (var item in _shakeCfgs)
            {
				// Every matching config fires, not only the first.
				if(key.Equals(item._key)) 
				{
					Glb<Game_CamMgr>.Inst.hitShake(item._time / aniScale, item._power / aniScale, item._shakeRate);
				}

            }
		}
	} 
}
