/*
 * Runs one refining pot spread over the two pages of a book. It restores a saved state (Gray,
 * Reality, Added, Refining or Finish) from season data, shows the matching UI, and then moves
 * through those states as the player puts an item in, picks an amount, refines, cancels and
 * collects. Each change made through the PharmacyStatus setter writes the state and its related
 * keys with saveStatu, and getStatu reads them back inside refreshState. The refine timer is
 * handed to MagicBookUI. Spine animation events and the skeleton's UpdateWorld hook drive the
 * reward flight and the floating item, while Open, Close, Opened and Closed run fades, rotation
 * and canvas sorting orders around page flips. Init must run first, because every other method
 * uses the references it resolves.
 */
using CommonCode;
using DG.Tweening;
using Season;
using JalmeDex;
using Spine;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Ex = CommonCode.Ex;

namespace Season1
{
    /// <summary>
    /// Reality, PutMat, StartRefine, CancelRefine, FinishRefine and Reap each move PharmacyStatus
    /// by one step. Reality is also subscribed to RealityDrug.OnTrigger in Init.
    /// </summary>
    public class Pharmacy : MonoBehaviour
    {
        #region 序列化参数
        /// <summary>
        /// Awake reads this to build the per-pot save keys, and JudgeRefine sends it as the
        /// formula's PotID. Changing it after Awake does not rebuild the keys.
        /// </summary>
        [SerializeField][HideInInspector] private int m_nPharmacyID = 10;
        /// <summary>
        /// Init finds children of both pages by exact name, so a renamed child makes Find return
        /// null and Init throws.
        /// </summary>
        [SerializeField] private GameObject m_goPageL;
        [SerializeField] private GameObject m_goPageR;
        #endregion
        #region 组件引用

        // m_goPageR
        // ├── Pharmacy
        // ├── PharmacyCollider
        // ├── DragItemMoveArea
        // ├── TempItem
        // ├── RefineFXPoint
        // ├── RefineBtn
        // ├── ReapBtn
        // ├── CancelBtn
        private GameObject m_goPharmacy;
        private GameObject m_goPharmacyCollider;
        private RectTransform m_rtDragItemMoveArea;
        private TempItem m_tempItem;
        private GameObject m_goFXRefine;
        /// <summary>
        /// Prefab instantiated under m_goFXRefine on each StartRefine. Open destroys children of
        /// that object that carry Ex_ParPlayAbs.
        /// </summary>
        [SerializeField] private GameObject m_fxRefine;
        [SerializeField] private GameObject m_goFXRefineFlash;
        [SerializeField] private GameObject m_goFXSuccess;
        [SerializeField] private GameObject m_goFXFailed;
        [SerializeField] private GameObject m_goFXMatDestory;
        private Transform m_trfFXRefineFlashPoint;
        private Transform m_trfFXPoint;
        // m_goPageL
        // ├── PharmacyGray  
        private GameObject m_goPharmacyGrayL;
        // m_goPageR
        // ├── PharmacyGray  
        private GameObject m_goPharmacyGrayR;

        // m_goPageR
        // └── PutTip
        private GameObject m_goPutTip;
        

        // m_itemPutMat
        private TempItem m_itemPutMat;
        // m_itemPutMat
        private RectTransform m_rtPutMat;
        // m_itemPutMat
        [SerializeField] private ScrollBtn m_scbCount;
        // m_itemPutMat
        private ScrollRect m_scrCount;

        // m_goPageR
        // └── refineBtn
        private Button m_btnRefine;
        // ├── reapBtn
        private Button m_btnReap;
        // ├── cancelBtn
        private Button m_btnCancel;
        // └── reapCoundtime
        private Text m_txtRefineCoundtime;

        #endregion
        #region 缓存

        // 药炉皮肤动效三个部分都有
        private SkeletonGraphic m_skgPharmacy;
        // 获得药炉皮肤动效的里边的骨骼 用于绑定药材的位置
        private Bone m_boneMat;
        // 炼制结果
        private string m_strResult = string.Empty;

        #endregion
        #region 运行参数

        // 当前药炉匹配到的配方
        private FormulaData m_formulaData = null;
        // 药炉是否被放入药材
        private bool m_bHasMat = false;
        // 当前放入药材的ID
        private string m_strMatID;
        // 当前炼制类型是否是时间加速器
        private bool m_bHasTimePro = false;
        // 放入药物的数量类型
        private eCountType m_eCountType = eCountType.One;
        /// <summary>
        /// Found under the left page's PharmacyGray. Its OnTrigger event calls Reality.
        /// </summary>
        private RealityDrug m_realityDrug;
        #endregion
        #region 属性访问器

        public int PharmacyID
        {
            get => m_nPharmacyID;
            set => m_nPharmacyID = value;
        }

        /// <summary>
        /// getStatu writes this field directly, so loading a state does not go through the setter
        /// and does not save again.
        /// </summary>
        private ePotStatus m_ePharmacyStatus;
        public ePotStatus PharmacyStatus
        {
            get => m_ePharmacyStatus;
            // Saves only when the value changes. Code that changes matCount or the count type
            // while the status stays the same must call saveStatu itself, as SetMatCount does.
            set
            {
                if(m_ePharmacyStatus!=value){
                    m_ePharmacyStatus = value;
                    saveStatu();
                }
            }
        }

        /// <summary>
        /// Set to 2 by StartRefine and otherwise only exposed for reading.
        /// </summary>
        private long m_lTotalTime = 0;
        public long TotalTime => m_lTotalTime;

