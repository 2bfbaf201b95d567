/*
 * Moves a ring across the loaded tile maps and applies a buff to team-one roles standing inside
 * it. Begin starts DoNavigate. Each frame it picks a target grid: the entry bridge's destination
 * on the end map, otherwise the current map's exit bridge source, otherwise a random ground grid.
 * While away from that grid, the ring grows back to full scale and follows a path there in DoMove,
 * turning toward each node. Once it stands on the target, WaitToMin shrinks it after a delay. The
 * first move made on the end map stops navigation and fades the ring. Update eases the rotation
 * and, at intervals, adds or removes the buff.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using JalmeDex;
using UnityEngine;

namespace Season4 {
	public class S4NavigateRing : MonoBehaviour {
		/// <summary>
		/// World-space radius at scale 1; InRange multiplies it by the current x scale.
		/// </summary>
		public float radius = 10;
		[NonSerialized]
		public Game_TileMap endMap;
		public RefGameObject buffRef;
		[Header("圈缩小时的大小")]
		public float minScale = 0.1f;
		[Header("圈缩小的延时")]
		public float minDelay = 0.5f;
		[Header("圈缩小的时间")]
		public float minChangeTime = 1f;
		public S4Ring ring;
		public GameObject lightEffect;
		public float speed = 10f;
		[Range(0, 1)]
		public float pivot = 0.5f;//0.5:中心下压为0,上拉为1;
		void Start() {
			lightEffect.SetActive(false);
			ring.gameObject.SetActive(true);
			if (ring != null) {
				ring.transform.localScale = Vector3.one * radius;
				// Example: pivot 0.75 and radius 10 give trueOffset 5, so the ring sits at local z
				// -5; pivot 0.5 centres it.
				float trueOffset = (pivot - 0.5f) * radius * 2f;
				ring.transform.localPosition = new Vector3(0, 0, -trueOffset);
			}
			GameObject buffPref = buffRef.loaded;
			if (buffPref != null) {
				_buff = buffPref.GetComponent<Game_RoleBuff>();
			}
		}
		public void PlayLightEffect() {
			lightEffect.SetActive(false);
			// Turning the effect off before on restarts it even if it is already playing.
			lightEffect.SetActive(true);
		}
		public float buffCheckInterval = 0.5f;
		Quaternion _toQ = Quaternion.identity;
		List<Game_Role> _nowMons = new List<Game_Role>();
		public bool InRange(Vector3 pos) {
			var scaleX = transform.localScale.x;
			// Example: scale 0.1, radius 10, pivot 0.75 give an offset of 0.5 and a real radius of
			// 1.
			float trueOffset = (pivot - 0.5f) * radius * scaleX * 2f;
			var p0 = transform.position - transform.forward * trueOffset;
			float realRadius = scaleX * radius;
			// Only x and z are kept, so the range test ignores height, and the centre
			// is offset by the pivot and the current scale.
			Vector3 delta = p0 - pos;
			Vector2 offset = new Vector2(delta.x, delta.z);
			return offset.sqrMagnitude <= realRadius * realRadius;
		}
		public void Init(Game_Role player) {
			transform.position = player.transform.position;
		}
		public void Begin() {
			_navigateOver = false;
			StartCoroutine(DoNavigate());
		}
		void Update() {
			// Each frame closes a fifth of the remaining angle toward the heading chosen by
			// RotateRing.
			Quaternion q = Quaternion.Lerp(transform.localRotation, _toQ, 0.2f);
			transform.localRotation = q;

			// Throttles the buff scan to once per buffCheckInterval seconds.
			if (_lastCheckBuffTime + buffCheckInterval > Time.time) {
				return;
			}
			_lastCheckBuffTime = Time.time;
			if (_buff != null) {
				foreach (Game_Role mon in GameRolesManager.rTeam_1) {
					if (mon == null || !mon.rIsAlive) {
						continue;
					}
					// Roles already tracked are skipped, so the buff is added once per entry into
					// the circle.
					if (_nowMons.Contains(mon)) {
						continue;
					}
					if (InRange(mon.transform.position)) {
						_nowMons.Add(mon);
						mon.addBuff(_buff.gameObject, mon);
					}
				}
				// Dead roles are dropped without delBuff; roles that left the circle lose the buff
				// by the prefab's name.
				for (int i = _nowMons.Count - 1; i >= 0; i--) {
					Game_Role mon = _nowMons[i];
					if (mon == null || !mon.rIsAlive) {
						_nowMons.RemoveAt(i);
						continue;
					}
					if (!InRange(mon.transform.position)) {
						_nowMons.RemoveAt(i);
						mon.delBuff(_buff.name);
					}
				}
			}
		}
		// 主导寻路和移动
		IEnumerator DoNavigate() {
			bool waitPath = true;
			while (true) {
				Game_TileMap_Grid standGrid = JalmeDex.Game_TileMap.getStandGrid(transform.position);
				// When the ring is off the map or on a wall, it is moved to the player's position.
				if (standGrid == null || standGrid.rwIsWall) {
					if (JalmeDex.Game_Level.rwInst == null) {
						yield break;
					}
					Game_Role player = JalmeDex.Game_Level.rwInst.rPlayer;
					if (player != null) {
						transform.position = player.transform.position;
					}
					yield return null;
				}
				Game_TileMap_Grid targetGrid;
				bool isEndMap = false;
				if (endMap != null && Game_TileMap.rLastLoad == endMap) {
					targetGrid = Game_TileMap.rLastLoad.rwEnterBridge.rDest;
					isEndMap = true;
				} else if (Game_TileMap.rLastLoad.rwExitBridge != null) {
					targetGrid = Game_TileMap.rLastLoad.rwExitBridge.rSrc;
				} else {
					targetGrid = Game_TileMap.rLastLoad.randGetGroundGrid();
				}
				if (standGrid != targetGrid) {
					// The string overload is needed here, because StopCoroutine by name only stops
					// coroutines started by name, as WaitToMin is.
					StopCoroutine("WaitToMin");
					targetPos = targetGrid.rCenterPos;
					transform.DOKill();
					// Grows back to full size over minChangeTime while moving toward a new target.
					transform.DOScale(1, minChangeTime);
					waitPath = false;
					// DoNavigate waits here until DoMove finishes or gives up.
					yield return DoMove();
					//target scene
					if (isEndMap) {
						break;
					}
				} else {
					// waitPath makes the shrink start once per arrival rather than every frame
					// spent on the target grid.
					if (!waitPath) {
						waitPath = true;
						StartCoroutine("WaitToMin");
					}
				}
				yield return null;
			}
			//hide ring
			_navigateOver = true;
			ring.FadeHide(null);
		}
		IEnumerator WaitToMin() {
			yield return new WaitForSeconds(minDelay);
			// Killing tweens first stops a grow tween still running before the shrink begins.
			transform.DOKill();
			transform.DOScale(minScale, minChangeTime);
		}
		void RotateRing(Game_TileMap_Grid node) {
			Vector3 p0 = transform.position;
			Vector3 p1 = Game_ExFunc.fitOnTerrain(node.rCenterPos, float.MinValue);
			ring.node = node;
			Vector3 direction = p1 - p0;
			// p1 is fitted to the terrain, so the heading can also tilt with the height
			// difference.
			Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, direction);
			_toQ = rotation;
		}
		Vector3 targetPos;

		bool _navigateOver;
		Game_RoleBuff _buff;
		float _lastCheckBuffTime;
		IEnumerator DoMove() {
			Game_TileMap_Grid startGrid = Game_TileMap.getStandGrid(transform.position);
			Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(targetPos);
			var path = Ai_Generic.findPath(startGrid, targetGrid, Game_TileMap_Grid.isBlocked);
			if (path == null || path.Count == 0) {
				yield return new WaitForSeconds(0.1f);
				yield break;
			}
			// The ring turns toward the first path node before moving.
			Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
			RotateRing(nextGrid);
			while (nextGrid != null) {
				Vector3 toTar;
				// The last node aims at the exact targetPos rather than the grid centre.
				if (nextGrid != targetGrid) {
					toTar = nextGrid.rCenterPos - transform.position;
				} else {
					toTar = targetPos - transform.position;
				}
				toTar.y = 0f;
				var direct = toTar.normalized;
				// Example: speed 10 and a 0.02 s step move the ring 0.2 units.
				float deltaDistance = speed * Glb.rGameDTime;
				if (toTar.sqrMagnitude > deltaDistance * deltaDistance) {
					Vector3 toPos = transform.position + direct * deltaDistance;
					Game_TileMap_Grid toPosGrid = Game_TileMap.getStandGrid(toPos);
					// A step that would leave the map ends the move, and DoNavigate plans again on
					// its next pass.
					if (toPosGrid == null) {
						yield break;
					}
					toPos = Game_ExFunc.fitOnTerrain(toPos, float.MinValue);
					transform.position = toPos;
				} else {
					// Within one step of the node, the ring advances to the next node without
					// moving. The continue skips the yield, so the new node is steered toward in
					// the same frame.
					path.RemoveFirst();
					nextGrid = path.Count > 0 ? path.First.Value as Game_TileMap_Grid : null;
					if (nextGrid == null) {
						yield break;
					}
					RotateRing(nextGrid);
					continue;
				}
				yield return null;
			}
		}
		void OnDestroy() {
			try {
				// Any exception from hiding the ring is ignored.
				ring.FadeHide(null);
			} catch {
			}
		}
		public void Stop() {
			StopAllCoroutines();
			// Destroying the object also triggers OnDestroy, which fades the ring.
			Destroy(gameObject);
		}
		public void HideAndDestroy() {
			Stop();
		}
		void OnValidate() {
			// In the editor, the ring preview follows radius and pivot edits.
			if (!Application.isPlaying) {
				if (ring != null) {
					ring.transform.localScale = Vector3.one * radius;
					float trueOffset = (pivot - 0.5f) * radius * 2f;
					ring.transform.localPosition = new Vector3(0, 0, -trueOffset);
				}
			}
		}
		void OnDrawGizmosSelected() {
			if (!Application.isPlaying) {
				Vector3 p0 = transform.position;
				Vector3 tarP;
				tarP = transform.forward;
				float trueOffset = (pivot - 0.5f) * radius * 2f;
				// The gizmo uses the same pivot offset as Start but ignores the transform's scale.
				Gizmos.DrawWireSphere(p0 - tarP * trueOffset, radius);
			}
		}
	}
}
