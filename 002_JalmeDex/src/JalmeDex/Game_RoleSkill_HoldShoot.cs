/*
 * Runs a held skill that fires a "shoot" event at random intervals in a direction the player can
 * steer while holding. Mana is drained every frame until release or until mana runs out. In AI
 * mode, a separate coroutine turns the direction toward the current target and retargets when the
 * target dies. stopAction stops that coroutine, hides the direction hint and resets the cooldown.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex{
	public class Game_RoleSkill_HoldShoot : Game_RoleSkill{

		/// <summary>
		/// The next shot's delay is a random value from this range, divided by the animation scale.
		/// </summary>
		[SerializeField] ValMinMax _shootInv;
		
		[SerializeField] string _clipReady;		//准备的动画，不开hold动画
		[SerializeField] string _clipName;		//循环动画
		
		bool _keepAction;
		Vector3 _shootDir;
		/// <summary>
		/// Direction input from onMsg is accepted only after the ready clip has finished and until
		/// stopAction.
		/// </summary>
		bool _openInput;
		
		IEnumerator _coAIChangeDir;
		
		public override bool isActionSkill(){
			return true;
		}

		protected void Update(){
			updateCd();
		}

		public override bool canUse(){
			if (getFormType() != eRoleSkill_FormType.none){
				return true;
			}

			//手动按的时候
			if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f){
				return false;
			}
			if (!this.isCdOK()){
				return false;
			}
			if (!this.isManaOk()){
				return false;
			}
			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData){
			if (getFormType() != eRoleSkill_FormType.none){
				if (!_role.action(this, null)){
					return false;
				}
				
				return true;
			}

			if (isKeyDown){
				var target = _role.rAi != null ? _role.rAi.rwTarget : null;
				if (!checkUseCondition(target)){
					return false;
				}

				var mode = msgData.getVal<string>(0, "");
				// The AI mode passes "AIMode" as its first message argument. An earlier steering
				// coroutine is stopped first so that only one turns _shootDir.
				if (mode == "AIMode"){
                    if (_coAIChangeDir != null){
                        StopCoroutine(_coAIChangeDir);
                    }
					StartCoroutine(_coAIChangeDir = coAIChangeDir(target));
                }
				
				if (!_role.action(this, target)){
					return false;
				}
				return true;
			}
			else{
				_keepAction = false;
			}

			return false;
		}

		public override object onMsg(params object[] rawData){
			if (this == null){
				return null;
			}
			var msg = rawData.getVal<string>(0, "");
			if (msg.Equals("msg_setSkillData")){
				if (!_openInput){
					return null;
				}
				var inputVal = rawData.getVal<Vector2>(1, Vector2.zero);
				inputVal.Normalize();
				// The stick input is mapped onto camera right and camera forward (without height),
				// so steering follows the screen.
				var globalManager = Glb<Game_CamMgr>.Inst;
                var valX = globalManager.rTrans.right * inputVal.x;
                var valY = globalManager.rCamDirWithoutY * inputVal.y;
                var retDir = valX + valY;
                // A zero result, such as a centred stick, keeps the previous direction. The event
                // still fires with the zero vector.
                if (retDir != Vector3.zero){
	                retDir.Normalize();
	                _shootDir = retDir;
	                _role.showHintDir(true, _shootDir);
                }
                fireEvts("msg_setSkillData", null, null, this, retDir);
            }
			return null;
		}
		
		/// <summary>
		/// Starts aimed at the target, or along the role's facing when there is none. It then turns
		/// 0.5 degrees toward the target every 0.5 s until within 2 degrees.
		/// </summary>
		IEnumerator coAIChangeDir(Game_Role target = null){
			if (target == null || !target.rIsAlive){
				_shootDir = _role.rwDir;
			}
			else{
				_shootDir = target.rTrans.position - _role.rTrans.position;
			}
			_shootDir.y = 0;
			_shootDir = _shootDir.normalized;
			
			while (true){
				if (this == null || _role == null || !_role.rIsAlive){
					yield break;
				}
				if (target == null || !target.rIsAlive){
					if (_role.rAi != null){
						_role.rAi.reTarget();
						target = _role.rAi.rwTarget;
					}
					// If no live target is found, it waits 0.2 s and tries again instead of
					// ending.
					if (target == null || !target.rIsAlive){
						yield return new WaitForSeconds(0.2f);
						continue;
					}
				}
				var needRotate = target.rTrans.position - _role.rTrans.position;
				needRotate.y = 0;
				var angle = Vector3.Angle(needRotate, _shootDir);
				if (angle > 2){
					// The sign of the cross product's Y tells which side the target lies on, which
					// picks the turning direction.
					if (Vector3.Cross(_shootDir, needRotate).y > 0){
						_shootDir = Quaternion.Euler(new Vector3(0, 0.5f, 0)) * _shootDir;
					}
					else{
						_shootDir = Quaternion.Euler(new Vector3(0, -0.5f, 0)) * _shootDir;
					}
					_role.showHintDir(true, _shootDir);
					this.fireEvts("msg_setSkillData", null, null, this, _shootDir);
					yield return new WaitForSeconds(0.5f);
					continue;
				}
				yield return null;
			}
		}

		private void setSkillSpd(){
			this.resetSkillDuration();
			this.addAniDurInSkillDur(_role, _clipReady);
			this.calculateSkillSpd();
		}

		public override IEnumerator coAction(Game_Role target){
			_keepAction = true;
			_openInput = false;
            if (target != null){
                _role.faceTo(target);
            }
			_shootDir = _role.rwDir;
			setSkillSpd();

			this.fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			if (_clipReady.isNotNull()){
				yield return new WaitForSeconds(this.playAniWithEvts(_role, _clipReady, null));
			}
			_openInput = true;
			this.fireEvts("ready", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "ready");
			
			if (_clipName.isNotNull()){
				_role.changeAni(_clipName, true, false);
			}

			float shootInvStamp = -1f;
			while (_keepAction){
				// Mana is paid every frame during the hold, including frames that only wait for
				// the next shot.
				if (!isManaOk(Glb.rGameDTime)){
					break;
				}
				costMana(Glb.rGameDTime);

				if (shootInvStamp > 0){
					shootInvStamp -= Glb.rGameDTime;
					yield return null;
					continue;
				}

                _role.rwDir = _shootDir;
				this.fireEvts("shoot", this._role, target, this);
                calculateSkillSpd();
				var waitTime = _shootInv.RandVal;
				// A random value of 0.4 at an animation scale of 2 gives 0.2 s. The wait never
				// drops below 0.1 s.
				shootInvStamp = (waitTime / getAniScale()).max(0.1f);
				yield return null;
			}
			
			this.fireEvts("done", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "done");
			// The normal ending also passes true as isCancel.
			stopAction(true);
		}

		public override void stopAction(bool isCancel){
			_openInput = false;
			_role.showHintDir(false, Vector3.zero);
			this.cdReset();
			if (_coAIChangeDir != null){
				StopCoroutine(_coAIChangeDir);
				_coAIChangeDir = null;
			}
			this.fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
		

	}
}