        private TimeSpan m_tsRemainingTime;
        public TimeSpan RemainingTime
        {
            get => m_tsRemainingTime;
            set => m_tsRemainingTime = value;
        }

        #endregion

        #region 药材漂浮移动的参数

        // 药材是否被玩家手动拖拽
        private bool m_bDragingMat = false;
        // 药材向哪个方向移动
        private ePageDir m_eDirMove = ePageDir.None;
        // 药材中心X坐标
        private float m_fPosX = 0;
        // 药材向左右移动的速度
        private float m_fSpeedX = 0;
        // 药材移动有远近之分, 通过y偏移来实现
        [SerializeField] private float m_fAreaMin = -100;
        /// <summary>
        /// m_fPosX of the floating item bounces between m_fAreaMin and this value. With the
        /// defaults that range is -100 to 100.
        /// </summary>
        [SerializeField] private float m_fAreaMax = 100;
        [SerializeField] private float m_fFloatSpeedX = 10;
        // 药材随机移动
        private float m_fSpeedOffsetX = 0;
        // 药材距药炉y的偏移值
        [SerializeField] private float m_fOffsetY = 25;
        private Vector3 m_vecDragMatOrig = Vector3.zero;
        private Vector2 m_vecDragMatOffset = Vector2.zero;
        /// <summary>
        /// Captured in Init and restored before each Show or Fly of m_tempItem, so the result item
        /// always starts from its layout position.
        /// </summary>
        private Vector3 m_origTempItemPos;
        /// <summary>
        /// Shows matCount beside the item in the pot.
        /// </summary>
        [SerializeField] private Text m_text_count;
        /// <summary>
        /// Shows matCount beside the result item.
        /// </summary>
        [SerializeField] private Text m_text_count_result;
        #endregion

        private string keyMatCount = "Pha_matCount";
        private string keyRefineId = "refine";
        /// <summary>
        /// Awake replaces these defaults with ID-prefixed keys. For example, ID 10 gives
        /// "pot10_statu" and "refine10".
        /// </summary>
        string keyStatu = "pot_statu", keyMat = "pot_mat", keyCountType = "pot_countType", keyResult = "pot_result";
        /// <summary>
        /// Number of items in the pot. It is saved glued to the item ID and parsed back in
        /// getStatu.
        /// </summary>
        DInt matCount=0;

        #region 生命周期

        /// <summary>
        /// Builds the keys before any save or load runs, so each pot in the scene keeps its own
        /// state and its own loop-sound handle.
        /// </summary>
        private void Awake(){
            keyStatu = $"pot{m_nPharmacyID}_statu";
            keyMat = $"pot{m_nPharmacyID}_mat";
            keyCountType= $"pot{m_nPharmacyID}_countType";
            keyResult = $"pot{m_nPharmacyID}_result";
            keyRefineId = $"refine{m_nPharmacyID}";
        }

        /// <summary>
        /// Resolves children, subscribes events, restores the saved state and sets up the count
        /// scroller. Each call subscribes the handlers again, so call it once per instance.
        /// </summary>
        public void Init()
        {
            Transform trfParent = m_goPageL.transform;
            Transform trfChild = m_goPageR.transform;
            m_goPharmacy = trfChild.Find("Pharmacy").gameObject;
            m_goPharmacyCollider = trfChild.Find("PharmacyCollider").gameObject;
            m_rtDragItemMoveArea = trfChild.Find("DragItemMoveArea").GetComponent<RectTransform>();
            m_tempItem = trfChild.Find("TempItem").GetComponent<TempItem>();
            m_origTempItemPos = m_tempItem.transform.localPosition;
            m_goFXRefine = m_goPharmacy.transform.Find("RefineEffect").gameObject;
            m_trfFXRefineFlashPoint = trfParent.Find("RefineFXPoint");
            m_trfFXPoint = trfChild.Find("RefineFXPoint");
            m_goPharmacyGrayL = trfParent.Find("PharmacyGray").gameObject;
            m_goPharmacyGrayR = trfChild.Find("PharmacyGray").gameObject;

            m_goPutTip = trfChild.Find("PutTip").gameObject;

            m_itemPutMat = m_goPharmacy.transform.Find("Mat").GetComponent<TempItem>();
            m_rtPutMat = m_itemPutMat.GetComponent<RectTransform>();
            m_scrCount = m_scbCount.GetComponent<ScrollRect>();
            m_btnRefine = trfChild.Find("RefineBtn").GetComponent<Button>();
            m_btnReap = trfChild.Find("ReapBtn").GetComponent<Button>();
            m_btnCancel = trfChild.Find("CancelBtn").GetComponent<Button>();
            m_txtRefineCoundtime = trfChild.Find("RefineCoundtime").GetComponent<Text>();
            // The countdown text is hidden here and nothing in this class shows it again.
            m_txtRefineCoundtime.gameObject.to(false);

            m_skgPharmacy = m_goPharmacy.GetComponent<SkeletonGraphic>();
            // Bone that UpdateBindPotWorld follows to place the floating item.
            m_boneMat = m_skgPharmacy.Skeleton.FindBone("shiguan");
            m_realityDrug = m_goPageL.transform.Find("PharmacyGray").GetComponent<RealityDrug>();
            // OnEnable sets the same fixed key again after a season reset.
            m_realityDrug.saveKey = "pharmacy";

            // Items from the result slot and from the pot go back to the inventory through
            // ItemMgr.
            m_tempItem.OnAddItem += SingletonUnity<ItemMgr>.Instance.AddItem;
            m_itemPutMat.OnAddItem += SingletonUnity<ItemMgr>.Instance.AddItem;
            // UpdateWorld fires on every skeleton world update, which drives the floating motion
            // without an Update method.
            m_skgPharmacy.UpdateWorld += UpdateBindPotWorld;
            m_realityDrug.OnTrigger += Reality;
            // The "cf" event of "cg" (played by Reap) launches the reward and clears the result.
            // The "CF" event of "sb" (played on failure) spawns the failure effect. If Reap has
            // already set Reality, the status assignment here changes nothing and saves nothing.
            m_skgPharmacy.AnimationState.Event += (TrackEntry entry, Spine.Event evt) =>
            {
                if (entry.Animation.Name.Equals("cg") && evt.Data.Name.Equals("cf"))
                {
                    m_tempItem.transform.localPosition = m_origTempItemPos;
                    m_tempItem.Fly( 1);
                    m_strResult = string.Empty;
                    PharmacyStatus = ePotStatus.Reality;
                }
                else if(entry.Animation.Name.Equals("sb") && evt.Data.Name.Equals("CF")){
                    Instantiate(m_goFXFailed,m_trfFXPoint);
                }
            };
            // Subscribed before refreshState, so restoring a Refining pot that starts "xh3" also
            // starts the loop sound.
            m_skgPharmacy.AnimationState.Start += AnimationState_Start;

            // Loads the saved state and applies it. This must come after every reference above is
            // set, because the per-state branches use them.
            refreshState();

            // Hides the put tip instantly (alpha 0 over 0 seconds) and creates its CanvasGroup on
            // first use.
            fadePutTip(0, 0);

            m_scbCount.setType(m_eCountType);
            // When the scroller settles on a new index, SetMatCount moves items between the pot
            // and the inventory.
            m_scbCount.OnBackCenterFinish += SetMatCount;
        }

