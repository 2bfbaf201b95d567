/*
 * Shows one member of Season2Data, found by group, department and member index, as a tree cell
 * that can be dragged, dropped on, clicked and deleted. Init or SetNewGroupAndDeptIndex store the
 * indices and call RefreshShow, which reads the member and updates the value text, icon, special
 * effect and spy animation. Dragging goes through the shared UITreeDragTool singleton. A drop on
 * this cell swaps data through DeptDao, saves with Season2Dao, refreshes both views and tweens
 * them into each other's places. A click opens CavalierInfoCanvas, whose confirm callback disbands
 * the member and raises onDeleteEvent.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season2
{
    public class UITreeCavalier : AUITreeElement, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler, IDropHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler

    {
        /// <summary>
        /// Raised with this cell after OnSureDelete disbands the member, and from OnEndDrag when
        /// the drag tool reports hasDrop.
        /// </summary>
        public Action<UITreeCavalier> onDeleteEvent;
        public SpriteRenderer iconImg;
        public UnityEngine.UI.Text valueTxt;

        public GameObject root;
        public UIHighLightEffect highLightEffect;
        public GhostSpeekHandler ghostSpeek;
        public SkeletonAnimation spySkAni;
        [NonSerialized]
        public AUITreeDept dept;

        /// <summary>
        /// Holds the icon's sorting order for the length of a drag; it is -1 until the first drag
        /// begins.
        /// </summary>
        int _iconImgOrder = -1;
        /// <summary>
        /// The three indices address Season2Data.Data.groups[group].depts[dept].members[member],
        /// and every read of the member goes through them, so they must stay valid after data
        /// changes.
        /// </summary>
        private int _groupIndex;
        private int _deptIndex;
        private int _memberIndex;
        public int groupIndex => _groupIndex;
        public int deptIndex => _deptIndex;
        public int memberIndex => _memberIndex;

        /// <summary>
        /// Taken from the pool once and then reused; when the member stops being special it is only
        /// deactivated, not returned.
        /// </summary>
        private GameObject _specialEffect;
        [NonSerialized]
        public bool banClick;
        public UITreeCavalier()
        {
        }

        private void Awake()
        {
            // Hands ghostSpeek to the highlight effect before any highlight or select call can
            // reach it.
            highLightEffect.ghostSpeek = ghostSpeek;
        }

        private void Start()
        {
            // The looping animation starts only if RefreshShow has already made the spy object
            // active.
            if (spySkAni.gameObject.activeSelf)
            {
                spySkAni.PlayAnimation("xh", true);
            }
        }


        /// <summary>
        /// Does the same as Init: stores the indices, then redraws from the data.
        /// </summary>
        public void SetNewGroupAndDeptIndex(int groupIndex, int deptIndex, int memberIndex)
        {

            _groupIndex = groupIndex;
            _deptIndex = deptIndex;
            _memberIndex = memberIndex;

            RefreshShow();

        }

        public void RefreshShow()
        {

            var dept = Season2Data.Data.groups[_groupIndex].depts[_deptIndex];
            var member = dept.members[_memberIndex];

            // The member value comes from its department's design and is rounded to one decimal,
            // so 7.26 shows as "7.3".
            var value = Math.Round(SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName).CalMemberValue(member), 1);

            valueTxt.text = value.ToString();

            if (member.special)
            {
                // Only the first special refresh takes an object from the pool; later ones move
                // and re-enable the same object.
                if (_specialEffect == null)
                {
                    _specialEffect = AMonoPool<SpecialGhostEffectPool, CommonPoolObj>.instance.GetFromPool().gameObject;
                }
                _specialEffect.transform.SetParent(transform);
                _specialEffect.transform.localScale = Vector3.one;
                _specialEffect.transform.position = this.iconImg.transform.position;
                _specialEffect.SetActive(true);

                var design = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(member.nameSet.name);

                // With no special design or no icon, the sprite keeps whatever the cell showed
                // before.
                if (design != null && design.icon != null)
                {
                    this.iconImg.sprite = design.icon;
                }

            }
            else
            {
                if (_specialEffect != null)
                {
                    _specialEffect.SetActive(false);
                }
                // Normal members take their icon from iconIndex and nameSet.mainP. A null sprite
                // also leaves the previous one in place.
                var sprite = SingletonConfig<Season2Config>.instance.GetGhostIcon(member.iconIndex, member.nameSet.mainP);

                if (sprite != null)
                {
                    this.iconImg.sprite = sprite;
                }
            }

            // The spy animation is visible only when the member is both a spy and leaked; every
            // other case hides it.
            if (member.spy)
            {
                //间谍加是否泄漏
                if (member.leak)
                {
                    this.spySkAni.gameObject.SetActive(true);
                }
                else
                {
                    this.spySkAni.gameObject.SetActive(false);
                }
            }
            else
            {
                this.spySkAni.gameObject.SetActive(false);
            }

            // The icon's local scale is set to the sprite's pixelsPerUnit, so a sprite at 100
            // pixels per unit gets scale 100.
            if (this.iconImg.sprite != null)
            {
                var pixScale = this.iconImg.sprite.pixelsPerUnit;
                this.iconImg.transform.localScale = Vector3.one * pixScale;
            }

        }

        public void Init(int groupIndex, int deptIndex, int memberIndex)
        {

            _groupIndex = groupIndex;
            _deptIndex = deptIndex;
            _memberIndex = memberIndex;

            RefreshShow();
        }

        #region 

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // The order is saved and raised to 500 so the icon draws above other cells while
            // dragged; OnEndDrag restores it.
            _iconImgOrder = iconImg.sortingOrder;
            iconImg.sortingOrder = 500;
            UITreeDragTool.instance.BeginDrag(this, this.transform, eventData, true);

        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
        }

        //当光标进入格子，该格子高亮 
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            var obj = UITreeDragTool.instance.dragingObj;

            if (obj != null)
            {

                // Only free-list items and other tree cells trigger the highlight, even though
                // OnDrop also accepts training cavaliers.
                if (obj is UIFreeListItem || obj is UITreeCavalier)
                {
                    if (!highLightEffect.isHighLighted)
                    {
                        HighLight(true);

                        // Removing before adding keeps a single subscription when the pointer
                        // enters this cell more than once in one drag.
                        UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
                        UITreeDragTool.instance.onEndDragEvent += OnDragToolEndDrag;
                    }


                }
            }
        }

        //当光标离开格子，该格子取消高亮
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (
                UITreeDragTool.instance.dragingObj != null &&
                highLightEffect.isHighLighted
            )
            {

                HighLight(false);

                // The highlight is gone, so the end-of-drag cleanup is no longer needed.
                UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;

            }
        }

        private void OnDragToolEndDrag()
        {

            // One-shot handler: it unsubscribes itself first, then clears any remaining highlight
            // when the drag ends elsewhere.
            UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;


            if (this.highLightEffect.isHighLighted)
            {
                HighLight(false);
            }

        }

        //拖动结束
        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            iconImg.sortingOrder = _iconImgOrder;
            UITreeDragTool.instance.EndDrag();

            // hasDrop is read after EndDrag, and when set, the dragged cell, not the drop target,
            // is reported through onDeleteEvent.
            if (UITreeDragTool.instance.hasDrop)
            {

                if (onDeleteEvent != null)
                {
                    onDeleteEvent(this);
                }


            }

            // Whatever the outcome, the free list's highlight is hidden and the scale is reset to
            // one.
            UIFreeList.instance._highLight.SetActive(false);
            this.transform.localScale = Vector3.one;


        }



        //点击格子
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (banClick)
                return;

            // The member is looked up again from the stored indices at click time, so the canvas
            // shows current data.
            var member = Season2Data.Data.groups[this.groupIndex].depts[this.deptIndex].members[this.memberIndex];

            // OnSureDelete is passed as the confirm callback. The hide handler uses
            // remove-then-add so repeated clicks keep one subscription.
            AComCanvas<CavalierInfoCanvas>.instance.Show(member, OnSureDelete);
            AComCanvas<CavalierInfoCanvas>.instance.onHideEvent -= OnCanvasHide;
            AComCanvas<CavalierInfoCanvas>.instance.onHideEvent += OnCanvasHide;

            this.Select(true);
            Season2UIDeptTree.instance.AlignView(this.transform);
        }

        void OnCanvasHide()
        {
            // IsNullInstance is checked before the canvas is touched; selection is cleared in
            // either case.
            if (!AComCanvas<CavalierInfoCanvas>.IsNullInstance())
            {
                AComCanvas<CavalierInfoCanvas>.instance.onHideEvent -= OnCanvasHide;
            }

            this.Select(false);
        }

        void OnSureDelete()
        {

            //新增预制体
            AMonoPool<DelGhostEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(
                this.transform.position,
                Season2UIDeptTree.instance.transform);

            // The effect plays before the data changes. The member is then disbanded and saved,
            // and only after that are listeners told.
            DeptDao.DisbandMember(this.groupIndex, this.deptIndex, this.memberIndex);
            Season2Dao.Save(false);

            onDeleteEvent?.Invoke(this);


        }

        #endregion

        public void SpyLeakAni()
        {
            this.spySkAni.gameObject.SetActive(true);
            // Plays "cf" once, and its completion callback switches back to the looping "xh".
            this.spySkAni.PlayAnimation("cf", false, () =>
            {
                spySkAni.PlayAnimation("xh", true);
            });
        }


        public void Select(bool value)
        {
            highLightEffect.Select(value);
        }
        public void HighLight(bool value)
        {
            highLightEffect.HighLight(value);

            // The animation changes only when the spy object is active and its AnimationState
            // exists.
            if (this.spySkAni.gameObject.activeSelf && this.spySkAni.AnimationState != null)
            {
                if (value)
                {
                    this.spySkAni.PlayAnimation("xz", true);
                }
                else
                {
                    this.spySkAni.PlayAnimation("xh", true);
                }
            }
        }


        //我们正拖放到的当前对象上。
        void IDropHandler.OnDrop(PointerEventData eventData)
        {
            var obj = UITreeDragTool.instance.dragingObj;

            if (obj != null)
            {
                if (obj is UIFreeListItem)
                {
                    var item = (UIFreeListItem)(obj);

                    var memberIndex = item.index;

                    // An index of -1 means the dragged item holds no free member, so nothing is
                    // swapped.
                    if (memberIndex == -1)
                    {
                        return;
                    }

                    DeptDao.SwitchCavalierToFree(
                        this.groupIndex, this.deptIndex, this.memberIndex, memberIndex);

                    Season2Dao.Save(false);

                    // Each swap branch clears restoreLocation once the data has changed, before
                    // RestoreDragRootLocation is called.
                    UITreeDragTool.instance.restoreLocation = false;

                    // After the switch, the free slot at memberIndex holds the member that left
                    // this cell, so the item is rebuilt from it.
                    item.Init(Season2Data.Data.freeMembers[memberIndex]);

                    this.RefreshShow();

                    // aPos is where the item was dropped. Restoring the drag root gives its home,
                    // aTargetPos. Both views are then placed at each other's spot and tweened home
                    // over 0.3 s, so they appear to trade places.
                    var aPos = item.root.transform.position;
                    UITreeDragTool.instance.RestoreDragRootLocation();
                    var aTargetPos = item.root.transform.position;

                    var bPos = this.transform.localPosition;


                    item.root.transform.position = this.transform.position;
                    this.transform.position = aPos;


                    item.root.transform.DOKill();
                    item.root.transform.DOMove(aTargetPos, .3f).UseCustomTimeScale();
                    this.transform.DOKill();
                    this.transform.DOLocalMove(bPos, .3f).UseCustomTimeScale();

                    AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(
                      this.transform.position,
                      this.dept.transform);

                }
                else if (obj is UITreeCavalier)
                {
                    var item = (UITreeCavalier)(obj);

                    // Swaps the two tree members' data. Both cells keep their indices, so each
                    // refresh then shows the other's member.
                    DeptDao.SwitchCavalierBetweenDept(
                        this.groupIndex, this.deptIndex, this.memberIndex,
                        item.groupIndex, item.deptIndex, item.memberIndex
                        );

                    Season2Dao.Save(false);

                    UITreeDragTool.instance.restoreLocation = false;


                    item.RefreshShow();
                    this.RefreshShow();

                    var aPos = item.transform.position;
                    UITreeDragTool.instance.RestoreDragRootLocation();
                    // Local positions are tween targets here, because both cells keep their own
                    // parents inside the tree.
                    var aLoacalPos = item.transform.localPosition;

                    var bLoacalPos = this.transform.localPosition;


                    item.transform.position = this.transform.position;
                    this.transform.position = aPos;


                    item.transform.DOKill();
                    item.transform.DOLocalMove(aLoacalPos, .3f).UseCustomTimeScale();
                    this.transform.DOKill();
                    this.transform.DOLocalMove(bLoacalPos, .3f).UseCustomTimeScale();

                    AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(
                      this.transform.position,
                      this.dept.transform);
                }
                else if (obj is TrainingCavalier)
                {

                    OnDropTrainingMember();

                }
                else
                {
                    ((UITreeDept)(this.dept)).OnDrop(eventData);

                }
            }
        }

        void OnDropTrainingMember()
        {


            // A training cavalier is addressed only by group and department index, with no member
            // index.
            var fromTrainingCtrl = (TrainingCavalier)(UITreeDragTool.instance.dragingObj);

            DeptDao.SwitchTrainingAndDeptMember(
                 fromTrainingCtrl.groupIndex, fromTrainingCtrl.deptIndex
                , this.groupIndex, this.deptIndex, this.memberIndex
            );


            Season2Dao.Save(false);

            UITreeDragTool.instance.restoreLocation = false;

            fromTrainingCtrl.RefreshShow();
            this.RefreshShow();

            var aPos = fromTrainingCtrl.root.transform.position;
            UITreeDragTool.instance.RestoreDragRootLocation();
            var aTargetPos = fromTrainingCtrl.root.transform.position;
            var bPos = this.transform.position;


            // Each start position is remapped through ChangePosWithSameScreenPos so it matches the
            // other view's screen spot under its own canvas; the world-space tweens then carry
            // both views home.
            fromTrainingCtrl.root.transform.position = ChangePosWithSameScreenPos(bPos, fromTrainingCtrl.root.transform);
            this.transform.position = ChangePosWithSameScreenPos(aPos, this.transform);



            fromTrainingCtrl.root.transform.DOKill();
            fromTrainingCtrl.root.transform.DOMove(aTargetPos, .3f).UseCustomTimeScale();
            this.transform.DOKill();
            this.transform.DOMove(bPos, .3f).UseCustomTimeScale();

            AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(
                this.transform.position,
                this.dept.transform);


        }



        /// <summary>
        /// Projects a world point to screen through the camera of the target's root Canvas, sets
        /// depth to that canvas's planeDistance, and converts it back to world space. The root must
        /// have a Canvas with a worldCamera.
        /// </summary>
        private static Vector3 ChangePosWithSameScreenPos(Vector3 wFromPos, Transform to)
        {
            var canvas = to.root.GetComponent<Canvas>();
            Vector3 sPos = canvas.worldCamera.WorldToScreenPoint(wFromPos);
            sPos.z = canvas.planeDistance;
            return canvas.worldCamera.ScreenToWorldPoint(sPos);
        }



        private void OnDestroy()
        {

            // Stops any running swap tween so none keeps driving a destroyed transform.
            transform.DOKill();


        }


        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // The click sound plays on pointer down, so it fires before OnPointerClick and also at
            // the start of a drag.
            JalmeDex.Ex.fmod_play("",
                "event:/ghost/click_ghost"
         );
        }
    }
}
