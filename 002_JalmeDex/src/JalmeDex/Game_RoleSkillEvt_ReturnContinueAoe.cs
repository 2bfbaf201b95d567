/*
 * Turns a damage value passed in exData into a timed series of area hits. fire records the value
 * and starts coReturnDamage, which fires the start key. Each interval it writes the scaled damage
 * to damage_ex_p and fires the hit key, until the duration ends; End then fires the end key and
 * clears the coroutine. _curDuration is shared, so a reset restarts the running coroutine's clock.
 */
using System.Collections;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace JalmeDex
{
	
	/// <summary>
	/// 作用时间类技能. 根据伤害数值，在一段时间持续播放范围伤害.
	/// </summary>
	public class Game_RoleSkillEvt_ReturnContinueAoe : Game_RoleSkillEvt {
		[SerializeField, Header("开始Key")] 	string _startKet = "";
		[SerializeField, Header("结束Key")] 	string _endKet = "";
		[SerializeField, Header("是否重启时间和伤害")]
			bool _isResetStart = false;
			
		[SerializeField, Header("伤害Key")] 	string _hitKey;
		[SerializeField, Header("倍率")] 		float _mulPower		= 1f;
		[SerializeField, Header("倍率Power加")] 	float _addMulPower	= 1f;
		
		[SerializeField, Header("跳间隔")] 	float _timeInv 	= 1f;
		[SerializeField, Header("持续时间")] 	float _time 	= 2f;
		
		[SerializeField] bool	_timeInvUseScale = false;
		[SerializeField] bool	_needCalPower = false;
		
		bool 					_isStart = false;
		float 					_returnDamage = 0;
		float					_curDuration = 0f;
		
		Game_Role 				_role;
		Game_RoleSkill			_skill;
		Coroutine 				_coReturnDamage;
		

		void Start() {
			_skill 	= GetComponent<Game_RoleSkill>();
			_role	= _skill.rRole;
		}
		
		void OnDestroy() {
			if(_isStart) End();
		}
		
		
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
			// While running, further fires are ignored unless _isResetStart is set; a reset
			// replaces the damage and elapsed time but does not fire the start key again.
			if(!_isStart || _isResetStart) {
				_isStart = true;
				
				_returnDamage = exData.getVal<float>(0, 0f);
				_curDuration = 0f;
				
				if(_coReturnDamage == null) {
					_coReturnDamage = StartCoroutine(coReturnDamage());
				}
			}
		}	// public override void fire(string key, Game_Role targeter, Game_Role target)
		
		
		protected IEnumerator coReturnDamage() {
			_skill.fireEvts(_startKet, _role, null, _skill);
			
			var time		= _time;
			var curTimeStamp= 0f;
			
			var timeStamp 	= GetTimeInv();
			var curReturnDamage = GetReturnDamage();
			
			while (_curDuration < time) {
				yield return null;
				curTimeStamp += Glb.rGameDTime;
				_curDuration += Glb.rGameDTime;
				
				if(curTimeStamp >= timeStamp) {
					Ex.setProp(_skill.rRunData, eRoleSkillPropType.damage_ex_p, curReturnDamage, false);
					_skill.fireEvts(_hitKey, _role, null, _skill);
					
					curTimeStamp = 0f;
					// Damage for the next hit is taken right after each hit, so a new
					// _returnDamage only shows one hit later.
					curReturnDamage = GetReturnDamage();
				}
				
				timeStamp = GetTimeInv();
			}

			End();
		}
		
		protected float GetReturnDamage() {
			// 倍率	
			var mul = _mulPower + _addMulPower * Ex.getProp(_skill.rRunData, eRoleSkillPropType.power);
			// With _mulPower 1, _addMulPower 1 and run power 2, the multiplier is 3, so 100
			// returned damage hits for 300.
			return _returnDamage * mul;
		}
		
		protected void End() {
			_isStart = false;
			_skill.fireEvts(_endKet, _role, null, _skill);
			
			if(_coReturnDamage != null) StopCoroutine(_coReturnDamage);
			_coReturnDamage = null;
		}
		
		private float GetTimeInv()
		{
            var res = _timeInv;
			
			if(_needCalPower) {
				var power	= Ex.getPropInt(_skill.rBaseData, eRoleSkillPropType.power);
				// Scales the interval by 1 plus the base-data power, then divides it by
				// getAniScale when _timeInvUseScale is set; 1s, power 1 and scale 2 give 1s.
				res 		+= res * power;
			}

			var res2 = res;			
            if(_timeInvUseScale) {
				_skill.calculateSkillSpd();
				res2 = res / _skill.getAniScale();
			}
			
			return res2;
		}
	}
}
