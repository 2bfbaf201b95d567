/*
 * Builds the season-one table of contents from MagicBookUI's catalog list. Init finds the first
 * container and the prototype entry. ProcessCatalog then clones one CatalogProto per run of
 * similar pages and adds spacers, and CalcConnector pads each entry's label with dashes. The
 * entries, the spacers and the visible-entry count are shared state that OnEnable destroys and
 * rebuilds after a season data reset. Revealing a hidden entry calls its Page's ShowHide and, the
 * first time, plays the reveal effects; the entry for the Over page is revealed through m_last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Season;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 学徒房 第一季目录
/// 包含MagicBook.cs使用
/// </summary>
namespace Season1
{
    public class Catalog : MonoBehaviour
    {
        private Transform m_trfSelf;
        /// <summary>
        /// 挂载目录容器1
        /// </summary>
        private Transform m_trfCatalogParent1;
        /// <summary>
        /// 挂载目录容器2
        /// </summary>
        [SerializeField]
        private Transform m_trfCatalogParent2;
        /// <summary>
        /// 特效容器
        /// </summary>
        [SerializeField]
        private Transform m_trfFXShowParent;
        /// <summary>
        /// 显示目录的特效
        /// </summary>
        [SerializeField]
        private GameObject m_goFXShow;
        /// <summary>
        /// 目录底框的特效
        /// </summary>
        [SerializeField]
        private GameObject m_goFXShowCatalog;
        /// <summary>
        /// 隐藏目录的颜色
        /// 开发模块配置了使用颜色
        /// </summary>
        [SerializeField]
        private Color m_colorHide = Color.white;
        /// <summary>
        /// 滴落的液体使用颜色
        /// 开发模块配置了使用颜色
        /// </summary>
        [SerializeField]
        private Color m_colorDropLiquid = Color.white;
        private CatalogProto m_catalogProto;
        [SerializeField]
        private Last m_last;

        /// <summary>
        /// Counts the non-hidden entries placed so far. Once it reaches the capacity computed in
        /// ProcessCatalog, new entries go to the second container.
        /// </summary>
        private int m_nShowCnt;
        private List<CatalogProto> m_listCatalog;
        private List<CatalogProto> CatalogList
        {
            get
            {
                if (m_listCatalog == null)
                {
                    m_listCatalog = new List<CatalogProto>();
                }
                return m_listCatalog;
            }
        }
        /// <summary>
        /// Spacer clones placed after visible entries. A hidden entry turns off the latest spacer,
        /// so it sits directly under the previous entry.
        /// </summary>
        private List<GameObject> m_listSpace;
        private List<GameObject> SpaceList
        {
            get
            {
                if (m_listSpace == null)
                {
                    m_listSpace = new List<GameObject>();
                }
                return m_listSpace;
            }
        }
        
        /// <summary>
        /// Init must run first because it sets the container and prototype that ProcessCatalog
        /// measures and clones. Connectors are computed only after every label, including merged
        /// ranges, is final.
        /// </summary>
        public void Init()
        {
            m_trfSelf = transform;
            m_trfCatalogParent1 = m_trfSelf.Find("CatalogMask");
            m_catalogProto = m_trfCatalogParent1.Find("CatalogProto").GetComponent<CatalogProto>();
            ProcessCatalog();
            CalcConnector();
        }
        private void OnEnable()
        {
            // Rebuilds once per reset. It destroys the old entries and spacers, zeroes the count
            // and drops m_last's reveal handlers so removed entries are not shown. If Init never
            // ran, the lists are null and the method returns before the guide check.
            if (SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted("catalog"))
            {
                if (m_listSpace == null) return;
                foreach (var item in m_listSpace)
                {
                    Ex_GameObject.safeDestory(item);
                }
                m_listSpace.Clear();
                foreach (var item in m_listCatalog)
                {
                    Ex_GameObject.safeDestory(item.gameObject);
                }
                m_listCatalog.Clear();
                m_nShowCnt = 0;
                m_last.OnShowOver = null;
                ProcessCatalog();
                CalcConnector();
            }
            CheckGuide();
        }

        private void CheckGuide()
        {
            if (SeasonDataOp.isGuideComplete("_guide_s1_catalogue", true)) return;
            StartCoroutine(coGuide());
        }

        IEnumerator coGuide()
        {
            // The guide waits for any page flip to end and then shows only if the book is on the
            // page that holds this catalog.
            while(MagicBookUI.Instance.isPageFliping())
            {
                yield return null;
            }
            if (MagicBookUI.Instance.CurPage != transform.parent.GetComponent<Page>().PageNum)
            {
                yield break;
            }

            Vector3 opArea = Ui_Guide_PosList.getRect("s1_catalogue").position;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_s1_catalogue_1")
            {
                posType = GuidePos.RightCenter_Up,
                opArea = new[]{ opArea, new Vector3(340,50,0) },
                hintPos = new[] { opArea },
                onOpSucc = eventData =>
                {
                    // Tapping the highlighted area plays the click sound, flips to page 6 and
                    // records the guide as done, so CheckGuide skips it later.
                    JalmeDex.Ex.fmod_play("",Vals_Audio.Inst["onUiBtnClick"],default(Vector3),null);
                    MagicBookUI.Instance.StartFlipTargetPage(6) ;
                    SeasonDataOp.setGuideComplete("_guide_s1_catalogue");
                }
            },EInputAction.None);
        }

        /// <summary>
        /// 处理目录，根据MagicBookUI页码锚点列表，划分目录创建目录到目录容器的动作
        /// </summary>
        private void ProcessCatalog()
        {
            // Capacity of the first container in entries: its height divided by one entry's
            // height, halved because each visible entry is followed by a spacer of the same
            // height. For example, 600 / 50 = 12 rows, which gives 6 entries.
            int checkSize = (int)(m_trfCatalogParent1.GetComponent<RectTransform>().sizeDelta.y / m_catalogProto.GetComponent<RectTransform>().sizeDelta.y) / 2;
            for (int i = 0; i < MagicBookUI.Instance.CatalogList.Count; i++)
            {
                CatalogData data = MagicBookUI.Instance.CatalogList[i];
                Page page = data.CurPage;
                // Consecutive non-Pot pages with the same type and hidden flag extend the previous
                // entry instead of creating one. Entry 0 always creates an entry, so CatalogList
                // is not empty here.
                if (page.PageType != ePageType.Pot && i > 0 && page.PageType == MagicBookUI.Instance.CatalogList[i - 1].CurPage.PageType && page.IsHide == MagicBookUI.Instance.CatalogList[i - 1].CurPage.IsHide)
                {
                    Text catalogText = CatalogList[CatalogList.Count - 1].CatalogText;
                    string str = catalogText.text;
                    // Turns the label into a range ending at this page: "Name-3" becomes
                    // "Name-3~4", and a following page 5 replaces the end to give "Name-3~5".
                    if (catalogText.text.Contains("~"))
                    {
                        str = catalogText.text.Substring(0, catalogText.text.LastIndexOf('~') + 1) + data.PageNum.local();
                    }
                    else
                    {
                        str = str + "~" + data.PageNum.local();
                    }
                    catalogText.textSet(str);
                }
                else
                {
                    string pageNum = data.PageNum;
                    string strPageNum;
                    strPageNum = page.Name.local() + "-" + pageNum.local();
                    Transform trfCatalogParent = m_nShowCnt >= checkSize ? m_trfCatalogParent2 : m_trfCatalogParent1;
                    CatalogProto go = GameObject.Instantiate(m_catalogProto, trfCatalogParent);
                    if (page.IsHide) page.IsShow = false;

                    bool isReal = false;
                    // The "catalog" + page number key is the same one CatalogProto checks. If it
                    // is saved, the entry is shown at once.
                    if (page.IsHide && SeasonDataOp.isReal("catalog" + pageNum))
                    {
                        isReal = true;
                    }

                    // Handlers are attached before SetPageNum because an already revealed entry
                    // calls Show inside it, and that call must reach page.ShowHide. PlayFXShow is
                    // not attached in that case, so no effect plays.
                    go.OnShowHidePage += page.ShowHide;
                    if (page.PageType == ePageType.Over)
                    {
                        m_last.OnShowOver += go.Show;
                    }
                    //2022.4.10 补充：已显示的隐藏页不显示闪光特效
                    else if (page.IsHide && !isReal)
                    {
                        go.OnShowHidePage += PlayFXShow;
                    }
                    
                    // nPage is i + 1, the one-based position in MagicBookUI's list that a click
                    // passes to StartFlipTargetPage.
                    go.SetPageNum(page.IsHide, i + 1, strPageNum, m_colorHide, m_colorDropLiquid, data.PageNum);
                    CatalogList.Add(go);

                    if (page.IsHide)
                    {
                        if(SpaceList.Count>0) Ex_GameObject.to(SpaceList[SpaceList.Count-1], false);
                    }
                    else
                    {
                        m_nShowCnt++;
                        if (i < MagicBookUI.Instance.CatalogList.Count - 1)
                        {
                            GameObject spacer = GameObject.Instantiate(m_catalogProto.gameObject, trfCatalogParent);
                            Ex_GameObject.to(spacer, true);
                            SpaceList.Add(spacer);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// 计算目录连接线
        /// </summary>
        private void CalcConnector()
        {
            for (int i = 0; i < CatalogList.Count; i++)
            {
                CatalogList[i].CalcConnector();
            }
        }
        /// <summary>
        /// 显示页面 特效效果
        /// </summary>
        /// <param name="trfFXShowCatalogParent">特效容器</param>
        public void PlayFXShow(Transform trfFXShowCatalogParent)
        {
            // The transform comes from CatalogProto.Show, so the frame effect is parented to the
            // revealed entry while the main effect goes to the shared effect container.
            GameObject.Instantiate(m_goFXShowCatalog, trfFXShowCatalogParent);
            GameObject.Instantiate(m_goFXShow, m_trfFXShowParent);
        }
    }
}
