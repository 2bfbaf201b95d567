/*
 * Lays out one group of the department tree: the leader view plus one view per department, and the
 * add button. Refresh destroys the existing dept views and rebuilds them from Season2Data.
 * SmoothDeptsPos runs the same layout math over the current view list and tweens everything into
 * place. Adding, deleting, reordering and cross-group moves first change _nowDepts, then renumber
 * each view with SetNewGroupAndDeptIndex, then re-run the layout. _width stores the laid-out
 * width, which the tree reads through GetWidth to place groups side by side.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season2
{
    public class UITreeGroup : AUITreeElement
    {
        /// <summary>
        /// Layout widths in anchored units; the leader sits between the depts with deptSpace on
        /// each side, and leftMargin/rightMargin only pad _width.
        /// </summary>
        public float leaderWidth = 300;
        public float deptWidth = 200;
        public float deptSpace = 50;
        public float leftMargin = 20;
        public float rightMargin = 20;
        /// <summary>
        /// Inactive template used when a dept design has no custom prefab; its dragRoot position is
        /// also the rest position for dragged depts.
        /// </summary>
        public AUITreeDept deptPre;
        public UITreeGroupLeader leader;
        /// <summary>
        /// Views in display order; the list position of each view is kept equal to its deptIndex.
        /// </summary>
        [SerializeField] private List<AUITreeDept> _nowDepts = new List<AUITreeDept>();
        public List<AUITreeDept> nowDepts { get { return _nowDepts; } }
        /// <summary>
        /// Space reserved in place of the depts when the group has none.
        /// </summary>
        public float noDeptWidth;
        [Tooltip("添加按钮相对于最后一个部门的X偏移量")]
        public float addBttOffX;

        public RectTransform deptRoot;
        public RectTransform addBtt;
        public bool debug;
        private float _width;
        private int _groupIndex;
        public int groupIndex { get { return _groupIndex; } set { _groupIndex = value; } }
        /// <summary>
        /// Set by the member-change event and consumed in LateUpdate, so several changes in one
        /// frame cause a single leader refresh.
        /// </summary>
        private bool _isMermberChange;


        /// <summary>
        /// Width from the last Refresh or SmoothDeptsPos: leftMargin + content + rightMargin; 0
        /// before Init.
        /// </summary>
        public float GetWidth()
        {
            return _width;
        }

        private void Awake()
        {
            // The template must stay hidden; copies of an inactive template start inactive, so
            // each instance is activated explicitly.
            deptPre.gameObject.SetActive(false);
            leader.group = this;
        }

        void OnEnable()
        {
            // Subscribing only while enabled keeps the event from reaching disabled or destroyed
            // groups.
            DeptDao.onMemberChangeEvent += OnMemberChange;
        }

        void OnDisable()
        {
            DeptDao.onMemberChangeEvent -= OnMemberChange;
        }

        /// <summary>
        /// Both indices are ignored; any member change marks this leader's count for refresh.
        /// </summary>
        private void OnMemberChange(int groupIndex, int deptIndex)
        {
            _isMermberChange = true;
        }

        /// <summary>
        /// Used when this group's position in the group list changes; each dept keeps its own
        /// deptIndex.
        /// </summary>
        public void SetNewGroupIndex(int groupIndex)
        {
            _groupIndex = groupIndex;
            foreach (var item in nowDepts)
            {
                item.SetNewGroupAndDeptIndex(groupIndex, item.deptIndex);
            }
        }

        public void Init(int groupIndex)
        {
            _groupIndex = groupIndex;
            GroupEntity group = Season2Data.Data.groups[groupIndex];
            Refresh(group);
        }

        /// <summary>
        /// Rebuilds all dept views from data and snaps positions without tweening. Worked example
        /// with deptWidth 200, deptSpace 50, leaderWidth 300, addBttOffX 0 and 3 depts: totalWidth
        /// = 250*3+300 = 1050, beginDeptX = -425, cavilerIndex = 1, leader x = -425+250+50+250 =
        /// 125, dept x = -425, -175, 425, button x = 425, _width = 20+1050+20 = 1090.
        /// </summary>
        private void Refresh(GroupEntity group)
        {
            foreach (var item in _nowDepts)
            {
                if (item != null)
                {
                    // Destroy is deferred to the end of the frame, so the old views may still
                    // exist until then; the list is cleared at once so nothing else reaches them.
                    GameObject.Destroy(item.gameObject);
                }
            }
            _nowDepts.Clear();
            _width = leftMargin;
            if (group.depts.Count > 0)
            {
                float totalWidth = (deptWidth + deptSpace) * group.depts.Count + leaderWidth + addBttOffX;
                float beginDeptX = -totalWidth * 0.5f + deptWidth * 0.5f;
                float nowDeptX = beginDeptX;
                // The leader is placed after the dept at this index, the middle one or the left of
                // the two middle ones (4 depts gives index 1).
                int cavilerIndex = (group.depts.Count - 1) / 2;
                float cavilerX = beginDeptX + cavilerIndex * (deptWidth + deptSpace) + deptSpace + (leaderWidth + deptWidth) * 0.5f;
                RectTransform leaderRect = leader.transform as RectTransform;
                Vector2 pos = leaderRect.anchoredPosition;
                pos.x = cavilerX;
                leaderRect.anchoredPosition = pos;
                for (int i = 0; i < group.depts.Count; i++)
                {
                    AUITreeDept deptItem = null;
                    DeptEntity deptData = group.depts[i];
                    // A design may supply its own prefab; otherwise, or when no design matches the
                    // name, the shared template is used.
                    ADeptDesign deptDesign = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(deptData.deptName);
                    if (deptDesign != null)
                    {
                        AUITreeDept customUITreeDeptPre = deptDesign.GetCustomUITreeDeptPre();
                        if (customUITreeDeptPre != null)
                        {
                            deptItem = GameObject.Instantiate(customUITreeDeptPre, deptRoot);
                        }
                    }
                    if (deptItem == null)
                    {
                        deptItem = GameObject.Instantiate(deptPre, deptRoot);
                    }
                    RectTransform deptRect = deptItem.transform as RectTransform;
                    Vector2 deptRectPos = new Vector2(nowDeptX, 0);
                    // desiredAnchorPos records the layout target so the dept can return to it.
                    deptItem.desiredAnchorPos = deptRectPos;
                    deptRect.anchoredPosition = deptRectPos;
                    deptItem.gameObject.SetActive(true);
                    deptItem.onDeleteEvent = OnDeleteDept;
                    deptItem.group = this;
                    deptItem.Init(groupIndex, i);
                    _nowDepts.Add(deptItem);
                    // After the dept next to the leader, the step also skips the leader and its
                    // two gaps.
                    if (i == cavilerIndex)
                    {
                        nowDeptX += leaderWidth + deptSpace + deptSpace + deptWidth;
                    }
                    else
                    {
                        nowDeptX += deptWidth + deptSpace;
                    }
                }

                Vector3 bttRectPos = addBtt.anchoredPosition;
                // The button mirrors the first dept's x about the centre; with one dept it moves a
                // further deptSpace outward.
                bttRectPos.x = -beginDeptX;
                if (group.depts.Count == 1)
                {
                    bttRectPos.x += deptSpace;
                }
                addBtt.anchoredPosition = bttRectPos;

                _width += totalWidth;
            }
            else
            {
                // With no depts, the leader is left-aligned in a block of noDeptWidth + addBttOffX
                // + leaderWidth and the button sits at its right edge.
                float tempWidth = noDeptWidth + addBttOffX + leaderWidth;
                float tempHX = tempWidth * 0.5f;
                RectTransform leaderRect = leader.transform as RectTransform;
                Vector2 pos = leaderRect.anchoredPosition;
                pos.x = -tempHX + leaderWidth * 0.5f;
                leaderRect.anchoredPosition = pos;
                _width += tempWidth;

                Vector3 bttRectPos = addBtt.anchoredPosition;
                bttRectPos.x = tempHX;
                addBtt.anchoredPosition = bttRectPos;
            }
            _width += rightMargin;
            leader.group = this;
            leader.RefreshShow();
        }

        /// <summary>
        /// Same layout as Refresh, but over the existing views, tweened over 0.3 s. DOKill before
        /// each tween stops a running move, so a new layout replaces it instead of fighting it.
        /// Null entries are skipped but still take a slot.
        /// </summary>
        private void SmoothDeptsPos()
        {
            _width = leftMargin;
            if (_nowDepts.Count > 0)
            {
                float totalWidth = (deptWidth + deptSpace) * _nowDepts.Count + leaderWidth + addBttOffX;
                float beginDeptX = -totalWidth * 0.5f + deptWidth * 0.5f;
                float nowDeptX = beginDeptX;
                int cavilerIndex = (_nowDepts.Count - 1) / 2;
                float cavilerX = beginDeptX + cavilerIndex * (deptWidth + deptSpace)
                                    + deptSpace + (leaderWidth + deptWidth) * 0.5f;
                RectTransform leaderRect = leader.transform as RectTransform;
                Vector2 pos = leaderRect.anchoredPosition;
                pos.x = cavilerX;
                leaderRect.DOKill();
                leaderRect.DOAnchorPos(pos, 0.3f).UseCustomTimeScale();


                for (int i = 0; i < _nowDepts.Count; i++)
                {
                    AUITreeDept deptItem = _nowDepts[i];
                    if (deptItem == null)
                    {
                        continue;
                    }
                    RectTransform deptRect = deptItem.transform as RectTransform;
                    Vector2 deptRectPos = new Vector2(nowDeptX, 0);
                    deptItem.desiredAnchorPos = deptRectPos;
                    deptRect.DOKill();
                    deptRect.DOAnchorPos(deptRectPos, 0.3f).UseCustomTimeScale();
                    if (i == cavilerIndex)
                    {
                        nowDeptX += leaderWidth + deptSpace + deptSpace + deptWidth;
                    }
                    else
                    {
                        nowDeptX += deptWidth + deptSpace;
                    }
                }

                Vector3 bttRectPos = addBtt.anchoredPosition;
                bttRectPos.x = -beginDeptX;
                if (_nowDepts.Count == 1)
                {
                    bttRectPos.x += deptSpace;
                }
                addBtt.DOAnchorPos(bttRectPos, 0.3f).UseCustomTimeScale();
                _width += totalWidth;
            }
            else
            {
                float tempWidth = noDeptWidth + addBttOffX + leaderWidth;
                float tempHX = tempWidth * 0.5f;
                RectTransform leaderRect = leader.transform as RectTransform;
                Vector2 pos = leaderRect.anchoredPosition;
                pos.x = -tempHX + leaderWidth * 0.5f;
                leaderRect.DOKill();
                leaderRect.DOAnchorPos(pos, 0.3f).UseCustomTimeScale();
                _width += tempWidth;

                Vector3 bttRectPos = addBtt.anchoredPosition;
                bttRectPos.x = tempHX;
                addBtt.DOKill();
                addBtt.DOAnchorPos(bttRectPos, 0.3f).UseCustomTimeScale();
            }
            _width += rightMargin;
        }

        /// <summary>
        /// Reorders the views only. dept.deptIndex must still hold the old position, so this must
        /// run before any renumbering. All indices are rewritten afterwards.
        /// </summary>
        public void MoveDeptToPos(AUITreeDept dept, int toIndex)
        {
            GroupEntity group = Season2Data.Data.groups[groupIndex];
            var oldDept = _nowDepts[dept.deptIndex];
            _nowDepts.RemoveAt(dept.deptIndex);
            _nowDepts.Insert(toIndex, oldDept);
            for (int i = 0; i < _nowDepts.Count; i++)
            {
                _nowDepts[i].SetNewGroupAndDeptIndex(groupIndex, i);
            }
            SmoothDeptsPos();
            SmoothDragDeptPos(dept);
            UITreeDragTool.instance.dragingObj = null;
        }

        /// <summary>
        /// Puts a dropped dept back into the hierarchy: dragRoot returns under the dept and the
        /// dept returns under deptRoot. The layout is tweened, and dragRoot snaps to the template's
        /// dragRoot offset. The drag tool's current object is cleared.
        /// </summary>
        private void SmoothDragDeptPos(AUITreeDept dept)
        {
            dept.dragRoot.SetParent(dept.transform);
            Vector3 dragRootLocalPos = dept.dragRoot.localPosition;
            // Zeroing z leaves no depth offset from the drag.
            dragRootLocalPos.z = 0f;
            dept.dragRoot.localPosition = dragRootLocalPos;
            dept.transform.SetParent(deptRoot);
            SmoothDeptsPos();
            UITreeDragTool.instance.dragingObj = null;
            dept.inDragAni = true;
            RectTransform dragRoot = dept.dragRoot as RectTransform;
            dragRoot.DOKill();
            Vector2 toPos = (deptPre.dragRoot as RectTransform).anchoredPosition;
            dragRoot.anchoredPosition = toPos;
            dept.inDragAni = false;
            UITreeLinkLineManager.instance.Refresh();
        }

        /// <summary>
        /// The limit counts depts across all groups, not only this one.
        /// </summary>
        public void AddDept()
        {
            int deptCount = 0;
            for (int groupIndex = 0; groupIndex < Season2Data.Data.groups.Count; groupIndex++)
            {
                List<DeptEntity> depts = Season2Data.Data.groups[groupIndex].depts;
                deptCount += depts.Count;
            }
            if (deptCount + 1 > Vals.Inst._exVals._s2DeptMaxCount)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_s2DeptCountMax"), Color.red);
                return;
            }

            // The canvas calls SureAddDept with the chosen design once the player confirms.
            AComCanvas<CreateDeptCanvas>.instance.Show(_groupIndex, SureAddDept);
        }

        /// <summary>
        /// Writes data first: adds the dept, charges newCost, saves. Then spawns a view at a start
        /// position and tweens all depts into the new layout. group.depts.Count - 1 is used as the
        /// new index, so GroupDao.AddDept must already have appended the dept.
        /// </summary>
        private void SureAddDept(ADeptDesign deptDesign)
        {
            //添加UI显示
            GroupEntity group = Season2Data.Data.groups[_groupIndex];
            string deptName = deptDesign.name;
            GroupDao.AddDept(_groupIndex,deptName);
            Season2Dao.AddMoney(-deptDesign.newCost);
            Season2Dao.Save();

            float beginDeptX = -(deptWidth * _nowDepts.Count + (group.depts.Count - 1) * deptSpace) * 0.5f + deptWidth * 0.5f;

            AUITreeDept newDept = null;
            {
                AUITreeDept deptItemPre = deptDesign.GetCustomUITreeDeptPre();
                if (deptItemPre != null)
                {
                    newDept = GameObject.Instantiate(deptItemPre, deptRoot);
                }
            }
            if (newDept == null)
            {
                newDept = GameObject.Instantiate(deptPre, deptRoot);
            }
            RectTransform deptRect = newDept.transform as RectTransform;
            float left = (group.depts.Count - 1) * (deptSpace + deptWidth);
            deptRect.anchoredPosition = new Vector2(beginDeptX + left, 0);
            newDept.gameObject.SetActive(true);
            newDept.onDeleteEvent = OnDeleteDept;
            newDept.group = this;
            newDept.Init(groupIndex, group.depts.Count - 1);
            _nowDepts.Add(newDept);
            SmoothDeptsPos();
            // The group's width has changed, so the tree re-places all groups.
            tree.RefreshGroupsPos(true);
            UITreeLinkLineManager.instance.Refresh();
            newDept.ShowNewCreateEffect();
        }

        /// <summary>
        /// Centres the view on the dept before it is removed.
        /// </summary>
        public void MissDeptByMoney(int index)
        {
            var dept = _nowDepts[index];
            Season2UIDeptTree.instance.AlignView(dept.transform);
            StartCoroutine(DoDelDept((UITreeDept)dept, true));
        }

        private void OnDeleteDept(AUITreeDept dept)
        {
            StartCoroutine(DoDelDept((UITreeDept)dept, false));
        }

        /// <summary>
        /// Page-bar clicks are disabled until the coroutine ends. The data delete, free-list update
        /// and renumbering happen immediately. The view hides, waits 0.5 s of real time (unaffected
        /// by timeScale), is destroyed, and after one more frame the layout is tweened. Casting to
        /// UITreeDept throws for any other dept type.
        /// </summary>
        IEnumerator DoDelDept(UITreeDept dept, bool isMissByMoney)
        {
            S2UIPageBar.enableClick = false;

            GroupDao.DeleteDept(_groupIndex, dept.deptIndex, true);
            UIFreeList.instance.OnRemoveDept(dept);
            _nowDepts.Remove(dept);

            // After removal, the views from dept.deptIndex onward each moved down one slot, so
            // decrementing their stored index matches their new list position (old 3,4 become
            // 2,3).
            for (int i = dept.deptIndex; i < _nowDepts.Count; i++)
            {
                var temp_deptItem = _nowDepts[i];
                temp_deptItem.SetNewGroupAndDeptIndex(groupIndex, temp_deptItem.deptIndex - 1);
            }
            JalmeDex.Ex.fmod_play("", "event:/ghost/dept_delete");
            AMonoPool<DelDeptEffectPool, CommonObjEffect>.instance.PlayEffectAtPos(dept.bg.transform.position, transform);
            dept.gameObject.SetActive(false);
            UITreeLinkLineManager.instance.Refresh();
            yield return new WaitForSecondsRealtime(0.5f);

            Destroy(dept.gameObject);
            // One frame passes so the deferred Destroy has completed before the groups are re-laid
            // out.
            yield return null;

            SmoothDeptsPos();
            tree.RefreshGroupsPos(true);

            leader.RefreshShow();
            S2UIPageBar.enableClick = true;
        }

        /// <summary>
        /// Takes ownership of a view from another group: sets group and delete callback, then
        /// renumbers it and every later view.
        /// </summary>
        private void DragDeptFromOtherGroup(int insertIndex, AUITreeDept dept)
        {
            _nowDepts.Insert(insertIndex, dept);
            dept.group = this;
            dept.onDeleteEvent = OnDeleteDept;
            dept.SetNewGroupAndDeptIndex(groupIndex, insertIndex);
            for (int i = insertIndex + 1; i < _nowDepts.Count; i++)
            {
                _nowDepts[i].SetNewGroupAndDeptIndex(groupIndex, i);
            }
            SmoothDragDeptPos(dept);
            leader.RefreshShow();
        }

        /// <summary>
        /// Mirror of DoDelDept's renumbering without touching data; the caller moves the data
        /// separately.
        /// </summary>
        private void RemoveDeptToOtherGroup(AUITreeDept dept)
        {
            int deptIndex = _nowDepts.IndexOf(dept);
            _nowDepts.Remove(dept);
            for (int i = deptIndex; i < _nowDepts.Count; i++)
            {
                var temp_deptItem = _nowDepts[i];
                temp_deptItem.SetNewGroupAndDeptIndex(groupIndex, temp_deptItem.deptIndex - 1);
            }
            SmoothDeptsPos();
            leader.RefreshShow();
        }

        /// <summary>
        /// The order matters: removal looks up dept.group, which DragDeptFromOtherGroup then
        /// overwrites with toGroup.
        /// </summary>
        public static void MoveDeptToGroup(AUITreeDept dept, UITreeGroup toGroup, int insertIndex)
        {
            dept.group.RemoveDeptToOtherGroup(dept);
            toGroup.DragDeptFromOtherGroup(insertIndex, dept);
        }

        private void Update()
        {
            // Checking debug in the inspector triggers one AddDept and resets the flag.
            if (debug)
            {
                debug = false;
                AddDept();
            }
        }

        private void LateUpdate()
        {
            if (_isMermberChange)
            {
                _isMermberChange = false;
                leader.RefreshShow();
            }
        }

        private void OnDestroy()
        {
            // Stops tweens on the button and group root so they don't run on destroyed objects.
            addBtt.DOKill();
            transform.DOKill();
        }
    }
}
