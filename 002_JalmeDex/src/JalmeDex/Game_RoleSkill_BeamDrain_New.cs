/*
 * Runs a channelled drain where each new live target gets one Game_Fx_LineRendenerLink. The link
 * is created once, given both roles and keyed by the target in _rtBeamList. A single start effect
 * sits on a bone while `mul` is above 0. Each frame, hit timers count down per target. At each
 * check it recomputes the interval, spends mana, prunes out-of-range targets and refills from the
 * role's current position. The cast point is read once when the loop begins. stopAction ends every
 * link and the start effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Sirenix.OdinInspector;

using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex {
	public class Game_RoleSkill_BeamDrain_New : Game_RoleSkill {
		[SerializeField] string _castBone;
		[SerializeField] string _clipReady, _clipName;
		[SerializeField] float _divideInv;
		[SerializeField] RefGameObject _fxBeam;
		/// <summary>
		/// Supplies the start effect prefab and the bone it is placed on.
		/// </summary>
		[SerializeField] Game_RoleSkill_PlayFx _fxBeamStart;
		
		[Header("-audio-")]
		[SerializeField] Game_RoleAudio _sndHit;

		[SerializeField] bool _notargetUse;
		[SerializeField] float _checkInv = 0.2f;

		[HeaderAttribute("------")]
		static IEnumerable _boneList = Const._boneList;

		/// <summary>
		/// Links keyed by target role. When a role dies, its link is ended but the entry stays, so
		/// the ContainsKey check keeps that role from getting a second link during the channel.
		/// </summary>
		Dictionary<Game_Role, Game_Fx_LineRendenerLink> _rtBeamList = new Dictionary<Game_Role, Game_Fx_LineRendenerLink>();
		Game_Fx _beamStartFx;

		bool _aiMode;
		float _aiTimeOut = -1;
		Tweener _aiTween;

		public override bool isActionSkill() { return true; }

		public override void init(Game_Role role) {
			base.init(role);
			// Example: with _checkInv 0.2, a _divideInv of 0 or 0.5 becomes 0.2.
			if (_divideInv == 0 || _divideInv > _checkInv)
				_divideInv = _checkInv;
		}

		protected void Update() {
			updateCd();
		}

		/// <summary>
		/// While in a form, the disable, cooldown and mana checks are skipped.
		/// </summary>
		public override bool canUse() {
			if (getFormType() == eRoleSkill_FormType.none) {
				if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
					return false;
				
				if (!isCdOK()) return false;
				if (!isManaOk()) return false;
			}
			return true;
		}

		/// <summary>
		/// Key down passes the AI's target through checkUseCondition; key up asks the role to stop
		/// the action and returns false.
		/// </summary>
		public override bool use(bool isKeyDown=true, params object[] msgData) {
			if (getFormType() != eRoleSkill_FormType.none) {
				if (!_role.action(this))
					return false;
				return true;
			}

			if (isKeyDown) {
				var target = _role.rAi != null ? _role.rAi.rwTarget : null;

				if (!checkUseCondition(target)) return false;

				return _role.action(this, target);
			}
			//key up
			_role.actionStop(this);
			return false;
		}

		void aiTimeOutStop() {
			use(false);
		}

		private void setSkillSpd() {
			resetSkillDuration();
			
			addAniDurInSkillDur(_role, _clipReady);

			calculateSkillSpd();
		}
		private void OnDestroy() {
			// Links and the start effect are ended through selfEnd when this component is
			// destroyed mid-channel.
			if (_rtBeamList != null) {
				foreach (var it in _rtBeamList) {
					if (it.Value != null)
						it.Value.selfEnd();
				}
				_rtBeamList.Clear();
			}
			if (_beamStartFx)
				_beamStartFx.selfEnd();
			if (_aiTween != null) {
				_aiTween.Kill(false);
				_aiTween = null;
			}
		}

		public override IEnumerator coAction(Game_Role target) {
			// Starts each cast with an empty link table.
			_rtBeamList.Clear();

			yield return new WaitForSeconds(0.1f);

			Vector3 shootPos;

			setSkillSpd();

			if (_aiTimeOut > 0) {
				_aiTween = _aiTimeOut.delayCall(() => {
					if (_aiTween == null) return;
					aiTimeOutStop();
				});
			}
			if (!_notargetUse && target == null)
				yield break;

			if (target != null) { //look at
				var disVec = target.rTrans.position - _role.rTrans.position;
				disVec.y = 0;

				_role.rwDir = disVec.normalized;
			}

			if (_clipReady.Length > 0)
				yield return new WaitForSeconds(playAniWithEvts(_role, _clipReady));

			if (_clipName.Length > 0)
				_role.changeAni(_clipName, true, true);

			yield return null;
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			var drainNum = Ex.getPropInt(rRunData, eRoleSkillPropType.mul, true);

			// Any layer other than team_0 searches team_0.
			eLayer checkLayer = _role.gameObject.layer == (int)eLayer.team_0 ? eLayer.team_1 : eLayer.team_0;

			// Example: _checkInv 0.2 at ani scale 4 gives 0.05, which is raised to 0.1.
			var checkInv = _checkInv;
			calculateSkillSpd();
			checkInv /= getAniScale();
			checkInv = checkInv.max(0.1f);

			float checkStamp = 0, divideStamp = 0;
			List<Game_Role> hitList = new List<Game_Role>(8);
			Dictionary<Game_Role, float> timeDic = new Dictionary<Game_Role, float>(8);
			// Read once, so damage directions use where the bone was when the loop began.
			shootPos = _role.getBonePos(_castBone);
			while (true) {
				_role.addCell(this);

				foreach (var it in _rtBeamList) {
					// Dead or destroyed targets have their link ended here.
					if (it.Key == null || !it.Key.rIsAlive) {
						if (it.Value != null)
							it.Value.selfEnd();
					}
				}

				//-- beam -
				for (int i = 0; i < drainNum; ++i) {
					if (i < hitList.Count) {
						var it = hitList[i];
						// Only targets without an entry get a link; it is not repositioned by this
						// loop.
						if (it != null && it.rIsAlive && !it.rwIgnoreDamage && !_rtBeamList.ContainsKey(it)) {
							drainBeam(it);
						}
					}
				}

				// The start effect shows whenever `mul` is above 0, even with no targets. It is
				// created lazily once its prefab is loaded, then moved to the bone each frame.
				if (drainNum > 0) {
					if (_beamStartFx == null) {
						if (_fxBeamStart._fxPfb.loaded) {
							_beamStartFx = Game_ExFunc.instFx(getRepFx(_fxBeamStart._fxPfb).loaded, _role.getBonePos(_fxBeamStart._bonePt)).GetComponent<Game_Fx>();
						}
					} else {
						_beamStartFx.gameObject.to(true);
						_beamStartFx.rTrans.position = _role.getBonePos(_fxBeamStart._bonePt);
					}
				} else if (_beamStartFx != null) {
					_beamStartFx.gameObject.to(false);
				}

				//-- damage --
				calculateDmg(hitList, timeDic, shootPos, checkInv);

				// The global stop flag ends the channel before mana is spent.
				if (Game_GlbRtData._gStopCalDamage) break;

				//-- beam divide --
				divideStamp -= Glb.rGameDTime;
				if (divideStamp < 0) {
					divideStamp = _divideInv;

					if (hitList.Count > 0) {
						foreach (var enemy in hitList) {
							if (enemy != null && enemy.rIsAlive) {
								var dir = (enemy.rHitPos - shootPos).normalized;
								_role.notify("msg_on_beamDivision", _role, enemy, this, dir);
							}
						}
					}
				}

				// Between checks the loop only counts down and waits a frame.
				if (checkStamp > 0) {
					checkStamp -= Glb.rGameDTime;
					yield return null;
					continue ;
				}

				checkInv = _checkInv;
				calculateSkillSpd();
				checkStamp = checkInv / getAniScale();
				checkStamp = checkStamp.max(0.1f);
				checkInv = checkStamp; //to move to cal dmg

				// Empty mana ends the channel.
				if (!isManaOk()) break;
				costMana();
				//-- check range --
				var temp = hitList.ToArray();
				foreach (var it in temp) {
					if (!isPosInRange(it, false, _aiMode)) {
						hitList.Remove(it);
						timeDic.Remove(it);
					}
				}

				//-- get more target --
				if (hitList.Count < drainNum) {
					var beamDis = Ex.getProp(rRunData, eRoleSkillPropType.beamDis, true);
					// The search follows the role's current position, and a beamDis above 0.1
					// overrides attack distance. An empty result just leaves slots free.
					var layerList = getRoles_closest(_role.rTrans.position, checkLayer, beamDis > 0.1f ? beamDis : Ex.getProp(_role.getFData(), eRolePropType.atkDis, _role));

					foreach (var it in hitList) {
						layerList.Remove(it);
					}

					var needAdd = drainNum - hitList.Count;
					var rtAdd = layerList.Count;
					for (int i = 0; i < needAdd; ++i) {
						if (i >= rtAdd)
							break;

						hitList.Add(layerList[i]);
						// Sets the value instead of calling Add, because Add throws on a key that
						// is already present.
						if (timeDic.ContainsKey(layerList[i]))
							timeDic[layerList[i]] = checkInv;
						else 
							timeDic.Add(layerList[i], checkInv);
					}
				}

				_role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
				_sndHit.fmod_play(_role);

				yield return null;
			}

			stopAction(false);
		}

		/// <summary>
		/// Hits each live target when its countdown reaches 0 or below, then resets it to checkInv;
		/// dead or null targets are dropped from both collections.
		/// </summary>
		void calculateDmg(List<Game_Role> hitList, Dictionary<Game_Role, float> timeDic, Vector3 shootPos, float checkInv) {
			var temp = hitList.ToArray();
			foreach (var it in temp) {
				if (it == null || !it.rIsAlive) {
					hitList.Remove(it);
					timeDic.Remove(it);
					continue ;
				}
				if (timeDic[it] > 0) {
					timeDic[it] -= Glb.rGameDTime;
					continue ;
				}

				timeDic[it] = checkInv;

				var dir = (it.rHitPos - shootPos).normalized;
				onHit(_role, it, this, 0, dir);
			}
		}

		void addDrainHP(float extraHP) {
			// Example: 12.6 formats as "+13" and -3.2 as "-3".
			const string _msgAddhp = "+#0;-#0";

			string msgShow = extraHP.ToString(_msgAddhp);

			Game_ExFunc.popRiseMsg(msgShow, _role.rCenterPos, Vals.Inst._colorAddHp, default(Vector3), _role);

			_role.addRtHP(extraHP, false, true);
		}

		void drainBeam(Game_Role target) {
			// Add throws if the target already has an entry; the ContainsKey check in the loop
			// keeps that from happening.
			var beam = GameObject.Instantiate(getRepFx(_fxBeam).loaded).GetComponent<Game_Fx_LineRendenerLink>();
			_rtBeamList.Add(target, beam);
			beam.init(_role, target);
		}
		void hideBeam(int index, Game_Fx_LineRendenerLink[] rtBeamList) {
			if (rtBeamList == null) return;
			var it = rtBeamList[index];
			if (it != null) {
				it.gameObject.to(false);
			}
		}

		/// <summary>
		/// Ends every link and the start effect, then fires the end events and kills the timeout
		/// tween.
		/// </summary>
		public override void stopAction(bool isCancel) {
			_role.removeCell(this);

			cdReset(true);

			if (_rtBeamList != null) {
				foreach (var b in _rtBeamList) { 
					if (b.Value != null)
						b.Value.selfEnd();
				}
				_rtBeamList.Clear();
			}
			if (_beamStartFx)
				_beamStartFx.selfEnd();

			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
			if (_aiTween != null) {
				_aiTween.Kill(false);
				_aiTween = null;
			}
		}
	} //endclass
}
