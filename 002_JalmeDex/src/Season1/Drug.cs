/*
 * Manages liquid images dropped onto a book-page target. It restores saved liquids when a save key
 * is assigned, records new drops into season progress data, and measures what fraction of a base
 * shape the liquids cover. Assigning saveKey may run ResetStatus, then initProcess rebuilds
 * liquids from SeasonDataOp progress. UseDrug projects, reparents and records a pair of liquids,
 * saves them, and calls ExHandler, calculateArea and Coverage. Coverage compares the rate with the
 * threshold: at or above it, the liquids are cleared, OnTrigger fires and the saved progress is
 * deleted; below it, progress is saved again. LiquidList and m_processInfo are the state these
 * methods share, and m_drugChain receives every rate this Drug computes after a drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using static JalmeDex.Ex;
using static CommonCode.Ex_GameObject;
using Season;
using DG.Tweening;
using Spine.Unity;

namespace Season1
{
    public class Drug : MonoBehaviour
    {
        #region Member Field
        /// <summary>
        /// Cached transform, set in Awake and again whenever initProcess calls Awake directly.
        /// </summary>
        protected              Transform          m_trfSelf;
        /// <summary>
        /// A second Drug that is handed the same coverage rate after each accepted drop, so it can
        /// clear and trigger alongside this one.
        /// </summary>
        [SerializeField] protected Drug             m_drugChain;
        protected              Drug               m_drugMutex;
        /// <summary>
        /// Coverage triggers on a rate greater than or equal to this value, so at 0.8 a rate of
        /// exactly 0.8 already clears the liquids and fires the trigger.
        /// </summary>
        [SerializeField] protected float            m_fRateThreshold = 0.8f;
        /// <summary>
        /// Last rate passed into Coverage, whether it came from this Drug's own calculation or from
        /// a Drug chained to it.
        /// </summary>
        protected              float                   m_fCurCoverageRate;
        /// <summary>
        /// Rate produced by calculateArea during the latest UseDrug call.
        /// </summary>
        protected              float                   m_fCoverageRate;
        /// <summary>
        /// Liquid images this Drug owns. Images rebuilt by initProcess and images accepted by
        /// UseDrug are added here; Clear and ResetStatus destroy them. Only the LiquidList accessor
        /// creates it.
        /// </summary>
        protected              List<Image>             m_listLiquid;
        protected              System.Action           m_onTrigger;
        [SerializeField] protected string       m_itemKey = string.Empty;

        /// <summary>
        /// Creates the list on first access, so Clear, ResetStatus and calculateArea can run before
        /// any liquid exists.
        /// </summary>
        protected List<Image> LiquidList
        {
            get
            {
                if (null == m_listLiquid)
                {
                    m_listLiquid = new List<Image>();
                }

                return m_listLiquid;
            }
        }

        /// <summary>
        /// Callback invoked through onTrigger once coverage reaches m_fRateThreshold.
        /// </summary>
        public System.Action OnTrigger
        {
            get => m_onTrigger;
            set => m_onTrigger = value;
        }

        /// <summary>
        /// Image on _checkGo, fetched in Start. When it is null, the non-grid coverage path builds
        /// its base point map from a SkeletonGraphic on this object instead.
        /// </summary>
        private Image                     _baseImg;
        /// <summary>
        /// Parent for mirrored liquids. Translate and Reality drops are reparented under it in
        /// UseDrug, and initProcess replaces it with the next page's mask for Solid and Develop.
        /// </summary>
        [SerializeField] private Transform _mirrorTrans;
        /// <summary>
        /// Object whose child Images feed the point-map coverage calculation. Start, initProcess
        /// and calculateArea fall back to this gameObject when it is not assigned.
        /// </summary>
        [SerializeField] protected GameObject _checkGo;
        /// <summary>
        /// The only drug type UseDrug accepts. It also chooses how liquids are parented, masked and
        /// measured.
        /// </summary>
        protected                  eItemType_S1 _lockType = eItemType_S1.Reality;
        /// <summary>
        /// Progress record holding a type and a list of liquid prefab indexes, anchored positions
        /// and Z rotations. It is written to and read from SeasonDataOp under saveKey.
        /// </summary>
        private                    ItemProcessInfo m_processInfo = new ItemProcessInfo();
        /// <summary>
        /// Divides liquid-space offsets to get texture pixel indexes in several sampling paths, and
        /// multiplies anchored positions when liquid corners are placed in base space.
        /// </summary>
        [SerializeField] private                    float           m_liquidScaleOffset = 1f;
        /// <summary>
        /// Assigning a type different from the stored one replaces the record with a fresh
        /// ItemProcessInfo, which drops all recorded positions. Assigning the same type keeps them.
        /// </summary>
        public eItemType_S1 curProcessType
        {
            get => m_processInfo._type;
            set
            {
                if (value != m_processInfo._type)
                {
                    m_processInfo       = new ItemProcessInfo();
                    m_processInfo._type = value;
                }
            }
        }

        /// <summary>
        /// The setter's order matters: the key is stored first, because the reset check and the
        /// restore both read it.
        /// </summary>
        public string saveKey
        {
            get => m_itemKey;
            set
            {
                m_itemKey = value;
                // When season data has been reset and this key's page has not yet been reset,
                // leftover liquids are destroyed before the restore so they are not duplicated.
                if (SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted(m_itemKey))
                {
                    ResetStatus();
                }
                if (isNotNull(m_itemKey))
                {
                    // Restores liquids from saved progress for the new key.
                    initProcess();
                }
            }
        }
        #endregion Member Field

        #region Unity API
        /// <summary>
        /// Virtual so subclasses can add setup. It is also called directly from initProcess, so
        /// overrides must tolerate running more than once.
        /// </summary>
        protected virtual void Awake()
        {
            m_trfSelf = transform;
        }

        /// <summary>
        /// Runs after Awake, so _baseImg stays null until Unity's first Start. A coverage
        /// calculation that runs earlier takes the skeleton path.
        /// </summary>
        private void Start()
        {
            if (_checkGo == null)
            {
                _checkGo = gameObject;
            }
            _baseImg  = _checkGo.GetComponent<Image>();
        }
        
        /// <summary>
        /// Rebuilds liquid objects from the progress saved under m_itemKey and places them on the
        /// current or next book page. The liquids are added to LiquidList, and ExHandler is
        /// notified of each left/right pair.
        /// </summary>
        private void initProcess()
        {
            // Sets m_trfSelf even when saveKey is assigned before Unity has run Awake on this
            // component.
            Awake();
            switch (_lockType)
            {
                case eItemType_S1.Solid:
                case eItemType_S1.Develop:  //连续的不用记录保存的数据
                    // For Solid and Develop, existing liquids are destroyed when
                    // SeasonDataOp.isReal reports true for the key, before the saved ones are
                    // recreated.
                    if (SeasonDataOp.isReal(m_itemKey))
                    {
                        Clear();
                    }
                    break;
                default:
                    break;
            }
            // The stored record replaces the in-memory one. It is kept only when its type matches
            // _lockType and it holds at least one position; otherwise the else branch starts an
            // empty record.
            m_processInfo = SeasonDataOp.getProgress(m_itemKey);
            if (m_processInfo._type == _lockType && m_processInfo._liquidPoses.Count > 0)
            {
                // Reads the current page and the page after it, so CurPage + 1 must be a valid
                // index in PageList.
                Page curPage = SingletonUnity<MagicBookUI>.Instance.PageList[
                    SingletonUnity<MagicBookUI>.Instance.CurPage];
                Page pairPage = SingletonUnity<MagicBookUI>.Instance.PageList[
                    SingletonUnity<MagicBookUI>.Instance.CurPage + 1];
                Transform trfPar = curPage.PageMask;
                Transform pairPar = pairPage.PageMask;
                if (_checkGo == null)
                {
                    _checkGo = gameObject;
                }
                // Default parent for rebuilt liquids. Solid and Develop override it with the
                // current page's mask.
                Transform trfPar2 = _checkGo.transform;
                
                switch (_lockType)
                {
                    case eItemType_S1.Solid:
                    case eItemType_S1.Develop:
                        trfPar2 = trfPar;
                        _mirrorTrans = pairPar;
                        break;
                    default:
                        break;
                }
                string strType = m_processInfo._type.ToString();
                KeyRefColor[] curColorArray = curPage.LiquidColorArray;
                KeyRefMat[]   curMatArray   = curPage.LiquidMatArray;
                // Flipped before each use, so for Solid and Develop it reads false at i = 0 and
                // true at i = 1. Even entries, the left drops, go under trfPar2 and odd entries go
                // under _mirrorTrans, matching the order in which UseDrug records a left/right
                // pair.
                bool          mutex         = true;
                for (int i = 0; i < m_processInfo._liquidPoses.Count; i++)
                {
                    liquidInfo info = m_processInfo._liquidPoses[i];
                    mutex = !mutex;
                    switch (_lockType)
                    {
                        case eItemType_S1.Translate:
                        case eItemType_S1.Reality:
                            // Translate and Reality force every liquid under _mirrorTrans when it
                            // is set, or under trfPar2 otherwise.
                            mutex = true;
                            break;
                        default:
                            break;
                    }
                    // A saved prefab index outside the current prefab list is replaced by a random
                    // valid one. With 3 prefabs, a saved index of 5 becomes Random.Range(0, 3), so
                    // 0, 1 or 2.
                    int index = info._index < SingletonUnity<ItemMgr>.Instance.LiquidPrefabList.Count
                        ? info._index
                        : Random.Range(0, SingletonUnity<ItemMgr>.Instance.LiquidPrefabList.Count);
                    GameObject liquidGo =
                        Instantiate(SingletonUnity<ItemMgr>.Instance.LiquidPrefabList[index],
                                    _mirrorTrans != null && mutex ? _mirrorTrans : trfPar2);
                    // Restores the saved integer anchored position and Z rotation. These are the
                    // truncated values that UseDrug recorded.
                    liquidGo.GetComponent<RectTransform>().anchoredPosition = info._anchPos;
                    liquidGo.GetComponent<RectTransform>().localRotation
                        = Quaternion.Euler(0, 0, info._rotateZ);
                    Image liquidImg = liquidGo.GetComponent<Image>();
                    // The ItemMgr color for the type name is applied first, and the page's own
                    // color array overrides it when it holds that key.
                    liquidImg.color = find(SingletonUnity<ItemMgr>.Instance.LiquidColorArray, strType);
                    //获取液体材质颜色 先从书页身上拿, 找不到则从itemMgr中通过种类拿
                    if (curColorArray.containKey(strType))
                    {
                        liquidImg.color = find(curColorArray, strType);
                    }
                    //获取液体材质 先从书页身上拿, 找不到则从itemMgr中通过种类拿
                    liquidImg.material = find(SingletonUnity<ItemMgr>.Instance.LiquidMatArray,
                                              strType);
                    if (curMatArray.containKey(strType))
                    {
                        liquidImg.material = find(curMatArray, strType);
                    }
                    // Registers the rebuilt liquid so that Clear, ResetStatus and calculateArea
                    // can see it.
                    LiquidList.Add(liquidImg);
                    Mask liquidMask = liquidGo.GetComponent<Mask>();
                    switch (_lockType)
                    {
                        case eItemType_S1.Solid:
                        case eItemType_S1.Develop:
                            // 附加在不可动的底图上 父物体是页面Mask3 控制遮罩范围
                            liquidMask.enabled = true;
                            if (i % 2 == 1)
                            {
                                int index1 = i - 1;
                                int index2 = i;
                                ExHandler(index1, index2);
                            }
                            break;
                        case eItemType_S1.Show:
                            // 附加在可动的液体上 遮罩范围不设限
                            liquidMask.enabled    = false;
                            // Assigning transform.parent keeps the world position, so the liquid
                            // stays where it was placed but moves with _checkGo from now on.
                            liquidGo.transform.parent = _checkGo.transform;
                            if (i % 2 == 1)
                            {
                                int index1 = i - 1;
                                int index2 = i;
                                ExHandler(index1, index2);
                            }
                            break;
                        default:
                            liquidMask.enabled = false;
                            break;
                    }
                }
            }
            else
            {
                // The mismatched or empty record is discarded, so the next drop starts recording
                // from zero.
                m_processInfo = new ItemProcessInfo();
            }
        }

        #endregion Unity API

        #region Public Method
        /// <summary>
        /// Accepts a drop of one or two liquid images, the left and right halves of a split drop
        /// with either possibly null. It records their layout and reevaluates coverage. Drops whose
        /// type differs from _lockType are ignored.
        /// </summary>
        public virtual void UseDrug(Image imgLiquidL, Image imgLiquidR, eItemType_S1 drugType, int index)
        {
            log($"drug {imgLiquidL}:{imgLiquidR}", Color.red);
            if (drugType != _lockType)
            {
                return;
            }

            if (drugType == eItemType_S1.Null)
            {
                return;
            }

            if (drugType == eItemType_S1.Antidote)
            {
                // An Antidote drop only fades both images to zero alpha over one second and then
                // destroys them. Nothing is recorded and coverage is not recalculated.
                // SetUpdate(true) lets the fade run while Time.timeScale is zero.
                imgLiquidL.DOFade(0, 1).SetEase(Ease.InSine).SetUpdate(true).OnComplete(() =>
                {
                    imgLiquidL.gameObject.safeDestory();
                });
                imgLiquidR.DOFade(0, 1).SetEase(Ease.InSine).SetUpdate(true).OnComplete(() =>
                {
                    imgLiquidR.gameObject.safeDestory();
                });
                return;
            }
            if (drugType != curProcessType)
            {
                // Changing the type clears the previously recorded positions (see curProcessType),
                // so one record never mixes liquid types.
                curProcessType = drugType;
            }

            // Both images are projected onto this Drug's distance from the camera before their
            // anchored positions are read below.
            updateDropPos(imgLiquidL);
            updateDropPos(imgLiquidR);

            if (imgLiquidL != null)
            {
                imgLiquidL.transform.localRotation = DragItem.randRotation;
            }
            if (imgLiquidR != null)
            {
                imgLiquidR.transform.localRotation = DragItem.randRotation;
            }
            // Translate and Reality liquids move under the mirror parent before their anchored
            // positions are read, so the stored positions are relative to that parent.
            if (_mirrorTrans != null)
            {
                switch (_lockType)
                {
                    case eItemType_S1.Translate:
                    case eItemType_S1.Reality:
                        if (imgLiquidL != null)
                        {
                            imgLiquidL.transform.SetParent(_mirrorTrans);
                        }
                        if (imgLiquidR != null)
                        {
                            imgLiquidR.transform.SetParent(_mirrorTrans);
                        }
                        break;
                    default:
                        break;
                }
            }
            if (imgLiquidL != null)
            {
                LiquidList.Add(imgLiquidL);
                Vector2 anchPos = imgLiquidL.GetComponent<RectTransform>().anchoredPosition;
                // Both the position and the angle are truncated to integers for storage. An
                // anchored position of (12.7, -3.2) is stored as (12, -3), and an angle of 37.9 as
                // 37.
                int     angZ    = (int)imgLiquidL.GetComponent<RectTransform>().localEulerAngles.z;
                m_processInfo._liquidPoses.Add(new liquidInfo()
                                               {
                                                   _index    = index,
                                                   _anchPos  = new Vector2Int((int)anchPos.x, (int)anchPos.y),
                                                   _rotateZ = angZ
                                               });
            }
            if (imgLiquidR != null)
            {
                LiquidList.Add(imgLiquidR);
                Vector2 anchPos = imgLiquidR.GetComponent<RectTransform>().anchoredPosition;
                int     angZ    = (int)imgLiquidR.GetComponent<RectTransform>().localEulerAngles.z;
                m_processInfo._liquidPoses.Add(new liquidInfo()
                                               {
                                                   _index    = index,
                                                   _anchPos  = new Vector2Int((int)anchPos.x, (int)anchPos.y),
                                                   _rotateZ = angZ
                                               });
            }
            log($"type = {m_processInfo._type} ; count = {m_processInfo._liquidPoses.Count}", Color.red);
            // Saved before coverage is evaluated. If the threshold is reached, Coverage deletes
            // this entry again.
            SeasonDataOp.setProgress(saveKey, m_processInfo); // 记录液体信息

            // With no arguments the hook receives -1 for both indexes, which separates a live drop
            // from the pairs reported during a restore.
            ExHandler();
            // The rate is passed to this Drug and then to the chained Drug, and each decides on
            // its own whether to clear and trigger.
            m_fCoverageRate = calculateArea();
            Coverage(m_fCoverageRate);
            if (m_drugChain != null)
            {
                m_drugChain.Coverage(m_fCoverageRate);
            }
        }

        /// <summary>
        /// Keeps the liquid on the same line of sight from the main camera but moves it to this
        /// Drug's distance from the camera. With the camera at the origin, this object 10 units
        /// away and the liquid at (0, 0, 5), the liquid ends up at (0, 0, 10). A scene camera
        /// tagged MainCamera is required.
        /// </summary>
        private void updateDropPos(Image imgLiquid)
        {
            if (imgLiquid == null)
            {//复合药时 左/右会有一个为null 跳过处理
                return;
            }
            Vector3 posLiquid = imgLiquid.transform.position;//记录液体位置
            Vector3 posCamera = Camera.main.transform.position;
            float   sizeSelf  = (transform.position - posCamera).magnitude; //计算摄像机到书页的距离      
            posLiquid                    = posCamera + (posLiquid - posCamera).normalized * sizeSelf;
            imgLiquid.transform.position = posLiquid;
        }

        public virtual void Clear()
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet. Entries whose objects were already destroyed are dropped from the list
            // without another Destroy. m_processInfo is left untouched.
            for (int i = LiquidList.Count - 1; i >= 0; i--)
            {
                if (LiquidList[i] != null)
                {
                    Destroy(LiquidList[i].gameObject);
                }
                LiquidList.RemoveAt(i);
                
            }
        }

        public virtual void ResetStatus()
        {
            // Does the same work as Clear: it destroys each owned liquid and empties the list,
            // walking backwards for the same reason. It is virtual so subclasses can add their own
            // reset work.
            for (int i = LiquidList.Count - 1; i >= 0; i--)
            {
                if (LiquidList[i] != null)
                {
                    Destroy(LiquidList[i].gameObject);
                }
                LiquidList.RemoveAt(i);
            }
        }
        
        /// <summary>
        /// Applies a coverage rate coming from this Drug or from a Drug that chains to it. At or
        /// above the threshold it clears the liquids, fires the trigger and deletes the saved
        /// progress. Below it, the current record is saved again when a key and positions exist.
        /// </summary>
        public virtual void Coverage(float fCoverageRate)
        {
            m_fCurCoverageRate = fCoverageRate;
            if (m_fCurCoverageRate >= m_fRateThreshold)
            {
                // Clearing happens before the trigger fires, so trigger handlers already see an
                // empty LiquidList.
                Clear();
                onTrigger();
                if (isNotNull(saveKey))
                {
                    SeasonDataOp.delProgress(saveKey);
                }
            }
            else
            {
                if (isNotNull(saveKey) && m_processInfo._liquidPoses.Count > 0)
                {
                    SeasonDataOp.setProgress(saveKey, m_processInfo); // 记录液体信息
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can react before or instead of invoking the callback.
        /// </summary>
        protected virtual void onTrigger()
        {
            m_onTrigger?.Invoke();
        }

        /// <summary>
        /// Receives the indexes of a restored left/right pair in LiquidList, or -1 and -1 after a
        /// live drop. The base implementation does nothing.
        /// </summary>
        protected virtual void ExHandler(int index1 = -1, int index2 = -1)
        {
            
        }

        #endregion Public Method

        #region Private Method
        //指定关键步长
        private static int GetSampleStep(int totalPixels)
        {
            // Picks a sampling stride from the pixel count of the measured area: 1 up to 10000
            // pixels, 2 up to 40000, and 4 above that. A 150 by 150 area (22500 pixels) is sampled
            // every 2 pixels.
            if (totalPixels <= 40000)
                return totalPixels <= 10000 ? 1 : 2;  // 步长2
            else
                return 4;                               // 步长4（400万像素是步长1的1/16）
        }
        /// <summary>
        /// Returns the fraction of a reference shape covered by liquid pixels. Translate and
        /// Develop measure against images nested under one liquid using cell grids. Other types
        /// measure against _checkGo's base image, a skeleton texture or a point map.
        /// </summary>
        public float calculateArea()
        {
            if (_lockType == eItemType_S1.Translate 
                || _lockType == eItemType_S1.Develop) //连续/可移动计算方法
            {
                // At least two liquids are needed, because LiquidList[indexBase] is read and
                // indexBase can be 1.
                if (LiquidList.Count < 2)
                {
                    return 0;
                }
                float timeBefore = Time.realtimeSinceStartup; 
                Vector2Int maxPos = Vector2Int.zero;
                Vector2Int minPos = Vector2Int.zero;
                // Index 0 is used when this Drug sits on the current page and index 1 when it does
                // not, choosing the left or the mirrored right liquid of the first pair.
                int indexBase = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage].GetComponentsInChildren<Drug>().contains(this) ? 0 : 1;
                Transform parTrans = LiquidList[indexBase].transform.parent;
                // The reference shapes are the Images nested under that liquid. The element at
                // index 0 is the liquid's own Image, so both loops below start at 1.
                Image[]   images   = LiquidList[indexBase].transform.GetComponentsInChildren<Image>();
                for (int i = 1; i < images.Length; i++)
                {   //设置父物体方便相互计算
                    Transform parSave = images[i].transform.parent;
                    // Each nested image is briefly reparented to the liquid's parent so its
                    // anchoredPosition is in the same space as the sibling liquids. It is then
                    // moved back to its own parent.
                    images[i].transform.SetParent(parTrans);
                    Vector2 anchPos = images[i].GetComponent<RectTransform>().anchoredPosition;
                    Vector2 size    = images[i].GetComponent<RectTransform>().sizeDelta;
                    // The lowest and highest corners across all nested images form the bounding
                    // box that the grids cover.
                    Vector2Int curMinPos = Vector2Int.FloorToInt(anchPos - size * 0.5f);
                    if (i == 1)
                    {
                        minPos = curMinPos;
                    }else{
                        if (minPos.x > curMinPos.x)
                        {
                            minPos.x = curMinPos.x;
                        }
                        if (minPos.y > curMinPos.y)
                        {
                            minPos.y = curMinPos.y;
                        }
                    }
                    Vector2Int curMaxPos = Vector2Int.FloorToInt(anchPos + size * 0.5f);
                    if (i == 1)
                    {
                        maxPos = curMaxPos;
                    }
                    else
                    {
                        if (maxPos.x < curMaxPos.x)
                        {
                            maxPos.x = curMaxPos.x;
                        }
                        if (maxPos.y < curMaxPos.y)
                        {
                            maxPos.y = curMaxPos.y;
                        }
                    }
                    images[i].transform.SetParent(parSave);
                }
                int   h_base   = maxPos.x - minPos.x;
                int   v_base   = maxPos.y - minPos.y;
                // Each grid cell covers stepGrid by stepGrid UI units. A 300 by 120 box has 301 *
                // 121 = 36421 points, so the step is 2 and the grid is 151 by 61 cells.
                int   stepGrid  = GetSampleStep((h_base + 1) * (v_base + 1));
                int   gridWidth = h_base / stepGrid + 1;
                int   gridHeight = v_base / stepGrid + 1;
                int[,] grid = new int[gridWidth, gridHeight]; //创建网格
                int   count = grid.Length;
                int   countBase        = 0;
                int   countPer        = 0; //参与计算的
                for (int i = 1; i < images.Length; i++)
                {
                    Transform parSave = images[i].transform.parent;
                    images[i].transform.SetParent(parTrans);
                    Vector2 anchPos = images[i].GetComponent<RectTransform>().anchoredPosition;
                    Vector2 size    = images[i].GetComponent<RectTransform>().sizeDelta;
                    Vector2Int curMinPos = new Vector2Int(
                        (int)(anchPos.x - size.x / 2),
                        (int)(anchPos.y - size.y / 2));
                    Texture2D texture = images[i].mainTexture as Texture2D;
                    // Converts UI units to texture pixels for the nested image. At a rect width of
                    // 200 over a 100-pixel texture the scale is 2, so x = 50 samples texel 25.
                    float scaleSize = size.x / texture.width;
                    Color32[] colors = texture.GetPixels32();
                    int textureWidth = texture.width;
                    int textureHeight = texture.height;
                    for (int x = 0; x < size.x; x += stepGrid)
                    {
                        for (int y = 0; y < size.y; y += stepGrid)
                        {
                            int pixelX = curMinPos.x + x - minPos.x;
                            int pixelY = curMinPos.y + y - minPos.y;
                            if (pixelX >= 0 && pixelY >= 0 && pixelX <= h_base && pixelY <= v_base)
                            {//在覆盖率计算范围内
                                // Maps a box-relative offset to a cell. With minPos.x = -100, a
                                // corner at -50, x = 10 and a step of 2, pixelX is 60 and gridX is
                                // 30.
                                int gridX = pixelX / stepGrid;
                                int gridY = pixelY / stepGrid;
                                
                                if (gridX < gridWidth && gridY < gridHeight && grid[gridX,gridY] != 1)
                                {//没有被统计
                                    int texX = (int)(x / scaleSize);
                                    int texY = (int)(y / scaleSize);
                                    if (texX >= textureWidth || texY >= textureHeight)
                                        continue;
                                    Color32 pixel = colors[texY * textureWidth + texX];
                                    // A cell is counted once in countBase, the first time any
                                    // nested image has a byte alpha above 13 there.
                                    if (pixel.a > 13)
                                    {//alpha不为0  标记当前网格已占用
                                        grid[gridX, gridY] = 1;
                                        countBase++;
                                    }
                                }
                            }
                        }
                    }
                    images[i].transform.SetParent(parSave);
                }

                // Tracks cells already counted as covered, so overlapping liquids add each cell to
                // countPer only once.
                int[,] gridTemp = new int[gridWidth,gridHeight]; //创建网格
                foreach (Image img in LiquidList)
                {
                    // Only liquids that share the reference liquid's parent are compared,
                    // including the reference liquid itself. The mirrored ones on the other page
                    // are skipped.
                    if (img.transform.parent != parTrans)
                    {
                        continue;
                    }
                    Vector2 anchPos = img.GetComponent<RectTransform>().anchoredPosition;
                    Vector2 size    = img.GetComponent<RectTransform>().sizeDelta;
                    Vector2Int curMinPos = new Vector2Int(
                        (int)(anchPos.x - size.x / 2),
                        (int)(anchPos.y - size.y / 2));
                    Texture2D texture = img.mainTexture as Texture2D;
                    Color32[] colors = texture.GetPixels32();
                    int textureWidth = texture.width;
                    int textureHeight = texture.height;
                    for (int x = 0; x < size.x; x += stepGrid )
                    {
                        int pixelX = curMinPos.x + x - minPos.x;
                        if (pixelX >= 0 && curMinPos.x + x - maxPos.x < 0)
                        {//在覆盖率计算范围内
                            int gridX = pixelX / stepGrid;
                            if (gridX < gridWidth)
                            {
                                for (int y = 0; y < size.y; y += stepGrid )
                                {
                                    int pixelY = curMinPos.y + y - minPos.y;
                                    if (pixelY >= 0 && curMinPos.y + y - maxPos.y < 0)
                                    {//在覆盖率计算范围内
                                        int gridY = pixelY / stepGrid;
                                        //有颜色的标记计算
                                        if (gridY < gridHeight && grid[gridX,gridY] != 0 && gridTemp[gridX,gridY] != 1)
                                        {//没有被统计
                                            int texX = (int)(x/ m_liquidScaleOffset);
                                            int texY = (int)(y/ m_liquidScaleOffset);
                                            if (texX >= textureWidth || texY >= textureHeight)
                                                continue;
                                            Color32 pixel = colors[texY * textureWidth + texX];
                                            if (pixel.a > 13)
                                            {//alpha不为0 计算时标记为1 记录该网格
                                                countPer++;
                                                gridTemp[gridX,gridY] = 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                log(
                    $"运算耗时 = {Time.realtimeSinceStartup - timeBefore}",
                    Color.red);
                log(
                    $"{countPer}/{countBase}/{count} 覆盖率 = {1f * countPer / countBase}",
                    Color.red);
                // The covered shape cells divided by all shape cells. If every nested image is
                // transparent, countBase stays 0.
                return 1f * countPer / countBase;
            }
            else//开始计算
            {
                float timeBefore = Time.realtimeSinceStartup; 
                if (_checkGo == null)
                {
                    _checkGo = gameObject;
                }
                // GetComponentsInChildren also returns _checkGo's own Image first. That element is
                // treated as the base and skipped, and the remaining Images are the liquids.
                Image[] images = _checkGo.GetComponentsInChildren<Image>();
                if (images.Length < 2)
                {
                    return 0;
                }

                Image[] images2 = new Image[images.Length - 1];
                for (int i = 1; i < images.Length; i++)
                {
                    images2[i - 1] = images[i];
                }

                int   countBase = 0;
                int   countMix  = 0;
                int   countRet  = 0;
                int   tempX     = 0;
                int   tempY     = 0;
                S2PMap  baseMap      = null;
                Vector2 skeletonSize = Vector2.zero;
                if (_baseImg == null)
                {//没有底图时 从骨骼动画贴图生成点阵
                    // Without a base Image, the skeleton's atlas texture becomes the base map.
                    // Each texel with byte alpha above 128 is 1 and every other texel is 0, stored
                    // row by row at x + y * width.
                    SkeletonGraphic skeleton = GetComponent<SkeletonGraphic>();
                    if (skeleton != null)
                    {
                        Texture2D skeletonTex = skeleton.mainTexture as Texture2D;
                        Color[]   meshColors  = skeleton.GetLastMesh().colors;
                        log($"{skeleton.rectTransform.sizeDelta}/{skeleton.GetPixelAdjustedRect().width} : {skeleton.GetPixelAdjustedRect().height} 色点={meshColors.Length}",
                            Color.red);
                        skeletonSize = new Vector2(skeletonTex.width, skeletonTex.height);
                        baseMap      = new S2PMap(skeletonTex.width, skeletonTex.height);
                        Color32[] skeletonColors = skeletonTex.GetPixels32();
                        int       skeletonWidth  = skeletonTex.width;
                        for (int x = 0; x < skeletonTex.width; x++)
                        {
                            for (int y = 0; y < skeletonTex.height; y++)
                            {
                                if (skeletonColors[y * skeletonWidth + x].a > 128)
                                {
                                    baseMap.map[x + y * skeletonWidth] = 1;
                                }
                                else
                                {
                                    baseMap.map[x + y * skeletonWidth] = 0;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Gets a point map for the base sprite by name. If it comes back null, the
                    // direct texture-sampling branch below runs instead.
                    baseMap = ResourceTextureMap.instance.Sprite2Points(_baseImg.sprite.name);
                }

                if (baseMap != null)
                {//使用预生成的点阵计算
                    S2PMap[]  liquidMaps    = new S2PMap[images2.Length];
                    Vector2[] liquidOffsets = new Vector2[images2.Length];
                    Vector2   baseSize      = _baseImg == null ? skeletonSize : _baseImg.GetComponent<RectTransform>().sizeDelta;
                    for (int i = 0; i < images2.Length; i++)
                    {
                        liquidMaps[i] = ResourceTextureMap.instance.Sprite2Points(images2[i].sprite.name);
                        RectTransform liquidRect = images2[i].GetComponent<RectTransform>();
                        // Turns a centre-based anchored position into the liquid's lower-left
                        // corner, measured from the base's lower-left. With a 400 by 400 base, a
                        // 100 by 100 liquid at (50, 0) gives an offset of (200, 150).
                        liquidOffsets[i] = liquidRect.anchoredPosition + baseSize * 0.5f - liquidRect.sizeDelta * 0.5f;
                    }
                    int     mapCount  = liquidMaps.Length;
                    int     mapWidth  = baseMap.x;
                    int     mapHeight = baseMap.y;
                    // UI units per map cell, so x * sca.x lands in the same space as liquidOffsets
                    // before the subtraction.
                    Vector2 sca       = new Vector2(baseSize.x / mapWidth, baseSize.y / mapHeight);    //缩放倍率
                    int     step      = GetSampleStep(mapWidth * mapHeight);
                    for (int x = 0; x < mapWidth; x += step)
                    {
                        for (int y = 0; y < mapHeight; y += step)
                        {
                            // countBase counts every sampled cell and countMix counts only solid
                            // base cells. countRet counts solid cells that at least one liquid map
                            // also marks, and the break keeps overlapping liquids from counting a
                            // cell twice.
                            countBase++;
                            if (baseMap.map[x + y * mapWidth] == 1)
                            {
                                countMix++;
                                // 遍历所有液体点阵  若同一位置都有颜色 则为覆盖
                                for (int i = 0; i < mapCount; i++)
                                {
                                    tempX = (int)(x * sca.x - liquidOffsets[i].x);
                                    if (tempX >= 0 && tempX < liquidMaps[i].x)
                                    {
                                        tempY = (int)(y * sca.y - liquidOffsets[i].y);
                                        if (tempY >= 0
                                         && tempY < liquidMaps[i].y
                                         && liquidMaps[i].map[tempX + tempY * liquidMaps[i].x] == 1)
                                        {
                                            countRet++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Direct-sampling fallback that reads pixel arrays from the base and liquid
                    // textures when no point map is available.
                    Vector2[]    imgPos2       = new Vector2[images2.Length];
                    Texture2D[]  textu2        = new Texture2D[images2.Length];
                    Vector2Int[] centerPos2    = new Vector2Int[images2.Length];
                    Vector2Int   size          = Vector2Int.FloorToInt(_baseImg.GetComponent<RectTransform>().sizeDelta);
                    Color32[][]  liquidColors  = new Color32[images2.Length][];
                    int[]        liquidWidths  = new int[images2.Length];
                    int[]        liquidHeights = new int[images2.Length];
                    for (int i = 0; i < images2.Length; i++)
                    {
                        imgPos2[i]       = images2[i].GetComponent<RectTransform>().anchoredPosition;
                        textu2[i]        = images2[i].mainTexture as Texture2D;
                        liquidColors[i]  = textu2[i].GetPixels32();
                        liquidWidths[i]  = textu2[i].width;
                        liquidHeights[i] = textu2[i].height;
                        // The liquid texture's lower-left corner in base rect units: the scaled
                        // anchored position, plus half the base size, minus half the texture size.
                        centerPos2[i] = new Vector2Int((int)(imgPos2[i].x * m_liquidScaleOffset),(int)(imgPos2[i].y * m_liquidScaleOffset))
                              + new Vector2Int(size.x / 2, size.y / 2)
                              - new Vector2Int(textu2[i].width / 2, textu2[i].height / 2);
                    }
                    Texture2D textu1      = _baseImg.mainTexture as Texture2D;
                    Color32[] baseColors  = textu1.GetPixels32();
                    int       baseWidth   = textu1.width;
                    int       baseHeight  = textu1.height;
                    // Base texels per UI unit. A 512-pixel-wide base texture in a 256-unit-wide
                    // rect gives sca.x = 2, so column 100 reads texel 200.
                    Vector2   sca    = new Vector2(1f * baseWidth/ size.x,1f * baseHeight/ size.y);    //缩放倍率
                    int       step   = GetSampleStep(size.x * size.y);
                    // Here the outer variable x walks rows up to the height and the inner y walks
                    // columns up to the width. That is why baseX is derived from y and baseY from
                    // x.
                    for (int x = 0; x < size.y; x += step)
                    {
                        for (int y = 0; y < size.x; y += step)
                        {
                            countBase++;
                            int baseX = (int)(y * sca.x);
                            int baseY = (int)(x * sca.y);
                            if (baseX < baseWidth && baseY < baseHeight && baseColors[baseY * baseWidth + baseX].a > 128)
                            {
                                countMix++;
                                // 遍历所有液体半透明图  若同一位置都有颜色 则为覆盖
                                for (int i = 0; i < textu2.Length; i++)
                                {
                                    tempX = y    - centerPos2[i].x;
                                    tempY = x - centerPos2[i].y;
                                    // Liquid texels are offset from the corner and divided by
                                    // m_liquidScaleOffset. A liquid counts with byte alpha above
                                    // 13, while the base needs more than 128.
                                    int liquidX = (int)(tempX / m_liquidScaleOffset);
                                    int liquidY = (int)(tempY / m_liquidScaleOffset);
                                    if (tempX >= 0 
                                     && tempY >= 0
                                     && liquidX < liquidWidths[i]
                                     && liquidY < liquidHeights[i]
                                     && liquidColors[i][liquidY * liquidWidths[i] + liquidX].a > 13)
                                    {
                                        countRet++;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                log($"运算耗时 = {Time.realtimeSinceStartup - timeBefore}",
                    Color.red);
                log($"{countRet}/{countMix}/{countBase} 覆盖率 = {1f * countRet / countMix}",
                    Color.red);
                // Covered solid samples divided by solid samples. Empty base samples are counted
                // only in countBase, for the log.
                return 1f * countRet / countMix;
            }
            
        }


        /// <summary>
        /// Coroutine form of the coverage calculation. It samples every pixel with
        /// Texture2D.GetPixel and float alpha thresholds, then passes the result to Coverage on
        /// this Drug and the chained one. All the work runs before its single yield, so it finishes
        /// inside the first MoveNext.
        /// </summary>
        private IEnumerator doCalculateArea()
        {
            float result = 0;
            if (_lockType == eItemType_S1.Translate 
                || _lockType == eItemType_S1.Develop)
            {
                if (LiquidList.Count < 2)
                {
                    result = 0;
                }
                else
                {
                    Vector2Int maxPos = Vector2Int.zero;
                    Vector2Int minPos = Vector2Int.zero;
                    // Chooses the reference liquid the same way calculateArea does: index 0 when
                    // this Drug is on the current page, otherwise 1.
                    int indexBase = SingletonUnity<MagicBookUI>.Instance.PageList[SingletonUnity<MagicBookUI>.Instance.CurPage]
                                      .GetComponentsInChildren<Drug>().contains(this)
                                        ? 0
                                        : 1;
                    Transform parTrans = LiquidList[indexBase].transform.parent;
                    Image[]   images   = LiquidList[indexBase].transform.GetComponentsInChildren<Image>();
                    for (int i = 1; i < images.Length; i++)
                    {   //设置父物体方便相互计算
                        Transform parSave = images[i].transform.parent;
                        images[i].transform.SetParent(parTrans);
                        Vector2 anchPos = images[i].GetComponent<RectTransform>().anchoredPosition;
                        Vector2 size    = images[i].GetComponent<RectTransform>().sizeDelta;
                        Vector2Int curMinPos = Vector2Int.FloorToInt(anchPos - size * 0.5f);
                        if (i == 1)
                        {
                            minPos = curMinPos;
                        }
                        else
                        {
                            if (minPos.x > curMinPos.x)
                            {
                                minPos.x = curMinPos.x;
                            }
                            if (minPos.y > curMinPos.y)
                            {
                                minPos.y = curMinPos.y;
                            }
                        }
                        Vector2Int curMaxPos = Vector2Int.FloorToInt(anchPos + size * 0.5f);
                        if (i == 1)
                        {
                            maxPos = curMaxPos;
                        }
                        else
                        {
                            if (maxPos.x < curMaxPos.x)
                            {
                                maxPos.x = curMaxPos.x;
                            }
                            if (maxPos.y < curMaxPos.y)
                            {
                                maxPos.y = curMaxPos.y;
                            }
                        }
                        images[i].transform.SetParent(parSave);
                    }
                    log($"{minPos}:{maxPos}", Color.red);
                    int   h_base   = maxPos.x - minPos.x;
                    int   v_base   = maxPos.y - minPos.y;
                    // The grid has one cell per UI unit of the bounding box, because this version
                    // samples with a stride of 1.
                    int[,] grid = new int[maxPos.x - minPos.x + 1,maxPos.y - minPos.y + 1]; //创建网格
                    int   count = grid.Length;
                    int   countBase        = 0;
                    int   countPer        = 0; //参与计算的
                    for (int i = 1; i < images.Length; i++)
                    {
                        Transform parSave = images[i].transform.parent;
                        images[i].transform.SetParent(parTrans);
                        Vector2 anchPos = images[i].GetComponent<RectTransform>().anchoredPosition;
                        Vector2 size    = images[i].GetComponent<RectTransform>().sizeDelta;
                        Vector2Int curMinPos = new Vector2Int(
                            (int)(anchPos.x - size.x / 2),
                            (int)(anchPos.y - size.y / 2));
                        Texture2D texture = images[i].mainTexture as Texture2D;
                        float scale = size.x / texture.width;
                        for (int x = 0; x < size.x; x++)
                        {
                            for (int y = 0; y < size.y; y++)
                            {
                                int gridX = curMinPos.x + x - minPos.x;
                                int gridY = curMinPos.y + y - minPos.y;
                                if (gridX >= 0 && gridY >= 0 
                                                 && gridX <= h_base
                                                 && gridY <= v_base)
                                {//在覆盖率计算范围内
                                    if(grid[gridX,gridY] != 1)
                                    {//没有被统计
                                        // GetPixel returns alpha from 0 to 1. A nested image marks
                                        // a cell once its alpha exceeds 0.5.
                                        if (texture.GetPixel((int)(x / scale), (int)(y / scale)).a > 0.5f)
                                        {//alpha不为0  标记当前网格已占用
                                            grid[gridX, gridY] = 1;
                                            countBase++;
                                        }
                                    }
                                }
                            }
                        }
                        images[i].transform.SetParent(parSave);
                    }

                    foreach (Image img in LiquidList)
                    {
                        // Only siblings of the reference liquid are compared, as in the
                        // synchronous version.
                        if (img.transform.parent != parTrans)
                        {
                            continue;
                        }
                        Vector2 anchPos = img.GetComponent<RectTransform>().anchoredPosition;
                        Vector2 size    = img.GetComponent<RectTransform>().sizeDelta;
                        Vector2Int curMinPos = new Vector2Int(
                            (int)(anchPos.x - size.x / 2),
                            (int)(anchPos.y - size.y / 2));
                        Texture2D texture = img.mainTexture as Texture2D;
                        for (int x = 0; x < size.x; x++)
                        {
                            int gridX = curMinPos.x + x - minPos.x;
                            if (gridX >= 0 
                             && curMinPos.x + x - maxPos.x < 0)
                            {
                                for (int y = 0; y < size.y; y++)
                                {
                                    int gridY = curMinPos.y + y - minPos.y;
                                    if (gridY >= 0 
                                     && curMinPos.y + y - maxPos.y < 0)
                                    {//有颜色的标记计算
                                        if(grid[gridX,gridY] != 0)
                                        {//没有被统计
                                            // A liquid pixel over a marked cell adds to countPer
                                            // when its alpha exceeds 0.05, sampled at x and y
                                            // divided by m_liquidScaleOffset.
                                            if (texture.GetPixel((int)(x/ m_liquidScaleOffset), (int)(y/ m_liquidScaleOffset)).a > 0.05f)
                                            {//alpha不为0 计入覆盖
                                                countPer++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    log(
                        $"{countPer}/{countBase}/{count} 覆盖率 = {1f * countPer / countBase}",
                        Color.red);
                    result = 1f * countPer / countBase;
                }
            }
            else
            {
                if (_checkGo == null)
                {
                    _checkGo = gameObject;
                }
                // Treats the first Image as the base and the rest as liquids, as calculateArea
                // does. This branch always reads _baseImg's texture and has no skeleton or
                // point-map path.
                Image[] images = _checkGo.GetComponentsInChildren<Image>();
                if (images.Length < 2)
                {
                    result = 0;
                }
                else
                {
                    Image[] images2 = new Image[images.Length - 1];
                    for (int i = 1; i < images.Length; i++)
                    {
                        images2[i - 1] = images[i];
                    }

                    Vector2[]   imgPos2 = new Vector2[images2.Length];
                    Texture2D[] textu2  = new Texture2D[images2.Length];
                    Vector2Int[] centerPos2 = new Vector2Int[images2.Length];
                    Vector2Int size = Vector2Int.FloorToInt(_baseImg.GetComponent<RectTransform>().sizeDelta);
                    for (int i = 0; i < images2.Length; i++)
                    {
                        imgPos2[i]    = images2[i].GetComponent<RectTransform>().anchoredPosition;
                        textu2[i]     = images2[i].mainTexture as Texture2D;
                        // Each liquid's lower-left corner in base rect units, derived as in the
                        // synchronous fallback.
                        centerPos2[i] = new Vector2Int((int)(imgPos2[i].x * m_liquidScaleOffset),(int)(imgPos2[i].y * m_liquidScaleOffset))
                                      + new Vector2Int(size.x / 2, size.y / 2)
                                      - new Vector2Int(textu2[i].width / 2, textu2[i].height / 2);
                    }
                    int countBase = 0;
                    int countMix  = 0;
                    int countRet  = 0;
                    int tempX     = 0;
                    int tempY     = 0;
                    Texture2D textu1 = _baseImg.mainTexture as Texture2D;
                    Vector2   sca    = new Vector2(1f * textu1.width/ size.x,1f * textu1.height/ size.y);    //缩放倍率
                    for (int x = 0; x < size.y; x++)
                    {
                        for (int y = 0; y < size.x; y++)
                        {
                            countBase++;
                            // The outer x walks rows and the inner y walks columns, and the rect
                            // position is scaled by sca to read the base texel.
                            Color colSca = textu1.GetPixel((int)(y*sca.x), (int)(x*sca.y));
                            if (colSca.a > 0.5f)
                            {
                                countMix++;
                                // 遍历所有液体半透明图  若同一位置都有颜色 则为覆盖
                                for (int i = 0; i < textu2.Length; i++)
                                {
                                    tempX = y    - centerPos2[i].x;
                                    tempY = x - centerPos2[i].y;
                                    if (tempX >= 0 
                                     && tempY >= 0
                                     && (int)(tempX / m_liquidScaleOffset) < textu2[i].width
                                     && (int)(tempY / m_liquidScaleOffset) < textu2[i].height
                                    && textu2[i].GetPixel((int)(tempX / m_liquidScaleOffset), (int)(tempY / m_liquidScaleOffset)).a > 0.05f)
                                    {
                                        countRet++;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    log(
                        $"{countRet}/{countMix}/{countBase} 覆盖率 = {1f * countRet / countMix}",
                        Color.red);
                    result = 1f * countRet / countMix;
                }
            }
            // Both this Drug and the chained one receive the result, so each runs its own
            // threshold check and save.
            Coverage(result);
            if (m_drugChain != null)
            {
                m_drugChain.Coverage(result);
            }

            // The only yield, which ends the coroutine one frame after the work is done.
            yield return null;
        }
        #endregion Private Method
    }
}
