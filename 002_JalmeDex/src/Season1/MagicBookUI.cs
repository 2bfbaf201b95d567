/*
 * Runs a book of paired left and right pages that the player turns spread by spread, plus editor
 * helpers that reshape the page hierarchy. Start finds the Page{n}L/Page{n}R children under
 * "Books", links them into one chain, numbers the visible spreads, builds one catalog entry per
 * spread, and after one frame sets up the first spread. PrePage and NextPage skip spreads that are
 * hidden and not yet shown. They start a doFlip coroutine that waits until no page is flipping and
 * then deactivates every other spread, and they report the first/last state through OnPageChange.
 * m_nCurPage indexes the left page of the open spread in PageList and moves in steps of two, while
 * m_nEditorPage counts spreads. The editor methods keep PageList, sibling order and page names in
 * step with each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Shimmer;
using Season;
using JalmeDex;
using CommonCode;

namespace Season1 {
    /// <summary>
    /// Start stores this instance in Glb&lt;MagicBookUI&gt;.Inst and OnDestroy sets it back to
    /// null, so code reading that handle sees the book only between those two calls.
    /// </summary>
    public class MagicBookUI : SingletonUnity<MagicBookUI> {
        private Transform m_trfSelf;            // 自身的 Transform
        private Transform m_trfBookParent;      // 所有书页的父节点
        private Transform m_trfCoverParent;     // 所有封面的父节点

        /// <summary>
        /// FlipTargetPage swaps this value with m_fQuickFlipTime while it steps through spreads,
        /// then puts it back.
        /// </summary>
        [SerializeField][HideInInspector] private float m_fFlipTime = 0.6f;     //书页翻动速度
        [SerializeField][HideInInspector] private float m_fQuickFlipTime = 0.2f;     //书页翻动速度
        [SerializeField] private bool m_bTest = false;          // 测试脚本表现时使用
        /// <summary>
        /// Index into PageList of the open spread's left page. It only changes by two, so it stays
        /// even and m_nCurPage / 2 is the spread index.
        /// </summary>
        private int m_nCurPage = 0;                              // 当前页
        /// <summary>
        /// Spread index that moves one step each time m_nCurPage moves two. DisplayCurPage shows
        /// only this spread, and the editor methods point it at the spread they just changed.
        /// </summary>
        [SerializeField][HideInInspector] private int m_nEditorPage = 0;                             // 编辑器中显示的页
        /// <summary>
        /// Read from the Canvas in Start.
        /// </summary>
        private int m_nSortingOrder = 0;                        // Sorting Order
        [SerializeField][HideInInspector] private int m_nMaxSortingOrder = 0;                        // Max Sorting Order

        /// <summary>
        /// Captured from the Books transform at the end of Start.
        /// </summary>
        private Vector3 m_vecBookAngle = Vector3.zero;

        /// <summary>
        /// The open spread. These stay null until InitPages runs one frame after Start, and
        /// PrePage, NextPage and resetPageAngle do nothing until then.
        /// </summary>
        private Page m_pageLeft;
        private Page m_pageRight;
        /// <summary>
        /// The spread being turned to during the flip that is running now.
        /// </summary>
        private Page m_pageNextLeft;
        private Page m_pageNextRight;
        /// <summary>
        /// Prefab cached on the first dropNewItem call, so it is loaded only once.
        /// </summary>
        private GameObject m_tempItemProto;
        /// <summary>
        /// The first argument is true only on the first spread. The second is true when no
        /// reachable spread follows the open one.
        /// </summary>
        public System.Action<bool, bool> OnPageChange;

        public Transform BookParent { get { return m_trfBookParent; } }
        public Transform CoverParent { get { return m_trfCoverParent; } }
        public int CurPage { get { return m_nCurPage; } set { m_nCurPage = value; } }
        public int EditorPage { get { return m_nEditorPage; } set { m_nEditorPage = value; } }
        public float FlipSpeed { get { return m_fFlipTime; } set { m_fFlipTime = value; } }
        public int SortingOrder { get { return m_nSortingOrder; } set { m_nSortingOrder = value; } }
        public int MaxSortingOrder { get { return m_nMaxSortingOrder; } }
        public Vector3 BookAngle { get { return m_vecBookAngle; } }

        /// <summary>
        /// Ordered L1, R1, L2, R2, and so on, so index 2k is the left page of spread k and 2k+1 its
        /// right page.
        /// </summary>
        private List<Page> m_listPage = null;       //资源记录
        public List<Page> PageList {
            get {
                if ( m_listPage == null ) {
                    m_listPage = new List<Page>();
                }
                return m_listPage;
            }
        }

        /// <summary>
        /// One entry per spread, holding its left page and the page number shown for it.
        /// </summary>
        private List<CatalogData> m_listCatelog = null;
        public List<CatalogData> CatalogList {
            get {
                if ( m_listCatelog == null ) {
                    m_listCatelog = new List<CatalogData>();
                }
                return m_listCatelog;
            }
        }

        /// <summary>
        /// Start fills these from the children of Books/tagBtns and ignores any children beyond the
        /// array length. Each button's _page is a 1-based spread number.
        /// </summary>
        [SerializeField]
        private Ui_MagicBook_TagBtn[] _tagBtns = new Ui_MagicBook_TagBtn[6];

        private void Start() {
            // Test mode nearly freezes game time but keeps DOTween at normal speed, so tweens can
            // be watched without the game moving on.
            if ( m_bTest ) {
                Time.timeScale = 0.0001f;
                DOTween.timeScale = 1f;
            }
            Glb<MagicBookUI>.Inst = this;
            m_trfSelf = transform;
            m_trfBookParent = m_trfSelf.Find( "Books" );
            m_trfCoverParent = m_trfSelf.Find( "Covers" );

            // tagBtns is a direct child of Books. That makes the child count odd: five spreads
            // give 11 children, and 11 / 2 in the loop below still yields 5 spreads.
            Transform trfTagBtns = m_trfBookParent.Find("tagBtns");
            for (int i =0;i<trfTagBtns.childCount;i++) {
                if (i >= _tagBtns.Length) break;
                _tagBtns[i] = trfTagBtns.GetChild(i).GetComponent<Ui_MagicBook_TagBtn>();
            }

            m_nCurPage = 0;
            m_nEditorPage = 0;
            m_nSortingOrder = m_trfSelf.GetComponent<Canvas>().sortingOrder;
            // Falls back to Camera.main when the Game_CamMgr lookup throws.
            Camera cam = Camera.main;
            try {
                cam = Glb<JalmeDex.Game_CamMgr>.Inst.rCam;
            } catch { }
            m_trfSelf.GetComponent<Canvas>().worldCamera = cam;
            int nPageNum = 0;
            List<string> listPageNum = new List<string>();
            // Every spread index below the count must have both children named Page{i+1}L and
            // Page{i+1}R, or the lookup fails.
            for ( int i = 0 ; i < ( m_trfBookParent.childCount / 2 ) ; i++ ) {
                string strPageName = string.Format( "Page{0}", i + 1 );
                string strNum = string.Empty;
                Page pageL = m_trfBookParent.Find( strPageName + "L" ).GetComponent<Page>();
                Page pageR = m_trfBookParent.Find( strPageName + "R" ).GetComponent<Page>();
                pageL.Init();
                pageR.Init();
                // Links the previous spread's right page to this left page, so PrePage/NextPage
                // form one chain L1<->R1<->L2<->R2 across the whole book.
                if ( PageList.Count > 0 ) {
                    pageL.PrePage = PageList[PageList.Count - 1];
                    pageL.PrePage.NextPage = pageL;
                }
                pageL.NextPage = pageR;
                pageR.PrePage = pageL;
                // A hidden spread shows its own HidePageNum text and does not use up a number. For
                // visible, hidden, visible spreads the labels are "1", HidePageNum, "2".
                if ( pageL.IsHide ) {
                    strNum = pageL.HidePageNum;
                } else {
                    strNum = ( ++nPageNum ).ToString();
                }
                listPageNum.Add( strNum );
                PageList.Add( pageL );
                PageList.Add( pageR );
                // ActivePage acts on the last two list entries, which are the pair just added. The
                // first spread is switched on with both pages flat, and every later spread is
                // switched off with its left page turned 180 degrees around Y.
                if ( i == 0 ) {
                    ActivePage( true );
                    pageL.transform.localEulerAngles = new Vector3( 0, 0, 0 );
                    pageR.transform.localEulerAngles = new Vector3( 0, 0, 0 );
                } else {
                    ActivePage( false );
                    pageL.transform.localEulerAngles = new Vector3( 0, 180f, 0 );
                    pageR.transform.localEulerAngles = new Vector3( 0, 0, 0 );
                }

                CatalogData catelog = new CatalogData();
                catelog.CurPage = pageL;
                catelog. PageNum = strNum;
                CatalogList.Add( catelog );

            }
            // Needs a second pass because the total nPageNum is known only after the first loop.
            // (i - 1) >> 1 maps right-page indices 1, 3, 5 to spread labels 0, 1, 2.
            for ( int i = 1 ; i < PageList.Count ; i+=2 ) {
                PageList[i].SetPgaeNum( listPageNum[ ( i - 1 ) >> 1], nPageNum );            
            }
            // Each page's PageNum is its own PageList index, not the printed label.
            for ( int i = 0 ; i < PageList.Count ; i++ ) {
                PageList[i].PageNum = i;
            }
            // Starts after the list is complete, because InitPages reads PageList[0] and
            // PageList[1] a frame later.
            StartCoroutine( InitPages() );

            // A language change destroys the whole book through resetBookOnLangChange, and
            // OnDestroy removes this listener again.
            Shimmer.Singleton<NotifyManager>.I.AddListener( ENotify.LangChange, resetBookOnLangChange );
            m_vecBookAngle = m_trfBookParent.localEulerAngles;
            RefreshTagBtn();
        }

        /// <summary>
        /// 销毁该实例
        /// <para>使用专门的接口删除读书实例，防止该实例绑在opeNode节点上，导致其他节点无法正常的SafeDel</para>
        /// </summary>
        public void resetBookOnLangChange() {
            Ex_GameObject.safeDestory( gameObject );
        }

        /// <summary>
        /// Unity stops coroutines when the object is disabled, so a doFlip cut off midway would
        /// leave flipState set and block one flip direction after re-enabling.
        /// </summary>
        private void OnEnable() {
            flipState = 0;
        }

        /// <summary>
        /// 0 means idle. -1 or 1 means a backward or forward doFlip has not finished yet. PrePage
        /// refuses while this is 1 and NextPage while it is -1, so the direction cannot reverse
        /// until the cleanup ends, but the same direction can repeat.
        /// </summary>
        private int flipState = 0;

        /// <summary>
        /// Keyboard controls: the arrow keys turn one spread, V calls Victory on the Last spread's
        /// "Page" child, and digits 1 to 9 jump to that spread number.
        /// </summary>
        private void Update() {
            if ( Input.GetKeyDown( KeyCode.LeftArrow ) ) {
                PrePage();
            }
            if ( Input.GetKeyDown( KeyCode.RightArrow ) ) {
                NextPage();
            }
            if ( Input.GetKeyDown( KeyCode.V ) ) {
                for ( int i = 0 ; i < PageList.Count ; i += 2 ) {
                    if ( PageList[i].PageType == ePageType.Last ) {
                        PageList[i].transform.Find( "Page" ).GetComponent<Last>().Victory();
                    }
                }
            }

            // KeyCode.Alpha0 + i gives Alpha1 to Alpha9. The break limits each frame to one jump.
            for ( int i = 1 ; i < 10 ; i++ ) {
                if ( Input.GetKeyDown( KeyCode.Alpha0 + i ) ) {
                    StartCoroutine( FlipTargetPage( i ) );
                    break;
                }
            }
        }

        /// <summary>
        /// 激活页面待选封面
        /// </summary>
        /// <param name="bActive"></param>
        private void ActivePage( bool bActive ) {
            // Only the two newest entries are touched, which is why Start calls this right after
            // adding each pair.
            PageList[PageList.Count - 1].PageParent.to( bActive );
            PageList[PageList.Count - 2].PageParent.to( bActive );
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        /// <returns></returns>
        IEnumerator InitPages() {
            // Waits one frame before picking the first spread. Until then m_pageLeft and
            // m_pageRight are null, so flip requests are ignored.
            yield return null;
            m_pageLeft = PageList[0];
            m_pageRight = PageList[1];
            m_pageLeft.OnInitPage?.Invoke();
            m_pageRight.OnInitPage?.Invoke();
            checkPageChange();
        }

        public void resetPageAngle() {
            // Does nothing while any page is flipping, and resets only the left page of the open
            // spread.
            if ( m_pageLeft == null || m_pageRight == null || isPageFliping() ) {
                return;
            }
            m_pageLeft.resetAngle();
        }

        /// <summary>
        /// 激活下一页面
        /// </summary>
        /// <param name="page"></param>
        private void ActiveNextPage( Page page ) {
            page.log( true, "激活下一页面" );
            page.PageParent.to( true );
        }

        /// <summary>
        /// 翻页，用于控制每个page的显示
        /// -1表示往前、1表示往后
        /// </summary>
        /// <param name="newState"></param>
        /// <returns></returns>
        IEnumerator doFlip( int newState ) {
            // flipState is set at once so the opposite direction is blocked immediately. The
            // single frame of waiting lets the pages started by the caller report IsFliping before
            // the wait loop checks them.
            flipState = newState;
            yield return null;
            while ( m_pageLeft == null || m_pageRight == null || isPageFliping() ) {
                yield return null;
            }
            // After all flips settle, every spread except the open one is deactivated, including
            // the one just turned away from.
            for ( int i = 0 ; i * 2 < PageList.Count ; i++ ) {
                if ( i * 2 != m_nCurPage ) {
                    PageList[i * 2].PageParent.to( false );
                    PageList[i * 2 + 1].PageParent.to( false );
                }
            }
            flipState = 0;
        }

        //遍历检查是否有的页面正在翻页。
        public bool isPageFliping() {
            foreach ( Page item in PageList ) {
                if ( item.IsFliping )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 翻到上一页
        /// </summary>
        public void PrePage() {
            // The shared "Fliping" lock blocks flips regardless of the local state.
            if ( CommonCode.Ex.isLocked( "Fliping" ) )
                return;
            if ( m_pageLeft == null || m_pageRight == null || flipState == 1 ) {
                return;
            }

            // The coroutine is started by name because StopCoroutine with a string stops only
            // coroutines started that way. Only the latest cleanup survives repeated presses.
            StopCoroutine( "doFlip" );
            StartCoroutine( "doFlip", -1 );

            //@comment 不管怎样 先重置 效果最好
            m_pageLeft = PageList[m_nCurPage];
            m_pageRight = PageList[m_nCurPage + 1];

            // Skips back over spreads that are hidden and not yet shown. Spread 0 is never tested,
            // so the first spread is always reachable. With m_nCurPage 6 and index 2 hidden: 6
            // goes to 4, the loop stops because 2 > 0 fails, and the step below lands on 2.
            while ( m_nCurPage - 2 > 0 && PageList[m_nCurPage - 2].IsHide && !PageList[m_nCurPage - 2].IsShow ) {
                m_nCurPage -= 2;
                m_nEditorPage--;
            }

            // On the first spread no flip starts, but OnPageChange and the tab highlight are still
            // refreshed.
            if ( m_nCurPage > 0 ) {
                m_nCurPage -= 2;
                m_nEditorPage--;

                m_pageNextLeft = PageList[m_nCurPage];
                m_pageNextRight = PageList[m_nCurPage + 1];
                // The target right page starts on its back face. It then turns rightward together
                // with the current left page, so the two look like one sheet turning over.
                m_pageNextRight.CurSide = ePageSide.Back;
                JalmeDex.Ex.fmod_play( "", Vals_Audio.Inst["page_flip"] );
                m_pageLeft.StartFlipRight();
                m_pageNextRight.StartFlipRight();

                ActiveNextPage( m_pageNextLeft );

                m_pageLeft = PageList[m_nCurPage];
                m_pageRight = PageList[m_nCurPage + 1];
            }

            checkPageChange();
            // During a FlipTargetPage jump the tab highlight was already set to the target, so
            // single steps do not overwrite it.
            if ( !isFlipTarget ) {
                foreach ( var item in _tagBtns ) {
                    item.SetShow( m_nCurPage / 2 == item._page - 1 );
                }
            }

        }

        /// <summary>
        /// 翻到下一页
        /// </summary>
        public void NextPage() {
            if ( CommonCode.Ex.isLocked( "Fliping" ) )
                return;
            if ( m_pageLeft == null || m_pageRight == null || flipState == -1 ) {
                return;
            }

            StopCoroutine( "doFlip" );
            StartCoroutine( "doFlip", 1 );

            m_pageLeft = PageList[m_nCurPage];
            m_pageRight = PageList[m_nCurPage + 1];
            // Saves the start so the skip can be undone when nothing visible lies ahead.
            int tmp = m_nCurPage;
            // Skips forward over hidden, unshown spreads.
            while ( m_nCurPage + 2 < PageList.Count && PageList[m_nCurPage + 2].IsHide && !PageList[m_nCurPage + 2].IsShow ) {
                m_nCurPage += 2;
                m_nEditorPage++;
                // The skip reached the last spread without finding a visible one, so the book
                // stays put and reports the end. With 5 spreads (Count 10), start 4 and indices 6
                // and 8 hidden: the index goes 6, then 8, 8 + 2 >= 10, m_nEditorPage drops by (8 -
                // 4) / 2 = 2, and the index returns to 4.
                if ( m_nCurPage + 2 >= PageList.Count ) {
                    m_nEditorPage -= ( m_nCurPage - tmp ) / 2;
                    m_nCurPage = tmp;
                    OnPageChange?.Invoke( false, true );
                    return;
                }
            }
            if ( m_nCurPage + 2 < PageList.Count ) {
                m_nCurPage += 2;
                m_nEditorPage++;
                m_pageNextLeft = PageList[m_nCurPage];
                m_pageNextRight = PageList[m_nCurPage + 1];
                // The target left page starts on its back face and turns leftward together with
                // the current right page.
                m_pageNextLeft.CurSide = ePageSide.Back;
                JalmeDex.Ex.fmod_play( "", Vals_Audio.Inst["page_flip"] );
                m_pageRight.StartFlipLeft();
                m_pageNextLeft.StartFlipLeft();

                ActiveNextPage( m_pageNextRight );

                m_pageLeft = PageList[m_nCurPage];
                m_pageRight = PageList[m_nCurPage + 1];
            }

            checkPageChange();
            if ( !isFlipTarget ) {
                foreach ( var item in _tagBtns ) {
                    item.SetShow( m_nCurPage / 2 == item._page - 1 );
                }
            }
        }

        /// <summary>
        /// 检测前后页是否可用
        /// </summary>
        private void checkPageChange() {
            // On the first spread the second argument is false, even when no later spread is
            // reachable.
            if ( m_nCurPage == 0 ) {
                OnPageChange?.Invoke( true, false );
                return;
            }
            int tmp = m_nCurPage;
            int tmp2 = tmp + 2;
            if ( tmp2 >= PageList.Count ) {
                OnPageChange?.Invoke( false, true );
                return;
            }

            // Scans ahead for a reachable spread. Running off the end resets tmp2 to the open
            // spread, which stops the loop as long as that spread is not hidden and unshown, and
            // reports the end. With Count 10, tmp 4 and indices 6 and 8 hidden: 6, 8, 10, then
            // reset to 4, giving (false, true).
            while ( tmp2 < PageList.Count && PageList[tmp2].IsHide && !PageList[tmp2].IsShow ) {
                tmp2 += 2;
                if ( tmp2 >= PageList.Count ) {
                    tmp2 = tmp;
                }
            }
            OnPageChange?.Invoke( false, tmp2 == tmp );
        }

        /// <summary>
        /// 加载指定书页
        /// </summary>
        /// <param name="nTargetPage">目标书页</param>
        public void StartFlipTargetPage( int nTargetPage ) {
            StartCoroutine( FlipTargetPage( nTargetPage ) );
        }
        public bool isFlipTarget = false;
        /// <summary>
        /// nTargetPage is a 1-based spread number, matching the tag buttons' _page.
        /// </summary>
        IEnumerator FlipTargetPage( int nTargetPage ) {
            foreach ( var item in _tagBtns ) {
                item.SetShow( nTargetPage == item._page );
            }

            isFlipTarget = true;
            // Nothing to do for non-positive targets or the open spread. For example, target 3
            // with m_nCurPage 4 gives 3 - 1 == 4 / 2.
            if ( nTargetPage <= 0 || nTargetPage - 1 == m_nCurPage / 2 ) {
                yield break;
            }

            Page pageL = PageList[( nTargetPage - 1 ) * 2];
            // A hidden spread that is not yet shown cannot be jumped to.
            if ( pageL.IsHide && !pageL.IsShow ) {
                yield break;
            }

            float fFlipTime = m_fFlipTime;
            m_fFlipTime = m_fQuickFlipTime;
            // Steps one call per frame. A step that returns early because of the lock or flipState
            // is simply retried next frame. Skipping in NextPage/PrePage cannot pass the target,
            // because the target is not hidden and unshown.
            while ( nTargetPage - 1 > m_nCurPage / 2 ) {
                NextPage();
                yield return null;
            }
            while ( nTargetPage - 1 < m_nCurPage / 2 ) {
                PrePage();
                yield return null;
            }
            m_fFlipTime = fFlipTime;
            isFlipTarget = false;
        }

        /// <summary>
        /// 监听药锅计时
        /// </summary>
        /// <param name="pot">目标药锅</param>
        public void StartUpdateRefineTime( Pot pot ) {
            // Both overloads share one coroutine handle, so only one pot or pharmacy countdown runs at
            // a time. Starting either one cancels the other.
            if ( m_coRefineTime != null ) StopCoroutine( m_coRefineTime );
            m_coRefineTime = StartCoroutine( UpdateRefineTime( pot ) );
        }

        /// <summary>
        /// Shared by both StartUpdateRefineTime overloads.
        /// </summary>
        private Coroutine m_coRefineTime = null;

        /// <summary>
        /// 监听精炼计时
        /// </summary>
        /// <param name="pharmacy">目标精炼台</param>
        public void StartUpdateRefineTime( Pharmacy pharmacy ) {
            if ( m_coRefineTime != null ) StopCoroutine( m_coRefineTime );
            m_coRefineTime = StartCoroutine( UpdateRefineTime( pharmacy ) );
        }

        /// <summary>
        /// fTimeStamp starts at 0, so the first check runs at once and then every second of
        /// unscaled time. The countdown keeps going in test mode, where Time.timeScale is tiny.
        /// </summary>
        private IEnumerator UpdateRefineTime( Pot pot ) {
            float fTimeStamp = 0f;
            while ( true ) {
                if ( fTimeStamp > 0f ) {
                    fTimeStamp -= Time.unscaledDeltaTime;
                } else {
                    fTimeStamp = 1f;
                    long endTicks = 0;
                    // Only pot IDs 1 to 3 have stored end ticks. Any other ID keeps endTicks at 0,
                    // so the remaining time is negative and the pot finishes on the first check.
                    if ( pot.PotID == 1 ) {
                        endTicks = SeasonDataOp.rwS1Refine1Ticks;
                    } else if ( pot.PotID == 2 ) {
                        endTicks = SeasonDataOp.rwS1Refine2Ticks;
                    } else if ( pot.PotID == 3 ) {
                        endTicks = SeasonDataOp.rwS1Refine3Ticks;
                    }
                    TimeSpan endTimeSpan = TimeSpan.FromTicks(endTicks);
                    TimeSpan nowTimeSpan = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
                    // Remaining time is the stored end minus the server clock, both converted from
                    // ticks to seconds.
                    pot.RemainingTime = TimeSpan.FromSeconds(endTimeSpan.TotalSeconds - nowTimeSpan.TotalSeconds);
                    // The cast truncates toward zero, so anything under one second counts as
                    // finished. For example, end 100.0 s and now 99.2 s give 0.8, which becomes 0.
                    if ( ( long ) pot.RemainingTime.TotalSeconds <= 0 ) {
                        pot.FinishRefine();
                        break;
                    }
                }
                yield return null;
            }
        }

        private IEnumerator UpdateRefineTime( Pharmacy pharmacy ) {
            float fTimeStamp = 0f;
            while ( true ) {
                if ( fTimeStamp > 0f ) {
                    fTimeStamp -= Time.unscaledDeltaTime;
                } else {
                    fTimeStamp = 1f;
                    TimeSpan endTimeSpan = TimeSpan.FromTicks(SeasonDataOp.rwS1RefinePharmacyTicks);
                    TimeSpan nowTimeSpan = TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
                    pharmacy.RemainingTime = TimeSpan.FromSeconds(endTimeSpan.TotalSeconds - nowTimeSpan.TotalSeconds);
                    if ( ( long ) pharmacy.RemainingTime.TotalSeconds <= 0 ) {
                        pharmacy.FinishRefine();
                        break;
                    }
                    // The displayed time is refreshed only while the open spread's left page is a
                    // Pharmacy page. The finish check above runs either way.
                    if ( m_pageLeft.PageType == ePageType.Pharmacy )
                        pharmacy.UpdateShowTime();
                }
                yield return null;
            }
        }

        /// <summary>
        /// 掉落新物品感叹号
        /// </summary>
        /// <param name="matID">物品ID</param>
        /// <param name="dropPos">屏幕掉落物品图标</param>
        /// <param name="endPos">屏幕掉落结束的位置</param>
        /// <param name="onfinish">物品收集完毕回调</param>
        public void dropNewItem( string matID, Vector3 dropPos, Vector3 endPos, System.Action onfinish = null, bool bTail = true, bool isNew = true, bool showReapFx = false, byte btType = 1, int count = 1 ) {
            // Loaded on first use and reused for later drops.
            if ( m_tempItemProto == null ) {
                m_tempItemProto = ResLoader.Load<GameObject>( "Prefabs/TempItem" );
            }
            // Parented to the open spread's left page, so the item moves with that page.
            TempItem tempItem = Instantiate( m_tempItemProto, PageList[m_nCurPage].transform ).GetComponent<TempItem>();
            tempItem.transform.position = dropPos;
            // With btType 1, endPos is not used and TargetPos keeps its default.
            if ( btType != 1 ) {
                tempItem.TargetPos = endPos;
            }
            // When the item finishes, it destroys its own object first and then runs the caller's
            // callback.
            tempItem.OnFinish = delegate ()//协程回调
            {
                Ex_GameObject.safeDestory( tempItem.gameObject );
                if ( onfinish != null ) {
                    onfinish();
                }
            };
            tempItem.Show( matID, btType, bTail, count, true, btType == 1, isNew, showReapFx );
            // Collected items are passed on to ItemMgr.AddItem.
            tempItem.OnAddItem += SingletonUnity<ItemMgr>.Instance.AddItem;
        }

        /// <summary>
        /// Editor view: for each spread, toggles the first child of both pages and sets the same
        /// rotations Start uses, so only spread m_nEditorPage is visible and flat.
        /// </summary>
        public void DisplayCurPage() {
            for ( int i = 0 ; i < ( PageList.Count / 2 ) ; i++ ) {
                if ( i == m_nEditorPage ) {
                    Ex_GameObject.to( PageList[i * 2].transform.GetChild(0).gameObject, true );
                    Ex_GameObject.to( PageList[i * 2 + 1].transform.GetChild( 0 ).gameObject, true );
                    PageList[i * 2].transform.localEulerAngles = new Vector3( 0, 0, 0 );
                    PageList[i * 2 + 1].transform.localEulerAngles = new Vector3( 0, 0, 0 );
                } else {
                    Ex_GameObject.to( PageList[i * 2].transform.GetChild( 0 ).gameObject, false );
                    Ex_GameObject.to( PageList[i * 2 + 1].transform.GetChild( 0 ).gameObject, false );
                    PageList[i * 2].transform.localEulerAngles = new Vector3( 0, 180f, 0 );
                    PageList[i * 2 + 1].transform.localEulerAngles = new Vector3( 0, 0, 0 );
                }
            }
        }

        /// <summary>
        /// Rebuilds PageList from the hierarchy only. Unlike Start it does not Init, link or number
        /// the pages. It finds Books again because m_trfBookParent is set only in Start.
        /// </summary>
        public void RefreshPages() {
            Transform trfBooks = transform.Find( "Books" );
            PageList.Clear();
            for ( int i = 0 ; i < ( trfBooks.childCount / 2 ) ; i++ ) {
                string strPageName = string.Format( "Page{0}", i + 1 );
                Page pageL = trfBooks.Find( strPageName + "L" ).GetComponent<Page>();
                Page pageR = trfBooks.Find( strPageName + "R" ).GetComponent<Page>();
                PageList.Add( pageL );
                PageList.Add( pageR );

                // This runs inside the loop, so it redraws once per spread added. PageList is
                // cleared before the loop, so each page is held once.
                DisplayCurPage();
            }
        }

        public void DeletePage( int nPageNum ) {
            if ( nPageNum < 0 || nPageNum >= ( PageList.Count / 2 ) ) {
                return;
            }
            ePageType pageType = PageList[nPageNum * 2].PageType;
            // Preface, Catalog, Pot, Captivity and Last spreads cannot be deleted.
            if ( pageType == ePageType.Preface || pageType == ePageType.Catalog || pageType == ePageType.Pot || pageType == ePageType.Captivity || pageType == ePageType.Last ) {
                return;
            }
            Transform trfBooks = transform.Find( "Books" );

            // Assumes the page children come first in sibling order and match PageList. GetChild
            // then uses the same indices as the list.
            int nPageIndex = nPageNum * 2;
            try {
                // The right page goes first. Removing the left first would shift the right down to
                // nPageIndex, and nPageIndex + 1 would then hit the next spread. RemoveAt keeps
                // the same order for the same reason.
                DestroyImmediate( trfBooks.GetChild( nPageIndex + 1 ).gameObject );
                DestroyImmediate( trfBooks.GetChild( nPageIndex ).gameObject );
                PageList.RemoveAt( nPageIndex + 1 );
                PageList.RemoveAt( nPageIndex );

                // Renames every later spread one number lower. Setting a component's name renames
                // its GameObject.
                for ( int i = nPageNum ; i < ( PageList.Count / 2 ) ; i++ ) {
                    PageList[i * 2 + 1].name = string.Format( "Page{0}R", i + 1 );
                    PageList[i * 2].name = string.Format( "Page{0}L", i + 1 );
                }

                // After deleting the last spread, the view moves back one. Otherwise it stays at
                // the same index, which now holds the following spread.
                if ( m_nEditorPage == ( PageList.Count / 2 ) ) {
                    m_nEditorPage = nPageNum - 1;
                } else {
                    m_nEditorPage = nPageNum;
                }
                DisplayCurPage();
            } catch {
                Debug.LogError( "Please delete this page in the prefab 'MagicBook'!" );
            }
        }

        /// <summary>
        /// Swaps spread nPageNum with the one before it in PageList, the hierarchy and the names,
        /// then shows the moved spread.
        /// </summary>
        public void MoveUp( int nPageNum ) {
            if ( nPageNum <= 0 ) {
                return;
            }
            Transform trfBooks = transform.Find( "Books" );

            int nPageIndex = nPageNum * 2;
            Page prePageL = PageList[nPageIndex - 2];
            Page prePageR = PageList[nPageIndex - 1];
            Page curPageL = PageList[nPageIndex];
            Page curPageR = PageList[nPageIndex + 1];
            prePageL.gameObject.name = string.Format( "Page{0}L", nPageNum + 1 );
            prePageR.gameObject.name = string.Format( "Page{0}R", nPageNum + 1 );
            curPageL.gameObject.name = string.Format( "Page{0}L", nPageNum );
            curPageR.gameObject.name = string.Format( "Page{0}R", nPageNum );
            // Moving the right page first and then the left one to the same index leaves them in
            // L, R order. For nPageNum 2, the children at 2 to 5 go from pL, pR, cL, cR to cL, cR,
            // pL, pR.
            curPageR.transform.SetSiblingIndex( nPageIndex - 2 );
            curPageL.transform.SetSiblingIndex( nPageIndex - 2 );
            PageList[nPageIndex - 2] = curPageL;
            PageList[nPageIndex - 1] = curPageR;
            PageList[nPageIndex] = prePageL;
            PageList[nPageIndex + 1] = prePageR;

            m_nEditorPage = nPageNum - 1;
            DisplayCurPage();
        }
        /// <summary>
        /// Mirror of MoveUp. The last spread cannot move down.
        /// </summary>
        public void MoveDown( int nPageNum ) {
            if ( nPageNum >= ( PageList.Count / 2 - 1 ) ) {
                return;
            }
            Transform trfBooks = transform.Find( "Books" );

            int nPageIndex = nPageNum * 2;
            Page nextPageL = PageList[nPageIndex + 2];
            Page nextPageR = PageList[nPageIndex + 3];
            Page curPageL = PageList[nPageIndex];
            Page curPageR = PageList[nPageIndex + 1];
            nextPageL.gameObject.name = string.Format( "Page{0}L", nPageNum + 1 );
            nextPageR.gameObject.name = string.Format( "Page{0}R", nPageNum + 1 );
            curPageL.gameObject.name = string.Format( "Page{0}L", nPageNum + 2 );
            curPageR.gameObject.name = string.Format( "Page{0}R", nPageNum + 2 );
            // As in MoveUp, the right then the left page are placed at nPageIndex, giving nL, nR,
            // cL, cR.
            nextPageR.transform.SetSiblingIndex( nPageIndex );
            nextPageL.transform.SetSiblingIndex( nPageIndex );
            PageList[nPageIndex] = nextPageL;
            PageList[nPageIndex + 1] = nextPageR;
            PageList[nPageIndex + 2] = curPageL;
            PageList[nPageIndex + 3] = curPageR;

            m_nEditorPage = nPageNum + 1;
            DisplayCurPage();
        }

        /// <summary>
        /// nPageNum is the new spread's 1-based number. Five spreads plus tagBtns give 11 / 2 + 1 =
        /// 6, so the pair becomes Page6L/Page6R, is added as the last children, and m_nEditorPage
        /// becomes 5.
        /// </summary>
        public void AddWritingPage() {
            Transform trfBooks = transform.Find( "Books" );
            int nPageNum = trfBooks.childCount / 2 + 1;
            Page pageL = Instantiate( ResLoader.Load<Page>( "Prefabs/WritingPageL" ), trfBooks );
            Page pageR = Instantiate( ResLoader.Load<Page>( "Prefabs/WritingPageR" ), trfBooks );
            pageL.gameObject.name = string.Format( "Page{0}L", nPageNum );
            pageR.gameObject.name = string.Format( "Page{0}R", nPageNum );
            pageL.PageType = ePageType.Writing;
            pageR.PageType = ePageType.Writing;
            PageList.Add( pageL );
            PageList.Add( pageR );

            m_nEditorPage = nPageNum - 1;
            DisplayCurPage();
        }
        /// <summary>
        /// Inserts a spread before the 0-based spread nPageNum. Inserting at 1 creates Page2L/R at
        /// list indices 2 and 3, and the old Page2 and every later spread move one number up.
        /// </summary>
        public void InsertWritingPage( int nPageNum ) {
            if ( nPageNum < 0 || nPageNum >= ( PageList.Count / 2 ) ) {
                return;
            }
            Transform trfBooks = transform.Find( "Books" );
            int nPageIndex = nPageNum * 2;
            Page pageL = Instantiate( ResLoader.Load<Page>( "Prefabs/WritingPageL" ), trfBooks );
            Page pageR = Instantiate( ResLoader.Load<Page>( "Prefabs/WritingPageR" ), trfBooks );
            pageL.gameObject.name = string.Format( "Page{0}L", nPageNum + 1 );
            pageR.gameObject.name = string.Format( "Page{0}R", nPageNum + 1 );
            // Right then left are placed at nPageIndex so the new pair ends up in L, R order.
            pageR.transform.SetSiblingIndex( nPageIndex );
            pageL.transform.SetSiblingIndex( nPageIndex );
            pageL.PageType = ePageType.Writing;
            pageR.PageType = ePageType.Writing;
            PageList.Insert( nPageIndex, pageL );
            PageList.Insert( nPageIndex + 1, pageR );

            for ( int i = nPageNum + 1 ; i < ( PageList.Count / 2 ) ; i++ ) {
                PageList[i * 2].name = string.Format( "Page{0}L", i + 1 );
                PageList[i * 2 + 1].name = string.Format( "Page{0}R", i + 1 );
            }

            m_nEditorPage = nPageNum;
            DisplayCurPage();
        }
        /// <summary>
        /// Left maps to the spread's left page and Right to its right page. Any other direction
        /// returns without adding anything.
        /// </summary>
        public void AddWriting( int nPageNum, ePageDir eDir ) {
            int nPageIndex = -1;
            switch ( eDir ) {
                case ePageDir.Left: nPageIndex = nPageNum * 2; break;
                case ePageDir.Right: nPageIndex = nPageNum * 2 + 1; break;
            }
            if ( nPageIndex == -1 ) {
                return;
            }
            Transform trfBaseplate = PageList[nPageIndex].transform.Find( "Page/Baseplate" );
            WritingProto writing = Instantiate( ResLoader.Load<WritingProto>( "Prefabs/Writing" ), trfBaseplate );
            string strName = writing.gameObject.name;
            // Removes the 7-character "(Clone)" suffix Unity adds to instantiated objects.
            writing.gameObject.name = strName.Substring( 0, strName.Length - 7 );
        }
        public void AddPlantPage( bool bSpecial ) {
            Transform trfBooks = transform.Find( "Books" );
            int nPageNum = trfBooks.childCount / 2 + 1;
            string strL = bSpecial ? "Prefabs/SpecPageL" : "Prefabs/NormPageL";
            string strR = bSpecial ? "Prefabs/SpecPageR" : "Prefabs/NormPageR";
            Page pageL = Instantiate( ResLoader.Load<Page>( strL ), trfBooks );
            Page pageR = Instantiate( ResLoader.Load<Page>( strR ), trfBooks );
            pageL.gameObject.name = string.Format( "Page{0}L", nPageNum );
            pageR.gameObject.name = string.Format( "Page{0}R", nPageNum );
            pageL.PageType = bSpecial ? ePageType.SpecPlant : ePageType.NormPlant;
            pageR.PageType = bSpecial ? ePageType.SpecPlant : ePageType.NormPlant;
            PageList.Add( pageL );
            PageList.Add( pageR );

            m_nEditorPage = nPageNum - 1;
            DisplayCurPage();
        }
        public void InsertPlantPage( int nPageNum, bool bSpecial ) {
            if ( nPageNum < 0 || nPageNum >= ( PageList.Count / 2 ) ) {
                return;
            }
            Transform trfBooks = transform.Find( "Books" );
            int nPageIndex = nPageNum * 2;
            string strL = bSpecial ? "Prefabs/SpecPageL" : "Prefabs/NormPageL";
            string strR = bSpecial ? "Prefabs/SpecPageR" : "Prefabs/NormPageR";
            Page pageL = Instantiate( ResLoader.Load<Page>( strL ), trfBooks );
            Page pageR = Instantiate( ResLoader.Load<Page>( strR ), trfBooks );
            pageL.gameObject.name = string.Format( "Page{0}L", nPageNum + 1 );
            pageR.gameObject.name = string.Format( "Page{0}R", nPageNum + 1 );
            pageR.transform.SetSiblingIndex( nPageIndex );
            pageL.transform.SetSiblingIndex( nPageIndex );
            pageL.PageType = bSpecial ? ePageType.SpecPlant : ePageType.NormPlant;
            pageR.PageType = bSpecial ? ePageType.SpecPlant : ePageType.NormPlant;
            PageList.Insert( nPageIndex, pageL );
            PageList.Insert( nPageIndex + 1, pageR );

            for ( int i = nPageNum + 1 ; i < ( PageList.Count / 2 ) ; i++ ) {
                PageList[i * 2].name = string.Format( "Page{0}L", i + 1 );
                PageList[i * 2 + 1].name = string.Format( "Page{0}R", i + 1 );
            }

            m_nEditorPage = nPageNum;
            DisplayCurPage();
        }
        public void AddPlant( int nPageNum, ePageDir eDir ) {
            int nPageIndex = -1;
            float fZRotation = 0f;
            switch ( eDir ) {
                // Both sides get the same rotation, 180 - 196 = -16 degrees.
                case ePageDir.Left: nPageIndex = nPageNum * 2; fZRotation = 180f - 196f; break;
                case ePageDir.Right: nPageIndex = nPageNum * 2 + 1; fZRotation = 180f - 196f; break;
            }
            if ( nPageIndex == -1 ) {
                return;
            }
            Transform trfBaseplate = PageList[nPageIndex].transform.Find( "Page/Baseplate" );
            // Whether the plant is special depends on the page type, not on a parameter.
            bool bSpecial = PageList[nPageIndex].PageType == ePageType.SpecPlant;
            string strPrefab = bSpecial ? "Prefabs/SpecPlant" : "Prefabs/NormPlant";
            PlantProto plant = Instantiate( ResLoader.Load<PlantProto>( strPrefab ), trfBaseplate );
            plant.IsSpecial = bSpecial;
            string strName = plant.gameObject.name;
            plant.gameObject.name = strName.Substring( 0, strName.Length - 7 );
            plant.ChangeAngle( fZRotation );
        }

        /// <summary>
        /// Same numbering and placement as AddWritingPage, using the animal page prefabs.
        /// </summary>
        public void AddAnimalPage() {
            Transform trfBooks = transform.Find( "Books" );
            int nPageNum = trfBooks.childCount / 2 + 1;
            Page pageL = Instantiate( ResLoader.Load<Page>( "Prefabs/AnimalPageL" ), trfBooks );
            Page pageR = Instantiate( ResLoader.Load<Page>( "Prefabs/AnimalPageR" ), trfBooks );
            pageL.gameObject.name = string.Format( "Page{0}L", nPageNum );
            pageR.gameObject.name = string.Format( "Page{0}R", nPageNum );
            pageL.PageType = ePageType.Animal;
            pageR.PageType = ePageType.Animal;
            PageList.Add( pageL );
            PageList.Add( pageR );

            m_nEditorPage = nPageNum - 1;
            DisplayCurPage();
        }
        /// <summary>
        /// Same insertion and renaming as InsertWritingPage, using the animal page prefabs.
        /// </summary>
        public void InsertAnimalPage( int nPageNum ) {
            if ( nPageNum < 0 || nPageNum >= ( PageList.Count / 2 ) ) {
                return;
            }
            Transform trfBooks = transform.Find( "Books" );
            int nPageIndex = nPageNum * 2;
            Page pageL = Instantiate( ResLoader.Load<Page>( "Prefabs/AnimalPageL" ), trfBooks );
            Page pageR = Instantiate( ResLoader.Load<Page>( "Prefabs/AnimalPageR" ), trfBooks );
            pageL.gameObject.name = string.Format( "Page{0}L", nPageNum + 1 );
            pageR.gameObject.name = string.Format( "Page{0}R", nPageNum + 1 );
            pageR.transform.SetSiblingIndex( nPageIndex );
            pageL.transform.SetSiblingIndex( nPageIndex );
            pageL.PageType = ePageType.Animal;
            pageR.PageType = ePageType.Animal;
            PageList.Insert( nPageIndex, pageL );
            PageList.Insert( nPageIndex + 1, pageR );

            for ( int i = nPageNum + 1 ; i < ( PageList.Count / 2 ) ; i++ ) {
                PageList[i * 2].name = string.Format( "Page{0}L", i + 1 );
                PageList[i * 2 + 1].name = string.Format( "Page{0}R", i + 1 );
            }

            m_nEditorPage = nPageNum;
            DisplayCurPage();
        }
        /// <summary>
        /// Same page choice and rotation as AddPlant, using one animal prefab for both page types.
        /// </summary>
        public void AddAnimal( int nPageNum, ePageDir eDir ) {
            int nPageIndex = -1;
            float fZRotation = 0f;
            switch ( eDir ) {
                case ePageDir.Left: nPageIndex = nPageNum * 2; fZRotation = 180f - 196f; break;
                case ePageDir.Right: nPageIndex = nPageNum * 2 + 1; fZRotation = 180f - 196f; break;
            }
            if ( nPageIndex == -1 ) {
                return;
            }
            Transform trfBaseplate = PageList[nPageIndex].transform.Find( "Page/Baseplate" );
            AnimalProto animal = Instantiate( ResLoader.Load<AnimalProto>( "Prefabs/Animal" ), trfBaseplate );
            string strName = animal.gameObject.name;
            animal.gameObject.name = strName.Substring( 0, strName.Length - 7 );
            animal.ChangeAngle( fZRotation );
        }
        private void OnDestroy() {
            Glb<MagicBookUI>.Inst = null;
            Shimmer.Singleton<NotifyManager>.I.RemoveListener( ENotify.LangChange, resetBookOnLangChange );
        }
        #region 页面标签
        /// <summary>
        /// For each tab, the key is "catalog" plus the hidden page label of the tab's spread. A
        /// hidden spread whose key SeasonDataOp does not report as real hides its tab. Otherwise
        /// the tab shows, and the spread is marked IsShow so flips stop skipping it.
        /// </summary>
        public void RefreshTagBtn() {
            if (_tagBtns == null || _tagBtns.Length == 0)  return;

            for (int i = 0;i<_tagBtns.Length;i++) {
                var item = _tagBtns[i];
                string tabId = "catalog" + PageList[(item._page - 1) * 2].HidePageNum;
                SeasonDataOp.isReal(tabId);
                if ( (item._page - 1) * 2 < PageList.Count && PageList[(item._page-1)*2].IsHide  && !SeasonDataOp.isReal(tabId)) {
                    item.gameObject.SetActive(false);
                } else {
                    item.gameObject.SetActive(true);
                    if ( PageList[(item._page - 1) * 2].IsHide && !PageList[(item._page - 1) * 2].IsShow ) {
                        PageList[(item._page - 1) * 2].IsShow = true;
                    }
                }
            }
        }
        #endregion
    }
}
