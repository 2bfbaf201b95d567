/*
 * Action skill that runs the role to random open spots for a set time. Roles on foot follow tile
 * paths; flying roles move in straight lines at a random height. coAction pays cooldown and mana,
 * sizes the skill speed from the ready and end clips, plays the ready clip, then repeats run legs
 * until _runTime is used up, plays the end clip and calls stopAction, which only raises the end
 * events. With _runTime at or below 0.0001 a single leg is run to its end.
 */
using System.Collections.Generic; using System.Collections; using UnityEngine; using CommonCode; using Spine; namespace JalmeDex {
public class Game_RoleSkill_EscapeAdvance : Game_RoleSkill {
	[Header("------")]
	[SerializeField]string _readyClip;
	[SerializeField]string _runClip;
	[SerializeField]string _endClip;
	[SerializeField]float _runSpdMul;
	[SerializeField]float _runTime;
	[Header("-audio-")]
	[SerializeField]Game_RoleAudio _sndHit;
	[SerializeField]ValMinMax _sndShout;
	private Vector3[] _dirList = new Vector3[] {
		Vector3.forward, Vector3.back,
		Vector3.right, Vector3.left,
		new Vector3(1f, 0f, 1f).normalized,
		new Vector3(1f, 0f, -1f).normalized,
		new Vector3(-1f, 0f, -1f).normalized,
		new Vector3(-1f, 0f, 1f).normalized
	};
	private List<Vector3> _tempDirList = new List<Vector3>(3);
	protected void Update() {
		updateCd();
	}
	public override bool isActionSkill() {
		return true;
	}
	public override bool canUse() {
		if (getFormType() != eRoleSkill_FormType.none) return true;
		if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f) return false;
		if (!isCdOK()) return false;
		if (!isManaOk()) return false;
		return true;
	}
	/// <summary>
	/// Outside a form type, the skill starts only on a key press with an AI target; no alive or
	/// fake-kill check is made here.
	/// </summary>
	public override bool use(bool isKeyDown = true, params object[] msgData) {
		if (getFormType() != eRoleSkill_FormType.none) {
			if (!_role.action(this)) return false;
			return true;
		}
		if (isKeyDown) {
			var target = _role.rAi != null ? _role.rAi.rwTarget : null;
			if (target == null) return false;
			return _role.action(this, target);
		}
		return false;
	}
	/// <summary>
	/// Only the ready and end clips are added to the skill duration before the speed is computed;
	/// the run clip is not.
	/// </summary>
	private void setSkillSpd() {
		resetSkillDuration();
		addAniDurInSkillDur(_role, _readyClip);
		addAniDurInSkillDur(_role, _endClip);
		calculateSkillSpd();
	}
	public override IEnumerator coAction(Game_Role target) {
		cdReset(true);
		costMana();
		setSkillSpd();
		fireEvts("ready", _role, target, this);
		_role.notify("msg_on_skillEvt", _role, null, this, "ready");
		if (_readyClip.isNotNull())
			yield return new WaitForSeconds(playAniWithEvts(_role, _readyClip, target));
		fireEvts("run", _role, target, this);
		{
			_role.notify("msg_on_skillEvt", _role, null, this, "run");
			_role.changeAni(_runClip.isNotNull() ? _runClip : _role.getBaseAni(eAniTypeBase.move), true);
			// fitTime marks a timed run. timeStamp drops by the frame time, and once it is below
			// 0.0001 the current leg breaks off and the do-while ends.
			bool fitTime = _runTime > 0.0001f;
			float timeStamp = _runTime;
			do {
				// Roles whose _flyHeight.x is above 0.1 fly straight to the destination with no
				// path search; other roles follow a tile path.
				if (_role.rMisc._flyHeight.x > 0.1f) {
					float flyHeight = CommonCode.Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);
					var targetPos = randPosition();
					Vector3 disVec = targetPos - _role.rTrans.position;
					disVec.y = 0f;
					_role.rwDir = disVec.normalized;
					float spdTemp = _role.getMoveSpd(true) * _runSpdMul;
					spdTemp = Mathf.Max(0f, spdTemp) * Glb.rGameDTime;
					while (disVec.sqrMagnitude > spdTemp * spdTemp) {
						disVec = targetPos - _role.rTrans.position;
						disVec.y = 0f;
						_role.rwDir = disVec.normalized;
						// Speed is read again every frame, so changes to move speed during the run
						// take effect at once.
						spdTemp = _role.getMoveSpd(true) * _runSpdMul;
						spdTemp = Mathf.Max(0f, spdTemp) * Glb.rGameDTime;
						Vector3 targetPosTemp = _role.rTrans.position + _role.rwDir * spdTemp;
						targetPosTemp = targetPosTemp.fitOnTerrain();
						// Height eases toward flyHeight by a frame-time share of the gap, not by
						// terrain. Example: from y 0 toward 2 with 0.02 s frames it rises 0.04,
						// then 0.0392, and so on.
						targetPosTemp.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Glb.rGameDTime;
						_role.rTrans.position = targetPosTemp;
						if (fitTime) {
							timeStamp -= Glb.rGameDTime;
							if (timeStamp < 0.0001f) {
								fitTime = false;
								break;
							}
						}
						yield return null;
					}
					// After a flying leg arrives, one more frame is spent and charged to the timer
					// before the next leg is picked.
					if (fitTime) {
						timeStamp -= Glb.rGameDTime;
						if (timeStamp < 0.0001f) fitTime = false;
						yield return null;
					}
				} else {
					var targetPos = randPosition();
					var startGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
					var targetGrid = Game_TileMap.getStandGrid(targetPos);
					var path = Ai_Generic.findPath(startGrid, targetGrid, Game_TileMap_Grid.isBlocked);
					// A failed path ends the skill as a normal stop and skips the end clip.
					if (path == null || path.Count == 0) {
						stopAction(false);
						yield break;
					}
					Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
					while (nextGrid != null) {
						Vector3 disVec = nextGrid != targetGrid ? nextGrid.rCenterPos - _role.rTrans.position : targetPos - _role.rTrans.position;
						disVec.y = 0f;
						Vector3 dir = disVec.normalized;
						_role.rwDir = dir;
						float spdTemp = _role.getMoveSpd(true) * _runSpdMul;
						spdTemp = Mathf.Max(0f, spdTemp) * Glb.rGameDTime;
						if (disVec.sqrMagnitude > spdTemp * spdTemp) {
							Vector3 targetPosTemp = _role.rTrans.position + dir * spdTemp;
							Game_TileMap.getStandGrid(targetPosTemp);
							targetPosTemp = targetPosTemp.fitOnTerrain();
							_role.rTrans.position = targetPosTemp;
						} else {
							// Popping a waypoint also takes a frame and a tick of the timer.
							path.RemoveFirst();
							nextGrid = path.Count > 0 ? path.First.Value as Game_TileMap_Grid : null;
							if (fitTime) {
								timeStamp -= Glb.rGameDTime;
								if (timeStamp < 0.0001) {
									fitTime = false;
									break;
								}
							}
							yield return null;
							continue;
						}
						if (fitTime) {
							timeStamp -= Glb.rGameDTime;
							if (timeStamp < 0.0001) {
								fitTime = false;
								break;
							}
						}
						yield return null;
					}
				}
			} while (fitTime);
		}
		if (_endClip.isNotNull())
			yield return new WaitForSeconds(playAniWithEvts(_role, _endClip, null));
		stopAction(false);
	}
	/// <summary>
	/// Casts eight directions to 100 units. The bar tempDis starts at 25 and rises to the squared
	/// distance from targetPos of each endpoint chosen. A later endpoint must beat the bar both in
	/// squared distance from the role and from targetPos. If no endpoint qualifies, the result is
	/// (1, 1, 1).
	/// </summary>
	private Vector3 randPosition(Vector3 targetPos) {
		Vector3 pos = _role.rTrans.position;
		const float maxDis = 25f;
		float tempDis = maxDis;
		Vector3 firstPos = Vector3.one;
		foreach (var item in _dirList) {
			var targetPosTemp = pos.findLineBlockedPos(item * 100f + pos, 1f);
			var disVec = targetPosTemp - pos;
			disVec.y = 0f;
			if (disVec.sqrMagnitude < tempDis) continue;
			disVec = targetPosTemp - targetPos;
			disVec.y = 0f;
			var disTemp = disVec.sqrMagnitude;
			if (disTemp > tempDis) {
				tempDis = disTemp;
				firstPos = targetPosTemp;
			}
		}
		return firstPos;
	}
	private Vector3 randPosition() {
		_tempDirList.Clear();
		Vector3 pos = _role.rTrans.position;
		const float maxDis = 25f;
		// If the role is not on a valid stand spot, it returns the centre of the nearest stand
		// grid. It prefers the map under the player and otherwise uses the map closest to the
		// role; with no map at all it falls through to the direction scan.
		if (!(pos.checkStandPosValid())) {
			Game_TileMap map = Game_TileMap.getCloseMap(pos);
			if (Game_Level.rwInst && Game_Level.rwInst.rPlayer) {

				var gridTemp = Game_TileMap.getStandGrid((Game_Level.rwInst.rPlayer.rTrans.position));
				if ((gridTemp != null) && gridTemp.rMap != null) {
					map = gridTemp.rMap;
				}
			}
			if (map) {
				return map.getClosetStandGrid(pos).rCenterPos;
			}
		}
		// Same scan as the other overload's starting check: endpoints under 5 units away (squared
		// length below 25) are dropped, and a random 100-unit cast is the fallback.
		foreach (var item in _dirList) {
			var targetPos = pos.findLineBlockedPos(item * 100f + pos, 1f);
			var disVec = targetPos - pos;
			disVec.y = 0f;
			if (disVec.sqrMagnitude < maxDis) continue;
			_tempDirList.Add(targetPos);
		}
		if (_tempDirList.Count == 0) {
			var targetPos = pos.findLineBlockedPos(CommonCode.Ex.randGet<Vector3>(_dirList) * 100f + pos, 1f);
			_tempDirList.Add(targetPos);
		}
		return CommonCode.Ex.randGet<Vector3>(_tempDirList);
	}
	/// <summary>
	/// Only raises the end events; coAction hides nothing and spawns no effects, so there is
	/// nothing to restore.
	/// </summary>
	public override void stopAction(bool isCancel = true) {
		fireEvts("end", _role, null, this, isCancel);
		_role.notify("msg_on_skillEvt", _role, null, this, "end");
	}
}
}
