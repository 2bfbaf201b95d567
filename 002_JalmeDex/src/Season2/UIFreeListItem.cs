/*
 * One slot in the free-member list, showing a CavalierEntity or an empty slot. It is a drag source
 * and a drop target. A drag starting more than 10° off horizontal hands the item to
 * UITreeDragTool; flatter motion scrolls the list instead. Tree or training members dropped here
 * go through DeptDao: they trade with a filled slot or move into the free list when the slot is
 * empty. Clicking opens CavalierInfoCanvas, whose hide event clears the selection. Deletions call
 * the DAO, save, then raise onDeleteEvent.
 */
using System;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
    /// <summary>
    /// 自由列表项
    /// </summary>
    public class UIFreeListItem : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler,
        IPointerClickHandler, IDropHandler,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        /// <summary>
        /// Raised after a confirmed delete, by the second callback given to the info canvas, and
        /// when a drag of this item ends in a drop.
        /// </summary>
        public Action<UIFreeListItem> onDeleteEvent;

        public GameObject root;

        // 外观相关
        public GhostSpeekHandler ghostSpeek;
        public UIHighLightEffect highLightEffect;
        public Image imgSlot; // 栏位图
        public Image iconImg; // 头像
        public Transform img_legend; // 图标
        public Text txt_lv; // 等级

        private GameObject _specialEffect;

        private CavalierEntity _entity;

        /// <summary>
        /// Looked up with IndexOf on every read, so it follows list changes; -1 for an empty slot
        /// or an entity no longer in freeMembers.
        /// </summary>
        public int index
        {
            get
            {
                if (_entity == null) return -1;
                return Season2Data.Data.freeMembers.IndexOf(_entity);
            }
        }

        private bool _slotIsEmpty => _entity == null;

        private void Awake()
        {
            highLightEffect.ghostSpeek = ghostSpeek;
        }

        public void RefreshShow()
        {
            imgSlot.gameObject.to(_slotIsEmpty);
            this.root.gameObject.to(!_slotIsEmpty);
            // Exceptions from toggling the special effect are swallowed so the rest of the refresh
            // still runs.
            try
            {
                if (_specialEffect != null)
                {
                    Shimmer.Helper.SetActive(_specialEffect, !_slotIsEmpty, false);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            if (_slotIsEmpty) return;
            var e = _entity;
            if (e.special)
            {
                // The pooled effect is fetched once and kept; later refreshes reparent and
                // reposition the same object.
                if (_specialEffect == null)
                {
                    _specialEffect = AMonoPool<SpecialGhostEffectPool, CommonPoolObj>.instance.GetFromPool()
                        .gameObject;
                }

                _specialEffect.transform.SetParent(transform);
                _specialEffect.transform.localScale = Vector3.one;
                _specialEffect.transform.position = iconImg.transform.position;
                _specialEffect.SetActive(true);
                // A special design found by name replaces the icon only when it has one; otherwise
                // the previous sprite stays.
                var sd = Season2Config.instance.GetSpecialDesignByName(e.name);
                if (sd != null)
                {
                    if (sd.icon != null)
                    {
                        iconImg.sprite = sd.icon;
                    }
                }
            }
            else
            {
                if (_specialEffect != null)
                {
                    _specialEffect.SetActive(false);
                }

                // A null icon lookup keeps whatever sprite the image already had.
                var icon = Season2Config.instance.GetGhostIcon(e.iconIndex, e.nameSet.mainP);
                if (icon != null) iconImg.sprite = icon;
            }

            if (iconImg.sprite != null)
            {
                var scaleInUnity = iconImg.sprite.pixelsPerUnit;
                // The scale pairs with the small sizeDelta values below: at 100 pixels per unit,
                // 1.25 spans 125 local units, and 1.85 for legends spans 185.
                iconImg.transform.localScale = Vector3.one * scaleInUnity;
            }

            img_legend.gameObject.to(_entity.IsLegend);
            var rt = iconImg.GetComponent<RectTransform>();
            if (_entity.IsLegend)
            {
                rt.sizeDelta = new Vector2(1.85f, 1.85f);
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 16);
            }
            else
            {
                rt.sizeDelta = new Vector2(1.25f, 1.25f);
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 11.7f);
            }

            txt_lv.text = string.Format("Lv.{0}", _entity.lv);
            highLightEffect.defaultColor = Season2Config.instance.deptColorSet.freeGhostDefault;
            highLightEffect.selectColor = Season2Config.instance.deptColorSet.freeGhostSelected;
            // Reapplies the current highlight state so the colours just assigned take effect at
            // once.
            HighLight(highLightEffect.isHighLighted);
        }

        /// <summary>
        /// A null entity makes this an empty slot.
        /// </summary>
        public void Init(CavalierEntity entity)
        {
            this._entity = entity;
            RefreshShow();
        }

        #region 拖动

        /// <summary>
        /// Any open info canvas closes as soon as a drag begins.
        /// </summary>
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (!AComCanvas<CavalierInfoCanvas>.IsNullInstance())
                AComCanvas<CavalierInfoCanvas>.instance.Hide();
            // 移动角度正切余切值 = y/x
            var dxy = eventData.delta.x != 0 ? eventData.delta.y / eventData.delta.x : float.MaxValue;
            // 判定偏移角度
            var tan10 = Mathf.Tan(10 * Mathf.Deg2Rad);
            // Delta (10, 1) gives 0.1, below tan 10° ≈ 0.176, so it scrolls; delta (10, 5) gives
            // 0.5 and drags the item. An empty slot always scrolls.
            isDrag = !_slotIsEmpty && Mathf.Abs(dxy) > tan10;
            if (isDrag) // 横向滑动开始
            {
                UITreeDragTool.instance.BeginDrag(this, transform, eventData, true);
            }
            else // 纵向滑动
            {
                UITreeDragTool.instance.OnBeginDragScrollRect(eventData);
            }
        }

        /// <summary>
        /// Decided once in OnBeginDrag and read by OnDrag and OnEndDrag, so a gesture stays a drag
        /// or a scroll until it ends.
        /// </summary>
        private bool isDrag;

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!isDrag)
            {
                UITreeDragTool.instance.OnDragScrollRect(eventData);
            }
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (!isDrag)
            {
                UITreeDragTool.instance.OnEndDragScrollRect(eventData);
                return;
            }

            UITreeDragTool.instance.EndDrag();
            // hasDrop is set by the drop target that took the member; FreeDeptMember and the
            // training branch below set it. Only then is onDeleteEvent raised.
            if (UITreeDragTool.instance.hasDrop)
            {
                if (onDeleteEvent != null) onDeleteEvent(this);
            }
        }

        #endregion

        #region 点击

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) // 点击
        {
            // Empty slots ignore clicks; the public OnClick does no such check.
            if (_slotIsEmpty) return;
            OnClick();
        }

        public void OnClick()
        {
            // 显示信息面板
            AComCanvas<CavalierInfoCanvas>.instance.Show(_entity,
                OnSureDelete,
                () => { onDeleteEvent(this); }
            );
            // Removing before adding keeps at most one subscription from this item, however often
            // it is clicked.
            AComCanvas<CavalierInfoCanvas>.instance.onHideEvent -= OnCanvasHide;
            AComCanvas<CavalierInfoCanvas>.instance.onHideEvent += OnCanvasHide;
            Select(true);
        }

        private void OnCanvasHide()
        {
            // Unsubscribes so the next click re-registers cleanly, then clears the selection.
            if (!AComCanvas<CavalierInfoCanvas>.IsNullInstance())
                AComCanvas<CavalierInfoCanvas>.instance.onHideEvent -= OnCanvasHide;
            Select(false);
        }

        private void OnSureDelete()
        {
            AMonoPool<DelGhostEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(transform.position,
                UIFreeList.instance.transform);
            // The effect plays at this item's position before the member is removed at index.
            FreeListDao.DisbandMember(index);
            Season2Dao.Save(false);
            onDeleteEvent?.Invoke(this);
        }

        #endregion

        #region 释放

        void IDropHandler.OnDrop(PointerEventData eventData)
        {
            var dragingObj = UITreeDragTool.instance.dragingObj;
            if (dragingObj == null) return;
            // Only tree and training members are handled; other dragged objects are ignored.
            switch (dragingObj)
            {
                // 收到其他树形列表角色 
                case UITreeCavalier _:
                {
                    // A filled slot trades with the dropped member; an empty slot, index -1, takes
                    // it into the free list.
                    if (index >= 0)
                    {
                        OnDropDeptMember();
                    }
                    else
                    {
                        FreeDeptMember();
                    }

                    break;
                }
                case TrainingCavalier _:
                    OnDropTrainingMember();
                    break;
            }
        }

        /// <summary>
        /// 将列表单位分配至自由列表
        /// </summary>
        private void FreeDeptMember()
        {
            var unit = (UITreeCavalier) UITreeDragTool.instance.dragingObj;
            // 处理数据
            DeptDao.DeleteMemberToFreeList(unit.groupIndex, unit.deptIndex, unit.memberIndex);
            Season2Dao.Save(false);
            // 释放
            UITreeDragTool.instance.hasDrop = true;
            UIFreeList.instance.CreateNewAddMember();
        }

        private void OnDropDeptMember()
        {
            // 获取数据
            var sourceData = (UITreeCavalier) UITreeDragTool.instance.dragingObj;
            // Captured before the data change; the slot is then re-initialized from whatever
            // freeMembers holds at that index.
            var targetCavalierIndex = index;
            // 处理数据
            DeptDao.SwitchCavalierToFree(sourceData.groupIndex, sourceData.deptIndex, sourceData.memberIndex, index);
            Season2Dao.Save(false);

            // 刷新显示
            UITreeDragTool.instance.restoreLocation = false;
            UITreeDragTool.instance.restoreLocation = false;
            sourceData.RefreshShow();
            Init(Season2Data.Data.freeMembers[targetCavalierIndex]);
            // 还原原有相关显示 交换
            var dropOld = sourceData.transform.position;
            UITreeDragTool.instance.RestoreDragRootLocation();
            var dropNew = sourceData.transform.position;
            var dragOld = transform.position;
            sourceData.transform.position = dragOld;
            transform.position = dropOld;

            // Killing earlier tweens keeps a quick second drop from leaving two moves on one
            // transform.
            sourceData.transform.DOKill();
            sourceData.transform.DOMove(dropNew, 0.3f).UseCustomTimeScale();
            transform.DOKill();
            transform.DOMove(dragOld, 0.3f).UseCustomTimeScale();

            // 播放特效
            AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance
                .PlayEffectAtPos(transform.position, UIFreeList.instance.transform);
        }

        private void OnDropTrainingMember()
        {
            // 获取数据
            var sourceData = (TrainingCavalier) UITreeDragTool.instance.dragingObj;
            // A filled slot trades with the training member; an empty slot moves it into the free
            // list.
            if (index != -1)
            {
                // 处理数据 交换
                var targetCavalierIndex = index;
                DeptDao.MoveFreeMemberToTraining(index, sourceData.groupIndex, sourceData.deptIndex);
                Season2Dao.Save(false);
                // 刷新显示
                UITreeDragTool.instance.restoreLocation = false;
                sourceData.RefreshShow();
                Init(Season2Data.Data.freeMembers[targetCavalierIndex]);
                // 还原原有相关显示 交换
                var dropOld = sourceData.root.transform.position;
                UITreeDragTool.instance.RestoreDragRootLocation();
                var dropNew = sourceData.root.transform.position;
                var dragOld = transform.position;
                // Positions are re-expressed on each receiving transform's root canvas at the same
                // screen point, as the two items may sit under canvases with different cameras or
                // plane distances.
                sourceData.root.transform.position = ChangePosWithSameScreenPos(dragOld, sourceData.root.transform);
                transform.position = ChangePosWithSameScreenPos(dropOld, transform);
                sourceData.root.transform.DOKill();
                sourceData.root.transform.DOMove(dropNew, 0.3f).UseCustomTimeScale();
                transform.DOKill();
                transform.DOMove(dragOld, 0.3f).UseCustomTimeScale();

                // 播放特效
                AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance
                    .PlayEffectAtPos(transform.position, UIFreeList.instance.transform);
            }
            else
            {
                // 处理数据
                DeptDao.DeleteTrainingMemberToFreeList(sourceData.groupIndex, sourceData.deptIndex);
                Season2Dao.Save(false);
                // 释放
                UITreeDragTool.instance.hasDrop = true;
                UIFreeList.instance.CreateNewAddMember();
            }
        }

        /// <summary>
        /// 将信息改为拥有相同屏幕位置的重心
        /// 主要为了定位（页面动态生成的情况）
        /// </summary>
        private static Vector3 ChangePosWithSameScreenPos(Vector3 wFromPos, Transform to)
        {
            var canvas = to.root.GetComponent<Canvas>();
            var fromScreen = canvas.worldCamera.WorldToScreenPoint(wFromPos);
            // Setting z to planeDistance puts the result on the target canvas plane, the same
            // mapping the speech bubbles use.
            fromScreen.z = canvas.planeDistance;
            var newPos = canvas.worldCamera.ScreenToWorldPoint(fromScreen);
            return newPos;
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // Only a tree member dragged over an unhighlighted slot triggers this; training
            // members do not.
            if (UITreeDragTool.instance.dragingObj != null && // 拖动中
                UITreeDragTool.instance.dragingObj is UITreeCavalier && // 拖动的对象是列表内单位
                !highLightEffect.isHighLighted // 未高亮
            )
            {
                HighLight(true);
                UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
                // Remove-then-add keeps one subscription, which clears the highlight if the drag
                // ends while the pointer is still over this slot.
                UITreeDragTool.instance.onEndDragEvent += OnDragToolEndDrag;
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            // Leaving during any drag unhighlights and drops the subscription, so a later end of
            // drag leaves this slot alone.
            if (UITreeDragTool.instance.dragingObj != null && highLightEffect.isHighLighted)
            {
                HighLight(false);
                UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            }
        }

        private void OnDragToolEndDrag() // 如果高亮了则取消
        {
            // Unsubscribes itself, so it runs once per drag.
            UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            if (highLightEffect.isHighLighted)
                HighLight(false);
        }

        #endregion

        public void Select(bool value)
        {
            highLightEffect.Select(value);
        }

        public void HighLight(bool value)
        {
            highLightEffect.HighLight(value);
        }

        private void OnDestroy()
        {
            // Stops any swap tween still driving this transform when the item is destroyed.
            this.transform.DOKill();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // The click sound plays on press, before a click or drag is decided.
            JalmeDex.Ex.fmod_play("", "event:/ghost/click_ghost");
        }
    }
}
