/*
 * Runs the drag proxy for one magic-book item, either a material or a potion. While the pointer
 * moves, the proxy follows it inside the parent book rect and reports entry into and exit from
 * creature colliders. On release over a target, DropObject either places a material into the pot
 * or pharmacy page, or launches a DropLiquid. The DropLiquid's finish callback spawns the liquid
 * on both open pages and applies the matching drug effect. The static rotation and liquid index
 * are picked when a drag begins and are shared by every instance; ShowLiq and the drop callback
 * both read them.
 */
using CommonCode;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season1
{
    public class DragItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Transform m_trfSelf;
        private GameObject m_goSelf;
        private RectTransform m_rtSelf;
        private RectTransform m_rtMagicBook;
        private Transform m_trfStartPoint;
        private Transform m_trfEndPoint;
        private Image m_imgItemIcon;
        private Sprite m_sprIcon;
        private Transform m_trfMaskL;
        private Transform m_trfMaskR;
        /// <summary>
        /// Collider object the pointer is currently over. It is set only for a live Chomper when
        /// the item type is neither Mat nor Buff, so ExitChomper knows which Chomper to leave.
        /// </summary>
        private GameObject m_goCurRaycast;
        /// <summary>
        /// True from OnBeginDrag to OnEndDrag. While it is true, InactiveDragItem leaves the proxy
        /// alone.
        /// </summary>
        private bool m_bDraging;
        /// <summary>
        /// Set by DropObject when a potion is thrown, and cleared at the next OnBeginDrag. While it
        /// is set, OnEndDrag keeps the icon state, because the drop callback handles it.
        /// </summary>
        private bool m_bDropObject;
        private Vector3 m_vecPos = Vector3.zero;
        private eItemType_S1 m_eItemType;
        private string m_strItemID = string.Empty;
        private string m_strItemFunc = string.Empty;
        private ModifyItemCntEvent m_onSubItemCnt;
        /// <summary>
        /// Static and shared by every DragItem. It is re-rolled at each drag start and applied by
        /// ShowLiq to the liquid preview.
        /// </summary>
        public static Quaternion randRotation = Quaternion.identity;
        /// <summary>
        /// Static index into ItemMgr.LiquidPrefabList, chosen at drag start. The drop callback
        /// reads it only when the liquid lands, so a newer drag start before that point changes
        /// which prefab is used.
        /// </summary>
        public static int liquidID = 0;
        private Image _imgLiq;
        private DropLiquid dropLiquid;
        public string ItemID
        {
            set
            {
                m_strItemID = value;
            }
            get
            {
                return m_strItemID;
            }
        }

        public Action<eItemType_S1> OnItemDrug { get; set; }
        /// <summary>
        /// The setter invokes OnItemDrug on every assignment, including when the value does not
        /// change.
        /// </summary>
        public eItemType_S1 ItemType
        {
            set
            {
                m_eItemType = value;
                OnItemDrug?.Invoke(m_eItemType);
            }
            get
            {
                return m_eItemType;
            }
        }

        public string ItemFunc
        {
            set
            {
                m_strItemFunc = value;
            }
            get
            {
                return m_strItemFunc;
            }
        }

        public Sprite ItemIcon { get { return m_sprIcon; } }

        public ModifyItemCntEvent OnSubItemCnt
        {
            set
            {
                m_onSubItemCnt = value;
            }
            get
            {
                return m_onSubItemCnt;
            }
        }

        private void OnDisable()
        {
            Ex_GameObject.to(gameObject, false);
        }

        /// <summary>
        /// Scale for the liquid preview. It stays 1 unless a UIGeometricScaling sibling is found
        /// when the preview is first created, and it is read only at that moment.
        /// </summary>
        private float _bookScale = 1;
        /// <summary>
        /// Unity passes true here when the application pauses, so a paused game makes the same
        /// Ex_GameObject.to call for this object as OnDisable.
        /// </summary>
        private void OnApplicationPause(bool focus)
        {
            if(focus == true)
            {
                Ex_GameObject.to(this.gameObject, false);
            }
        }
        /// <summary>
        /// Requires a RectTransform and a Canvas on this object. The parent must be the book's
        /// RectTransform, because drag positions are converted into its space. StartPoint and
        /// EndPoint children give the throw origin and the landing height.
        /// </summary>
        private void Awake()
        {
            m_trfSelf = transform;
            m_goSelf = gameObject;
            m_rtSelf = m_trfSelf.GetComponent<RectTransform>();
            m_rtMagicBook = m_trfSelf.parent.GetComponent<RectTransform>();
            m_trfStartPoint = m_trfSelf.Find("StartPoint");
            m_trfEndPoint = m_trfSelf.Find("EndPoint");

            Canvas cvMommayCook = m_trfSelf.GetComponent<Canvas>();
            // Sorts this canvas two orders above MagicBookUI.MaxSortingOrder, so the dragged item
            // draws above the book's canvases.
            cvMommayCook.sortingOrder = SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder + 2;

            Ex_GameObject.to(m_goSelf, false);
            // The icon image is instantiated once as a child. It starts disabled and is enabled by
            // ActiveDragItem.
            if(m_imgItemIcon == null)
            {
                m_imgItemIcon = Instantiate(ResLoader.Load<GameObject>("pfb/seasons/S1/s1_icon"), transform).GetComponent<Image>();
            }
            m_imgItemIcon.enabled = false;

            // No preview exists yet, so this call takes the early return inside ShowLiq and
            // creates nothing.
            ShowLiq(false);
        }

        /// <summary>
        /// Creates the liquid preview lazily on the first show request. A hide request made before
        /// anything exists returns without creating it. Each later call re-applies the shared
        /// rotation, the book scale and the sprite of LiquidPrefabList[liquidID], then resizes to
        /// the sprite's native size.
        /// </summary>
        public void ShowLiq(bool isLiqShow)
        {
            if(_imgLiq == null)
            {
                if(isLiqShow)
                {
                    GameObject goLiq = Instantiate(ResLoader.Load<GameObject>("pfb/seasons/S1/liq"), transform);
                    _imgLiq = goLiq.GetComponentInChildren<Image>();
                    // The new child is appended last. Moving it to childCount - 2 places it just
                    // before the previously last child, which normally is the icon from Awake. For
                    // example, with 4 children it moves from index 3 to index 2, so the icon still
                    // draws over it.
                    int childCount = transform.childCount;
                    if(childCount > 1)
                    {
                        goLiq.transform.SetSiblingIndex(childCount - 2);
                    }

                    // Looks under the parent, not under this object. The book's own x scale is
                    // copied so the preview matches a scaled page.
                    UIGeometricScaling pageEffect = transform.parent.GetComponentInChildren<UIGeometricScaling>();  //试读本比例
                    if (pageEffect != null)
                    {
                        _bookScale = pageEffect.transform.localScale.x;
                    }

                }
                else
                {
                    return ;
                }
            }
            _imgLiq.transform.localRotation = randRotation;
            _imgLiq.gameObject.SetActive(isLiqShow);
            _imgLiq.transform.localScale = Vector3.one * _bookScale;
            // Only the sprite is borrowed from the prefab's Image. The color and material are
            // applied separately at drop time.
            _imgLiq.sprite = SingletonUnity<ItemMgr>.Instance.LiquidPrefabList[liquidID].GetComponent<Image>().sprite;
            _imgLiq.SetNativeSize();
        }
        /// <summary>
        /// Randomises the look of the liquid once per drag: a z rotation from Ex.rand(0, 360) and a
        /// prefab index in [0, Count). The index range assumes LiquidPrefabList is not empty.
        /// </summary>
        public void OnBeginDrag(PointerEventData evtData)
        {
            if (!m_bDraging)
            {
                m_bDraging = true;
                m_bDropObject = false;
                randRotation = Quaternion.Euler(0, 0, Ex.rand(0, 360));
                liquidID = UnityEngine.Random.Range(0, SingletonUnity<ItemMgr>.Instance.LiquidPrefabList.Count);
            }
        }

        /// <summary>
        /// Starts with Camera.main. If the Game_CamMgr camera can be read, it takes over. Any
        /// exception during that lookup keeps Camera.main.
        /// </summary>
        public void OnDrag(PointerEventData evtData)
        {
            Camera cam = Camera.main;
            try { cam = Glb<JalmeDex.Game_CamMgr>.Inst.rCam; }
            catch { }
            m_rtSelf.anchoredPosition = JalmeDex.Ex.screenToUi(evtData.position, cam, m_rtMagicBook);

            // Passes whatever the EventSystem raycast is hitting right now, so entering and
            // leaving creatures is tracked on every drag event.
            ProcessChomper(evtData.pointerCurrentRaycast.gameObject);
        }

        /// <summary>
        /// If no potion was thrown during this drag, the proxy is reset and its icon disabled.
        /// After a throw, this is left to the DropLiquid finish callback.
        /// </summary>
        public void OnEndDrag(PointerEventData evtData)
        {
            if (m_bDraging)
            {
                m_bDraging = false;
            }

            if (!m_bDropObject)
            {
                Ex_GameObject.to(m_goSelf, false);
                m_imgItemIcon.enabled = false;
            }
        }

        /// <summary>
        /// Puts the proxy under the pointer in book space. The icon is rebuilt only when a
        /// different sprite is passed in; with the same sprite it is just re-enabled if it was off.
        /// </summary>
        public void ActiveDragItem(Sprite sprIcon, PointerEventData evtData)
        {
            Ex_GameObject.to(m_goSelf, true);
            Camera cam = Camera.main;
            try { cam = Glb<JalmeDex.Game_CamMgr>.Inst.rCam; }
            catch { }
            m_rtSelf.anchoredPosition = JalmeDex.Ex.screenToUi(evtData.position, cam, m_rtMagicBook);

            if (m_sprIcon != sprIcon)
            {
                m_sprIcon = sprIcon;
                m_imgItemIcon.sprite = m_sprIcon;
                m_imgItemIcon.useSpriteMesh = true;
                // Sprite bounds are in world units, that is, pixel size divided by pixels per
                // unit. A 200×100 px sprite at 100 PPU gives a 2×1 sizeDelta.
                m_imgItemIcon.rectTransform.sizeDelta = m_sprIcon.bounds.size;

                m_imgItemIcon.enabled = true;
            }
            else
            {
                if (m_imgItemIcon != null && !m_imgItemIcon.enabled)
                {
                    m_imgItemIcon.enabled = true;
                }
            }
        }

        /// <summary>
        /// Ignored while a drag is in progress, so only an idle proxy is reset.
        /// </summary>
        public void InactiveDragItem()
        {
            if (!m_bDraging)
            {
                Ex_GameObject.to(m_goSelf, false);
                m_imgItemIcon.enabled = false;
            }
        }

        private System.Collections.IEnumerator UpdateImage(PointerEventData evtData)
        {
            yield return null;
            m_imgItemIcon.sprite = m_sprIcon;
            m_imgItemIcon.useSpriteMesh = true;
            m_imgItemIcon.rectTransform.sizeDelta = m_sprIcon.bounds.size;
        }

        /// <summary>
        /// Does nothing while this object is inactive. Materials are handled at once by page type,
        /// Buff items do nothing, and every other type throws a liquid.
        /// </summary>
        public void DropObject(GameObject goDrop)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (m_eItemType == eItemType_S1.Mat)
            {
                // Only the left (current) page is checked. Pot and Pharmacy pages receive the
                // material through PutMat.
                ePageType ePageType = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage].PageType;
                switch (ePageType)
                {
                    case ePageType.Pot:
                        Pot potTemp = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage].PageParent.GetComponent<Pot>();
                        // One unit of the item is removed only when the station's status is not
                        // None and PutMat accepts the item.
                        if (potTemp != null && potTemp.PotStatus != ePotStatus.None && potTemp.PutMat(m_strItemID))
                        {
                            if (m_onSubItemCnt != null)
                            {
                                m_onSubItemCnt(m_strItemID, 1);
                            }
                        }
                        break;
                    case ePageType.Pharmacy:
                        Pharmacy phaTemp = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage].PageParent.GetComponent<Pharmacy>();
                        if (phaTemp != null && phaTemp.PharmacyStatus != ePotStatus.None && phaTemp.PutMat(m_strItemID))
                        {
                            if (m_onSubItemCnt != null)
                            {
                                m_onSubItemCnt(m_strItemID, 1);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (m_eItemType != eItemType_S1.Buff)
            {
                // Marks the drag as ending in a throw, so OnEndDrag leaves the proxy visible until
                // the liquid lands.
                m_bDropObject = true;

                if (m_imgItemIcon != null)
                {
                    m_imgItemIcon.enabled = false;
                }

                // The effect key is the enum name. Antidotes append ItemFunc, so an Antidote with
                // func "3" uses "Antidote3". The same key selects the throw effect, the color and
                // the material.
                string strFXName = m_eItemType.ToString();
                if (m_eItemType == eItemType_S1.Antidote)
                {
                    strFXName += m_strItemFunc;
                }

                // The DropLiquid starts under StartPoint. EndPointY and OnDropFinish are both set
                // in this same call, before its Start runs its fall tween.
                dropLiquid = Instantiate(SingletonUnity<ItemMgr>.Instance.LiquidFXPrefabArray.find(strFXName).loaded, m_trfStartPoint).GetComponent<DropLiquid>();
                dropLiquid.EndPointY = m_trfEndPoint.position.y;

                // 扔出试管
                JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["onDropPotion"]);
               
                // Runs when the fall finishes. The bool it returns tells DropLiquid whether to
                // spawn the success effect or the invalid effect.
                dropLiquid.OnDropFinish += () => {
                    Page pageLeft = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage];
                    // The right page is PageList[CurPage + 1], so the current page is expected to
                    // have a following page.
                    Page pageRight = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage + 1];
                    m_trfMaskL = pageLeft.PageMask;
                    m_trfMaskR = pageRight.PageMask;

                    bool bSucces = false;
                    
                    // liquidID is captured now, at landing, and used for both copies and passed to
                    // every UseDrug call.
                    int nIndex = liquidID;
                    // One copy goes under each page's mask at this item's world position, so the
                    // splash covers both halves of the spread.
                    GameObject goLiquidL = Instantiate(SingletonUnity<ItemMgr>.Instance.LiquidPrefabList[nIndex], m_trfMaskL);
                    GameObject goLiquidR = Instantiate(SingletonUnity<ItemMgr>.Instance.LiquidPrefabList[nIndex], m_trfMaskR);
                    goLiquidL.transform.position = m_trfSelf.position;
                    Image imgLiquidL = goLiquidL.GetComponent<Image>();
                    goLiquidR.transform.position = m_trfSelf.position;
                    Image imgLiquidR = goLiquidR.GetComponent<Image>();

                    // The ItemMgr table gives the default color (default(Color) if the key is
                    // missing). A matching entry on the left page overrides it. Materials below
                    // follow the same rule.
                    Color col = SingletonUnity<ItemMgr>.Instance.LiquidColorArray.find(strFXName, default(Color));
                    if (pageLeft.LiquidColorArray.containKey(strFXName))
                    {
                        col = pageLeft.LiquidColorArray.find(strFXName);
                    }
                    imgLiquidL.color = col;
                    imgLiquidR.color = col;

                    //材质
                    Material mat = SingletonUnity<ItemMgr>.Instance.LiquidMatArray.find(strFXName);
                    if (pageLeft.LiquidMatArray.containKey(strFXName))
                    {
                        mat = pageLeft.LiquidMatArray.find(strFXName);
                    }
                    imgLiquidL.material = mat;
                    imgLiquidR.material = mat;

                    // Antidote check shared by every branch whose own drug component is missing.
                    // It succeeds only when ItemFunc parses as an int equal to AntidoteDrug.Index.
                    // A non-numeric func or a different index reports OnWrong with the parent
                    // Chomper's ID. A target with no AntidoteDrug reports nothing and counts as a
                    // failure.
                    Action actionCombine = () => {
                        AntidoteDrug antidoteDrug = goDrop.GetComponent<AntidoteDrug>();
                        if (antidoteDrug != null)
                        {
                            int nAntiID = 0;
                            if(int.TryParse(m_strItemFunc, out nAntiID))
                            {
                                if(nAntiID == antidoteDrug.Index)
                                {
                                    // A cured target is forgotten here, so the next target change
                                    // in ProcessChomper calls no Exit on it.
                                    if(m_goCurRaycast != null)
                                    {
                                        m_goCurRaycast = null;
                                    }

                                    antidoteDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    antidoteDrug.OnRight?.Invoke(antidoteDrug.transform.parent.GetComponent<Chomper>().ID);
                                    bSucces = true;
                                }
                                else
                                {
                                    antidoteDrug.OnWrong?.Invoke(antidoteDrug.transform.parent.GetComponent<Chomper>().ID);
                                }
                            }
                            else
                            {
                                antidoteDrug.OnWrong?.Invoke(antidoteDrug.transform.parent.GetComponent<Chomper>().ID);
                            }
                        }
                    };
                    // Each potion first looks for its own drug component on the drop target. If it
                    // is absent, the antidote check runs instead, so a creature still gets right
                    // or wrong feedback.
                    switch (m_eItemType)
                    {
                        case eItemType_S1.Translate:
                            {
                                // 【翻译药水】液体to图片
                                TranslateDrug translateDrug = goDrop.GetComponent<TranslateDrug>();
                                if (translateDrug != null)
                                {
                                    translateDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    bSucces = true;
                                }
                                else
                                {
                                    actionCombine();
                                }
                            }
                            break;
                        case eItemType_S1.Develop:
                            {
                                // 【放大药水】液体to图片
                                DevelopDrug developDrug = goDrop.GetComponent<DevelopDrug>();
                                if (developDrug != null)
                                {
                                    developDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    bSucces = true;
                                }
                                else
                                {
                                    actionCombine();
                                }
                            }
                            break;
                        case eItemType_S1.Reality:
                            {
                                // 【现实药水】液体to药水
                                RealityDrug realityDrug = goDrop.GetComponent<RealityDrug>();
                                if (realityDrug != null)
                                {
                                    // On plant, animal, pot and pharmacy pages, the left copy
                                    // moves onto the target and masking is turned off. The right
                                    // copy goes to the gray area of a Pot or Pharmacy right page,
                                    // or is destroyed for the other listed pages. On any other
                                    // page type, both copies stay under their page masks.
                                    ePageType ePage = pageLeft.PageType;
                                    if (ePage == ePageType.NormPlant || ePage == ePageType.SpecPlant || ePage == ePageType.Animal || ePage == ePageType.Pot || ePageType.Pharmacy == ePage)
                                    {
                                        goLiquidL.transform.SetParent(goDrop.transform);
                                        goLiquidL.GetComponent<Mask>().enabled = false;
                                        goLiquidR.GetComponent<Mask>().enabled = false;
                                        if (ePage == ePageType.Pot)
                                        {
                                            goLiquidR.transform.SetParent(pageRight.transform.Find("Page/PotGray"));
                                        }
                                        else if (ePage == ePageType.Pharmacy)
                                        {
                                            goLiquidR.transform.SetParent(pageRight.transform.Find("Page/PharmacyGray"));
                                        }
                                        else {
                                            // UseDrug then receives null for the right image.
                                            Ex_GameObject.safeDestory(goLiquidR);
                                            goLiquidR = null;
                                            imgLiquidR = null;
                                        }
                                    }
                                    realityDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    bSucces = true;
                                }
                                else
                                {
                                    actionCombine();
                                }
                            }
                            break;
                        case eItemType_S1.Youthen:
                            {
                                // 【返老药水】液体to动画
                                Ex.log($"drop to : {goDrop}", Color.red);
                                YouthenDrug youthenDrug = goDrop.GetComponent<YouthenDrug>();
                                if (youthenDrug != null)
                                {
                                    goLiquidL.GetComponent<Mask>().enabled = false;
                                    goLiquidR.GetComponent<Mask>().enabled = false;

                                    // Only the left copy survives, attached to the target. UseDrug
                                    // is called with a null right image.
                                    goLiquidL.transform.SetParent(goDrop.transform);
                                    Ex_GameObject.safeDestory(goLiquidR);
                                    goLiquidR = null;
                                    imgLiquidR = null;
                                    youthenDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    bSucces = true;
                                }
                                else
                                {
                                    actionCombine();
                                }
                            }
                            break;
                        case eItemType_S1.Grow:
                            {
                                // 【成长药水】液体to动画
                                GrowDrug growDrug = goDrop.GetComponent<GrowDrug>();
                                if (growDrug != null)
                                {
                                    goLiquidL.GetComponent<Mask>().enabled = false;
                                    goLiquidR.GetComponent<Mask>().enabled = false;

                                    goLiquidL.transform.SetParent(goDrop.transform);
                                    Ex_GameObject.safeDestory(goLiquidR);
                                    goLiquidR = null;
                                    imgLiquidR = null;
                                    growDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    bSucces = true;
                                }
                                else
                                {
                                    actionCombine();
                                }
                            }
                            break;
                        case eItemType_S1.Show:
                            {
                                // 【显形药水】液体to动画
                                ShowDrug showDrug = goDrop.GetComponent<ShowDrug>();
                                // A ShowDrug component that is disabled counts as absent and falls
                                // through to the antidote check.
                                if (showDrug != null && showDrug.enabled == true)
                                {
                                    if(pageLeft.PageType == ePageType.Catalog)
                                    {
                                        // On Catalog pages the left copy moves to the target's
                                        // sibling "Frame" and stops masking.
                                        goLiquidL.transform.SetParent(goDrop.transform.parent.Find("Frame"));
                                        goLiquidL.GetComponent<Mask>().enabled = false;
                                    }
                                    showDrug.UseDrug(imgLiquidL, imgLiquidR, m_eItemType, nIndex);
                                    bSucces = true;
                                }
                                else
                                {
                                    actionCombine();
                                }
                            }
                            break;
                        case eItemType_S1.Antidote:
                            {
                                actionCombine();
                            }
                            break;

                    }
                    // 液体的渐变效果 
                    if (!bSucces)
                    {
                        // On failure both copies fade out over 1 second. SetUpdate(true) runs the
                        // fade on unscaled time, so a paused time scale does not freeze it, and
                        // each copy is destroyed when its fade completes.
                        imgLiquidL.DOFade(0, 1).SetEase(Ease.InSine).SetUpdate(true).OnComplete(() => {
                            Destroy(goLiquidL);
                        });
                        imgLiquidR.DOFade(0, 1).SetEase(Ease.InSine).SetUpdate(true).OnComplete(() => {
                            Destroy(goLiquidR);
                        });
                    }
                    JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst[bSucces? "onDropPotion_Right" : "onDropPotion_Wrong"]);

                    // One unit is removed whether or not the potion worked.
                    if (m_onSubItemCnt != null)
                    {
                        m_onSubItemCnt(m_strItemID, 1);
                    }
                    Ex_GameObject.to(m_goSelf, false);
                    m_imgItemIcon.enabled = false;
                    return bSucces;
                };
            }
        }

        /// <summary>
        /// Keeps the direction from the main camera to this item but moves the point to the
        /// target's distance from the camera. For a camera at the origin, the item at (0,0,5) and a
        /// target 10 units away, the result is (0,0,10).
        /// </summary>
        private Vector3 getDropPos(Vector3 targetPos)
        {
            Vector3 pos1 = m_trfSelf.position; //物体位置
            Vector3 pos2 = Camera.main.transform.position; //相机位置
            float dis1 = (pos1 - pos2).magnitude;
            float dis2 = (targetPos - pos2).magnitude; //计算距离
            pos1 = pos2 + (pos1 - pos2).normalized * dis2; //用单位向量计算实际点
            return pos1;
        }

        /// <summary>
        /// Works only when the hit object changes. It first exits the previous Chomper, then
        /// accepts the new hit only if its name contains "ChopmerCollider", its parent has a
        /// Chomper that is not dead, and the item is neither Mat nor Buff.
        /// </summary>
        private void ProcessChomper(GameObject goRaycast)
        {
            if (m_goCurRaycast != goRaycast)
            {
                ExitChomper();
                m_goCurRaycast = null;

                if (goRaycast != null && goRaycast.name.Contains("ChopmerCollider"))
                {
                    bool bProcess = true;
                    switch (m_eItemType)
                    {
                        case eItemType_S1.Mat:
                        case eItemType_S1.Buff:
                            bProcess = false;
                            break;
                    }

                    if (bProcess)
                    {
                        Chomper chomper = goRaycast.transform.parent.GetComponent<Chomper>();
                        if (chomper != null)
                        {
                            // 死亡清除物体不能再进入
                            if (!chomper.IsDead)
                            {
                                // This is stored only after all checks pass, so a rejected hit
                                // leaves nothing for ExitChomper to undo.
                                m_goCurRaycast = goRaycast;
                                EnterChomper();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the Chomper from the stored collider and skips dead ones, so Enter never
        /// reaches a dead creature.
        /// </summary>
        private void EnterChomper()
        {
            if (m_goCurRaycast == null)
            {
                return;
            }

            Chomper chomper = m_goCurRaycast.transform.parent.GetComponent<Chomper>();
            if (chomper != null)
            {
                // 死亡清除物体不能再进入
                if (!chomper.IsDead)
                {
                    chomper.Enter();
                }
            }
        }

        /// <summary>
        /// Mirrors EnterChomper. A Chomper that died while hovered gets no Exit call.
        /// </summary>
        private void ExitChomper()
        {
            if (m_goCurRaycast == null)
            {
                return;
            }

            Chomper chomper = m_goCurRaycast.transform.parent.GetComponent<Chomper>();
            if (chomper != null)
            {
                // 死亡清除物体不能再进入
                if (!chomper.IsDead)
                {
                    chomper.Exit();
                }
            }
        }
    }
}
