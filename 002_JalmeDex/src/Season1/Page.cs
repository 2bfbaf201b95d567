/*
 * One page of the MagicBookUI book, turned by rotating about Y, with UnityEvents raised as the
 * flip progresses. Init must run first to cache the RectTransform, the Canvas, the first child
 * (PageParent) and its "Mask" Canvas. StartFlipLeft or StartFlipRight locks a direction and picks
 * sorting orders from the current side. FlipPage then tweens the book, the cover and the page,
 * swapping sorting orders and PageParent's state at threshold angles. SwitchStatus flips the side
 * between Front and Back, resets sorting, raises opened or closed events and releases the
 * direction lock. Pages are linked through PrePage and NextPage, and a trailing 'L' or 'R' in the
 * object name picks which neighbour is the partner.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Season;
using CommonCode;

namespace Season1
{
	public class Page : MonoBehaviour
	{
		[SerializeField][HideInInspector] private string m_strName = string.Empty;
		[SerializeField][HideInInspector] private ePageType m_eType;
		[SerializeField][HideInInspector] private Vector3 m_vecOffsetAngle = Vector3.zero;
		[SerializeField][HideInInspector] private bool m_bHidePage;
		[SerializeField][HideInInspector] private string m_strHidePageNum = string.Empty;
        /// <summary>
        /// 展示标签
        /// </summary>
		private bool m_bShow;
		[SerializeField] private PageEvent m_onInitPage = new PageEvent();
		[SerializeField] private PageEvent m_onUpdatePage = new PageEvent();
		[SerializeField] private PageEvent m_onStartFlipLeft = new PageEvent();
		[SerializeField] private PageEvent m_onStartFlipRight = new PageEvent();
		[SerializeField] private PageEvent m_onOpenedPage = new PageEvent();
		[SerializeField] private PageEvent m_onClosedPage = new PageEvent();
		/// <summary>
		/// A concrete Serializable subclass so the events can be edited in the Inspector.
		/// </summary>
		[System.Serializable] public class PageEvent : UnityEvent { }
		private RectTransform m_rtSelf;
		private Canvas m_cavSelf;
		private Canvas m_cavMask;
		private GameObject m_goPageParent;
		private Transform m_trfMask;
		private Text m_txtPageNum;
        [SerializeField] private KeyRefColor[] m_arrLiquidColor=null;
        [SerializeField] private KeyRefMat[] m_arrLiquidMat = null;

        private bool m_bFirst = true;
		private bool m_bFliping;
		private bool m_bOpened;
		/// <summary>
		/// Compared with PageNum / 2 when choosing sorting orders. For example, PageNum 10 gives 5,
		/// which is below 18, and 10 is even, so a left flip from Front gets SortingOrder + 2
		/// instead of MaxSortingOrder.
		/// </summary>
		private int unclePage = 18;
        public GameObject PageParent { get { return m_goPageParent; } }
        public Transform PageMask { get { return m_trfMask; } }
		public string Name { get => m_strName; set => m_strName = value; }
		public ePageType PageType { get => m_eType; set => m_eType = value; }
        public Vector3 OffsetAngle { get => m_vecOffsetAngle; set => m_vecOffsetAngle = value; }
		public bool IsHide
		{
			get { return m_bHidePage; }
			// Assigning through the property refreshes the tag buttons, but serialized values
			// loaded from the scene do not.
			set
			{
				m_bHidePage = value;
				SingletonUnity<MagicBookUI>.Instance.RefreshTagBtn();
			}
		}
		public bool IsShow
		{
			get { return m_bShow; }
			set
			{
				m_bShow = value;
				SingletonUnity<MagicBookUI>.Instance.RefreshTagBtn();
			}
		}
		public string HidePageNum { get => m_strHidePageNum; set => m_strHidePageNum = value; }
		public int PageNum { get; set; }
		public KeyRefColor[] LiquidColorArray { get => m_arrLiquidColor; set => m_arrLiquidColor = value; }
		public KeyRefMat[] LiquidMatArray { get => m_arrLiquidMat; set => m_arrLiquidMat = value; }
        

		public bool IsFliping { get { return m_bFliping; } }
		#region 双面页
		private ePageDir m_eFlipDir;
		private Page m_pagePre;
		private Page m_pageNext;
		public Page PrePage { get => m_pagePre; set => m_pagePre = value; }
		public Page NextPage { get => m_pageNext; set => m_pageNext = value; }
		#endregion
		/// <summary>
		/// Starts as Back. SetPgaeNum switches it to Front when a page-number Text exists.
		/// </summary>
		private ePageSide m_eCurSide = ePageSide.Back;
		public ePageSide CurSide { get => m_eCurSide; set => m_eCurSide = value; }

		#region 页面事件
		public PageEvent OnInitPage { get { return m_onInitPage; } set { m_onInitPage = value; } }
		public PageEvent OnUpdatePage { get { return m_onUpdatePage; } set { m_onUpdatePage = value; } }
		public PageEvent OnStartFlipLeft { get { return m_onStartFlipLeft; } set { m_onStartFlipLeft = value; } }
		public PageEvent OnStartFlipRight { get { return m_onStartFlipRight; } set { m_onStartFlipRight = value; } }
		public PageEvent OnOpenedPage { get { return m_onOpenedPage; } set { m_onOpenedPage = value; } }
		public PageEvent OnClosedPage { get { return m_onClosedPage; } set { m_onClosedPage = value; } }
		#endregion
		/// <summary>
		/// Must be called before any flip or SetPgaeNum, because those use m_cavSelf, m_cavMask and
		/// m_goPageParent. The Mask child is required, while the PageNum text is optional and the
		/// try/catch leaves it null when absent.
		/// </summary>
		public void Init()
		{
			m_rtSelf = transform.GetComponent<RectTransform>();
			m_cavSelf = m_rtSelf.GetComponent<Canvas>();

			m_goPageParent = m_rtSelf.GetChild(0).gameObject;
			m_trfMask = m_goPageParent.transform.Find("Mask");
			m_cavMask = m_trfMask.GetComponent<Canvas>();
			m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;

			try
			{
				m_txtPageNum = m_goPageParent.transform.Find("PageNum").GetComponent<Text>();
			}
			catch { }
		}
		private void Start()
		{
			// Keeps the component disabled while idle. It is enabled only between a StartFlip call
			// and SwitchStatus.
			enabled = false;
		}
		/// <summary>
		/// Needs PrePage to be set whenever the PageNum text exists. A hidden previous page gives
		/// just the number, otherwise the text is like "5/40".
		/// </summary>
		public void SetPgaeNum(string strPageNum, int nMaxNum)
		{
			if (m_txtPageNum != null)
			{
				if (m_pagePre.IsHide == true)
				{
					m_txtPageNum.textSet(strPageNum);
				}
				else
				{
					m_txtPageNum.textSet(string.Format("{0}/{1}", strPageNum, nMaxNum));
				}

                m_eCurSide = ePageSide.Front;
            }
		}

        public void StartFlipLeft()
		{
			// A second flip request is ignored until SwitchStatus resets m_eFlipDir to None.
			if (m_eFlipDir == ePageDir.None)
			{
				m_eFlipDir = ePageDir.Left;
                enabled = true;
				switch (m_eCurSide)
				{
					case ePageSide.Front:
						{
							// A Front page turning left is raised above the resting pages before
							// it moves. It gets SortingOrder + 2 when PageNum / 2 < 18 and PageNum
							// is even, otherwise MaxSortingOrder.
							m_cavSelf.sortingOrder = (PageNum / 2 < unclePage && PageNum % 2 == 0) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
							m_cavMask.sortingOrder = (PageNum / 2 < unclePage && PageNum % 2 == 0) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
							// From Front, the page turns to 180. Sorting is lowered after 90, and
							// PageParent gets false after 120.
							FlipPage(ePageDir.Left, 180, 90, 120, false);
						}
						break;
					case ePageSide.Back:
						{
							m_cavSelf.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder;
							m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;
							// From Back, the page starts at base sorting and turns to 360. It
							// switches layer after 270, and PageParent is set active past 240.
							FlipPage(ePageDir.Left, 360, 270, 240, true);
						}
						break;
				}
				// OnInitPage fires only on the first flip in either direction.
				if (m_bFirst == true)
				{
					m_bFirst = false;
					log(true, "页面开始左翻");
					m_goPageParent.to(true);
					if (m_onInitPage != null)
					{
						m_onInitPage.Invoke();
					}
				}
				if (m_onStartFlipLeft != null)
				{
					m_onStartFlipLeft.Invoke();
				}
			}
		}

        public void StartFlipRight()
		{
			if (m_eFlipDir == ePageDir.None)
			{
				m_eFlipDir = ePageDir.Right;
                enabled = true;
                switch (m_eCurSide)
				{
					case ePageSide.Front:
						{
							// This mirrors the left case but requires PageNum / 2 > 18 and an odd
							// PageNum for the lower SortingOrder + 2.
							m_cavSelf.sortingOrder = (PageNum / 2 > unclePage && PageNum % 2 == 1) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
							m_cavMask.sortingOrder = (PageNum / 2 > unclePage && PageNum % 2 == 1) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
							// From Front, the page turns right to -180.
							FlipPage(ePageDir.Right, -180, 270, 240, false);
						}
						break;
					case ePageSide.Back:
						{
							m_cavSelf.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder;
							m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;
							// From Back, the page turns right to 0.
							FlipPage(ePageDir.Right, 0, 90, 120, true);
						}
						break;
				}
				if (m_bFirst == true)
				{
					m_bFirst = false;
					log(true, "页面开始右翻");
					m_goPageParent.to(true);
					if (m_onInitPage != null)
					{
						m_onInitPage.Invoke();
					}
				}
				if (m_onStartFlipRight != null)
				{
					m_onStartFlipRight.Invoke();
				}
			}
		}
		public void log(bool isShow, string key)
		{
		}
		/// <summary>
		/// Tweens BookParent and CoverParent back to BookAngle over FlipSpeed, ignoring
		/// Time.timeScale. It is the reverse of the per-page tilt applied in FlipPage.
		/// </summary>
		public void resetAngle()
		{
			
			SingletonUnity<MagicBookUI>.Instance.BookParent.DOLocalRotate(SingletonUnity<MagicBookUI>.Instance.BookAngle, SingletonUnity<MagicBookUI>.Instance.FlipSpeed)
				.SetEase(Ease.Linear)
				.SetUpdate(true);
			SingletonUnity<MagicBookUI>.Instance.CoverParent.DOLocalRotate(SingletonUnity<MagicBookUI>.Instance.BookAngle, SingletonUnity<MagicBookUI>.Instance.FlipSpeed)
				.SetEase(Ease.Linear)
				.SetUpdate(true);
			 
		}
		/// <summary>
		/// fEndRotation is the target Y. fMiddleAngle is where sorting orders swap, and
		/// fActiveAngle is where PageParent's state changes to bActive. Both angles are compared
		/// upward for a left flip and downward for a right flip.
		/// </summary>
		private void FlipPage(ePageDir eDir, float fEndRotation, float fMiddleAngle, float fActiveAngle, bool bActive)
		{
			m_bFliping = true;
			Vector3 angle = m_vecOffsetAngle;
			// A page whose name ends in 'R' uses the previous page's OffsetAngle, so both partners
			// tilt the book the same way.
			if (m_rtSelf.name[m_rtSelf.name.Length - 1] == 'R')
			{
				angle = m_pagePre.OffsetAngle;
			}
			// For the Captivity page, a saved "Captivity_bSave" flag (default false) drops the
			// offset, falling back to BookAngle.
			if (PageType == ePageType.Captivity && SeasonDataOp.getS1Data("Captivity_bSave", false))
			{
				angle = Vector3.zero;
			}
			if (angle == Vector3.zero)
			{
				angle = SingletonUnity<MagicBookUI>.Instance.BookAngle;
			}
			SingletonUnity<MagicBookUI>.Instance.BookParent.DOLocalRotate(angle, SingletonUnity<MagicBookUI>.Instance.FlipSpeed)
				.SetEase(Ease.Linear)
				.SetUpdate(true);
			SingletonUnity<MagicBookUI>.Instance.CoverParent.DOLocalRotate(angle, SingletonUnity<MagicBookUI>.Instance.FlipSpeed)
				.SetEase(Ease.Linear)
				.SetUpdate(true);

			// FastBeyond360 lets the page rotate to 360 or -180 as given instead of taking the
			// shortest path.
			Tweener te = m_rtSelf.DOLocalRotate(new Vector3(0, fEndRotation, 0), SingletonUnity<MagicBookUI>.Instance.FlipSpeed, RotateMode.FastBeyond360)
				 .SetEase(Ease.OutQuad)
				 .OnUpdate(() =>
				 {
					 // The activeSelf check makes the state change happen once, not on every frame
					 // after the threshold.
					 if (m_goPageParent.activeSelf != bActive)
					 {
						 if ((eDir == ePageDir.Left && m_rtSelf.localEulerAngles.y >= fActiveAngle) || (eDir == ePageDir.Right && m_rtSelf.localEulerAngles.y <= fActiveAngle))
						 {
							 log(bActive, "翻页中修改状态");
							 m_goPageParent.to(bActive);
						 }
					 }

					 // After the middle angle, a page that started on Front drops to base sorting.
					 // A page that started on Back is raised using the same PageNum rules as
					 // StartFlip.
					 if ((eDir == ePageDir.Left && m_rtSelf.localEulerAngles.y >= fMiddleAngle) || (eDir == ePageDir.Right && m_rtSelf.localEulerAngles.y <= fMiddleAngle))
					 {
						 if (m_eCurSide == ePageSide.Front)
						 {
							 m_cavSelf.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder;
							 m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;
						 }
						 else
						 {
							 switch (eDir)
							 {
								 case ePageDir.Left:
									 m_cavSelf.sortingOrder = (PageNum / 2 < unclePage && PageNum % 2 == 0) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
									 m_cavMask.sortingOrder = (PageNum / 2 < unclePage && PageNum % 2 == 0) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
									 break;
								 case ePageDir.Right:
									 m_cavSelf.sortingOrder = (PageNum / 2 > unclePage && PageNum % 2 == 1) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
									 m_cavMask.sortingOrder = (PageNum / 2 > unclePage && PageNum % 2 == 1) ? SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2 : SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
									 break;
								 default:
									 m_cavSelf.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder;
									 m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;
									 break;
							 }
						 }

					 }
					 // OnUpdatePage is raised on every tween update, so its listeners run each
					 // frame of the flip.
					 if (m_onUpdatePage != null)
					 {
						 m_onUpdatePage.Invoke();
					 }
				 }).OnComplete(() => { m_bFliping = false; });

			// This SwitchStatus callback, not the tween's OnComplete, flips the side and clears
			// the direction lock. OnComplete only clears m_bFliping.
			Ex.delayCallAbsLite(SingletonUnity<MagicBookUI>.Instance.FlipSpeed * 0.9f, () => { SwitchStatus(); });
            // The page tween ignores Time.timeScale, the same as the book and cover rotations.
            te.SetUpdate(UpdateType.Normal, true);
		}


		public void SwitchStatus()
		{
			// Normalises Y after a full turn: 360 or more becomes 0, and -180 or less becomes 180.
			if (m_rtSelf.localEulerAngles.y >= 360)
			{
				m_rtSelf.localEulerAngles = new Vector3(m_rtSelf.localEulerAngles.x, 0, m_rtSelf.localEulerAngles.z);
			}
			if (m_rtSelf.localEulerAngles.y <= -180)
			{
				m_rtSelf.localEulerAngles = new Vector3(m_rtSelf.localEulerAngles.x, 180, m_rtSelf.localEulerAngles.z);
			}
			// A Front page becomes Back (closed) at base sorting. Its partner's PageParent is then
			// set false: NextPage for a name ending in 'L', PrePage for one ending in 'R'.
			if (m_eCurSide == ePageSide.Front)
			{
				m_eCurSide = ePageSide.Back;
				m_bOpened = false;
				m_cavSelf.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder;
				m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;
				if (m_onClosedPage != null)
				{
					m_onClosedPage.Invoke();
				}

                if (m_rtSelf.name[m_rtSelf.name.Length - 1] == 'L')
				{
					m_pageNext.log(false, "完成翻页");
					m_pageNext.PageParent.to(false);
				}
				else if (m_rtSelf.name[m_rtSelf.name.Length - 1] == 'R')
				{
					m_pagePre.log(false, "完成翻页");
					m_pagePre.PageParent.to(false);
				}
			}
			else if (m_eCurSide == ePageSide.Back)
			{
				// A Back page becomes Front (opened) at SortingOrder + 1, with its mask at
				// SortingOrder + 2.
				m_eCurSide = ePageSide.Front;
				m_bOpened = true;
				m_cavSelf.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 1;
				m_cavMask.sortingOrder = SingletonUnity<MagicBookUI>.Instance.SortingOrder + 2;
				if (m_onOpenedPage != null)
				{
					m_onOpenedPage.Invoke();
				}
            }
			// Releases the lock, so the next StartFlipLeft or StartFlipRight is accepted.
			m_eFlipDir = ePageDir.None;
            enabled = false;
		}
		/// <summary>
		/// Marks the page as shown and refreshes the tag buttons only on the first call, so later
		/// calls do nothing.
		/// </summary>
		public void ShowHide(Transform trfCatalog)
		{
			if (m_bShow == false)
			{
				m_bShow = true;
				SingletonUnity<MagicBookUI>.Instance.RefreshTagBtn();
			}
		}
	}
}
