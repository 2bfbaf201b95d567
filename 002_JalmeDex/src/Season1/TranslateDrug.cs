/*
 * A Drug locked to the Translate item type whose page shows placeholder "unknown" character grids
 * until it is cleared, when the grids are replaced by localized truth text. Awake caches children
 * by fixed names: the title and index pairs are optional, while UnknowText, TruthText and Frame
 * are required. It also makes the page's Image accept raycasts only while an item of the matching
 * type is dragged. ExHandler spawns fading liquid copies and outline copies of each grid's
 * characters over two liquids. Clear reveals the text, hides the grids and marks saveKey, and
 * ResetStatus reverses each of Clear's toggles.
 */
using CommonCode;
using DG.Tweening;
using Season;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class TranslateDrug : Drug
    {
        [SerializeField] private Color m_colorChar = new Color(192f / 255f, 222f / 255f, 186f / 255f);
        /// <summary>
        /// Outline alpha is 77/255, about 0.3, over the darker green.
        /// </summary>
        [SerializeField] private Color m_colorOutline = new Color(11f / 255f, 150f / 255f, 79f / 255f, 77f / 255f);

        private Image m_imgSelf;

        private ExGridLayoutGroup m_gridTitle;
        private ExGridLayoutGroup m_gridText;
        private ExGridLayoutGroup m_gridIndex;
        private GameObject m_txtTruthTitle;
        private Text m_txtTruthText;
        private Text m_txtTruthIndex;
        private GameObject m_goFrame;

        [SerializeField]
        private GameObject m_realHideGo;

        protected override void Awake()
        {
            base.Awake();
            // Here the lock type is set after base.Awake.
            _lockType = eItemType_S1.Translate;

            m_imgSelf = m_trfSelf.GetComponent<Image>();
            
            // A missing UnknowTitle throws inside GetComponent and is logged, leaving both title
            // fields null. A missing TruthTitle alone leaves only m_txtTruthTitle null, and the
            // later null checks cover both cases.
            try
            {
                m_gridTitle = m_trfSelf.Find("UnknowTitle").GetComponent<ExGridLayoutGroup>();
                m_txtTruthTitle = m_trfSelf.Find("TruthTitle").gameObject;
                m_txtTruthTitle.to(false);
            }
            catch(Exception e)
            {
                Ex.log("错误： " + e.ToString(), Color.red);
            }
            
            // Same optional pattern for the index pair, with the exception swallowed silently.
            try
            {
                m_gridIndex = m_trfSelf.Find("UnknowIndex").GetComponent<ExGridLayoutGroup>();
                m_txtTruthIndex = m_trfSelf.Find("TruthIndex").GetComponent<Text>();
                m_txtTruthIndex.enabled = false;
            }
            catch
            {
                // ignore
            }

            // These lookups have no guard, so a missing child throws out of Awake and the raycast
            // subscription below is never made.
            m_gridText = m_trfSelf.Find("UnknowText").GetComponent<ExGridLayoutGroup>();
            m_txtTruthText = m_trfSelf.Find("TruthText").GetComponent<Text>();
            m_txtTruthText.enabled = false;
            m_goFrame = m_trfSelf.Find("Frame").gameObject;

            Image img = GetComponent<Image>();
            //拖动道具的时候，只有类型相符时该图片才接受射线检测
            if (img != null)
            {
                // raycastTarget is true only while the dragged item's type equals _lockType.
                ItemMgr.Instance.CurDragItem.OnItemDrug += (eItemType_S1 type) => { img.raycastTarget = (type == _lockType); };
            }
        }
        
        /// <summary>
        /// Does nothing when the truth title was not found. Best fit is applied after setting the
        /// text.
        /// </summary>
        public void setTilteText(string textId)
        {
            if ( m_txtTruthTitle != null)
            {
                var text = m_txtTruthTitle.GetComponent<Text>();
                text.textSetLocal(textId);
                text.MyBestFit();
            }
        }

        public void setContentText(string textId)
        {
            if (m_txtTruthText != null)
            {
                m_txtTruthText.textSetLocal(textId, LangPack.rFontS);
                m_txtTruthText.MyBestFit();
            }
        }

        /// <summary>
        /// A -1 argument means one of the last two liquids; with five liquids the defaults are
        /// indices 3 and 4. Each of the two liquids gets one fading copy and one outline copy of
        /// every grid that exists.
        /// </summary>
        protected override void ExHandler(int index1 = -1, int index2 = -1)
        {
            if (index1 == -1)
                index1 = m_listLiquid.Count - 2;
            if (index2 == -1)
                index2 = m_listLiquid.Count - 1;

            CreateLiquid(LiquidList[index1]);
            CreateLiquid(LiquidList[index2]);

            if (m_gridTitle != null)
            {
                CreateUnknowLine(m_gridTitle, LiquidList[index1].transform);
                CreateUnknowLine(m_gridTitle, LiquidList[index2].transform);
            }

            if (m_gridIndex != null)
            {
                CreateUnknowLine(m_gridIndex, LiquidList[index1].transform);
                CreateUnknowLine(m_gridIndex, LiquidList[index2].transform);
            }

            CreateUnknowLine(m_gridText, LiquidList[index1].transform);
            CreateUnknowLine(m_gridText, LiquidList[index2].transform);

        }

        /// <summary>
        /// The copy is first placed at the original's origin and then reparented to the original's
        /// parent, becoming a sibling at that spot. It gets a random rotation, fades to zero alpha
        /// over 1 unscaled, and is destroyed when the fade ends.
        /// </summary>
        private void CreateLiquid(Image imgOrig)
        {
            Image imgNew = Instantiate(imgOrig, imgOrig.transform);
            imgNew.transform.localPosition = Vector3.zero;
            imgNew.transform.SetParent(imgOrig.transform.parent);
            imgNew.transform.localRotation = DragItem.randRotation;

            imgNew.DOFade(0, 1).SetEase(Ease.InSine).SetUpdate(true).OnComplete(() =>
            {
                Destroy(imgNew.gameObject);
            });
        }

        /// <summary>
        /// trfParent must carry a Mask, whose graphic is hidden while masking continues. The new
        /// root is first parented to m_trfSelf so the copied anchored position, size and anchors
        /// mean the same as in the original, and only then is it moved under trfParent.
        /// </summary>
        private void CreateUnknowLine(ExGridLayoutGroup gridOrig, Transform trfParent)
        {
            trfParent.GetComponent<Mask>().showMaskGraphic = false;
            RectTransform trfRootOrig = gridOrig.GetComponent<RectTransform>();
            GameObject gridNew = new GameObject() { name = "UnknowOutline", layer = trfRootOrig.gameObject.layer };
            gridNew.transform.SetParent(m_trfSelf);

            RectTransform trfRootNew = gridNew.AddComponent<RectTransform>();
            trfRootNew.anchoredPosition3D = trfRootOrig.anchoredPosition3D;
            trfRootNew.sizeDelta = trfRootOrig.sizeDelta;
            trfRootNew.localScale = trfRootOrig.localScale;
            trfRootNew.anchorMax = trfRootOrig.anchorMax;
            trfRootNew.anchorMin = trfRootOrig.anchorMin;
            trfRootNew.pivot = trfRootOrig.pivot;
            trfRootNew.rotation = trfRootOrig.rotation;
            
            gridNew.transform.SetParent(trfParent);
            ExGridLayoutGroup gridTmp = gridNew.AddComponent<ExGridLayoutGroup>();
            gridTmp.padding = gridOrig.padding;
            gridTmp.IsForceCellSize = gridOrig.IsForceCellSize;
            gridTmp.cellSize = gridOrig.cellSize;
            gridTmp.spacing = gridOrig.spacing;
            gridTmp.startCorner = gridOrig.startCorner;
            gridTmp.startAxis = gridOrig.startAxis;
            gridTmp.childAlignment = gridOrig.childAlignment;
            gridTmp.constraint = gridOrig.constraint;
            for (int nNum = 0; nNum < trfRootOrig.childCount; nNum++)
            {
                // Characters 10 and 11 of each character's name choose the outline prefab, so
                // every child name needs at least 12 characters.
                string strResName = string.Format("Prefabs/UnknowChar/UnknowOutline{0}", trfRootOrig.GetChild(nNum).name.Substring(10, 2));
                RectTransform trfRootChlid = trfRootOrig.GetChild(nNum).GetComponent<RectTransform>();
                GameObject objNew = Instantiate(ResLoader.Load<GameObject>(strResName), trfRootNew);
                RectTransform trfChildNew = objNew.GetComponent<RectTransform>();
                trfChildNew.sizeDelta = trfRootChlid.sizeDelta;
                objNew.GetComponent<Image>().color = m_colorChar;
                objNew.GetComponent<TextOutline>().OutlineColor = m_colorOutline;
                objNew.transform.position = trfRootOrig.GetChild(nNum).transform.position;
                // Each character ends up directly under trfParent at the original character's
                // world position, rather than being laid out by the new grid.
                objNew.transform.SetParent(trfRootNew.parent);
            }
        }

        /// <summary>
        /// Every toggle runs before base.Clear, and setReal comes last. The text, text grid and
        /// frame fields are unguarded, so they require a completed Awake.
        /// </summary>
        public override void Clear()
        {
            m_imgSelf.enabled = false;
            if (m_gridTitle != null)
            {
                m_gridTitle.gameObject.to(false);
            }
            if (m_txtTruthTitle != null)
            {
                m_txtTruthTitle.to(true);
            }
            if (m_gridIndex != null)
            {
                m_gridIndex.gameObject.to(false);
            }
            if (m_txtTruthIndex != null)
            {
                m_txtTruthIndex.enabled = true;
            }
            m_gridText.gameObject.to(false);
            m_txtTruthText.enabled = true;
            m_goFrame.to(true);

            if(m_realHideGo != null)
            {
                m_realHideGo.to(false);
            }

            base.Clear();
            SeasonDataOp.setReal(saveKey);
        }

        public override void ResetStatus()
        {
            // Returns before base.ResetStatus when Awake has not cached an Image.
            if (m_imgSelf == null)
                return;

            m_imgSelf.enabled = true;
            if (m_gridTitle != null)
            {
                m_gridTitle.gameObject.to(true);
            }
            if (m_txtTruthTitle != null)
            {
                m_txtTruthTitle.to(false);
            }
            if (m_gridIndex != null)
            {
                m_gridIndex.gameObject.to(true);
            }
            if (m_txtTruthIndex != null)
            {
                m_txtTruthIndex.enabled = false;
            }
            m_gridText.gameObject.to(true);
            m_txtTruthText.enabled = false;
            m_goFrame.to(false);

            if (m_realHideGo != null)
            {
                m_realHideGo.to(true);
            }

            base.ResetStatus();
        }
    }
}
