/*
 * The draggable icon of a department's training member. Init stores the group and department
 * indices, and DoRefresh picks the icon, an optional pooled special effect and the spy animation
 * from Season2Data and Season2Config. Dragging goes through UITreeDragTool with the icon raised in
 * sort order, and onDeleteEvent fires if the tool reports a drop. When a UITreeCavalier or
 * UIFreeListItem is dragged over it, the icon highlights, locks UITreeScroll and listens for the
 * drag tool's end to clear the highlight. Leaving or disabling releases the lock. Drops are
 * forwarded to the parent DeptTrainPoint.
 */
using System;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season2 {
    public class TrainingCavalier: MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
        IDropHandler, IPointerDownHandler {

        /// <summary>
        /// Found in Start with GetComponentInParent; OnDrop depends on it.
        /// </summary>
        private DeptTrainPoint _trainPoint;

        private int _groupIndex;
        private int _deptIndex;

        //是否撤到部门的范围内
        private bool _banScrool;

        //正在拖拽角色
        bool _dragging;
        GameObject _specialEffect;

        public Action<TrainingCavalier> onDeleteEvent;

        //显示图标
        public SpriteRenderer iconImg;
        //要操作得根节点
        public GameObject root;
        public UIHighLightEffect highLightEffect;
        //间谍的效果
        public SkeletonAnimation spySkAni;

        /// <summary>
        /// Saved at drag start and restored at drag end.
        /// </summary>
        int _iconImgOrder = -1;

        public int groupIndex {
            get {
                return _groupIndex;
            }
        }

        public int deptIndex {
            get {
                return _deptIndex;
            }
        }

        public bool dragging {
            get {
                return _dragging;
            }
        }

        private void Start() {
            _trainPoint = GetComponentInParent<DeptTrainPoint>();
            if (spySkAni.gameObject.activeSelf) {
                spySkAni.PlayAnimation("xh", true, null);
            }
        }

        /// <summary>
        /// Plays the one-shot animation, then returns to the loop through the completion callback.
        /// </summary>
        public void SpyLeakAni() {
            spySkAni.gameObject.SetActive(true);
            spySkAni.PlayAnimation("cf", false, () => {
                spySkAni.PlayAnimation("xh", true, null);
            });
        }

        /// <summary>
        /// The canvas refreshes first, then this icon's own visuals.
        /// </summary>
        public void RefreshShow() {
            TrainDeptInfoCanvas.instance.Refresh();
            DoRefresh();
        }

        private void DoRefresh() {
            var trainingMember = Season2Data.Data.groups[groupIndex].depts[deptIndex].trainingMember;
            // With no member, only the effect is hidden; the icon sprite and spy animation keep
            // their last state.
            if (trainingMember == null) {
                if (_specialEffect != null) {
                    _specialEffect.SetActive(false);
                }
                return;
            }
            if (trainingMember.special) {
                // The effect is taken from the pool once and reused, then reparented and placed on
                // the icon at each refresh.
                if (_specialEffect == null) {
                    _specialEffect = AMonoPool<SpecialGhostEffectPool, CommonPoolObj>.instance.GetFromPool().gameObject;
                }
                _specialEffect.transform.SetParent(transform);
                _specialEffect.transform.localScale = Vector3.one;
                _specialEffect.transform.position = iconImg.transform.position;
                _specialEffect.SetActive(true);
                var cfg = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(trainingMember.name);
                // The sprite is replaced only when the config gives one; otherwise the previous
                // sprite stays.
                if (cfg != null && cfg.icon != null) {
                    iconImg.sprite = cfg.icon;
                }
            } else {
                if (_specialEffect != null) {
                    _specialEffect.SetActive(false);
                }
                var icon = SingletonConfig<Season2Config>.instance.GetGhostIcon(trainingMember.iconIndex, trainingMember.nameSet.mainP);
                if (icon != null) {
                    iconImg.sprite = icon;
                }
            }
            // The spy animation is visible only for a spy member whose leak flag is set.
            if (trainingMember.spy) {
                if (trainingMember.leak) {
                    spySkAni.gameObject.SetActive(true);
                } else {
                    spySkAni.gameObject.SetActive(false);
                }
            } else {
                spySkAni.gameObject.SetActive(false);
            }
            // Scaling by pixelsPerUnit makes world size match pixel size: a 64-pixel sprite at 100
            // ppu is 0.64 units, times 100 gives 64.
            if (iconImg.sprite != null) {
                float ppu = iconImg.sprite.pixelsPerUnit;
                iconImg.transform.localScale = Vector3.one * ppu;
            }
        }

        /// <summary>
        /// Must run before DoRefresh or any index access, because the indices default to 0.
        /// </summary>
        public void Init(int groupIndex, int deptIndex) {
            this._groupIndex = groupIndex;
            this._deptIndex = deptIndex;
            DoRefresh();
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
            _dragging = true;
            _iconImgOrder = iconImg.sortingOrder;
            // Sort order 500 draws the icon above lower orders while it is dragged.
            iconImg.sortingOrder = 500;
            UITreeDragTool.instance.BeginDrag(this, root.transform, eventData, true);
        }

        void IDragHandler.OnDrag(PointerEventData eventData) {

        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
            _dragging = false;
            iconImg.sortingOrder = _iconImgOrder;
            UITreeDragTool.instance.EndDrag();
            if (UITreeDragTool.instance.hasDrop) {
                onDeleteEvent?.Invoke(this);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) {
            var dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null) {
                // Only these two dragged types trigger the highlight and the scroll lock.
                if (dragObj is UITreeCavalier || dragObj is UIFreeListItem) {
                    UITreeScroll.instance.ban = true;
                    _banScrool = true;
                    if (!highLightEffect.isHighLighted) {
                        HighLight(true);
                        // Removing the handler before adding it keeps it from being subscribed
                        // twice.
                        UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
                        UITreeDragTool.instance.onEndDragEvent += OnDragToolEndDrag;
                    }
                }
            }
        }

        /// <summary>
        /// Releases the scroll lock if the object is disabled while hovered.
        /// </summary>
        private void OnDisable() {
            CancelBasnScrool();
        }

        private void CancelBasnScrool() {
            if (_banScrool) {
                _banScrool = false;
                // The null check covers the case where the scroll instance is already gone during
                // teardown.
                if (UITreeScroll.instance != null) {
                    UITreeScroll.instance.ban = false;
                }
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
            CancelBasnScrool();

            // The highlight is cleared on exit only while a drag is in progress.
            if (UITreeDragTool.instance.dragingObj != null) {
                if (highLightEffect.isHighLighted) {
                    HighLight(false);
                    UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself before clearing the highlight.
        /// </summary>
        private void OnDragToolEndDrag() {
            UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            if (highLightEffect.isHighLighted) {
                HighLight(false);
            }
        }

        public void Select(bool value) {
            highLightEffect.Select(value);
        }

        /// <summary>
        /// While the spy animation is visible, highlighting switches it to one loop and
        /// unhighlighting returns it to the other.
        /// </summary>
        public void HighLight(bool value) {
            highLightEffect.HighLight(value);
            if (spySkAni.gameObject.activeSelf) {
                if (value) {
                    spySkAni.PlayAnimation("xz", true, null);
                } else {
                    spySkAni.PlayAnimation("xh", true, null);
                }
            }
        }

        /// <summary>
        /// Killing the tweens on this transform and the root means none keep running after
        /// destruction.
        /// </summary>
        private void OnDestroy() {
            transform.DOKill();
            root.transform.DOKill();
        }

        void IDropHandler.OnDrop(PointerEventData eventData) {
            _trainPoint.OnDrop(eventData);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
            JalmeDex.Ex.fmod_play("", "event:/ghost/click_ghost", default(Vector3), null);
        }
    }
}