        void Start(){
            refreshTranslateDrugs();
        }

        /// <summary>
        /// Save keys depend on hierarchy order: left page first, then right, with one shared
        /// counter. With ID 10, two drugs on the left and one on the right get Pot10_0, Pot10_1 and
        /// Pot10_2. GetComponentsInChildren skips inactive objects here, so activation or
        /// reordering shifts the keys.
        /// </summary>
        private void refreshTranslateDrugs(){
            int index=0;
            foreach(TranslateDrug drug in m_goPageL.GetComponentsInChildren<TranslateDrug>()){
                string key = $"Pot{m_nPharmacyID}_{index++}";
                drug.saveKey = key;
            }
            foreach(TranslateDrug drug in m_goPageR.GetComponentsInChildren<TranslateDrug>()){
                string key = $"Pot{m_nPharmacyID}_{index++}";
                drug.saveKey = key;
            }
        }

        private void AnimationState_Start(TrackEntry trackEntry)
        {
            // Starts the refine loop whenever the "xh3" entry starts. The isPlaying check under
            // keyRefineId stops a restarted loop from stacking a second sound.
            if(trackEntry.ToString()=="xh3" && !JalmeDex.Ex.fmod_isPlaying(keyRefineId))
                JalmeDex.Ex.fmod_play(keyRefineId,Vals_Audio.Inst["pha_refineLoop"],Vector3.zero);
        }

        private void refreshState(){

            // The tip is hidden first and shown again only by the Reality branch.
            m_goPutTip.to(false);

            // getStatu turns a saved Gray into Reality through Reality(), and it fills m_strMatID,
            // m_strResult, m_eCountType and matCount before the switch uses them.
            getStatu();

            
            // Clears the gray placeholders and shows the FX root, so each branch only sets what
            // differs.
            m_goPharmacyGrayL.to(false);
            m_goPharmacyGrayR.to(false);
            m_goFXRefine.to(true);
            switch (m_ePharmacyStatus)
            {
                case ePotStatus.Gray:
                    m_goPharmacy.to(false);
                    m_goPharmacyGrayL.to(true);
                    m_goPharmacyGrayR.to(true);
                    m_scbCount.gameObject.to(false);
                    m_btnReap.gameObject.to(false);
                    m_btnCancel.gameObject.to(false);
                    m_btnRefine.gameObject.to(false);
                    m_goPharmacy.transform.localEulerAngles = new Vector3(-385.06f,0,0);
                    break;
                case ePotStatus.Reality:
                    m_goPharmacy.to(true);
                    m_goPharmacyCollider.to(true);
                    m_scbCount.gameObject.to(false);
                    m_btnRefine.gameObject.to(false);
                    m_btnCancel.gameObject.to(false);
                    m_goPutTip.to(true);
                    m_skgPharmacy.AnimationState.SetAnimation(0, "xh", true);
                    break;
                case ePotStatus.Added:
                    m_goPharmacy.to(true);
                    m_goPharmacyCollider.to(true);
                    m_scbCount.gameObject.to(true);
                    m_btnRefine.gameObject.to(true);
                    m_btnCancel.gameObject.to(true);
                    m_skgPharmacy.AnimationState.SetAnimation(0, "xh2", true);
                    // A restored Added pot must set the flag, otherwise PutMat would accept a
                    // second item and sorting would skip the floating item.
                    m_bHasMat = true;
                    SetPutMat();
                    break;
                case ePotStatus.Refining:
                    m_goPharmacy.to(true);
                    m_scbCount.gameObject.to(false);
                    m_btnRefine.gameObject.to(false);
                    m_btnCancel.gameObject.to(false);
                    // Locks the scroller so the count cannot change while refining, then restarts
                    // the MagicBookUI timer for the restored refine.
                    EnableRefineSCB(false);
                    
                    m_skgPharmacy.AnimationState.SetAnimation(0, "xh3", true);
                    SetPutMat();
                    SingletonUnity<MagicBookUI>.Instance.StartUpdateRefineTime(this);
                    break;
                case ePotStatus.Finish:
                    m_btnReap.gameObject.to(true);
                    m_btnCancel.gameObject.to(false);
                    m_btnRefine.gameObject.to(false);
                    m_skgPharmacy.AnimationState.SetAnimation(0, "xh4", true);
                    m_tempItem.transform.localPosition = m_origTempItemPos;
                    m_tempItem.OnFinish=()=>{
                            m_tempItem.gameObject.to(false);
                        };
                        // Shows the saved result with the saved count. OnFinish hides the item
                        // once its own sequence ends.
                        m_tempItem.Show(m_strResult,1,false,(int)matCount,false, false, true, true);
                        Ex.textSet(m_text_count_result,matCount.ToString());
                    break;
            }

        }

