/*
 * Shows a group's leader and acts as a drop target and click target for it. RefreshShow reads the
 * leader from Season2Data and sets the member-count text, icon, special effect and spy animation.
 * A drop can move a dept from another group here, or promote a free member or a dept member to
 * leader; each drop changes data, saves and refreshes the views. A click opens the leader info
 * canvas and marks the leader selected until the canvas hides. During a drag, hover highlights the
 * leader until the pointer leaves or the drag ends. group is assigned by UITreeGroup and must be
 * set before any handler runs.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
    public class UITreeGroupLeader : MonoBehaviour, IDropHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public SpriteRenderer iconImg;
        [NonSerialized]
        public UITreeGroup group;
        public UIHighLightEffect highLightEffect;
        public GhostSpeekHandler ghostSpeek;
        public Text mermberCountTxt;
        public Transform lineBottomP;
        [NonSerialized]
        public bool banClick;
        public SkeletonAnimation spySkAni;
        private GameObject _specialEffect;

        private void Awake()
        {
            // The highlight effect needs the speech handler before any highlight calls.
            highLightEffect.ghostSpeek = ghostSpeek;
        }

        private void Start()
        {
            if (spySkAni.gameObject.activeSelf)
            {
                spySkAni.PlayAnimation("xh");
            }
            ghostSpeek.leader = true;
        }

        /// <summary>
        /// Shows the spy animation, plays "cf" once, then returns to the "xh" loop.
        /// </summary>
        public void SpyLeakAni()
        {
            spySkAni.gameObject.SetActive(true);
            spySkAni.PlayAnimation("cf", false, () => {
                spySkAni.PlayAnimation("xh");
            });
        }

        /// <summary>
        /// Returns early when no group is assigned. The text shows current members over the
        /// leader's lead value, e.g. 3 members with lead 5 gives "3/5".
        /// </summary>
        public void RefreshShow()
        {
            if (group == null)
            {
                return;
            }
            int memCount = Season2Dao.GetGroupMemberCount(group.groupIndex);
            CavalierEntity lead = Season2Data.Data.groups[group.groupIndex].leader;
            mermberCountTxt.text = memCount + "/" + lead.property.lead;
            if (lead.special)
            {
                if (_specialEffect == null)
                {
                    // The pooled effect is fetched once and kept; later refreshes reuse and
                    // reposition it.
                    _specialEffect = AMonoPool<SpecialGhostEffectPool, CommonPoolObj>.instance.GetFromPool().gameObject;
                }
                _specialEffect.transform.SetParent(transform);
                _specialEffect.transform.localScale = Vector3.one;
                _specialEffect.transform.position = iconImg.transform.position;
                _specialEffect.SetActive(true);
                SpecialCavalierDesign specialCavalierDesign = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(lead.nameSet.name);
                // If no design or icon is found, the previous sprite stays.
                if (specialCavalierDesign != null && specialCavalierDesign.icon != null)
                {
                    iconImg.sprite = specialCavalierDesign.icon;
                }
            }
            else
            {
                if (_specialEffect != null)
                {
                    _specialEffect.SetActive(false);
                }
                Sprite ghostIcon = SingletonConfig<Season2Config>.instance.GetGhostIcon(lead.iconIndex, lead.nameSet.mainP);
                if (ghostIcon != null)
                {
                    iconImg.sprite = ghostIcon;
                }
            }
            // The spy animation is visible only when the leader is both spy and leak.
            if (lead.spy)
            {
                if (lead.leak)
                {
                    spySkAni.gameObject.SetActive(true);
                }
                else
                {
                    spySkAni.gameObject.SetActive(false);
                }
            }
            else
            {
                spySkAni.gameObject.SetActive(false);
            }
            if (iconImg.sprite != null)
            {
                // A sprite's world size is its pixels divided by pixelsPerUnit, so scaling by
                // pixelsPerUnit shows it at its pixel size: a 100 px sprite at 100 ppu becomes 100
                // local units.
                float pixelsPerUnit = iconImg.sprite.pixelsPerUnit;
                iconImg.transform.localScale = Vector3.one * pixelsPerUnit;
            }
        }

        void IDropHandler.OnDrop(PointerEventData eventData)
        {
            UnityEngine.Object dragingObj = UITreeDragTool.instance.dragingObj;
            if (dragingObj == null)
            {
                return;
            }
            if (dragingObj is AUITreeDept)
            {
                AUITreeDept dept = (AUITreeDept)dragingObj;
                // A dept dropped on its own group's leader is ignored. Otherwise the data is moved
                // and saved, hasDrop is set for the drag tool, and the view is appended to the end
                // of this group.
                if (dept.groupIndex != group.groupIndex)
                {
                    GroupDao.MoveDeptBetweenGroup(dept.groupIndex, dept.deptIndex, group.groupIndex);
                    Season2Dao.Save();
                    UITreeDragTool.instance.hasDrop = true;
                    UITreeGroup.MoveDeptToGroup(dept, group, group.nowDepts.Count);
                    UITreeLinkLineManager.instance.Refresh();
                    Season2UIDeptTree.instance.RefreshGroupsPos(true);
                }
            }
            else if (dragingObj is UIFreeListItem)
            {
                UIFreeListItem uiFreeListItem = (UIFreeListItem)dragingObj;
                int groupMemberCount = Season2Dao.GetGroupMemberCount(group.groupIndex);
                // A candidate whose lead is below the group's current member count is rejected,
                // e.g. lead 4 against 5 members.
                if (Season2Data.Data.freeMembers[uiFreeListItem.index].property.lead < groupMemberCount)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_group_leader_not_meet"));
                    return;
                }
                // A free member also counts toward the total ghost cap, so promotion is refused
                // when the total is already at the cap.
                if (Season2Dao.GetAllMemberCount() >= (int)SingletonConfig<Season2Config>.instance.data.maxPersonCount)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_total_ghost_full"));
                    return;
                }
                JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed_leader");
                GroupDao.SetLeaderFromFree(group.groupIndex, uiFreeListItem.index);
                Season2Dao.Save();
                uiFreeListItem.RefreshShow();
                group.leader.RefreshShow();
                AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(iconImg.transform.position, group.transform);
            }
            else if (dragingObj is UITreeCavalier)
            {
                UITreeCavalier uiTreeCavalier = (UITreeCavalier)dragingObj;
                int groupMemberCount = Season2Dao.GetGroupMemberCount(group.groupIndex);
                // The dept member is looked up by its group, dept and member indices. Only the
                // lead check applies here, not the total cap.
                if (Season2Data.Data.groups[uiTreeCavalier.groupIndex].depts[uiTreeCavalier.deptIndex].members[uiTreeCavalier.memberIndex].property.lead < groupMemberCount)
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s2_group_leader_not_meet"));
                    return;
                }
                JalmeDex.Ex.fmod_play("", "event:/ghost/ghost_placed_leader");
                GroupDao.SetLeaderFromDept(group.groupIndex, uiTreeCavalier.groupIndex, uiTreeCavalier.deptIndex, uiTreeCavalier.memberIndex);
                Season2Dao.Save();
                uiTreeCavalier.RefreshShow();
                group.leader.RefreshShow();
                AMonoPool<GhostGoToDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(iconImg.transform.position, group.transform);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (banClick)
            {
                return;
            }
            // Unsubscribing before subscribing keeps repeated clicks from adding OnCanvasHide more
            // than once.
            AComCanvas<GroupLeaderInfoCanvas>.instance.Show(group.groupIndex, OnRemoveGroup);
            Select(true);
            AComCanvas<GroupLeaderInfoCanvas>.instance.onHideEvent -= OnCanvasHide;
            AComCanvas<GroupLeaderInfoCanvas>.instance.onHideEvent += OnCanvasHide;
            Season2UIDeptTree.instance.AlignView(transform);
        }

        private void OnCanvasHide()
        {
            // Skips touching the canvas when its instance no longer exists; the selection is still
            // cleared.
            if (!AComCanvas<GroupLeaderInfoCanvas>.IsNullInstance())
            {
                AComCanvas<GroupLeaderInfoCanvas>.instance.onHideEvent -= OnCanvasHide;
            }
            Select(false);
        }

        private void OnRemoveGroup(int index, bool isRevoke)
        {
            UIFreeList.instance.OnRemoveGroup(index, isRevoke);
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            UnityEngine.Object dragingObj = UITreeDragTool.instance.dragingObj;
            if (dragingObj != null)
            {
                // Only these three drag types highlight the leader. The end-drag hook clears the
                // highlight when a drag ends over the leader without an exit event.
                if (dragingObj is UITreeCavalier || dragingObj is UIFreeListItem || dragingObj is AUITreeDept)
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
            if (UITreeDragTool.instance.dragingObj != null && highLightEffect.isHighLighted)
            {
                HighLight(false);
                UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            }
        }

        private void OnDragToolEndDrag()
        {
            UITreeDragTool.instance.onEndDragEvent -= OnDragToolEndDrag;
            if (highLightEffect.isHighLighted)
            {
                HighLight(false);
            }
        }

        public void Select(bool value)
        {
            highLightEffect.Select(value);
        }

        public void HighLight(bool value)
        {
            // While the spy animation is visible, it switches between the "xz" loop when
            // highlighted and the "xh" loop otherwise.
            highLightEffect.HighLight(value);
            if (spySkAni.gameObject.activeSelf)
            {
                if (value)
                {
                    spySkAni.PlayAnimation("xz");
                }
                else
                {
                    spySkAni.PlayAnimation("xh");
                }
            }
        }

        private void OnDestroy()
        {
            transform.DOKill();
        }

        /// <summary>
        /// The sound plays on press, before the click is resolved or a drop happens.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            JalmeDex.Ex.fmod_play("", "event:/ghost/click_ghost");
        }
    }
}
