/*
 * Runs a channelled multi-beam drain. The action coroutine turns toward the AI target and plays
 * the ready and loop clips. Each frame it keeps up to `mul` enemies in a hit list, draws a beam
 * and end effect per slot, and hits each target on its own timer. At each check interval, scaled
 * by animation speed and floored at 0.1 s, it spends mana, drops out-of-range targets and refills
 * slots from the opposing team layer. The loop ends on empty mana, on the global damage stop flag,
 * or, with _noTargetCloseSkill, on an empty search; stopAction then destroys the beams and resets
 * the cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Sirenix.OdinInspector;

using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex {
	public class Game_RoleSkill_BeamDrain : Game_RoleSkill {
		[SerializeField] string[] _castBone;
		[SerializeField] string _clipReady, _clipName;
		/// <summary>
		/// Seconds between msg_on_beamDivision rounds; init replaces 0, or anything above
		/// _checkInv, with _checkInv.
		/// </summary>
		[SerializeField] float _divideInv;
		[SerializeField] RefGameObject _fxBeam, _fxBeamEnd;
		
		[Header("-audio-")]
		[SerializeField] Game_RoleAudio _sndHit;

		/// <summary>
		/// When false, coAction exits right after setup if it was started without a target.
		/// </summary>
		[SerializeField] bool _notargetUse;
		/// <summary>
		/// Ends the channel when a refill search finds no enemy in range.
		/// </summary>
		[SerializeField] bool _noTargetCloseSkill;
		/// <summary>
		/// Base seconds between checks (mana, range, refill) and between hits on one target; it is
		/// divided by getAniScale and floored at 0.1.
		/// </summary>
		[SerializeField] float _checkInv = 0.2f;
		[SerializeField] bool _isAddHp = true;
		[HeaderAttribute("------")]
		static IEnumerable _boneList = Const._boneList;
		/// <summary>
		/// Beam objects indexed by slot, sized to `mul` when the loop starts and filled lazily by
		/// drainBeam; _rtBeamEndList is always allocated and cleared together with this array.
		/// </summary>
		Game_Fx_Beam[] _rtBeamList;
		Transform[] _rtBeamEndList;
		bool _aiMode, _hasTarget;
		/// <summary>
		/// Only a positive value makes coAction schedule a delayed key-up through aiTimeOutStop.
		/// </summary>
		float _aiTimeOut = -1;
		Tweener _aiTween;

		public override bool isActionSkill() { return true; }

		public override void init(Game_Role role) {
			base.init(role);
			// Example: with _checkInv 0.2, a _divideInv of 0 or 0.5 becomes 0.2, while 0.1 is
			// kept.
			if (_divideInv == 0 || _divideInv > _checkInv)
				_divideInv = _checkInv;
		}

		protected void Update() {
			updateCd();
		}

		/// <summary>
		/// While the skill is in a form (form type not none), the disable, cooldown and mana checks
		/// are skipped.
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
		/// Form mode starts the action with no target. Otherwise key down passes the AI's current
		/// target, if any, through checkUseCondition. Key up asks the role to stop the action and
		/// returns false.
		/// </summary>
		public override bool use(bool isKeyDown=true, params object[] msgData) {
			if (getFormType() != eRoleSkill_FormType.none) {
				if (!_role.action(this))
					return false;
				return true ;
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

		/// <summary>
		/// The duration is reset and the ready clip's length added before the skill speed is
		/// calculated from it.
		/// </summary>
		private void setSkillSpd() {
			resetSkillDuration();
			
			addAniDurInSkillDur(_role, _clipReady);

			calculateSkillSpd();
		}
		/// <summary>
		/// The beams are instantiated without a parent, so they are destroyed here if this
		/// component goes away mid-channel.
		/// </summary>
		private void OnDestroy() {
			if (_rtBeamList != null) {
				foreach (var it in _rtBeamList) {
					if (it != null)
						it.gameObject.safeDestory();
				}
				_rtBeamList = null;

				foreach (var it in _rtBeamEndList) {
					if (it != null)
						it.gameObject.safeDestory();
				}
				_rtBeamEndList = null;
			}
			if (_aiTween != null) {
				_aiTween.Kill(false);
				_aiTween = null;
			}
		}

		public override IEnumerator coAction(Game_Role target) {
			yield return new WaitForSeconds(0.1f);

			setSkillSpd();

			if (_aiTimeOut > 0) {
				// The callback checks _aiTween, so a stop that already cleared the reference does
				// nothing further.
				_aiTween = _aiTimeOut.delayCall(() => {
					if (_aiTween == null) return;
					aiTimeOutStop();
				});
			}
			// Speed setup and the timeout are already in place when this exit is taken, and the
			// stopAction call at the end is skipped.
			if (!_notargetUse && target == null)
				yield break;

			Vector3 shootPos;

			if (target != null) { //look at
				var disVec = target.rTrans.position - _role.rTrans.position;
				// Zeroing y keeps the facing on the horizontal plane.
				disVec.y = 0;

				_role.rwDir = disVec.normalized;
			}

			if (_clipReady.Length > 0)
				yield return new WaitForSeconds(playAniWithEvts(_role, _clipReady));

			if (_clipName.Length > 0)
				_role.changeAni(_clipName, true, true);

			yield return null;

			//start to shoot
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			var selfPos = _role.rTrans.position;
			shootPos = selfPos;
			// The first listed bone the role has wins; if none is found, beams start at the role's
			// position.
			for (int i = 0; i < _castBone.Length; ++i) {
				if (_role.hasBone(_castBone[i])) {
					shootPos = _role.getBonePos(_castBone[i]);
					break;
				}
			}

			// `mul` sets both the number of beam slots and the target count; 0 leaves the arrays
			// empty and the hit list never fills.
			var drainNum = Ex.getPropInt(rRunData, eRoleSkillPropType.mul, true);
			// Any layer other than team_0 is treated as team 1, so the search targets team_0.
			var checkLayer = _role.gameObject.layer == (int)eLayer.team_0 ? eLayer.team_1 : eLayer.team_0;

			_rtBeamList = new Game_Fx_Beam[drainNum];
			_rtBeamEndList = new Transform[drainNum];

			// Initial hit interval. Example: _checkInv 0.2 at ani scale 2 gives 0.1; at scale 4 it
			// gives 0.05, which is raised to 0.1.
			var checkInv = _checkInv;
			calculateSkillSpd();
			checkInv /= getAniScale();
			checkInv = checkInv.max(0.1f);

			// Both stamps start at 0, so the first frame runs a division round and a full check
			// immediately.
			float checkStamp = 0, divideStamp = 0;
			List<Game_Role> hitList = new List<Game_Role>(8);
			Dictionary<Game_Role, float> timeDic = new Dictionary<Game_Role, float>(8);

			while (true) {
				_role.addCell(this);

				// The cast point is re-read each frame so the beams follow the animated bone.
				shootPos = selfPos;
				for (int i = 0; i < _castBone.Length; ++i) {
					if (_role.hasBone(_castBone[i])) {
						shootPos = _role.getBonePos(_castBone[i]);
						break;
					}
				}

				//-- beam -
				for (int i = 0; i < drainNum; ++i) {
					// Slot i shows the beam for hitList[i], drawn from the target's centre to the
					// cast point. Dead or damage-immune targets keep their slot, but their beam is
					// hidden.
					if (i < hitList.Count) {
						var it = hitList[i];
						if (it != null && it.rIsAlive && !it.rwIgnoreDamage)
							drainBeam(i, it.rCenterPos, shootPos, _rtBeamList, _rtBeamEndList);
						else
							hideBeam(i, _rtBeamList, _rtBeamEndList);
					} else {
						hideBeam(i, _rtBeamList, _rtBeamEndList);
					}
				}
				//-- damage --
				calculateDmg(hitList, timeDic, shootPos, checkInv);

				// The global stop flag ends the channel before any mana is spent this frame.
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

				//-- target running --
				if (checkStamp > 0) {
					checkStamp -= Glb.rGameDTime;
					yield return null;
					continue ;
				}

				// The interval is recomputed so speed changes apply. The result becomes the next
				// wait, the initial delay for new targets and the reset value after each hit.
				checkInv = _checkInv;
				calculateSkillSpd();
				checkStamp = checkInv / getAniScale();
				checkStamp = checkStamp.max(0.1f);
				checkInv = checkStamp; //to move to cal dmg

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
					// A beamDis above 0.1 overrides the role's attack distance; the search is
					// centred on selfPos, the role position captured when the loop began.
					var layerList = getRoles_closest(selfPos, checkLayer, beamDis > 0.1f ? beamDis : Ex.getProp(_role.getFData(), eRolePropType.atkDis, _role));
					if (layerList.Count <= 0 && _noTargetCloseSkill)
						break;

					// Current targets are removed from the candidates so none is added twice.
					foreach (var it in hitList) {
						layerList.Remove(it);
					}

					var needAdd = drainNum - hitList.Count;
					var rtAdd = layerList.Count;
					// Takes candidates from the start of the list. Example: drainNum 3 with 1
					// current target and 5 candidates adds the first 2.
					for (int i = 0; i < needAdd; ++i) {
						if (i >= rtAdd)
							break;
						hitList.Add(layerList[i]);
						// A new target waits one checkInv before its first hit.
						timeDic.Add(layerList[i], checkInv);
					}
				}

				// The cast notification and hit sound run once per check, not every frame.
				_role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
				_sndHit.fmod_play(_role);

				yield return null;
			}

			stopAction(false);
		}

		/// <summary>
		/// Each live target has a countdown in timeDic. When it is at or below 0, the target is hit
		/// and the countdown resets to checkInv. With checkInv 0.2 and 0.05 s frames, a hit lands
		/// about every fifth frame. Dead or null targets are removed, which shifts later targets to
		/// lower beam slots.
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
			// The format shows a sign and rounds to a whole number, e.g. 12.6 gives "+13" and -3.2
			// gives "-3".
			const string _msgAddhp = "+#0;-#0";

			string msgShow = extraHP.ToString(_msgAddhp);

			Game_ExFunc.popRiseMsg(msgShow, _role.rCenterPos, Vals.Inst._colorAddHp, default(Vector3), _role);

			_role.addRtHP(extraHP, false, true);
		}

		/// <summary>
		/// finalSize is 1 plus the size property when that exceeds 0.001; e.g. 0.5 gives width 1.5
		/// and a 1.5x end effect. Width and scale are set only when the objects are first created.
		/// </summary>
		void drainBeam(int index, Vector3 startPos, Vector3 endPos, Game_Fx_Beam[] rtBeamList, Transform[] rtBeamEndList) {
			var sizeMul = Ex.getProp(rRunData, eRoleSkillPropType.size, true);
			var finalSize = 1f;
			if (sizeMul > 0.001f)
				finalSize += sizeMul;

			//beam
			var beam = rtBeamList[index];
			if (beam == null) {
				beam = GameObject.Instantiate(getRepFx(_fxBeam).loaded).GetComponent<Game_Fx_Beam>();
				rtBeamList[index] = beam;
				beam.GetComponent<LineRenderer>().startWidth = finalSize;
				beam.GetComponent<LineRenderer>().endWidth = finalSize;
				beam.rPosList.Add(Vector3.zero);
				beam.rPosList.Add(Vector3.zero);
			}

			//beam end fx
			var beamEnd = rtBeamEndList[index];
			if (beamEnd == null) {
				beamEnd = GameObject.Instantiate(getRepFx(_fxBeamEnd).loaded).transform;
				rtBeamEndList[index] = beamEnd;
				beamEnd.localScale *= finalSize;
			}
			// Reactivates objects that hideBeam may have turned off.
			beam.gameObject.to(true);
			beam.rPosList[0] = startPos;
			beam.rPosList[1] = endPos;
			beam.beamPos();
			beam.wBeamWidth = 1;

			beamEnd.gameObject.to(true);
			// Callers pass the target's centre as startPos, so the end effect sits on the target.
			beamEnd.position = startPos;
		}
		void hideBeam(int index, Game_Fx_Beam[] rtBeamList, Transform[] rtBeamEndList) {
			// These null checks cover calls made after stopAction has cleared the arrays.
			if (rtBeamList == null) return;
			var it = rtBeamList[index];
			if (it != null) {
				it.gameObject.to(false);
			}

			if (rtBeamEndList == null) return;
			var it2 = rtBeamEndList[index];
			if (it2 != null) {
				it2.gameObject.to(false);
			}
		}

		/// <summary>
		/// Destroys rather than hides the beams, so the next cast allocates fresh arrays.
		/// cdReset(true) is called whether or not isCancel is set.
		/// </summary>
		public override void stopAction(bool isCancel) {
			_role.removeCell(this);

			cdReset(true);

			if (_rtBeamList != null) {
				foreach (var b in _rtBeamList) {
					if (b != null)
						b.gameObject.safeDestory();
				}
				foreach (var b in _rtBeamEndList) {
					if (b != null)
						b.gameObject.safeDestory();
				}
				_rtBeamList = null;
				_rtBeamEndList = null;
			}

			fireEvts("end", _role, null, this, isCancel);

			_hasTarget = false;
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
			if (_aiTween != null) {
				_aiTween.Kill(false);
				_aiTween = null;
			}
		}
	} //endclass
}
