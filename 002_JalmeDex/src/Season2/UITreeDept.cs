/*
 * Shows one department of a group in the season tree and keeps its member views in step with the
 * season data. On init it rebuilds one member view per data member and places member i on star i
 * of the attached link manager, which also shows one extra star for the next free slot. Drops from
 * the drag tool are checked against capacity limits, applied to the data through the Dao classes,
 * saved, and then mirrored by adding a member view or by moving a department view. A click opens
 * an info panel and marks this department as selected. A static field lets only one department at
 * a time show the selected background effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Season2
{
    /// <summary>
    /// The link manager is required because member positions and rotations are read from its stars,
    /// and the linkManager getter only looks it up with GetComponent.
    /// </summary>
    [RequireComponent(typeof(UITreeDeptLinkManager))]
    public class UITreeDept : AUITreeDept,
        IDropHandler,
        IPointerClickHandler,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        /// <summary>
        /// Static, so the member prefab is loaded once and shared by every department instance
        /// through cavalierPre.
        /// </summary>
        private static UITreeCavalier _deptMemberPre;
        /// <summary>
        /// Holds the department that currently shows the selected background effect, so selecting
        /// another department can hide that effect first.
        /// </summary>
        private static UITreeDept    _nowSelectDept; // 全局一个选中效果

        public UITreeCavalier cavalierPre
        {
            get
            {
                if (_deptMemberPre == null)
                {
                    _deptMemberPre = ResLoader.Load<UITreeCavalier>("Prefabs_S2/deptMember");
                }

                return _deptMemberPre;
            }
        }

        public RectTransform         contentRoot;
        public UIHighLightEffect     highLightEffect;
        
        /// <summary>
        /// List position matches each member's memberIndex. OnInit adds members in data order, and
        /// OnDeleteMember shifts later indices down, so index i here is member i.
        /// </summary>
        protected List<UITreeCavalier> _nowMembers = new List<UITreeCavalier>();

        private DeptNameBar _nameBar;

        public List<UITreeCavalier> nowMembers
        {
            get { return _nowMembers; }
        }

        private DeptNameBar nameBar
        {
            get
            {
                if (_nameBar == null)
                {
                    // Passing true also finds the name bar while it is inactive.
                    _nameBar = GetComponentInChildren<DeptNameBar>(true);
                }

                return _nameBar;
            }
        }

        private UITreeDeptLinkManager _linkManager;
        protected UITreeDeptLinkManager linkManager
        {
            get
            {
                if (_linkManager == null)
                {
                    _linkManager = GetComponent<UITreeDeptLinkManager>();
                }
                return _linkManager;
            }
        }
        
        
        // ************************ 这两个一般作用到子类 ********************************
        protected override void OnSetNewGroupAndDeptIndex()
        {
            // Keeps each member's own memberIndex and replaces only the group and department
            // indices. RefreshAllMembers differs because it renumbers members by list position.
            foreach (UITreeCavalier cavalier in _nowMembers)
            {
                cavalier.SetNewGroupAndDeptIndex(groupIndex, deptIndex, cavalier.memberIndex);
            }
            RefreshAliasShow();
        }

        protected virtual void OnAddItem(UITreeCavalier item)
        {
        }

        protected virtual void OnDeleteItem(UITreeCavalier item)
        {
        }

        /// <summary>
        /// 包装一下cavalier
        /// </summary>
        /// <param name="cavalier"></param>
        protected virtual void WrapCavalier(UITreeCavalier cavalier)
        {
            // Deleting a member from its own view is routed back to this department, and its
            // highlight colors come from the color set of this department's design.
            // HighLight(false) then applies the default color right away.
            cavalier.onDeleteEvent = OnDeleteMember;
            cavalier.dept = this;
            var   p = cavalier.highLightEffect;
            DeptColorSetDomain colorSetDomain = SingletonConfig<Season2Config>.instance.deptColorSet.GetColor(deptDesign.colorType);
            p.defaultColor    = colorSetDomain.ghostDefault;
            p.selectColor     = colorSetDomain.ghostSelected;
            cavalier.HighLight(false);
        }

        /// <summary>
        /// 计算成员的位置
        /// </summary>
        /// <returns></returns>
        protected virtual Vector2 CalMemberPos(int index)
        {
            // Member i sits on star i, so a member index at or past stars.Length has no slot and
            // the array access throws.
            return (linkManager.stars[index].transform as RectTransform).anchoredPosition;
        }

        /// <summary>
        /// 计算成员的旋转
        /// </summary>
        /// <returns></returns>
        protected virtual Quaternion CalMemberRotation(int index)
        {
            return linkManager.stars[index].transform.localRotation;
        }
        // ************************************************

        public override void RefreshAliasShow()
        {
            nameBar.treeDept = this;
            nameBar.Refresh(groupIndex, deptIndex);
        }

        protected override void OnInit()
        {
            var dept = Season2Data.Data.groups[groupIndex].depts[deptIndex];

            RefreshAliasShow();

            //创建季后成员
            foreach (UITreeCavalier member in _nowMembers)
            {
                if (member != null)
                {
                    Destroy(member.gameObject);
                }
            }

            _nowMembers.Clear();
            var               ds     = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            // Builds one view per data member in data order, giving each view its data index i and
            // the slot with the same index.
            for (int i = 0; i < ds.members.Count; i++)
            {
                var              newItem = Instantiate(cavalierPre, contentRoot);
                newItem.gameObject.SetActive(true);
                
                WrapCavalier(newItem);
                newItem.Init(groupIndex, deptIndex, i);

                RectTransform memberRect = newItem.transform as RectTransform;
                var           targetPos  = CalMemberPos(i);
                memberRect.anchoredPosition = targetPos;
                memberRect.localRotation = CalMemberRotation(i);
                _nowMembers.Add(newItem);
                
                OnAddItem(newItem);
            }

            linkManager.Init(deptDesign);
            linkManager.ShowStar(_nowMembers.Count + 1);
        }

        public virtual void SmoothMoveMembersPos()
        {
            for (int i = 0; i < _nowMembers.Count; i++)
            {
                UITreeCavalier member = _nowMembers[i];
                if (member != null)
                {
                    // 平滑的重新计算位置和角度
                    var targetPos  = CalMemberPos(i);
                    var targetRota = CalMemberRotation(i);
                    var memberRect = member.transform as RectTransform;
                    // Kills any tween still running on this member so that repeated calls do not
                    // fight over its position and rotation; each move takes 0.3 seconds.
                    memberRect.DOKill();
                    memberRect.DOAnchorPos(targetPos, 0.3f, false).UseCustomTimeScale();
                    memberRect.DOLocalRotateQuaternion(targetRota, 0.3f).UseCustomTimeScale();
                }
            }
        }

        public void Delete()
        {
            // Raises the inherited delete event with this department; nothing happens if no
            // handler is subscribed.
            if (onDeleteEvent != null)
            {
                onDeleteEvent(this);
            }
        }

        /// <summary>
        /// Re-binds every member to this department and renumbers them by list position, then
        /// tweens each one to the slot for its new index.
        /// </summary>
        public void RefreshAllMembers()
        {
            for (int i = 0; i < _nowMembers.Count; i++)
            {
                UITreeCavalier member = _nowMembers[i];
                member.dept = this;
                member.onDeleteEvent = OnDeleteMember;
                member.SetNewGroupAndDeptIndex(groupIndex, deptIndex, i);
            }

            SmoothMoveMembersPos();
        }

        public void OnDeleteMember(UITreeCavalier item)
        {
            // The index is read before the item leaves the list. Later members then sit one place
            // lower in the list, and their memberIndex is lowered by one to match. For example,
            // deleting member 1 of 4 turns members 2 and 3 into 1 and 2 before they slide to their
            // new stars.
            int index = item.memberIndex;
            _nowMembers.Remove(item);
            OnDeleteItem(item);
            // The effect is placed at the item's world position but parented to the tree root, not
            // to the item that is destroyed on the next line.
            AMonoPool<DelGhostEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(item.transform.position, Season2UIDeptTree.instance.transform);
            Destroy(item.gameObject);
            for (int i = index; i < _nowMembers.Count; i++)
            {
                UITreeCavalier member = _nowMembers[i];
                member.SetNewGroupAndDeptIndex(groupIndex, deptIndex, member.memberIndex - 1);
            }

            SmoothMoveMembersPos();
            // Shrinks the visible stars and lines so that one free slot stays shown after the
            // removal.
            linkManager.ShowStar(_nowMembers.Count + 1);
        }

        private void CreateNewAddMember()
        {
            // Runs only after a Dao call has added the member to the data, so the new view takes
            // the last data index. For example, a department that had 2 members now counts 3, so
            // newindex is 2.
            int    newindex = Season2Data.Data.groups[groupIndex].depts[deptIndex].members.Count - 1;
            UITreeCavalier newItem = Instantiate(cavalierPre, contentRoot);
            newItem.gameObject.SetActive(true);
            WrapCavalier(newItem);
            newItem.Init(groupIndex, deptIndex, newindex);
           
            RectTransform memberRect = newItem.transform as RectTransform;
            var targetPos = CalMemberPos(newindex);
            // The new member is placed on its slot at once rather than tweened there.
            memberRect.anchoredPosition = targetPos;
            
            ((Transform) memberRect).localRotation = CalMemberRotation(newindex);
            _nowMembers.Add(newItem);
            OnAddItem(newItem);
            linkManager.ShowStar(_nowMembers.Count + 1);
            
            AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(newItem.transform.position, transform);
        }

        public void OnDrop(PointerEventData eventData)
        {
            DoOnDrop(eventData);
        }

        protected virtual void DoOnDrop(PointerEventData eventData)
        {
            // Dispatches on the type of the object the drag tool is carrying. On every accepted
            // drop it sets hasDrop to true so the drag tool's side knows the drop was taken.
            Object obj = UITreeDragTool.instance.dragingObj;
            
            if (obj != null)
            {
                if (obj is UIFreeListItem)
                {
                    if (Season2Canvas.instance.isInTrainGuide)
                    {
                        // 新手引导期间，只能拖入特定派系
                        return;
                    }
                    
                    DoDropFreeMember();
                }
                else if (obj is TrainingCavalier)
                {
                    // 从训练场拖拽拖放
                    DoDropTrainingMember();
                }
                else if (obj is UITreeCavalier) //操作派系成员
                {
                    UITreeCavalier dragCavalier = (UITreeCavalier) obj;
                    // Dropping a member onto the department it already belongs to changes nothing.
                    if (dragCavalier.deptIndex != deptIndex || dragCavalier.groupIndex != groupIndex)
                    {
                        // A moved member is already counted in the total count; the group limit
                        // matters only when it comes from another group.
                        if (Season2Data.Data.groups[groupIndex].depts[deptIndex].members.Count >=
                            SingletonConfig<Season2Config>.instance.data.maxDeptPersonCount)
                        {
                            JalmeDex.Ex.showTip(Ex.local("s2_dept_member_full"));
                        }
                        else if (dragCavalier.groupIndex != groupIndex &&
                                 Season2Dao.GetGroupMemberCount(groupIndex) >= Season2Data.Data.groups[groupIndex].leader.property.lead)
                        {
                            JalmeDex.Ex.showTip(Ex.local("s2_group_ghost_full"));
                        }
                        else
                        {
                            JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed");
                            // The data is moved and saved first, and then a view is added here.
                            // The source department's view is not changed in this method.
                            DeptDao.MoveMemberBetweenDepts(dragCavalier.groupIndex, dragCavalier.deptIndex, dragCavalier.memberIndex, groupIndex, deptIndex);
                            Season2Dao.Save();
                            UITreeDragTool.instance.hasDrop = true;

                            CreateNewAddMember();
                        }
                    }
                }
                else if (obj is AUITreeDept) //操作派系
                {
                    AUITreeDept dragDept = (AUITreeDept) obj;
                    // Dragging a department onto another department of the same group reorders the
                    // departments within that group, and the group view moves the dragged
                    // department to this index.
                    if (dragDept.deptIndex != deptIndex && dragDept.groupIndex == groupIndex)
                    {
                        JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed");
                        GroupDao.MoveDeptInSameGroup(dragDept.groupIndex, dragDept.deptIndex, deptIndex);
                        Season2Dao.Save();
                        this.group.MoveDeptToPos(dragDept, deptIndex);
                        UITreeDragTool.instance.hasDrop = true;
                    }
                    else
                    {
                        JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed");
                        // Otherwise the dragged department is inserted right after this one. For
                        // example, dropping it on department 2 moves it to index 3 of this group.
                        int targetIndex = deptIndex + 1;
                        GroupDao.MoveDeptBetweenGroup(dragDept.groupIndex, dragDept.deptIndex, groupIndex, targetIndex);
                        Season2Dao.Save();
                        UITreeGroup.MoveDeptToGroup(dragDept, group, targetIndex);
                        UITreeDragTool.instance.hasDrop = true;
                    }
                }
            }
        }

        private void DoDropFreeMember()
        {
            Object      obj     = UITreeDragTool.instance.dragingObj;
            GroupEntity curGroup = Season2Data.Data.groups[groupIndex];
            // Three limits are checked in order: the department size, the group limit taken from
            // the leader's lead property, and the total member count. The first limit that fails
            // shows its tip and leaves the data unchanged. For example, with lead 5 and 5 members
            // already in the group, the group-full tip is shown.
            if (Season2Data.Data.groups[groupIndex].depts[deptIndex].members.Count >=
                    SingletonConfig<Season2Config>.instance.data.maxDeptPersonCount)
            {
                JalmeDex.Ex.showTip(Ex.local("s2_dept_member_full"));
            }
            else if (Season2Dao.GetGroupMemberCount(groupIndex) >= curGroup.leader.property.lead)
            {
                JalmeDex.Ex.showTip(Ex.local("s2_group_ghost_full"));
            }
            else if (Season2Dao.GetAllMemberCount() >= SingletonConfig<Season2Config>.instance.data.maxPersonCount)
            {
                JalmeDex.Ex.showTip(Ex.local("s2_total_ghost_full"));
            }
            else
            {
                JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed");
                UIFreeListItem dragMember = (UIFreeListItem) obj;
                // The free-list entry is identified by the dragged item's index.
                DeptDao.AddMemberFromFreeList(groupIndex, deptIndex, dragMember.index);
                Season2Dao.Save();
                UITreeDragTool.instance.hasDrop = true;

                CreateNewAddMember();
            }
        }
        
        private void DoDropTrainingMember()
        {
            Object      obj     = UITreeDragTool.instance.dragingObj;
            GroupEntity curGroup = Season2Data.Data.groups[groupIndex];
            // Applies the same three limits, in the same order, as a drop from the free list.
            if (Season2Data.Data.groups[groupIndex].depts[deptIndex].members.Count >= SingletonConfig<Season2Config>.instance.data.maxDeptPersonCount)
            {
                JalmeDex.Ex.showTip(Ex.local("s2_dept_member_full"));
            }
            else if (Season2Dao.GetGroupMemberCount(groupIndex) >= curGroup.leader.property.lead)
            {
                JalmeDex.Ex.showTip(Ex.local("s2_group_ghost_full"));
            }
            else if (Season2Dao.GetAllMemberCount() >= SingletonConfig<Season2Config>.instance.data.maxPersonCount)
            {
                JalmeDex.Ex.showTip(Ex.local("s2_total_ghost_full"));
            }
            else
            {
                JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed");
                TrainingCavalier dragMember = (TrainingCavalier) obj;
                // The source of the move is taken from the training member's own group and
                // department indices.
                DeptDao.MoveTrainingMemberToDept(dragMember.groupIndex, dragMember.deptIndex, groupIndex, deptIndex);
                Season2Dao.Save();
                UITreeDragTool.instance.hasDrop = true;

                CreateNewAddMember();
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // 获得左下角详情面板
            var deptEntity = Season2Data.Data.groups[groupIndex].depts[deptIndex];
            // Uses the info canvas that the department's design provides, found by the
            // department's name. It falls back to the common canvas when there is no design or the
            // design returns none.
            var config = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptEntity.deptName);
            IDeptInfoCanvas infoCanvas = null;
            if (config != null)
            {
                infoCanvas = config.GetDeptInfoCanvas();
            }
            if (infoCanvas is null)
            {
                infoCanvas = AComCanvas<CommonDeptInfoCanvas>.instance;
            }
            
            infoCanvas.Show(this);
            infoCanvas.SetOnDeleteEvent(RemoveCB);
            infoCanvas.SetOnHideEvent(OnHideCanvas);
            // Selecting a new department hides the previous one's effect first. Clicking the
            // selected department again only brings back its effect if hiding the panel had
            // released it.
            if (_nowSelectDept != this)
            {
                if (_nowSelectDept != null)
                {
                    _nowSelectDept.HideBgEffect();
                }

                _nowSelectDept = this;
                ShowBgEffect();
            }
            else if (_bgEffect == null)
            {
                ShowBgEffect();
            }

            Season2UIDeptTree.instance.AlignView(transform);
        }

        private void OnHideCanvas(AUITreeDept other)
        {
            // Only reacts when the hidden panel was showing this department. _nowSelectDept still
            // points here afterwards, so the next click on this department takes the branch that
            // shows the effect again.
            if (other == this && !_isRemoved)
            {
                HideBgEffect();
            }
        }

        private void RemoveCB(int groupIndex, int deptIndex)
        {
            // The indices passed in are ignored; this department's own delete event is raised.
            Delete();
        }

        private CommonPoolObj _bgEffect;
        /// <summary>
        /// Set in OnDestroy so that showing or hiding the background effect does nothing once this
        /// department is being destroyed.
        /// </summary>
        private bool          _isRemoved;

        private void ShowBgEffect()
        {
            if (_isRemoved)
            {
                return;
            }

            bg.DOKill();
            // The background fades to 0.3 alpha while selected, and HideBgEffect fades it back to
            // 1.
            bg.DOFade(0.3f, 0.3f).UseCustomTimeScale();
            if (_bgEffect == null)
            {
                // The effect is taken from the pool by this department's color type only when none
                // is held. HideBgEffect releases it and clears the field.
                _bgEffect = TreeDeptBgEffectPool.instance.GetFromPool(deptDesign.colorType);
            }

            // The effect is reparented under dragRoot with its scale and rotation reset, so it
            // moves with the department's content.
            _bgEffect.transform.SetParent(dragRoot);
            _bgEffect.transform.localScale = Vector3.one;
            _bgEffect.transform.localRotation = Quaternion.identity;
            if (bgEffectPos != null)
            {
                _bgEffect.transform.localPosition = bgEffectPos.localPosition;
            }
            else
            {
                _bgEffect.transform.localPosition = Vector3.one;
            }

            _bgEffect.gameObject.SetActive(true);
        }

        private void HideBgEffect()
        {
            if (_isRemoved)
            {
                return;
            }

            if (_bgEffect != null)
            {
                _bgEffect.Release();
                _bgEffect = null;
            }

            bg.DOKill();
            bg.DOFade(1f, 0.3f).UseCustomTimeScale();
        }

        public override void ShowNewCreateEffect()
        {
            StartCoroutine(DoShowCreateEffect());
        }

        private IEnumerator DoShowCreateEffect()
        {
            // Hides the content, plays the creation sound and effect, and snaps this department to
            // its desired anchor position. Time t counts unscaled time across both loops, so the
            // view is aligned after about 0.1 seconds and the content reappears at about 0.6
            // seconds in total.
            dragRoot.gameObject.SetActive(false);
            JalmeDex.Ex.fmod_play("", "event:/ghost/dept_create");
            AMonoPool<NewDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(bg.transform.position, transform);
            (transform as RectTransform).anchoredPosition = desiredAnchorPos;

            float t = 0;
            while (true)
            {
                t += Time.unscaledDeltaTime;
                if (t > 0.1f)
                {
                    break;
                }

                yield return null;
            }

            Season2UIDeptTree.instance.AlignView(transform);

            while (true)
            {
                t += Time.unscaledDeltaTime;
                if (t > 0.6f)
                {
                    break;
                }

                yield return null;
            }

            dragRoot.gameObject.SetActive(true);
        }


        #region 高亮

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            Object dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                // Only free-list items and tree members light this department up; training members
                // and departments do not. The handler is removed before it is added so that it
                // stays registered once, however many times the pointer enters.
                if (dragObj is UIFreeListItem || dragObj is UITreeCavalier)
                {
                    
                    if (!highLightEffect.isHighLighted)
                    {
                        HighLight(true);
                        UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
                        UITreeDragTool.instance.onEndDragEvent += OnDragToolEndDrag;
                    }
                }
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            // Leaving the department during a drag clears the highlight and drops the end-of-drag
            // handler.
            if (UITreeDragTool.instance.dragingObj != null && highLightEffect.isHighLighted)
            {
                HighLight(false);
                UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            }
        }

        public void HighLight(bool value)
        {
            highLightEffect.HighLight(value);
        }

        private void OnDragToolEndDrag()
        {
            // The handler removes itself so it runs once for each drag that entered this
            // department.
            UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            if (highLightEffect.isHighLighted)
            {
                HighLight(false);
            }
        }
        #endregion

        private void OnDestroy()
        {
            // Marks the department as removed and kills tweens on the background, the content and
            // the transform so they do not keep running on a destroyed object.
            _isRemoved = true;
            bg.DOKill();
            dragRoot.DOKill();
            transform.DOKill();
        }
    }
}
