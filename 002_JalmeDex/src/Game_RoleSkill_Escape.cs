/*
 * Action skill that makes the role run to a random open spot along a tile path, hidden while a
 * start clip is set. use passes the skill to the role's action system, which runs coAction.
 * coAction pays cooldown and mana, plays the start clip and then hides the role and its obj_hole
 * child, walks the path at _escapeSpeed, shows the role again, plays the end clip and calls
 * stopAction. stopAction(true) is the cancel path and undoes the hiding and the loop effect;
 * stopAction(false) only raises the end events.
 */
using System.Collections.Generic; using System.Collections; using UnityEngine; using CommonCode; using Spine; namespace JalmeDex {
public class Game_RoleSkill_Escape : Game_RoleSkill {
	[Header("------")]
	[SerializeField]string _clipStart;
	[SerializeField]RefGameObject _startPfb;
	[SerializeField]string _clipLoop;
	[SerializeField]RefGameObject _loopPfb;
	[SerializeField]string _clipEnd;
	[SerializeField]RefGameObject _endPfb;
	[SerializeField]float _escapeSpeed;
	[SerializeField]ValMinMax _escapeMaxDistance;
	[Header("-audio-")]
	[SerializeField]Game_RoleAudio _sndHit;
	[SerializeField]ValMinMax _sndShout;
	private GameObject _hole;
	private GameObject _loopFx;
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
	public override bool use(bool isKeyDown = true, params object[] msgData) {
		// When the form type is not none, the skill starts without a target and skips every other
		// check; otherwise it starts only on a key press, with a live, not fake-killed role and an
		// AI target.
		if (getFormType() != eRoleSkill_FormType.none) {
			if (!_role.action(this)) return false;
			return true;
		}
		if (isKeyDown) {
			if (_role == null || _role.rAi == null || !_role.rIsAlive || _role.rwFakeKill) return false;
			var target = _role.rAi != null ? _role.rAi.rwTarget : null;
			if (target == null) return false;
			return _role.action(this, target);
		}
		return false;
	}
	public override IEnumerator coAction(Game_Role target) {
		cdReset(true);
		costMana();
		// The obj_hole child is looked up once and cached; it stays null if the role has no such
		// child.
		if (_hole == null) {
			var t1 = _role.transform.Find("obj_hole");
			_hole = t1 ? t1.gameObject : null;
		}
		fireEvts("run", _role, target, this);
		_role.notify("msg_on_skillEvt", _role, null, this, "run");
		if (_clipStart.isNotNull()) {
			if (_startPfb.loaded != null)
				getRepFx(_startPfb).loaded.instFx(_role.transform.position);
			var t = _role.changeAni(_clipStart, false);
			// Waits the length of the start clip, or no time if changeAni returned null, then
			// rechecks the role because it may have died during the wait.
			yield return new WaitForSeconds(t != null ? t.Animation.Duration : 0f);
			if (_role == null || !_role.rIsAlive) {
				stopAction(true);
				yield break;
			}
			_role.disappear(true);
			if (_hole)
				_hole.SetActive(false);
		}
		if (_clipLoop.isNotNull())
			_role.changeAni(_clipLoop, true);
		if (_loopPfb.loaded != null) {
			_loopFx = getRepFx(_loopPfb).loaded.instFx(Vector3.zero, 1f, _role.rTrans);
			_loopFx.transform.localPosition = new Vector3(0f, 0.5f, 0f);
		}
		var targetPos = randPosition();
		var startGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
		var targetGrid = Game_TileMap.getStandGrid(targetPos);
		var path = Ai_Generic.findPath(startGrid, targetGrid, Game_TileMap_Grid.isBlocked);
		// An empty or failed path cancels, which shows the role again and removes the loop effect.
		if (path == null || path.Count == 0) {
			stopAction(true);
			yield break;
		}
		Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
		while (nextGrid != null) {
			yield return null;
			if (_role == null || !_role.rIsAlive) {
				stopAction(true);
				yield break;
			}
			// Intermediate grids are steered to their centres; the last grid is steered to the
			// exact chosen point.
			Vector3 disVec = nextGrid != targetGrid ? nextGrid.rCenterPos - _role.rTrans.position : targetPos - _role.rTrans.position;
			disVec.y = 0f;
			Vector3 dir = disVec.normalized;
			_role.rwDir = dir;
			float spdTemp = _escapeSpeed;
			spdTemp = Mathf.Max(0f, spdTemp) * Glb.rGameDTime;
			// A waypoint counts as reached once it is within one frame's step. Example: speed 6
			// and a 0.02 s frame give 0.12 units, so a grid closer than that is popped and the
			// role does not move that frame.
			if (disVec.sqrMagnitude > spdTemp * spdTemp) {
				Vector3 targetPosTemp = _role.rTrans.position + dir * spdTemp;
				Game_TileMap.getStandGrid(targetPosTemp);
				targetPosTemp = targetPosTemp.fitOnTerrain();
				_role.rTrans.position = targetPosTemp;
			} else {
				path.RemoveFirst();
				nextGrid = path.Count > 0 ? path.First.Value as Game_TileMap_Grid : null;
			}
		}

		if (_loopFx != null) {
			Ex_GameObject.safeDestory(_loopFx);
			_loopFx = null;
		}
		// The role is shown again whether or not an end clip is set.
		_role.disappear(false);
		if (_hole)
			_hole.SetActive(true);
		if (_clipEnd.isNotNull()) {
			if (_endPfb.loaded != null)
				getRepFx(_endPfb).loaded.instFx(_role.transform.position);
			var t = _role.changeAni(_clipEnd, false);
			yield return new WaitForSeconds(t != null ? t.Animation.Duration : 0f);
		}
		stopAction(false);
	}
	private Vector3 randPosition() {
		_tempDirList.Clear();
		Vector3 pos = _role.rTrans.position;
		const float maxDis = 25f;
		foreach (var item in _dirList) {
			var targetPos = pos.findLineBlockedPos(item * 20f + pos, 1f);
			var disVec = targetPos - pos;
			disVec.y = 0f;
			// maxDis is compared with a squared length, so endpoints closer than 5 units are
			// dropped; a wall 3 units to the east rules that direction out.
			if (disVec.sqrMagnitude < maxDis) continue;
			_tempDirList.Add(targetPos);
		}
		// If every direction is blocked close by, one random direction is cast to 100 units and
		// its endpoint is used even if it is short.
		if (_tempDirList.Count == 0) {
			var targetPos = pos.findLineBlockedPos(CommonCode.Ex.randGet<Vector3>(_dirList) * 100f + pos, 1f);
			_tempDirList.Add(targetPos);
		}
		return CommonCode.Ex.randGet<Vector3>(_tempDirList);
	}
	public override void stopAction(bool isCancel = true) {
		// Only a cancel restores visibility and the loop effect here, because a normal finish has
		// already done so in coAction.
		if (isCancel) {
			if (_loopFx != null) {
				Ex_GameObject.safeDestory(_loopFx);
				_loopFx = null;
			}
			if (_role)
				_role.disappear(false);
			if (_hole)
				_hole.SetActive(true);
		}
		fireEvts("end", _role, null, this, isCancel);
		if (_role)
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
	}
}
}
