/*
 * Every listed movement or battle state must hold for as long as _readyTime before this condition
 * passes. Any call that finds a state broken resets the timer, and each pass also resets it.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于role的状态检测 */
	public class Game_Condition_OnRoleState : IGame_Condition
	{
		[SerializeField] bool _isRt = true;
		[SerializeField] eConditionCode[] _con;
		[SerializeField] float _readyTime;
		Game_Role _role;
		float _readyStep;
		public override bool isRt() {return _isRt;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_readyStep = 0;
		}
		public override bool isOk(params object[] data) {
			// Every state in the list must hold. An empty list leaves only the timer check.
			foreach(var v in _con) {
				switch(v) 
				{
					case eConditionCode.isMoving: {
						if( !_role.condition_isMoving()) {
							_readyStep = 0; return false;
						}

					}	break;
					case eConditionCode.isOutMove: {
						if( _role.condition_isMoving()) {
							_readyStep = 0; return false;
						}

					}	break;
					case eConditionCode.isOutBattle: {
						if( _role.rIsInBattle) {
							_readyStep = 0; return false;
						}

					}	break;
					case eConditionCode.isBattle: {
						if( !_role.rIsInBattle) {
							_readyStep = 0; return false;
						}

					}	break;
				}
			}

			// Each call that fails here adds Glb.rGameDTime. With _readyTime 1 and a step of 0.25,
			// four calls build the timer to 1.0 and the fifth call passes.
			if( _readyStep<_readyTime ) {
				_readyStep += Glb.rGameDTime;
				return false;
			}

			_readyStep = 0;
			return true;
		}
	}
}
