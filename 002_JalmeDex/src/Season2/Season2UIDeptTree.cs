/*
 * Builds and lays out the scrollable department tree: one UITreeGroup per entry in
 * Season2Data.Data.groups, cloned from a hidden prefab under groupRoot and placed side by side in
 * a row centred on zero, inside content whose width follows the groups' summed width. Init
 * rebuilds everything from the data, while OnCreateNewGroup and RemoveGroup keep _nowGroups in
 * step by appending, or by deleting and renumbering, then relaying the row and refreshing the link
 * lines. Dao events address groups, departments and members by index, so list positions must match
 * the data order. groupRoot carries the zoom (pinch, mouse wheel or AlignView) and a vertical
 * slide to topGroupRootPos that also blocks zooming.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Season2 {
	public class Season2UIDeptTree : MonoBehaviour {
		private static Season2UIDeptTree _instance;
		/// <summary>
		/// Lazy lookup: the first read searches the scene and caches the result, since nothing
		/// assigns _instance in Awake.
		/// </summary>
		public static Season2UIDeptTree instance{
			get {
				if (_instance == null) {
					_instance = GameObject.FindObjectOfType<Season2UIDeptTree> ();
				}
				return _instance;
			}
		}
		public UITreeGroup groupPre;
		public RectTransform skyRoot;
		public RectTransform content;
		public RectTransform groupRoot;	//用来做缩放的节点
		public Vector2 topGroupRootPos;

		private List<UITreeGroup> _nowGroups = new List<UITreeGroup> ();

		public UITreeScroll scroll;
		public float minContentWidth = 1800;	//最小宽度必须是scroll两倍

		public float groupRootSteamScale = 0.5f;//steam或手机缩小比例
		/// <summary>
		/// 手指移动速度
		/// </summary>
		private float _scaleSpeed = 0.02f;
		/// <summary>
		/// 鼠标滚动速度
		/// </summary>
		public float _mouseScaleSpeed = 30;
		/// <summary>
		/// Bounds applied whenever Init, pinch or wheel zoom write groupRoot's scale; AlignView
		/// tweens to the toScale it is given.
		/// </summary>
		public float minScale = 0.2f;
		public float maxScale = 1;
		/// <summary>
		/// While true, Update returns before the touch and wheel zoom; MoveContentToTop sets it and
		/// MoveContentToCenter clears it.
		/// </summary>
		public bool banScale;
		/// <summary>
		/// Sum of all group widths, floored at this RectTransform's width by CalTotalWidth and
		/// later raised to minContentWidth by RefreshGroupsPos.
		/// </summary>
		private float _totalWidth;
		/// <summary>
		/// Inspector toggle: Update consumes it once and slides to the top if groupRoot sits
		/// exactly at zero, otherwise back to the centre.
		/// </summary>
		public bool debugMove;
		public bool isHide {
			get {
				return _isHide;
			}
		}
		private bool _isHide;
		public List<UITreeGroup> nowGroups {
			get {
				return _nowGroups;
			}
		}

		void Start () {
			_isHide = false;

			// The prefab instance stays hidden so only its clones show; each clone is activated
			// explicitly.
			groupPre.gameObject.SetActive (false);
			Init ();

			// These subscriptions live from Start until OnDestroy, so they also fire while the
			// tree is disabled, which is why both handlers return early when inactive. Losing a
			// member to money uses the same handler as losing one to a dispute.
			DeptDao.onMissMemberByDisputeEvent += DeptDao_onMissMemberByDisputeEvent;
			DeptDao.onMissMemberByMoneyEvent += DeptDao_onMissMemberByDisputeEvent;
			Season2Dao.onFindASpyEvent += OnFindSpy;

			// Steam builds start zoomed out; a later Init clamps this scale into
			// minScale..maxScale.
			if (Vals.Inst._versionType._curVersion == versionType.Steam) {
				groupRoot.localScale = new Vector3 (groupRootSteamScale, groupRootSteamScale, groupRootSteamScale);
			}
		}

        private void OnDestroy()
        {
			DeptDao.onMissMemberByDisputeEvent -= DeptDao_onMissMemberByDisputeEvent;
			DeptDao.onMissMemberByMoneyEvent -= DeptDao_onMissMemberByDisputeEvent;
			Season2Dao.onFindASpyEvent -= OnFindSpy;
		}

		/// <summary>
		/// The indices go straight into _nowGroups, nowDepts and nowMembers, so this relies on the
		/// UI lists mirroring the data order.
		/// </summary>
		private void DeptDao_onMissMemberByDisputeEvent (int groupIndex, int deptIndex, int memberIndex)
        {
			if (gameObject.activeInHierarchy == false)
            {
				return;
            }
			UITreeDept dept = _nowGroups[groupIndex].nowDepts[deptIndex] as UITreeDept;
			var cavlier = dept.nowMembers[memberIndex];
			dept.OnDeleteMember(cavlier);
        }

        private void OnFindSpy(SpyFindData data)
        {
			if (gameObject.activeInHierarchy == false)
			{
				return;
			}
            // The leader plays the spy-leak animation; otherwise the member at the given indices
            // does, and a member in training gets no animation here.
            if (data.leader)
            {
				nowGroups[data.groupIndex].leader.SpyLeakAni();
			}
            else
            {
				if (!data.inTraining)
				{
					(nowGroups[data.groupIndex].nowDepts[data.deptIndex] as UITreeDept).nowMembers[data.memberIndex].SpyLeakAni();
				}
			}
        }

        /// <summary>
        /// Rebuilds from data every time the tree is shown; the group-create and member-change
        /// events are only listened to while it is enabled.
        /// </summary>
        void OnEnable () {
			Init ();
			var rts = this.GetComponentsInChildren<UIPosZScroll> ();
			foreach (var item in rts) {
				item.Check ();
			}
			GroupDao.onCreateGroupEvent += OnCreateNewGroup;
			DeptDao.onMemberChangeEvent += OnDeptMemberChange;

			// Drops any top offset left by MoveContentToTop; _isHide and banScale are left as they
			// were.
			groupRoot.anchoredPosition = Vector2.zero;
		}
		void OnDisable () {
			GroupDao.onCreateGroupEvent -= OnCreateNewGroup;
			DeptDao.onMemberChangeEvent -= OnDeptMemberChange;
		}

		void OnDeptMemberChange (int groupIndex, int deptIndex) {
			// Indices past the end are ignored; only the department's alias display is refreshed.
			if (groupIndex < _nowGroups.Count) {
				UITreeGroup group = _nowGroups [groupIndex];
				if (deptIndex < group.nowDepts.Count) {
					group.nowDepts [deptIndex].RefreshAliasShow ();
				}
			}
		}

        /// <summary>
        /// The overloads default the scale to maxScale and resolve a Transform to its world
        /// position.
        /// </summary>
        public void AlignView(Transform target)
        {
			AlignView(target, maxScale);
		}
		public void AlignView (Transform target, float toScale)
        {
			AlignView (target.position, toScale);
		}

		public void AlignView (Vector3 pos)
        {
			AlignView(pos, maxScale);
		}

        public void AlignView (Vector3 pos ,float toScale)
        {
			// Stops any top or centre slide so it cannot fight the Y tween, and kills earlier
			// tweens on groupRoot.
			StopAllCoroutines();
			groupRoot.DOKill();

			groupRoot.DOScale(toScale, 0.3f).UseCustomTimeScale();
			groupRoot.DOAnchorPosY(0, 0.3f).UseCustomTimeScale();

			float scrollWidth = UITreeScroll.instance.scroolWidth;
			Vector3 targetPos = pos;
			Vector3 localPos = groupRoot.InverseTransformPoint(targetPos);
			Vector3 oldLocalPos = groupRoot.localPosition;
			// Dividing by 1/toScale multiplies by toScale, so this predicts the target's x once
			// the zoom tween has finished.
			float relativeX = localPos.x / (1/toScale) + oldLocalPos.x;
			Vector2 conSize = content.sizeDelta;
			// Maps the target onto the scroll fraction. Example: relativeX 1500, scroll width 1000
			// and content 3000 give (1500 - 500) / 2000 = 0.5; the clamp stops at the ends near
			// the edges.
			float toTargetFactor = (relativeX - scrollWidth * 0.5f) / (conSize.x - scrollWidth);
			toTargetFactor = Mathf.Clamp01 (toTargetFactor);

			UITreeScroll.instance.ScrollTo (toTargetFactor, 0.3f);
		}

		/// <summary>
		/// Locks zoom and marks the tree hidden before sliding; stopping coroutines cancels a
		/// centre slide still in progress.
		/// </summary>
		public void MoveContentToTop () {
			banScale = true;
			_isHide = true;
			StopAllCoroutines ();
			StartCoroutine (DoMoveContentToTop ());
		}
		public void MoveContentToCenter () {
			banScale = false;
			_isHide = false;
			StopAllCoroutines ();
			StartCoroutine (DoMoveContentToCenter ());
		}
		/// <summary>
		/// Linear slide over 0.3 s of unscaled time, so it also runs at timeScale 0. At t = 0.15
		/// the factor is 0.5, halfway; the final assignment lands exactly on the target.
		/// </summary>
		IEnumerator DoMoveContentToTop () {
			float t = 0;
			float totalTime = 0.3f;

			Vector2 fromPos = groupRoot.anchoredPosition;
			Vector2 toPos = topGroupRootPos;

			while (true) {
				t += Time.unscaledDeltaTime;
				if (t >= totalTime) {
					break;
				}
				float factor = t / totalTime;
				Vector2 nowPos = Vector2.Lerp (fromPos, toPos, factor);
				groupRoot.anchoredPosition = nowPos;
				yield return null;
			}
			groupRoot.anchoredPosition = toPos;
		}
		/// <summary>
		/// Mirror of DoMoveContentToTop, sliding groupRoot back to zero.
		/// </summary>
		IEnumerator DoMoveContentToCenter () {
			float t = 0;
			float totalTime = 0.3f;

			Vector2 fromPos = groupRoot.anchoredPosition;
			Vector2 toPos = Vector2.zero;

			while (true) {
				t += Time.unscaledDeltaTime;
				if (t >= totalTime) {
					break;
				}
				float factor = t / totalTime;
				Vector2 nowPos = Vector2.Lerp (fromPos, toPos, factor);
				groupRoot.anchoredPosition = nowPos;
				yield return null;
			}
			groupRoot.anchoredPosition = toPos;
		}
		private void OnCreateNewGroup (int newHroupIndex) {
            JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed_leader");
            // The new group is taken to be the last entry of the data list.
            int newGroupIndex = Season2Data.Data.groups.Count - 1;
			UITreeGroup newGroup = Instantiate(groupPre, groupRoot);
			newGroup.Init (newGroupIndex);
			newGroup.gameObject.SetActive (true);
			_nowGroups.Add (newGroup);
			//计算总宽度
			CalTotalWidth ();
			//设置其位置
			float newPosX = _totalWidth * 0.5f;
			float halfWidth = newGroup.GetWidth () * 0.5f;
			newPosX -= halfWidth;
			Vector2 pos = new Vector2 (newPosX, 0);
			(newGroup.transform as RectTransform).anchoredPosition = pos;
			RefreshGroupsPos(true);

			//新建后，跳转到新建的部门
			scroll.ScrollTo (1, 0.3f);
			UITreeLinkLineManager.instance.Refresh ();
		}
		public void Init () {
			//先销毁
			foreach (var t in _nowGroups) {
				// The null check skips groups that are already destroyed.
				if (t != null) {
					Destroy (t.gameObject);
				}
			}
			_nowGroups.Clear ();
			//创建
			for (int i = 0; i < Season2Data.Data.groups.Count; i++) {
				UITreeGroup group = Instantiate(groupPre, groupRoot);
				group.gameObject.SetActive (true);
				group.Init (i);
				_nowGroups.Add (group);
			}
			//然后设置总宽度和left
			RefreshGroupsPos (false);
			//设置滚动位置
			scroll.SetContentPos (0);
			UITreeLinkLineManager.instance.Refresh ();
			//设置缩放
			float scale = groupRoot.localScale.x;
			scale = Mathf.Clamp (scale, minScale, maxScale);
			groupRoot.localScale = new Vector3 (scale, scale, scale);
			//设置位置
			Vector2 conSize = content.sizeDelta;
			float left = -conSize.x * 0.5f;
			float minLeft = 0;
			// Places content with its left edge at -width/2, but no further left than scroolWidth
			// - width. Example: width 1800 and scroll 1000 give -900, which is pulled back to
			// -800.
			if (scroll.scroolWidth < conSize.x) {
				minLeft = scroll.scroolWidth - conSize.x;
			}
			if (left < minLeft) {
				left = minLeft;
			}
			content.anchoredPosition = new Vector2 (left, 0);
		}

		private void CalTotalWidth () {
			float totalWidth = 0f;
			for (int i = 0; i < _nowGroups.Count; i++) {
				UITreeGroup nowGroup = _nowGroups[i];
				totalWidth += nowGroup.GetWidth ();
			}
			// The floor is this component's own rect width, not the content's; an empty list
			// yields just that width.
			Vector2 scroolWidth = (transform as RectTransform).sizeDelta;
			if (totalWidth < scroolWidth.x) {
				totalWidth = scroolWidth.x;
			}
			_totalWidth = totalWidth;
		}

		//删除部门用
		public void RemoveGroup (int groupIndex) {
			//删除并销毁
			UITreeGroup group = _nowGroups [groupIndex];
			_nowGroups.RemoveAt (groupIndex);
			// The group is already out of the list, so although Destroy is deferred, the relayout
			// below ignores it.
			Destroy (group.gameObject);
			//重新计算总宽度并刷新坐标
			//必须现调整组序号
			for (int i = groupIndex; i < _nowGroups.Count; i++) {
				// Keeps each clone's stored index equal to its list position. Example: removing 1
				// from groups 0..3 renumbers old 2 to 1 and old 3 to 2.
				_nowGroups [i].SetNewGroupIndex (i);
			}
			//刷新连线
			UITreeLinkLineManager.instance.Refresh ();
			RefreshGroupsPos (true);
		}

		/// <summary>
		/// Lays the groups out left to right, each centred in its own slot starting at -total/2.
		/// Example: widths 300 and 500 with total 800 give centres -250 and 150. DOKill first, so
		/// repeated calls restart the tweens instead of stacking them.
		/// </summary>
		public void RefreshGroupsPos (bool smooth) {
			CalTotalWidth ();
			float left = -_totalWidth * 0.5f;
			float bottom = 0;
			for (int i = 0; i < _nowGroups.Count; i++) {
				UITreeGroup nowGroup = _nowGroups[i];
				float w = nowGroup.GetWidth ();
				RectTransform nowRt = nowGroup.transform as RectTransform;
				//计算坐标
				float halfW = w * 0.5f;
				Vector2 toPos = new Vector2 (left + halfW, bottom);
				left += w;
				//先drotween一下
				nowRt.DOKill ();
				if (smooth) {
					nowRt.DOAnchorPos (toPos, 0.3f).UseCustomTimeScale();
				} else {
					nowRt.anchoredPosition = toPos;
				}
			}
			//设置容器大小
			Vector2 conSize = content.sizeDelta;
			// The content is never narrower than minContentWidth; _totalWidth keeps this raised
			// value until the next CalTotalWidth.
			_totalWidth = Mathf.Max (minContentWidth, _totalWidth);
			conSize.x = _totalWidth;
			content.DOKill ();
			if (smooth) {
				content.DOSizeDelta (conSize, 0.3f).UseCustomTimeScale();
			} else {
				content.sizeDelta = conSize;
			}
		}
		
		void Update () {
			if (debugMove) {
				debugMove = false;
				if (groupRoot.anchoredPosition == Vector2.zero) {
					MoveContentToTop ();
				} else {
					MoveContentToCenter ();
				}
			}

			if (banScale) {
				return;
			}
			DoTouchScroll ();

			DoEditorScroll ();
		}

		/// <summary>
		/// 手机端用双指缩放
		/// </summary>
		private void DoTouchScroll () {
			// Pinching needs exactly two touches. Scale changes 0.02 per pixel of distance change.
			// Example: fingers going from 200 to 250 px apart add 1.0, which is then clamped to
			// maxScale.
			if (Input.touchCount == 2) {
				Touch touch0 = Input.GetTouch(0);
				Touch touch1 = Input.GetTouch(1);

				Vector2 touch0pos = touch0.position;
				Vector2 touch1pos = touch1.position;

				// Find the position in the previous frame of each touch.
				Vector2 touch0PrevPos = touch0pos - touch0.deltaPosition;
				Vector2 touch1PrevPos = touch1pos - touch1.deltaPosition;
				//摸点之间的向量
				Vector2 touchOffset = touch0pos - touch1pos;
				Vector2 touchOffsetOld = touch0PrevPos - touch1PrevPos;

				float offsetMagnitude = touchOffset.sqrMagnitude;
				float offsetMagnitudeOld = touchOffsetOld.sqrMagnitude;

				// Positive when the fingers move apart, so spreading them makes curScale larger.
				float changeMagnitude = touchOffset.magnitude - touchOffsetOld.magnitude;
				//改变
				float curScale = groupRoot.localScale.x;
				if (changeMagnitude != 0) {
					curScale += _scaleSpeed * changeMagnitude;
					curScale = Mathf.Clamp (curScale, minScale, maxScale);
					groupRoot.localScale = new Vector3 (curScale, curScale, curScale);
				}
			}
		}
		/// <summary>
		/// Only the wheel's direction counts. Each frame steps 30 × unscaledDeltaTime, so 0.5 at 60
		/// fps, then the result is clamped.
		/// </summary>
		private void DoEditorScroll () {
			float scrollY = Input.mouseScrollDelta.y;
			if (scrollY != 0) {
				float addScale = _mouseScaleSpeed * Time.unscaledDeltaTime;
				float curScale = groupRoot.localScale.x;
				if (scrollY > 0) {
					curScale += addScale;
				} else {
					curScale -= addScale;
				}
				curScale = Mathf.Clamp (curScale, minScale, maxScale);
				groupRoot.localScale = new Vector3 (curScale, curScale, curScale);
			}
		}
	}
}