        private void OnEnable()
        {
            // After a season data reset, the page reloads once from save data. A null
            // m_realityDrug means Init has not run yet, so there is nothing to refresh.
            if (SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted("pharmacyGo"))
            {
                if (m_realityDrug == null)
                    return;
                m_realityDrug.saveKey = "pharmacy";
                refreshTranslateDrugs();
                refreshState();
            }
            else
            {
                // Otherwise only a running refine needs its timer handed back to MagicBookUI after
                // re-enabling.
                if (m_ePharmacyStatus == ePotStatus.Refining)
                {
                    SingletonUnity<MagicBookUI>.Instance.StartUpdateRefineTime(this);
                }
            }
        }

        private void OnDisable(){
            // Stops the refine loop sound stored under this pot's key.
            JalmeDex.Ex.fmod_stop(keyRefineId);
        }

        #endregion

        #region 药炉操作

        /// <summary>
        /// 残影变为实体药炉
        /// </summary>
        public void Reality()
        {
            // The setter saves Reality, which deletes the item, result, count type and count keys.
            PharmacyStatus = ePotStatus.Reality;
            // Full white also restores alpha, which Open and Close fade.
            m_skgPharmacy.color = Color.white;
            m_skgPharmacy.AnimationState.SetAnimation(0, "dl", false);
            // Plays "dl" once, then queues "xh" as the idle loop.
            m_skgPharmacy.AnimationState.AddAnimation(0, "xh", true, 0);
            m_goPharmacy.to(true);
            m_goPharmacyCollider.to(true);
            m_goPharmacyGrayL.to(false);
            m_goPharmacyGrayR.to(false);
            m_goPutTip.to(true);
            m_scbCount.gameObject.to(false);
        }
        /// <summary>
        /// 玩家将药材放入药炉
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public bool PutMat(string strID)
        {
            // All three guards return false with no state change: no ID, pot not in Reality, or an
            // item already inside.
            if (Ex.isNull(strID))
                return false;
            if (m_ePharmacyStatus != ePotStatus.Reality)
                return false;
            if (m_bHasMat)
                return false;
            m_bHasMat = true;
            m_bDragingMat = false;
            // 放药材
            m_skgPharmacy.AnimationState.SetAnimation(0, "xh2", true);

            if (m_bHasMat)
            {
                m_btnRefine.gameObject.to(true);
                m_btnCancel.gameObject.to(true);
                // A new item always starts with a count of 1. SetMatCount changes it later.
                matCount =(DInt)1;
                // 药材放入药炉
                SetPutMat(); 

                // 药炉中记录当前药材的ID
                m_strMatID = strID;
                // 药材放入药炉
                PharmacyStatus = ePotStatus.Added;
            }
            m_scbCount.gameObject.to(true);
            // Returns the scroller to the One position to match matCount = 1.
            m_scbCount.resetId(eCountType.One);
            m_goPutTip.to(false);
            return true;
        }
        /// <summary>
        /// 开始炼制
        /// </summary>
        public void StartRefine()
        {
            // Reads the chosen amount before the scroller is locked on the next line.
            m_eCountType=(eCountType)m_scbCount.CurIndex;
            EnableRefineSCB(false);
            // The Refining save keeps the item and count so a reload can restore the refine.
            PharmacyStatus = ePotStatus.Refining;
            m_itemPutMat.gameObject.to(false);
            // The one-shot transition is queued before the "xh3" loop, whose start triggers the
            // loop sound in AnimationState_Start.
            m_skgPharmacy.AnimationState.SetAnimation(0, "xh2-xh3", false);
            m_skgPharmacy.AnimationState.AddAnimation(0, "xh3", true, 0);
            Instantiate(m_fxRefine, m_goFXRefine.transform);

            m_btnRefine.gameObject.to(false);
            m_btnCancel.gameObject.to(false);
            
            //炼制时间
            m_lTotalTime = 2;
            
            // End time in server ticks: 2 seconds is 20,000,000 ticks added to the current server
            // time. This is one season field, not keyed by pot ID.
            SeasonDataOp.rwS1RefinePharmacyTicks = Game_SaveLoad.rTimeOnServer + System.TimeSpan.FromSeconds(m_lTotalTime).Ticks;
            SingletonUnity<MagicBookUI>.Instance.StartUpdateRefineTime(this);
            m_scbCount.gameObject.to(false);
        }

