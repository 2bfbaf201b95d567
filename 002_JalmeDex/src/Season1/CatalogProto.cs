/*
 * Represents one table-of-contents entry. SetPageNum stores the click target and label and, for
 * hidden pages, attaches a ShowDrug that reveals the entry when triggered, or at once if its saved
 * key exists. Clicks flip the book only after the entry is revealed. Show fades the entry in and
 * passes its transform to OnShowHidePage. CalcConnector stretches the dashes between name and
 * number to fill one line.
 */
using DG.Tweening;
using System;
using CommonCode;
using Season;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 学徒房 第一季目录原型
/// </summary>
namespace Season1
{
    public class CatalogProto : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Text m_txtCatalog;
        public Text CatalogText { get { return m_txtCatalog; } }
        [SerializeField]
        private Image m_imgFrame;
        public Image CatalogFrame { get { return m_imgFrame; } }
        [SerializeField]
        private Image m_imgCollider;
        
        private Mask m_mask;
        private ShowDrug m_showDrug;

        private bool m_bHiding;
        private int m_nPage;
        private string m_pageNum = "";

        private Action<Transform> m_onShowHidePage;
        public Action<Transform> OnShowHidePage
        {
            get { return m_onShowHidePage; }
            set { m_onShowHidePage = value; }
        }

        public void OnPointerClick(PointerEventData evtData)
        {
            if (m_bHiding) return;
            MagicBookUI.Instance.StartFlipTargetPage(m_nPage);
        }
        /// <summary>
        /// 添加隐藏目录解锁使用对象
        /// </summary>
        /// <param name="colorHide">隐藏目录的颜色</param>
        /// <param name="colorDropLiquid">滴落液体的颜色</param>
        private void AddShowForHide(Color colorHide, Color colorDropLiquid)
        {
            // The ShowDrug sits on the collider image, so its OnTrigger calls Show. Until then the
            // label keeps the hide color.
            m_showDrug = m_imgCollider.gameObject.AddComponent<ShowDrug>();
            m_showDrug.DropLiquidColor = colorDropLiquid;
            m_showDrug.OnTrigger += Show;
            m_txtCatalog.color = colorHide;
            m_mask = m_imgFrame.GetComponent<Mask>();
            
            //2022.4.10 保存key统一规则
            var key = "catalog" + m_pageNum;
            // The key uses m_pageNum, so SetPageNum must set it before calling this method.
            // Catalog checks the same key to skip the reveal effects.
            m_showDrug.saveKey = key;
            if (SeasonDataOp.isReal(key))
            {
                Show();
            }
            
        }
        /// <summary>
        /// 设置目录名称
        /// </summary>
        /// <param name="bHide">该页是否为隐藏页</param>
        /// <param name="nPage">该页在MagicBookUI页码锚点列表中所处位置</param>
        /// <param name="strPageNum">页码</param>
        /// <param name="colorHide">隐藏目录的颜色</param>
        /// <param name="colorDropLiquid">滴落液体的颜色</param>
        public void SetPageNum(bool bHide, int nPage, string strPageNum, Color colorHide, Color colorDropLiquid, string pageNum)
        {
            m_imgCollider.raycastTarget = true;
            m_bHiding = bHide;
            m_nPage = nPage;
            m_pageNum = pageNum;
            m_txtCatalog.textSet(strPageNum);
            gameObject.to(true);
            if (bHide)
            {
                AddShowForHide(colorHide, colorDropLiquid);
            }
        }
        /// <summary>
        /// 计算目录连接线长度
        /// </summary>
        public void CalcConnector()
        {
            string[] strPageNums = m_txtCatalog.text.Split('-');
            string strConnectorChar = "-";
            m_txtCatalog.textSet(strPageNums[0] + strConnectorChar + strPageNums[1]);
            //一个目录需要保证的高度
            float height = GetComponent<RectTransform>().sizeDelta.y;
            // Adds one dash at a time and stops at the first text that reaches the entry's height
            // (wraps to a second line), keeping the previous dash count. For example, if
            // "Name-----3" wraps, the label becomes "Name----3".
            while (true)
            {
                //每加一个-多长
                m_txtCatalog.textSet(strPageNums[0] + strConnectorChar + "-" + strPageNums[1]);
                if (m_txtCatalog.preferredHeight >= height)
                {
                    m_txtCatalog.textSet(strPageNums[0] + strConnectorChar + strPageNums[1]);
                    break;
                }
                strConnectorChar += "-";
            }
        }
        /// <summary>
        /// 显示该目录
        /// </summary>
        public void Show()
        {
            m_bHiding = false;
            m_showDrug.enabled = false;
            m_mask.enabled = false;
            // Alpha is set to 0 first so the frame fades in from invisible. SetUpdate(true) keeps
            // both 0.5 s fades running while Time.timeScale is 0.
            Color c = m_imgFrame.color;
            c.a = 0;
            m_imgFrame.color = c;
            m_imgFrame.DOFade(1, 0.5f).SetEase(Ease.InSine).SetUpdate(true);
            m_txtCatalog.DOFade(1, 0.5f).SetEase(Ease.InSine).SetUpdate(true);
            m_onShowHidePage?.Invoke(transform);
        }
    }
}
