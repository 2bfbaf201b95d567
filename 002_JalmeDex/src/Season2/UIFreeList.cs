/*
 * Shows a horizontal scroll list of free members, with one slot per unit of bag capacity. Init
 * destroys and rebuilds the slots; Refresh refills the existing slots from the filtered, sorted
 * member list and gives the leftover slots null. Filter tabs add or remove property types, which
 * changes both which members pass and their sort order. Dropping a dragged tree or training member
 * here moves it to the free list, saves, and refreshes. Removing a group or department runs a
 * coroutine that hides the target slots and flies ghost icons into them, using _nowFlyCount to
 * know when every flight has landed before the slots are shown again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Season2
{
    /// <summary>
    /// Acts as a drop target for members dragged out of the tree, and uses pointer enter and exit
    /// to block the tree's scrolling during a drag.
    /// </summary>
    public class UIFreeList : MonoBehaviour, IDropHandler,IPointerEnterHandler,IPointerExitHandler
    {
        /// <summary>
        /// Slot i sits at x = startPadding + i * itemSize, and the content width is startPadding +
        /// slots * itemSize + endPadding; with the defaults and 5 slots that is 20 + 800 + 20 =
        /// 840.
        /// </summary>
        public float startPadding = 20;
        public float endPadding = 20;
        public float itemSize = 160;

        /// <summary>
        /// Upper bound on a ghost's target x in DoFlyGhostToList, so late slots far to the right
        /// are not flown past this point.
        /// </summary>
        public float screenWidth = 1575;

        /// <summary>
        /// Slot i shows _entityList[i], or null once the list runs out; Init sets the number of
        /// slots to the bag size.
        /// </summary>
        private List<UIFreeListItem> _nowItems = new List<UIFreeListItem>();
        /// <summary>
        /// A member passes only if every selected type has a value above 0, so an empty set lets
        /// all members through.
        /// </summary>
        private HashSet<CavalierPropertyType> _filterTypeList = new HashSet<CavalierPropertyType>();

        private static UIFreeList _instance;

        /// <summary>
        /// Lazily found by scene search, and searched again on each access while none is found.
        /// </summary>
        public static UIFreeList instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GameObject.FindObjectOfType<UIFreeList>();
                }

                return _instance;
            }
        }

        public List<UIFreeListItem> nowItems => _nowItems;

        public Text countTxt;
        public UIFreeListItem itemPre;
        public SHTabPageList FilterPageList;

        public float hidePosY;
        public RectTransform content;
        public ScrollRect scrollRt;

        public AnimationCurve ghostFlyCure;

        public Vector2 flyOffSetX;
        public Vector2 flyOffSetY;

        /// <summary>
        /// Number of ghost flights still running; the remove coroutines wait for it to reach 0
        /// before showing all slots again.
        /// </summary>
        private int _nowFlyCount = 0;
        public GameObject addBtt;
        public GameObject _highLight;
        /// <summary>
        /// True only while this list set UITreeScroll's ban, so CancelBasnScrool clears only a ban
        /// it set itself.
        /// </summary>
        private bool _banScrool;

        /// <summary>
        /// RefreshTabPage casts each tab index to CavalierPropertyType and looks it up here, so
        /// every index Launch produces must map to a key or the indexer throws.
        /// </summary>
        private readonly Dictionary<CavalierPropertyType, string> _localLang = new Dictionary<CavalierPropertyType, string>()
        {
            { CavalierPropertyType.Lead ,"s2_property_Lead"},
            { CavalierPropertyType.Craft ,"s2_property_Craft"},
            { CavalierPropertyType.Study ,"s2_property_Study"},
            { CavalierPropertyType.Strength ,"s2_property_Strength"},
            { CavalierPropertyType.Agility ,"s2_property_Agility"},
            { CavalierPropertyType.Iq ,"s2_property_Iq"},
        };

        private void Start()
        {
            // Outside the editor the add button is always hidden, which keeps RandomAddCavalier to
            // editor use.
            if (!Application.isEditor)
            {
                if (addBtt != null)
                {
                    addBtt.SetActive(false);
                }
            }

            // The template stays inactive; each clone is activated in Init.
            itemPre.gameObject.SetActive(false);

            // Converts the icon's position into item-local space and shifts it left by half the
            // item width, so GetGhostFlyPos can add it to a slot centre; with width 160 and icon
            // local x 10 this gives -70.
            Vector3 globalPos = itemPre.iconImg.transform.position;
            Vector3 iconOffSet = itemPre.transform.InverseTransformPoint(globalPos);

            RectTransform rt = itemPre.transform as RectTransform;
            iconOffSet.x -= rt.sizeDelta.x * 0.5f;
            _iconOffSet = iconOffSet;
            
            // Six filter tabs; RefreshTabPage sets the titles and the toggle for each one.
            FilterPageList.Launch(6, RefreshTabPage, ClickFilterButton);
        }

        private void RefreshTabPage(int index, SHTabPage tabPage)
        {
            // Child 0 and child 1 of a tab each hold a "Text" label, and both get the same
            // localized title.
            Text titleTxt =
                tabPage.transform.GetChild(0).Find("Text").GetComponent<Text>();
            Text bt_title =
                tabPage.transform.GetChild(1).Find("Text").GetComponent<Text>();
            CavalierPropertyType type = (CavalierPropertyType)index;
            titleTxt.text = _localLang[type].local();
            bt_title.text = _localLang[type].local();
            // Each listener captures its own property type, so toggling a tab affects only that
            // type.
            tabPage.AddListener(OnClickToggle(type));
        }

        private void ClickFilterButton(bool isShowContent)
        {
            if (!isShowContent)
            {
                FilterPageList.AllUnActive();
            }
        }

        private UnityEngine.Events.UnityAction<bool> OnClickToggle(CavalierPropertyType type)
        {
            return (isOn =>
            {
                if (isOn)
                {
                    _filterTypeList.Add(type);
                }
                else
                {
                    _filterTypeList.Remove(type);
                }

                // Jumps back to the start because the filtered order changes; Refresh is enough
                // because the slot count stays the same.
                scrollRt.horizontalNormalizedPosition = 0;
                Refresh();
            });
        }

        public void MoveToHide()
        {
            RectTransform rt = transform as RectTransform;
            Vector2 nowPos = rt.anchoredPosition;
            nowPos.y = hidePosY;
            rt.DOAnchorPos(nowPos, 0.3f).UseCustomTimeScale();
        }

        public void MoveToShow()
        {
            RectTransform rt = transform as RectTransform;
            Vector2 nowPos = rt.anchoredPosition;
            nowPos.y = 0.0f;
            rt.DOAnchorPos(nowPos, 0.3f).UseCustomTimeScale();
        }

        public void RandomAddCavalier()
        {
            int count = FreeListDao.GetFreeMemberBagSize();
            // Rejects the add when the stored member count has reached the bag size.
            if (Season2Data.Data.freeMembers.Count >= count)
            {
                JalmeDex.Ex.showTip("s2_free_member_full".local());
                return;
            }

            FreeListDao.AddNewMember(CavalierUtil.CreateRandomOne());
            Season2Dao.Save();
            
            // Full rebuild so the new member shows up in its sorted position.
            Init();
        }
        #region ---自由组
        private void OnEnable()
        {
            // Both subscriptions are removed in OnDisable, which keeps them paired across enable
            // cycles.
            FreeListDao.onSetFreeMemberBagSizEvent += RefreshCountTxt;
            // Coroutines stop when the object is deactivated, so a count left over from
            // interrupted flights would otherwise stall the wait loops.
            _nowFlyCount = 0;
            Init();
            GroupDao.onDelDeptEvent += OnDeleteDept;
            // Puts the list back at its shown y, undoing any earlier MoveToHide.
            RectTransform rt = transform as RectTransform;
            Vector2 nowPos = rt.anchoredPosition;
            nowPos.y = 0;
            rt.anchoredPosition = nowPos;
            _highLight.SetActive(false);
        }

        private void OnDisable()
        {
            FreeListDao.onSetFreeMemberBagSizEvent -= RefreshCountTxt;
            GroupDao.onDelDeptEvent -= OnDeleteDept;
            // Releases the tree scroll ban if the list is disabled while the pointer is still over
            // it.
            CancelBasnScrool();
        }

        private void OnDeleteDept(int groupIndex)
        {
        }

        private void RefreshCountTxt()
        {
            int nowCount = Season2Data.Data.freeMembers.Count;
            int maxCount = FreeListDao.GetFreeMemberBagSize();
            // Appends the current and maximum counts to the label, for example "(3/10)".
            countTxt.text = "s2_ghost_standby".local() + $"({nowCount}/{maxCount})";
        }

        private bool FilterFunc(CavalierEntity entity)
        {
            // All selected types must be positive; with a filter of Strength and Iq, a member with
            // Strength 5 and Iq 0 is excluded.
            foreach (CavalierPropertyType type in _filterTypeList)
            {
                if (entity.property.GetValue(type) <= 0)
                {
                    return false;
                }
            }
            
            return true;
        }
        
        private void Init()
        {
            // Destroys every existing slot before rebuilding, so Init can be called repeatedly.
            foreach (UIFreeListItem item in _nowItems)
            {
                if (item != null)
                {
                    GameObject.Destroy(item.gameObject);
                }
            }
            _nowItems.Clear();
            float nextX = startPadding;

            _entityList = FreeListDao.GetFreeMembers(FilterFunc);
            _entityList.Sort(CavalierEntitySort);
            
            // The loop runs once per unit of bag capacity, not once per member, so empty slots are
            // drawn as placeholders.
            for (int i = 0; i < FreeListDao.GetFreeMemberBagSize(); i++)
            {
                UIFreeListItem item = GameObject.Instantiate(itemPre, content);
                item.gameObject.SetActive(true);
                item.onDeleteEvent = OnDeleteItem;
                CavalierEntity entity = i < _entityList.Count ? _entityList[i] : null;
                item.Init(entity);
                _nowItems.Add(item);
                RectTransform rt = item.transform as RectTransform;
                Vector2 v2 = new Vector2(nextX, 0);
                rt.anchoredPosition = v2;

                nextX += itemSize;
            }

            nextX += endPadding;
            RectTransform parentRt = transform as RectTransform;
            Vector2 scroolSiza = parentRt.sizeDelta;
            Vector2 size = content.sizeDelta;

            size.x = nextX;
            if (nextX < scroolSiza.y)
            {
                size.y = scroolSiza.y;
            }

            content.sizeDelta = size;

            
            RefreshCountTxt();
            // Relaunched after each rebuild so the tabs are set up again.
            FilterPageList.Launch(6, RefreshTabPage, ClickFilterButton);
        }
        
        /// <summary>
        /// Reuses the existing slots; members beyond the slot count are not shown.
        /// </summary>
        public void Refresh()
        {
            _entityList = FreeListDao.GetFreeMembers(FilterFunc);
            _entityList.Sort(CavalierEntitySort);

            for (int i = 0; i < _nowItems.Count; i++)
            {
                CavalierEntity entity = i < _entityList.Count ? _entityList[i] : null;
                _nowItems[i].Init(entity);
            }
            RefreshCountTxt();
        }

        /// <summary>
        /// Legends come first. When filters are set, order is by higher sum of the filtered
        /// properties and then higher lv; when none are set, lv is compared before that sum.
        /// Remaining ties go to the higher total property value and then the higher id, so lv 5
        /// comes before lv 3 when no filter is set.
        /// </summary>
        private int CavalierEntitySort(CavalierEntity x, CavalierEntity y)
        {
            if (x.IsLegend != y.IsLegend)
            {
                if (x.IsLegend)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            int xSumFilterProperty = x.GetSumOfProperty(_filterTypeList);
            int ySumFilterProperty = y.GetSumOfProperty(_filterTypeList);
            
            if (_filterTypeList.Count > 0)
            {
                if (xSumFilterProperty != ySumFilterProperty)
                {
                    if (xSumFilterProperty > ySumFilterProperty) { return -1; }
                    else { return 1; }
                }
                
                if (x.lv != y.lv)
                {
                    if (x.lv > y.lv) { return -1; }
                    else { return 1; }
                }
    
            }
            else
            {
                if (x.lv != y.lv)
                {
                    if (x.lv > y.lv) { return -1; }
                    else { return 1; }
                }
                if (xSumFilterProperty != ySumFilterProperty)
                {
                    if (xSumFilterProperty > ySumFilterProperty) { return -1; }
                    else { return 1; }
                }
            }

            int xnowTotalPropValue = x.GetNowTotalPropertyValue();
            int ynowTotalPropValue = y.GetNowTotalPropertyValue();
            if (xnowTotalPropValue != ynowTotalPropValue)
            {
                if (xnowTotalPropValue > ynowTotalPropValue) { return -1; }
                else { return 1; }
            }
            
            // The final tie-break puts the higher id first.
            if (x.id > y.id) { return -1; }
            else { return 1; } 
        }
        
        /// <summary>
        /// Tweens each slot to its layout position and widens the content to at least the list's
        /// own width. DOKill stops earlier tweens on the same targets so they do not fight the new
        /// ones.
        /// </summary>
        private void SmoothMovePos()
        {
            float nextX = startPadding;

            for (int i = 0; i < _nowItems.Count; i++)
            {
                RectTransform rt = _nowItems[i].transform as RectTransform;
                Vector2 v2 = new Vector2(nextX, 0);
                rt.DOKill();
                rt.DOAnchorPos(v2, 0.3f).UseCustomTimeScale();
                nextX += itemSize;
            }

            nextX += endPadding;
            RectTransform parentRt = transform as RectTransform;
            Vector2 scroolSiza = parentRt.sizeDelta;
            Vector2 size = content.sizeDelta;

            size.x = nextX;
            if (nextX < scroolSiza.x)
            {
                size.x = scroolSiza.x;
            }

            content.DOKill();
            content.DOSizeDelta(size, 0.3f).UseCustomTimeScale();
        }

        /// <summary>
        /// Deleting from a slot changes the stored list, so the slots are refilled from data.
        /// </summary>
        private void OnDeleteItem(UIFreeListItem item)
        {
            Refresh();
            RefreshCountTxt();
        }

        #endregion
        
        public void CreateNewAddMember()
        {
            Refresh();
            RefreshCountTxt();
        }

        public void OnDrop(PointerEventData eventData)
        {
            // Reads the object currently being dragged from the shared drag tool; any other type
            // is ignored.
            UnityEngine.Object dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                if (dragObj is UITreeCavalier treeCavalier)
                {
                    // Moves the member into the free list and saves before refreshing, then marks
                    // the drop as handled on the drag tool.
                    DeptDao.DeleteMemberToFreeList(treeCavalier.groupIndex,treeCavalier.deptIndex,treeCavalier.memberIndex);
                    Season2Dao.Save();
                    UITreeDragTool.instance.hasDrop = true;
                    CreateNewAddMember();
                }
                else if (dragObj is TrainingCavalier trainingCavalier)
                {
                    // Training members are addressed by group and department only, with no member
                    // index.
                    DeptDao.DeleteTrainingMemberToFreeList(trainingCavalier.groupIndex,trainingCavalier.deptIndex);
                    Season2Dao.Save();
                    UITreeDragTool.instance.hasDrop = true;
                    CreateNewAddMember();
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            UnityEngine.Object dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                // During any drag, the tree's scrolling is banned while the pointer is over this
                // list; the highlight appears only for tree members.
                UITreeScroll.instance.ban = true;
                _banScrool = true;
                if (dragObj is UITreeCavalier)
                {
                    _highLight.SetActive(true);
                }
            }
        }

        private void CancelBasnScrool()
        {
            if (_banScrool)
            {
                _banScrool = false;
                if (UITreeScroll.instance != null)
                {
                    UITreeScroll.instance.ban = false;
                }
            }
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            // Clears the ban first, and hides the highlight only when a tree member is being
            // dragged, matching OnPointerEnter.
            CancelBasnScrool();
            UnityEngine.Object dragObj = UITreeDragTool.instance.dragingObj;
            if (dragObj != null)
            {
                if (dragObj is UITreeCavalier)
                {
                    _highLight.SetActive(false);
                }
            }
        }
        #region ---撤销特训组


        public void OnRemoveGroup(int gIndex,bool isRevoke)
        {
            StartCoroutine(DoRemoveGroup(gIndex,isRevoke));
        }

        /// <summary>
        /// Centre of slot posIndex plus the icon offset; with padding 20, size 160 and offset -70,
        /// slot 2 gives 20 + 400 - 70 = 350, which is the slot's x of 340 plus the icon's 10.
        /// </summary>
        private Vector2 GetGhostFlyPos(int posIndex)
        {
            return new Vector2(startPadding + (posIndex + 0.5f)*itemSize,0) + _iconOffSet;
        }

        private Vector2 _iconOffSet;
        
        #region 拖出
        private List<CavalierEntity> _entityList;
        #endregion
        
        /// <summary>
        /// Everything up to the first yield runs inside StartCoroutine, so the ghost is reparented
        /// to content at once and is not lost when its tree node is removed. Duration is 0.5 + 0.05
        /// per active flight, capped at 1, so the third concurrent flight takes 0.65 seconds.
        /// </summary>
        private IEnumerator DoFlyGhostToList(Transform ghostTrans,int posIndex)
        {
            _nowFlyCount++;
            ghostTrans.SetParent(content);
            float time = 0.5f + _nowFlyCount*0.05f;
            time = Mathf.Min(time, 1.0f);
            Vector2 endPos = GetGhostFlyPos(posIndex);
            endPos.x = Mathf.Min(endPos.x, screenWidth);
            Vector2 nowPos = ghostTrans.localPosition;
            // The midpoint is pushed a random distance left or right and raised, so each ghost
            // follows its own Catmull-Rom curve through three points.
            Vector3 midPos = (nowPos + endPos) * 0.5f;

            float offSetX = UnityEngine.Random.Range(flyOffSetX.x, flyOffSetX.y);
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                midPos.x += offSetX;
            }
            else
            {
                midPos.x -= offSetX;
            }

            float offSetY = UnityEngine.Random.Range(flyOffSetY.x, flyOffSetY.y);
            midPos.y += offSetY;
            
            Vector3[] pathArr = new Vector3[] {(Vector3) nowPos, midPos, endPos};
            RectTransform rt = ghostTrans as RectTransform;
            bool fly = true;
            rt.DOLocalPath(pathArr, time, PathType.CatmullRom, PathMode.Full3D).SetEase(ghostFlyCure)
                .UseCustomTimeScale()
                .OnComplete(() =>
                {
                    fly = false;
                });

            // The loop waits each frame until the tween's OnComplete clears the flag.
            while (fly)
            {
                yield return null;
            }

            GhostFlyArriveEffectPool.instance.PlayEffectAtPos(ghostTrans.position,content);
            Destroy(ghostTrans.gameObject);
            _nowFlyCount--;
            // Reveals the target slot only if that index exists, because ghosts can outnumber the
            // slots.
            if (posIndex < _nowItems.Count)
            {
                _nowItems[posIndex].gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Page bar clicks stay off for the whole animation. The old member count marks the first
        /// slot that new arrivals fill, and slots from there on stay hidden until their ghost
        /// lands.
        /// </summary>
        private IEnumerator DoRemoveGroup(int index,bool isRevoke)
        {
            S2UIPageBar.enableClick = false;

            int nowCount = _entityList.Count;
            Refresh();
            scrollRt.horizontalNormalizedPosition = 0;

            for (int i = nowCount; i < _nowItems.Count; i++)
            {
                _nowItems[i].gameObject.SetActive(false);
            }
            
            UITreeGroup group = Season2UIDeptTree.instance.nowGroups[index];
            group.leader.gameObject.SetActive(false);
            // On revoke, the leader's icon flies to the next free slot; otherwise a delete effect
            // plays where the leader was.
            if (isRevoke)
            {
                // The post-increment passes the current slot index and moves on to the next one.
                StartCoroutine(DoFlyGhostToList(group.leader.iconImg.transform, nowCount++));
            }
            else
            {
                DelGhostEffectPool.instance.PlayEffectAtPos(group.leader.iconImg.transform.position,
                    Season2UIDeptTree.instance.transform);
            }

            yield return null;
            
            foreach (AUITreeDept dept in group.nowDepts)
            {
                DelDeptEffectPool.instance.PlayEffectAtPos(dept.bg.transform.position,transform);
                dept.gameObject.SetActive(false);
                UITreeDept uiTreeDept = dept as UITreeDept;
                foreach (UITreeCavalier member in uiTreeDept.nowMembers)
                {
                    // Starts one flight per frame so the ghosts leave in a staggered order into
                    // consecutive slots.
                    StartCoroutine(DoFlyGhostToList(member.transform, nowCount++));
                    yield return null;
                }
            }

            // Removes the group from the tree only after a one-second real-time delay, once the
            // ghosts have been reparented away from it.
            yield return new WaitForSecondsRealtime(1.0f);
            
            Season2UIDeptTree.instance.RemoveGroup(group.groupIndex);

            while (_nowFlyCount > 0)
            {
                yield return null;
            }

            // Shows every slot again, including any whose ghost had no matching slot.
            foreach (UIFreeListItem item in _nowItems)
            {
                item.gameObject.SetActive(true);
            }
            
            S2UIPageBar.enableClick = true;
        }

        #endregion
        
        #region ---通用，削部门

        public void OnRemoveDept(UITreeDept dept)
        {
            StartCoroutine(DoRemoveDept(dept));
        }
        
        /// <summary>
        /// Same sequence as DoRemoveGroup for a single department, but without a leader flight and
        /// without locking the page bar.
        /// </summary>
        private IEnumerator DoRemoveDept(UITreeDept dept)
        {
            int nowCount = _entityList.Count;
            Refresh();
            scrollRt.horizontalNormalizedPosition = 0;

            for (int i = nowCount; i < _nowItems.Count; i++)
            {
                _nowItems[i].gameObject.SetActive(false);
            }

            dept.gameObject.SetActive(false);

            foreach (UITreeCavalier member in dept.nowMembers)
            {
                StartCoroutine(DoFlyGhostToList(member.transform, nowCount++));
                yield return null;
            }

            yield return new WaitForSecondsRealtime(1.0f);

            while (_nowFlyCount > 0)
            {
                yield return null;
            }
            
            foreach (UIFreeListItem item in _nowItems)
            {
                item.gameObject.SetActive(true);
            }
        }
        #endregion

        public void OnAddBagSizeBttClick()
        {
            int cost = SingletonConfig<Season2Config>.instance.data.bagSet.GetNowBuyCost();

            // A cost of zero or less means the bag is already at its maximum size.
            if (cost <= 0)
            {
                JalmeDex.Ex.showTip("s2_ghostBag_size_max".local());
                return;
            }
            
            // Gems are checked only after the dialog is confirmed. The check compares the cost
            // with the current gem count and stops if it is short.
            GhostBagAddCanvas.instance.Show(cost,(bool result) =>
            {
                if (result)
                {
                    DInt gemCount = (DInt)JalmeDex.Game_SaveLoad.rwGem;
                    if (cost > (int)gemCount)
                    {
                        JalmeDex.Ex.showTip("s2_lackGem".local());
                        return;
                    }
                    JalmeDex.Game_SaveLoad.rwGem = gemCount - cost;
                    // The size is read before the increase and sent with the analytics event. Init
                    // rebuilds the slots for the new capacity before the save.
                    var bagSize = FreeListDao.GetFreeMemberBagSize();
                    FreeListDao.SetFreeMemberBagSize(bagSize
                        + (int) SingletonConfig<Season2Config>.instance.data.bagSet.sizePerBuy);
                    Init();
                    JalmeDex.Game_SaveLoad.save(true);
                    JalmeDex.Game_ExFunc.sendGaSourceEvt(GA_source.gems,FENNERA.GAResourceFlowType.Sink,cost,GA_itemType.unlockPack,$"{bagSize}");
                }
            });
        }
    }
}