        public void CancelRefine()
        {
            // Plays "xh3-xh4" once and then loops "xh4".
            m_skgPharmacy.AnimationState.SetAnimation(0, "xh3-xh4", false);
            m_skgPharmacy.AnimationState.AddAnimation(0, "xh4", true, 0);
            m_itemPutMat.gameObject.to(false);
            m_formulaData = null;
            m_bHasMat = false;
            // Reality deletes the saved item keys. The item is still refunded below, because
            // m_strMatID and matCount are kept until after dropNewItem.
            PharmacyStatus = ePotStatus.Reality;
            JalmeDex.Ex.fmod_stop(keyRefineId);
            m_scbCount.gameObject.to(false);
            // Drops the pot's item back to the player at the flash point, with matCount as the
            // amount.
            SingletonUnity<MagicBookUI>.Instance.dropNewItem(m_strMatID,m_trfFXRefineFlashPoint.transform.position,Vector3.zero,null,false,false,false,1,(int)matCount);
            m_strMatID = string.Empty;
            m_btnRefine.gameObject.to(false);
            m_btnCancel.gameObject.to(false);
        }

        /// <summary>
        /// 炼制完成
        /// </summary>
        public void FinishRefine()
        {
            m_itemPutMat.gameObject.to(false);
            // The destroy effect is placed where the floating item was, under the pot.
            Instantiate(m_goFXMatDestory, m_itemPutMat.transform.position, Quaternion.identity, m_goPharmacy.transform);
            // JudgeRefine fills m_strResult on success. That has to happen before Show uses it and
            // before the Finish save writes keyResult.
            bool successRefine = JudgeRefine();
            // 药材放到药炉后动画是xh2 
            // 点击炼制按钮后动画变为xh2-xh3,然后进入循环动画xh3
	        if(successRefine){
		        // 如果炼制成功动画是取消时的动画+成功一次后的循环动画xh4
                Ex.log("成功", Color.red);
                m_btnReap.gameObject.to(true);
                m_skgPharmacy.AnimationState.SetAnimation(0, "xh3-xh4", false);
                m_skgPharmacy.AnimationState.AddAnimation(0, "xh4", true, 0);
                Instantiate(m_goFXSuccess, m_trfFXPoint);
                m_tempItem.OnFinish=()=>{
                    m_tempItem.gameObject.to(false);
                };
                m_tempItem.transform.localPosition = m_origTempItemPos;
                m_tempItem.Show(m_strResult,1,false,(int)matCount,false, false, true, true);
                Ex.textSet(m_text_count_result,matCount.ToString());
                // Raises the result above the pot canvas so it can be clicked.
                m_tempItem.GetComponent<Canvas>().sortingOrder = 116;
            }else{
		        // 如果炼制失败动画是失败动画+失败之后的循环动画
                Ex.log("失败", Color.red);
                m_skgPharmacy.AnimationState.SetAnimation(0, "sb", false);
                // On failure the pot goes back to the idle "xh" loop and accepts a new item.
                m_skgPharmacy.AnimationState.AddAnimation(0, "xh", true, 0);
            }
            m_formulaData = null;
            m_bHasMat = false;
            // The ID is cleared before the Finish save, so keyMatCount is stored as the count
            // alone, such as "5", which getStatu reads back because it finds no ID.
            m_strMatID = string.Empty;
            // Unlocks the scroller for the next refine.
            EnableRefineSCB(true);
            if(successRefine){
                PharmacyStatus = ePotStatus.Finish;
                // One-shot sound with an empty key, separate from the refine loop.
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["refine_success"], Vector3.zero);
            }
            else{
                PharmacyStatus = ePotStatus.Reality;
                m_goPutTip.to(true);
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["refine_fail"], Vector3.zero);
            }
            // Stops the refine loop for both outcomes.
            JalmeDex.Ex.fmod_stop(keyRefineId);
            m_scbCount.gameObject.to(false);
        }
        #endregion

        #region 状态变化

        /// <summary>
        /// 判断炼制结果
        /// </summary>
        /// <returns></returns>
        private bool JudgeRefine()
        {
            // A cached formula is reused. Otherwise it looks up the exact formula for this pot and
            // the single item.
            if (m_formulaData == null)
            {
                FormulaData data = new FormulaData();
                data.PotID = m_nPharmacyID;
                data.Mats = new string[] { m_strMatID };
                m_formulaData = Vals_Season.Inst.getExactFormula(data);
                // With no match it logs and returns false, leaving m_strResult unchanged.
                if (m_formulaData == null)
                {
                    Ex.log("没找到配方 :" + m_strMatID, Color.yellow);
                    return false;
                }

            }

            if (m_formulaData == null)
                return false;

            // The formula's result becomes the item shown and saved by FinishRefine.
            m_strResult = m_formulaData.Result;
            return true;
        }
        /// <summary>
        /// 收获
        /// </summary>
        public void Reap()
        {
            // Playing "cg" leads to its "cf" event, which the handler in Init uses to fly the
            // reward to the inventory.
            m_btnReap.gameObject.to(false);
            m_skgPharmacy.AnimationState.SetAnimation(0, "cg", false);
            m_skgPharmacy.AnimationState.AddAnimation(0, "xh", true, 0);
            // Reality deletes the saved result right away, before the reward flight finishes.
            PharmacyStatus = ePotStatus.Reality;
            m_scbCount.gameObject.to(false);

            m_goPutTip.to(true);

        }

        /// <summary>
        /// 显示时间
        /// </summary>
        public void UpdateShowTime()
        {
        }

        #endregion

        #region 药材处理
        /// <summary>
        /// 放入/收获药材
        /// </summary>
        private void SetPutMat()
        {
            GameObject goMat = m_itemPutMat.gameObject;
            // Random.Range(0, 2) returns 0 or 1, giving an even chance of starting left or right.
            m_eDirMove = (ePageDir)(Random.Range(0, 2) == 0 ? (int)ePageDir.Left : (int)ePageDir.Right);
            // Random starting X inside the float range, plus an extra speed of 10 to 30 units per
            // second.
            m_fPosX = Random.Range(m_fAreaMin, m_fAreaMax);
            m_fSpeedOffsetX = Random.Range(10f, 30f);

            goMat.to(true);
            var img = goMat.GetComponent<Image>();
            // Takes the sprite from the item being dragged. If there is no dragged item and the
            // image has no sprite, it looks up the icon by m_strMatID, as happens when the state
            // is restored from save.
            if(SingletonUnity<ItemMgr>.Instance.CurDragItem!=null)
                img.sprite = SingletonUnity<ItemMgr>.Instance.CurDragItem.ItemIcon;
            if (img.sprite == null)
                img.sprite = Vals_Season.Inst.getS1ItemData(m_strMatID).Icon;
            img.SetNativeSize();
            // A short fade-in that ignores timeScale, so it still runs while the game is paused.
            img.DOFade(1, .1f).SetUpdate(true);
            // Only updates the count text here, without the shake.
            refreshCount(false);
        }
        #endregion

        
        /// <summary>
        /// Both the ScrollBtn and its ScrollRect are switched, so dragging and snapping stop
        /// together.
        /// </summary>
        private void EnableRefineSCB(bool bEnable)
        {
            m_scbCount.enabled = bEnable;
            m_scrCount.enabled = bEnable;
        }

        #region 重载函数
        
        private void UpdateBindPotWorld(ISkeletonAnimation anim)
        {
            // 药材初始化时飘向空中
            if(!m_bDragingMat)
            {
                // 方向
                switch(m_eDirMove)
                {
                    case ePageDir.Left:
                        // Moves X by (m_fSpeedX + m_fSpeedOffsetX) times unscaled delta time. With
                        // an offset of 20 at 60 fps that is about 0.33 units per frame, so
                        // crossing from 0 to 100 takes about 5 seconds. Unscaled time keeps the
                        // float going during a pause.
                        m_fPosX -= (m_fSpeedX + m_fSpeedOffsetX) * Time.unscaledDeltaTime;
                    
                        if(m_fPosX <= m_fAreaMin) 
                        {
                            // Reverses direction once the edge is reached or passed, so X
                            // overshoots a bound by at most one frame's step.
                            m_eDirMove = ePageDir.Right;
                        }
                        break;
                    case ePageDir.Right:
                        m_fPosX += (m_fSpeedX + m_fSpeedOffsetX) * Time.unscaledDeltaTime;
                    
                        if(m_fPosX >= m_fAreaMax) 
                        {
                            m_eDirMove = ePageDir.Left;
                        }
                        break;
                }

                // Places the item relative to the bone's world position, with X offset by m_fPosX
                // and Y raised by m_fOffsetY.
                m_itemPutMat.transform.localPosition = new Vector2(m_boneMat.WorldX + m_fPosX, m_boneMat.WorldY + m_fOffsetY);
            }
            
        }

        /// <summary>
        /// 调整spine动画与TempItem的ordering 
        /// </summary>
        private void AdjustSortingOrder()
        {
            // Stacks the pot above the current top order. For a top order of 110, the pot gets
            // 111, the buttons 112 and the item 113.
            int curTopOrdering = SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder;
            int nStartOrder = curTopOrdering + 1;
            m_btnRefine.GetComponent<Canvas>().sortingOrder = nStartOrder + 1;
            m_btnReap.GetComponent<Canvas>().sortingOrder = nStartOrder + 1;
            m_btnCancel.GetComponent<Canvas>().sortingOrder = nStartOrder + 1;
            m_goPharmacy.GetComponent<Canvas>().sortingOrder = nStartOrder;
            if(m_bHasMat)
                m_itemPutMat.GetComponent<Canvas>().sortingOrder = nStartOrder + 2;
        }
        
        #endregion

        /// <summary>
        /// Set by Close and cleared by Open, so Opened does nothing once a close has started.
        /// </summary>
        bool isClosing = false;
        Sequence seqShow;
        CanvasGroup _putTipGroup;
        /// <summary>
        /// Token that lets fadePutTip ignore delayed fade-ins superseded by a later call.
        /// </summary>
        int fadeID = 0;
        #region 翻页相关
        public void Open()
        {
            // Gray pots have no visible pot to animate.
            if (m_ePharmacyStatus == ePotStatus.Gray) return;
            isClosing = false;
            
            UpdateShowTime();
            m_goFXRefine.to(true);
            // Destroys leftover particle objects so old refine effects do not replay when the page
            // reopens.
            foreach(var _ in m_goFXRefine.GetComponentsInChildren<Ex_ParPlayAbs>())
            {
                _.gameObject.safeDestory();

            }

            // Kills any running open or close sequence so the two never animate the same targets
            // at once.
            seqShow?.Kill();
            seqShow = DOTween.Sequence();

            // 调整order
            m_goPharmacy.GetComponent<Canvas>().sortingOrder = SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder + 1;
            // Starts the skeleton transparent and fades it in over 0.4 seconds.
            if(m_skgPharmacy!=null){
                var c=m_skgPharmacy.color;
                c.a=0;
                m_skgPharmacy.color=c;
                seqShow.Append(m_skgPharmacy.DOFade(1, .4f).SetEase(Ease.InCubic));
            }
            if(m_bHasMat && m_itemPutMat!=null && m_itemPutMat.ItemIcon!=null)
                seqShow.Join(m_itemPutMat.ItemIcon.DOFade(1, .5f));
            // The sorting order is raised only after the fade has finished.
            seqShow.AppendCallback(() =>
            {
                AdjustSortingOrder();
            });


            //药炉托变
            if (m_goPharmacy != null) {
                m_goPharmacy.transform.DOKill();
                // Snaps to the closed pose (Z at -37.23) and rotates to the open pose. Close
                // rotates back to the same closed pose.
                m_goPharmacy.transform.localRotation = Quaternion.Euler(0f,0f,-37.23f);
                seqShow.Append(m_goPharmacy.transform.DOLocalRotate(new Vector3(-25.06f, 0, 0), .5f));
            }  

            if(m_tempItem!=null && m_tempItem.ItemIcon!=null){
                // At time 0 the result item is lifted to order 116. At 0.5 seconds its icon and
                // count text fade in.
                seqShow.InsertCallback(0,()=> m_tempItem.GetComponent<Canvas>().sortingOrder = 116);
                seqShow.Insert(0.5f, m_tempItem.ItemIcon.DOFade(1, .5f));
                seqShow.Insert(0.5f, m_text_count_result.DOFade(1, .5f));
            }

            // The whole sequence ignores timeScale.
            seqShow.SetUpdate(true);
        }

        public void Close()
        {
            if (m_ePharmacyStatus == ePotStatus.Gray) return;
            isClosing = true;
            // Lifts the pot above the book's top order for the duration of the flip.
            AdjustSortingOrder();
            fadePutTip(0f, .2f);

            seqShow?.Kill();
            seqShow = DOTween.Sequence();

            m_goPharmacy.transform.DOKill();
            seqShow.Append(m_goPharmacy.transform.DOLocalRotate(new Vector3(0f,0f,-37.23f), .5f));

            // The FX root is hidden only after the pot has rotated closed.
            seqShow.AppendCallback(() =>
            {
                m_goFXRefine.to(false);
            });
            
            // The skeleton fade starts at 0.1 seconds and ends at 0.4, before the 0.5-second
            // rotation finishes.
            seqShow.Insert(.1f, m_skgPharmacy.DOFade(0, .3f));
            if(m_bHasMat && m_itemPutMat!=null && m_itemPutMat.ItemIcon!=null)
                seqShow.Join(m_itemPutMat.ItemIcon.DOFade(0, .2f));
            if(m_tempItem.ItemIcon!=null) {
                seqShow.Join(m_tempItem.ItemIcon.DOFade(0, .2f));
                seqShow.Join(m_text_count_result.DOFade(0, .2f));
            }
            // Closed drops the canvases back to their fixed resting orders.
            seqShow.OnComplete(() =>
            {
                Closed();
            });
            seqShow.SetUpdate(true);

        }

        public void Opened()
        {
            // Fixed orders while open: pot 105, buttons 106, floating item 107.
            if (isClosing) return;
            fadePutTip(1);
            m_btnRefine.GetComponent<Canvas>().sortingOrder=106;
            m_btnReap.GetComponent<Canvas>().sortingOrder = 106;
            m_btnCancel.GetComponent<Canvas>().sortingOrder = 106;
            m_goPharmacy.GetComponent<Canvas>().sortingOrder = 105;
            if(m_bHasMat)
                m_itemPutMat.GetComponent<Canvas>().sortingOrder = 107;
        }

        public void Closed()
        {
            // Fixed orders while closed: pot 102, with buttons, floating item and result at 103.
            m_btnRefine.GetComponent<Canvas>().sortingOrder=103;
            m_btnReap.GetComponent<Canvas>().sortingOrder = 103;
            m_btnCancel.GetComponent<Canvas>().sortingOrder = 103;
            m_goPharmacy.GetComponent<Canvas>().sortingOrder = 102;
            if(m_bHasMat)
                m_itemPutMat.GetComponent<Canvas>().sortingOrder = 103;
            m_tempItem.GetComponent<Canvas>().sortingOrder = 103;
        }
        #endregion

        public void OnRefineEffectEnd()
        {
            // Spawns a new flash object under the left page's point on every call.
            Instantiate(m_goFXRefineFlash, m_trfFXRefineFlashPoint);
        }

        private void fadePutTip(float endVal,float time=.2f){
            // Each call takes a new token. The delayed fade-in runs only if no later call has been
            // made and no page flip is in progress, so a fade-out issued during the 0.3-second
            // delay wins.
            fadeID++;
            int curId = fadeID;
            if (_putTipGroup == null)
            {
                // The CanvasGroup is added once, on first use.
                _putTipGroup = m_goPutTip.AddComponent<CanvasGroup>();
            }
            if (endVal == 1)
            {
                Ex.delayCallAbsLite(0.3f, () =>
                {
                    if(curId!=fadeID) return;
                    if(SingletonUnity<MagicBookUI>.Instance.isPageFliping()) return;
                    _putTipGroup.DOFade(endVal, time).SetUpdate(true);
                });
            }
            else
            {
                _putTipGroup.DOFade(endVal, time).SetUpdate(true);
            }
        }

        private void SetMatCount(int nPreIndex, int nCurIndex)
        {
            // A re-snap to the same index changes nothing.
            if (nPreIndex == nCurIndex)
                return;
            if (PharmacyStatus== ePotStatus.Added)
            {
                // Count changes apply only in Added. In other states the method still saves below.
                m_eCountType=(eCountType)nCurIndex;//同步药炉炼制数量类型状态 注意切换时药材增量处理
                switch (m_eCountType)
                {
                    case eCountType.One:
                        Ex.log("研磨一份药材");
                        // One returns everything above one item. For example, 7 in the pot returns
                        // 6 to the inventory.
                        if (matCount > 1)
                        {
                            SingletonUnity<ItemMgr>.Instance.AddItem(m_strMatID, matCount - 1, false);
                        }
                        matCount=1;
                        break;
                    case eCountType.Half:
                        Ex.log("研磨一半药材");
                        DInt iOldMatCount = matCount;
                        // Half sets the pot to half of pot plus inventory, rounded down, with a
                        // minimum of 1, and gives or takes the difference. With 1 in the pot and 9
                        // held: 10/2 = 5, and AddItem(-4) leaves 5 held. From All with 10 in the
                        // pot and 0 held: 10/2 = 5, and 5 go back.
                        int iNewCoutn = (matCount+SeasonDataOp.getItemNum(m_strMatID))/2;
                        matCount=Ex.max(iNewCoutn,1);
                        SingletonUnity<ItemMgr>.Instance.AddItem(m_strMatID, iOldMatCount - (int)matCount, false);
                        break;
                    case eCountType.All:
                        Ex.log("研磨全部药材");
                        int origNum = SeasonDataOp.getItemNum(m_strMatID);
                        // All moves the whole inventory stack into the pot. With 5 in the pot and
                        // 5 held, the pot gets 10 and AddItem(-5) empties the stack.
                        matCount += origNum;
                        SingletonUnity<ItemMgr>.Instance.AddItem(m_strMatID, -origNum, false);
                        break;
                }
                refreshCount(true);//更新状态
            }
            // Saved explicitly, because the status did not change and the setter would not save,
            // followed by a full game save.
            saveStatu();
            Game_SaveLoad.save(false);
        }
        private void refreshCount(bool needShake){
            Ex.textSet(m_text_count,matCount.ToString());
            if (needShake)
            {
                SingletonUnity<ItemMgr>.Instance.refreshItem(m_strMatID);
                // Resets the scale before punching so repeated shakes do not accumulate.
                m_rtPutMat.localScale = Vector3.one;
                m_rtPutMat.DOPunchScale(Vector3.one * 0.2f, 1, 10) .SetUpdate(true);
            }
        }
        private void saveStatu(){
            // Writes the status every time, then keeps or deletes the other keys so each status
            // stores only what its restore needs.
            SeasonDataOp.saveS1Data(keyStatu,(int)m_ePharmacyStatus);
            switch(m_ePharmacyStatus){
                case ePotStatus.Gray:
                case ePotStatus.Reality:
                    SeasonDataOp.delS1Data(keyMat);
                    SeasonDataOp.delS1Data(keyResult);
                    SeasonDataOp.delS1Data(keyCountType);
                    SeasonDataOp.delS1Data(keyMatCount);
                    break;
                case ePotStatus.Added:
                    // Added is the only status that stores the count type. The count is glued to
                    // the ID, so "m7" with 12 items is stored as "m712".
                    SeasonDataOp.saveS1Data(keyMat,m_strMatID);
                    SeasonDataOp.delS1Data(keyResult);
                    SeasonDataOp.saveS1Data(keyCountType,(int)m_eCountType);
                    Ex.log($"状态存储：{m_eCountType}");
                    SeasonDataOp.saveS1Data(keyMatCount,String.Concat(m_strMatID,matCount));
                    break;
                case ePotStatus.Refining:
                    SeasonDataOp.saveS1Data(keyMat,m_strMatID);
                    SeasonDataOp.delS1Data(keyResult);
                    SeasonDataOp.delS1Data(keyCountType);
                    SeasonDataOp.saveS1Data(keyMatCount,String.Concat(m_strMatID,matCount));
                    break;
                case ePotStatus.Finish:
                    SeasonDataOp.delS1Data(keyMat);
                    // Finish stores the result. m_strMatID has already been cleared by then, so
                    // the count is saved on its own.
                    SeasonDataOp.saveS1Data(keyResult,m_strResult);
                    SeasonDataOp.delS1Data(keyCountType);
                    SeasonDataOp.saveS1Data(keyMatCount,String.Concat(m_strMatID,matCount));
                    break;
            }
        }

        private void getStatu(){
            // A missing status loads as Reality, so a pot with no save data starts empty and
            // usable.
            m_ePharmacyStatus = (ePotStatus)SeasonDataOp.getS1Data(keyStatu,(int)ePotStatus.Reality);
            if(m_ePharmacyStatus==ePotStatus.Gray)
            {
                Reality();
            }
            m_strMatID = SeasonDataOp.getS1Data(keyMat, string.Empty);
            m_strResult = SeasonDataOp.getS1Data(keyResult, string.Empty);
            m_eCountType = (eCountType)SeasonDataOp.getS1Data(keyCountType, (int)eCountType.One);
            // The count is parsed only for states that hold an item. In Reality and Gray, matCount
            // keeps its current value.
            switch(m_ePharmacyStatus){
                case ePotStatus.Added:
                case ePotStatus.Refining:
                case ePotStatus.Finish:
                    int num;
                    // Reverses the glued format written by saveStatu: "herb3" with m_strMatID
                    // "herb" becomes "3". With no saved ID the stored text is read as the count.
                    // With no saved count it falls back to 1. If TryParse fails, num is 0.
                    string str = SeasonDataOp.getS1Data(keyMatCount, "1");
                    if(Ex.isNull(str))
                        num = 1;
                    else
                        int.TryParse(Ex.isNull(m_strMatID) ? str : str.Replace(m_strMatID,""),out num);
                    matCount = num;
                    Ex.log($"加载药材={matCount} in {str} 状态：{m_eCountType}");
                break;
            }
        }
    }
}
