/*
 * Runs one brewing pot that spans the two pages of a book. Its state moves through Gray, Reality,
 * Added, Refining and Finish, and is saved to season data under keys that carry the pot ID. Awake
 * builds those keys and Init must run after it: Init looks up child objects by name, reads the
 * saved state with getStatu and rebuilds the visuals with refreshState. Materials go into up to
 * three slots through SetMat, PutMat or OnBtnRefine. The count, stir and fire scroll buttons set
 * the batch size and the refine options. StartRefine stores an end time, FinishRefine checks the
 * recipe with JudgeRefine, and Reap returns the pot to Reality. The pot skeleton's UpdateWorld
 * callback moves the scoop and the floating material icons every frame.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using Season;
using JalmeDex;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season1
{
    public class Pot : MonoBehaviour
    {
        /// <summary>
        /// Init finds every pot object under these two pages by child name. The left page holds the
        /// gray placeholder and its RealityDrug; the right page holds the pot, buttons, fire
        /// effects and result item.
        /// </summary>
        [SerializeField] GameObject m_goPageL = null;
        [SerializeField] GameObject m_goPageR = null;
        GameObject m_goPot = null;
        GameObject m_goPotCollider = null;
        RectTransform m_rtDragItemMoveArea = null;
        /// <summary>
        /// Result item shown after a successful refine. Its OnAddItem is forwarded to
        /// ItemMgr.AddItem, and it flies out when the "cg" animation raises its "CF" event.
        /// </summary>
        TempItem m_tempItem = null;
        GameObject m_goScoop = null;
        GameObject m_goFXPot = null;
        [SerializeField] GameObject m_goFXSuccess = null;
        [SerializeField] GameObject m_goFXFailed = null;
        [SerializeField] GameObject m_goFXMatDestory = null;
        Transform m_trfFXPoint = null;
        GameObject m_goFXSoftFire = null;
        GameObject m_goFXMediumFire = null;
        GameObject m_goFXHardFire = null;
        GameObject m_goPotGrayL = null;
        GameObject m_goPotGrayR = null;
        GameObject m_goPutTip = null;
        /// <summary>
        /// Floating icons inside the pot, one per slot. They are found as children "Mat1", "Mat2"
        /// and so on, and each has a child Text that shows the batch size.
        /// </summary>
        TempItem[] m_arrPutMat = null;
        RectTransform[] m_arrPutMatTrans = null;
        /// <summary>
        /// Extra floating icon that SetPutMat addresses with index -1. UpdateBindPotWorld moves it
        /// every frame, even while the slot icons are held still.
        /// </summary>
        GameObject m_goSpecPutMat = null;
        GameObject m_goPotSteam = null;
        //---------------------------------------
        [SerializeField] MaterialArea[] m_arrMatArea = null;
        /// <summary>
        /// Each scroll button's CurIndex is cast to eCountType, eStirType or eFireType. Init wires
        /// their OnBackCenterFinish events to SetMatCount, SetScoopAnim and SetFireAnim.
        /// </summary>
        [SerializeField] ScrollBtn m_scbCount = null;
        [SerializeField] ScrollBtn m_scbStir = null;
        [SerializeField] ScrollBtn m_scbFire = null;
        //---------------------------------------
        ScrollRect m_scrCount = null;
        ScrollRect m_scrStir = null;
        ScrollRect m_scrFire = null;
        //---------------------------------------
        Button m_btnRefine = null;
        Button m_btnReap = null;
        Button m_btnCancel = null;
        //---------------------------------------
        Spine.Unity.SkeletonGraphic m_skgPot = null;
        Spine.Unity.SkeletonGraphic m_skgScoop = null;
        //---------------------------------------
        Spine.Bone m_boneScoop = null;
        Spine.Bone m_boneMat = null;
        //---------------------------------------
        [SerializeField, HideInInspector] int m_nMaxMatAreaCnt = 3;
        [SerializeField, HideInInspector] int m_nPotID = 0;
        /// <summary>
        /// Recipe matched for the current brew. Only JudgeRefine fills it, and it reuses a non-null
        /// value instead of looking it up again. FinishRefine and CancelPutMats set it back to
        /// null.
        /// </summary>
        FormulaData m_formulaData = null;
        /// <summary>
        /// Number of filled slots, which is also the index of the next free slot. SetMat increments
        /// it; refreshState sets it to the last restored index and then adds one.
        /// </summary>
        int m_nCurMatCnt = 0;
        /// <summary>
        /// Material ID of each slot, kept parallel to m_matOldCount. CancelPutMats and Reap replace
        /// both arrays with empty ones.
        /// </summary>
        string[] m_szMatID = null;
        /// <summary>
        /// Init sets these when the scroll buttons are assigned. JudgeRefine copies stir and fire
        /// into the recipe query only when the matching flag is true.
        /// </summary>
        bool m_bHasCountPro = false;
        bool m_bHasStirPro = false;
        bool m_bHasFirePro = false;
        eCountType m_eCountType = eCountType.One;
        eStirType m_eStirType = eStirType.No;
        eFireType m_eFireType = eFireType.Medium;
        /// <summary>
        /// Result item ID of the matched recipe. saveStatu persists it only in Finish, and the
        /// Spine event handler clears it once the result has flown out after Reap.
        /// </summary>
        string m_strResult = string.Empty;
        /// <summary>
        /// The save keys are built from m_nPotID in Awake, so a later change to this property does
        /// not rename them. Only the RealityDrug key, set in Init and OnEnable, follows the new
        /// value.
        /// </summary>
        public int PotID
        {
            get { return m_nPotID; }
            set { m_nPotID = value; }
        }
        //---------------------------------------
        RealityDrug m_realityDrug = null;
        ePotStatus m_ePotStatus = ePotStatus.Gray;
        public ePotStatus PotStatus
        {
            get { return m_ePotStatus; }
            // Saves only when the value actually changes. SetMat, getStatu and the reset branch of
            // OnEnable write m_ePotStatus directly, so they do not save.
            set
            {
                if (m_ePotStatus != value)
                {
                    m_ePotStatus = value;
                    saveStatu();
                }
            }
        }
        /// <summary>
        /// Refine duration in seconds. StartRefine sets it to 2 and converts it to ticks to build
        /// the stored end time.
        /// </summary>
        long m_lTotalTime = 0;
        public long TotalTime
        {
            get { return m_lTotalTime; }
            set { m_lTotalTime = value; }
        }
        /// <summary>
        /// Read by speedUp to price the speed-up. This class writes it only through the public
        /// setter.
        /// </summary>
        TimeSpan m_tsRemainingTime = TimeSpan.Zero;
        public TimeSpan RemainingTime
        {
            get { return m_tsRemainingTime; }
            set { m_tsRemainingTime = value; }
        }
        //---------------------------------------
        bool m_bDragingMat = false;
        /// <summary>
        /// Horizontal bounce range of the floating icons, measured from the bound bone's X. Each
        /// icon reverses direction once it passes either bound.
        /// </summary>
        [SerializeField] float m_fAreaMin = -100f;
        [SerializeField] float m_fAreaMax = 100f;
        ePageDir[] m_arrMoveDir = null;
        float[] m_arrPosX = null;
        /// <summary>
        /// GetScoopAnimName uses m_fSpeedX when there is no stirring and m_fExSpeedX for either
        /// stir direction. SetPutMat adds a random offset of 10 to 30 for each icon.
        /// </summary>
        [SerializeField] float m_fSpeedX = 10f;
        [SerializeField] float m_fExSpeedX = 20f;
        float[] m_arrSpeedX = null;
        float[] m_arrSpeedOffsetX = null;
        Vector3[] m_arrDragMatOrig = null;
        Vector2[] m_arrDragMatOffset = null;
        /// <summary>
        /// Motion state of the extra icon. It matches the per-slot arrays but is stored as single
        /// values.
        /// </summary>
        ePageDir m_eSpecMoveDir = ePageDir.Stop;
        float m_fSpecPosX = 0f;
        float m_fSpecSpeedX = 0f;
        float m_fSpecSpeedOffsetX = 0f;
        /// <summary>
        /// Vertical offset above the bone's world Y, applied to every floating icon.
        /// </summary>
        [SerializeField] float m_fOffsetY = 25f;
        //---------------------------------------
        string keyFireId = "fire";
        string keyStatu = "pot_statu";
        string keyMat = "pot_mat";
        string keyTimeType = "pot_timeType";
        string keyRefineCount = "pot_refineCount";
        string keyCountType = "pot_countType";
        string keyStirType = "pot_stirType";
        string keyFireType = "pot_fireType";
        string keySpMat = "pot_spMat";
        string keyResult = "pot_result";
        string keyFormula = "pot_Formula";
        //---------------------------------------
        [SerializeField] RectTransform _formulaView;
        [SerializeField] RectTransform _formulFrom;
        [SerializeField] RectTransform _formulItem;
        /// <summary>
        /// Pool of cloned recipe items. RefreshFormula adds to it but never removes; items it does
        /// not need are hidden.
        /// </summary>
        List<PotFormulaItem> _formulaItemList = new List<PotFormulaItem>();
        /// <summary>
        /// IDs of recipes brewed successfully. OnEnable loads it from the comma-separated string
        /// under keyFormula, and JudgeRefine appends to it.
        /// </summary>
        List<string> m_successFormula = new List<string>();
        List<string> m_listMatID = null;
        /// <summary>
        /// Lazily created ordered list of the material IDs put in the pot. It drives saveStatu's
        /// material string and JudgeRefine's recipe query.
        /// </summary>
        List<string> MatIDList
        {
            get
            {
                if (m_listMatID == null)
                {
                    m_listMatID = new List<string>();
                }
                return m_listMatID;
            }
        }
        /// <summary>
        /// In-memory copy of the persisted comma-separated recipe list under keyFormula.
        /// </summary>
        string m_strSuccessFormula;

        /// <summary>
        /// Set by OnBtnRefine when a recipe button is used; JudgeRefine sets it back to null first.
        /// </summary>
        FormulaData m_curFormula = null;
        //---------------------------------------
        int m_refineCount = 0;
        Text m_text_count_result;
        /// <summary>
        /// For each slot, the stock that slot can draw on. This counts units already taken for the
        /// batch plus that slot's share of the current inventory. RefreshRefineCount uses it to put
        /// stock back after changing the batch.
        /// </summary>
        int[] m_matOldCount = null;
        /// <summary>
        /// Builds the per-pot save keys. It must run before Init, because getStatu reads these
        /// keys, and m_nPotID must already hold the serialized value.
        /// </summary>
        private void Awake()
        {
            keyStatu = string.Format("pot{0}_statu", m_nPotID);
            keyMat = string.Format("pot{0}_mat", m_nPotID);
            keySpMat = string.Format("pot{0}_spMat", m_nPotID);
            keyTimeType = string.Format("pot{0}_timeType", m_nPotID);
            keyStirType = string.Format("pot{0}_stirType", m_nPotID);
            keyFireType = string.Format("pot{0}_fireType", m_nPotID);
            keyResult = string.Format("pot{0}_result", m_nPotID);
            keyFireId = string.Format("fire{0}", m_nPotID);
            keyFormula = string.Format("pot{0}_Formula", m_nPotID);
            keyRefineCount = $"pot{m_nPotID}_refineCount";
            keyCountType = $"pot{m_nPotID}_countType";
        }

        Vector3 m_origTempItemPos;
        /// <summary>
        /// Must be called once after Awake. Each call adds another set of event subscriptions and
        /// another Spine event handler.
        /// </summary>
        public void Init()
        {
            Transform trfLeftPage = m_goPageL.transform;
            Transform trfRightPage = m_goPageR.transform;

            m_goPot = trfRightPage.Find("Pot").gameObject;
            m_goPotCollider = trfRightPage.Find("PotCollider").gameObject;
            m_rtDragItemMoveArea = trfRightPage.Find("DragItemMoveArea").GetComponent<RectTransform>();
            m_tempItem = trfRightPage.Find("TempItem").GetComponent<TempItem>();
            // Text child "Count" of the result item, showing the batch size next to the result
            // icon.
            m_text_count_result = ((RectTransform)m_tempItem.transform.Find("Count")).GetComponent<Text>();
            // Saved so the result item can be put back at this spot before each Show or Fly,
            // because Fly moves it.
            m_origTempItemPos = m_tempItem.transform.localPosition;
            m_goScoop = m_goPot.transform.Find("Scoop").gameObject;
            m_goFXPot = m_goPot.transform.Find("PotEffect").gameObject;
            m_trfFXPoint = trfRightPage.Find("RefineFXPoint");
            m_goFXSoftFire = trfRightPage.Find("FireSoft").gameObject;
            m_goFXMediumFire = trfRightPage.Find("FireMedium").gameObject;
            m_goFXHardFire = trfRightPage.Find("FireHard").gameObject;
            m_goPotGrayL = trfLeftPage.Find("PotGray").gameObject;
            m_goPotGrayR = trfRightPage.Find("PotGray").gameObject;
            m_goPutTip = trfRightPage.Find("PutTip").gameObject;
            m_goPotSteam = trfRightPage.Find("PotSteamArea").gameObject;
            //---------------------------------------
            m_scrCount = m_scbCount.GetComponent<ScrollRect>();
            m_scrStir = m_scbStir.GetComponent<ScrollRect>();
            m_scrFire = m_scbFire.GetComponent<ScrollRect>();
            //---------------------------------------
            m_btnRefine = trfRightPage.Find("RefineBtn").GetComponent<Button>();
            m_btnReap = trfRightPage.Find("ReapBtn").GetComponent<Button>();
            m_btnCancel = trfRightPage.Find("cancelBtn").GetComponent<Button>();
            //---------------------------------------
            m_skgPot = m_goPot.GetComponent<Spine.Unity.SkeletonGraphic>();
            m_skgScoop = m_goScoop.GetComponent<Spine.Unity.SkeletonGraphic>();
            // Both fields resolve the same bone name, so the scoop and the material icons follow
            // one bone.
            m_boneScoop = m_skgPot.Skeleton.FindBone("bangding");
            m_boneMat = m_skgPot.Skeleton.FindBone("bangding");
            //---------------------------------------
            m_realityDrug = m_goPageL.transform.Find("PotGray").GetComponent<RealityDrug>();
            // Gives the RealityDrug a save key per pot, for example "pot1".
            m_realityDrug.saveKey = string.Format("pot{0}", PotID);
            //---------------------------------------
            m_tempItem.OnAddItem += SingletonUnity<ItemMgr>.Instance.AddItem;
            m_skgPot.UpdateWorld += UpdateBindPotWorld;
            m_scbCount.OnBackCenterFinish += SetMatCount;
            m_scbStir.OnBackCenterFinish += SetScoopAnim;
            m_scbFire.OnBackCenterFinish += SetFireAnim;
            //---------------------------------------
            m_realityDrug.OnTrigger += Reality;
            // Reap plays "cg" and a failed FinishRefine plays "sb". When either raises its "CF"
            // event, the result item flies out or the failure effect is spawned, in time with the
            // animation.
            m_skgPot.AnimationState.Event += (entry, evt) =>
            {
                if (entry.Animation.Name.Equals("cg") && evt.Data.Name.Equals("CF"))
                {
                    // The item is reset to its original position before Fly, and m_strResult is
                    // cleared afterwards so a later save in Finish cannot carry an old result.
                    m_tempItem.transform.localPosition = m_origTempItemPos;
                    m_tempItem.Fly(1);
                    m_strResult = string.Empty;
                    return;
                }

                if (entry.Animation.Name.Equals("sb") && evt.Data.Name.Equals("CF"))
                {
                    GameObject.Instantiate(m_goFXFailed, m_trfFXPoint);
                    return;
                }
            };
            //---------------------------------------
            if (m_scbCount != null) m_bHasCountPro = true;
            if (m_scbStir != null) m_bHasStirPro = true;
            if (m_scbFire != null) m_bHasFirePro = true;
            //---------------------------------------
            m_nMaxMatAreaCnt = m_arrMatArea.Length;
            m_matOldCount = new int[m_nMaxMatAreaCnt];
            m_szMatID = new string[m_nMaxMatAreaCnt];
            m_arrPutMat = new TempItem[m_nMaxMatAreaCnt];
            m_arrPutMatTrans = new RectTransform[m_nMaxMatAreaCnt];
            m_arrMoveDir = new ePageDir[m_nMaxMatAreaCnt];
            m_arrPosX = new float[m_nMaxMatAreaCnt];
            m_arrSpeedX = new float[m_nMaxMatAreaCnt];
            m_arrSpeedOffsetX = new float[m_nMaxMatAreaCnt];
            m_arrDragMatOrig = new Vector3[m_nMaxMatAreaCnt];
            m_arrDragMatOffset = new Vector2[m_nMaxMatAreaCnt];
            // Runs before the slot loop, which writes m_refineCount into each slot label, and
            // before refreshState, which needs the restored material list and status.
            getStatu();
            for (int i = 0; i < m_nMaxMatAreaCnt; i++)
            {
                m_arrMatArea[i].PotID = m_nPotID;
                // Slot icons are found by 1-based child names, for example "Mat1" for index 0.
                m_arrPutMat[i] = m_goPot.transform.Find("Mat" + (i + 1).ToString()).GetComponent<TempItem>();
                m_arrPutMatTrans[i] = m_arrPutMat[i].GetComponent<RectTransform>();
                m_arrPutMat[i].OnAddItem += SingletonUnity<ItemMgr>.Instance.AddItem;
                CommonCode.Ex.textSet(m_arrPutMat[i].transform.GetChild(0).GetComponent<Text>(), m_refineCount.ToString());
            }
            m_goSpecPutMat = m_goPot.transform.Find("SpecMat").gameObject;
            //---------------------------------------
            refreshState();
            // Zero alpha and zero time hide the put tip at once and also create its CanvasGroup.
            fadePutTip(0f, 0f);

            // Moves the count scroll to the restored count type.
            m_scbCount.resetId(m_eCountType);
        }

        /// <summary>
        /// Runs after Init in the usual Unity order, so the TranslateDrug keys are assigned once
        /// the pages are set up.
        /// </summary>
        private void Start()
        {
            refreshTranslateDrugs();
        }

        /// <summary>
        /// Numbers every TranslateDrug on the left page and then the right page with one shared
        /// counter. For pot 1 with two drugs on the left and one on the right, the keys are
        /// "Pot1_0", "Pot1_1" and "Pot1_2". The keys follow hierarchy order, so adding or
        /// reordering children shifts the keys of the drugs after them.
        /// </summary>
        private void refreshTranslateDrugs()
        {
            int index = 0;
            foreach (TranslateDrug drug in m_goPageL.GetComponentsInChildren<TranslateDrug>())
            {
                string key = string.Format("Pot{0}_{1}", m_nPotID, index++);
                drug.saveKey = key;
            }

            foreach (TranslateDrug drug in m_goPageR.GetComponentsInChildren<TranslateDrug>())
            {
                string key = string.Format("Pot{0}_{1}", m_nPotID, index++);
                drug.saveKey = key;
            }
        }

        /// <summary>
        /// Rebuilds all visuals for the current m_ePotStatus without saving anything. Init and the
        /// reset branch of OnEnable call it.
        /// </summary>
        private void refreshState()
        {
            // Hides the put tip first, so only the Reality branch shows it again.
            CommonCode.Ex_GameObject.to(m_goPutTip, false);
            switch (m_ePotStatus)
            {
                //------------------------------------------
                case ePotStatus.Gray:
                    {
                        // Gray hides the real pot, the scroll buttons, the action buttons and the
                        // material areas, and shows the gray placeholders on both pages.
                        CommonCode.Ex_GameObject.to(m_goPot, false);
                        CommonCode.Ex_GameObject.to(m_goPotGrayL, true);
                        CommonCode.Ex_GameObject.to(m_goPotGrayR, true);
                        CommonCode.Ex_GameObject.to(m_goPotSteam, true);
                        CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnReap.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, false);
                        if (_formulaView)
                        {
                            CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
                        }
                        for (int i = 0; i < m_nMaxMatAreaCnt; i++)
                        {
                            CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, false);
                        }
                        m_goPot.transform.localEulerAngles = new Vector3(-385.06f, 0f, 0f);
                        break;
                    }
                //------------------------------------------
                case ePotStatus.Reality:
                    {
                        CommonCode.Ex_GameObject.to(m_goPot, true);
                        CommonCode.Ex_GameObject.to(m_goPotCollider, true);
                        CommonCode.Ex_GameObject.to(m_goPotSteam, true);
                        CommonCode.Ex_GameObject.to(m_goPutTip, true);
                        CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, false);
                        // The recipe list appears only once at least one successful recipe has
                        // been recorded.
                        if (_formulaView && m_successFormula.Count > 0)
                        {
                            CommonCode.Ex_GameObject.to(_formulaView.gameObject, true);
                        }
                        // Reality loops the pot's "xh" animation. Added, Refining and Finish use
                        // "xh2", "xh3" and "xh4".
                        m_skgPot.AnimationState.SetAnimation(0, "xh", true);
                        break;
                    }
                //------------------------------------------
                case ePotStatus.Added:
                    {
                        CommonCode.Ex_GameObject.to(m_goPot, true);
                        CommonCode.Ex_GameObject.to(m_goPotCollider, true);
                        CommonCode.Ex_GameObject.to(m_goFXPot, true);
                        CommonCode.Ex_GameObject.to(m_goPotSteam, true);
                        CommonCode.Ex_GameObject.to(m_scbCount.gameObject, true);
                        CommonCode.Ex_GameObject.to(m_scbStir.gameObject, true);
                        CommonCode.Ex_GameObject.to(m_scbFire.gameObject, true);
                        CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, true);
                        CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, true);
                        if (_formulaView)
                        {
                            CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
                        }
                        for (int i = 0; i < m_nMaxMatAreaCnt; i++)
                        {
                            CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, true);
                        }

                        m_skgPot.AnimationState.SetAnimation(0, "xh2", true);
                        // Restores m_matOldCount for the saved materials. For repeats, the batch
                        // size times the number of slots plus the current stock is divided evenly
                        // among the repeated slots, and the first of them also takes the integer
                        // remainder. For example, 2 slots with batch 3 and stock 5 gives 6 and 5.
                        bool bHasSame = false;
                        // Example trace with slots A, B, A, batch 2 and 1 A in stock: i=0 finds
                        // the match at j=2, giving nSameCnt 2 and nSameMatCount 4; stock raises it
                        // to 5; slot 0 gets 5/2+1=3, slot 2 gets 2, and slot 1 gets 2 plus the
                        // stock of B.
                        int nSameCnt = 1;
                        int nSameMatCount = m_refineCount;
                        string strSameMat = string.Empty;
                        // Puts each saved material back into its area and restores its floating
                        // icon from the season item data. It stops at the number of slots
                        // available.
                        for (int i = 0; i < m_listMatID.Count; i++)
                        {
                            if (i >= m_nMaxMatAreaCnt)
                            {
                                break;
                            }

                            m_nCurMatCnt = i;
                            m_arrMatArea[m_nCurMatCnt].PutMatInto();
                            SetPutMat(m_nCurMatCnt, Vals_Season.Inst.getS1ItemData(m_listMatID[i]).Icon, false);

                            // The duplicate scan stops after the first repeated ID. With three
                            // slots only one ID can repeat, so a single group covers every case.
                            if (!bHasSame)
                            {
                                for (int j = i + 1; j < m_listMatID.Count; j++)
                                {
                                    if (m_listMatID[i] == m_listMatID[j])
                                    {
                                        strSameMat = m_listMatID[i];
                                        bHasSame = true;
                                        nSameCnt++;
                                        nSameMatCount += m_refineCount;
                                    }
                                }
                            }
                        }
                        if (bHasSame)
                        {
                            nSameMatCount += SeasonDataOp.getItemNum(strSameMat);
                            for (int i = 0; i < m_listMatID.Count; i++)
                            {
                                if (CommonCode.Ex.isNotNull(m_listMatID[i]))
                                {
                                    if (m_listMatID[i] == strSameMat)
                                    {
                                        m_matOldCount[i] = nSameMatCount / nSameCnt;
                                        if (i == m_listMatID.IndexOf(strSameMat))
                                        {
                                            m_matOldCount[i] += nSameMatCount % nSameCnt;
                                        }
                                    }
                                    else
                                    {
                                        m_matOldCount[i] = m_refineCount + SeasonDataOp.getItemNum(m_listMatID[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < m_listMatID.Count; i++)
                            {
                                if (CommonCode.Ex.isNotNull(m_listMatID[i]))
                                {
                                    m_matOldCount[i] = m_refineCount + SeasonDataOp.getItemNum(m_listMatID[i]);
                                }
                            }
                        }
                        // Turns the last restored index into a count of filled slots.
                        m_nCurMatCnt++;

                        CommonCode.Ex_GameObject.to(m_goScoop, true);
                        // The scoop plays its "{id}_rc" entry once and then loops the stir
                        // animation chosen by the current stir index.
                        m_skgScoop.AnimationState.SetAnimation(0, string.Format("{0}_rc", m_nPotID), false);
                        m_skgScoop.AnimationState.AddAnimation(0, GetScoopAnimName(m_scbStir.CurIndex), true, 0);
                        // Restores the fire effect and the fire loop sound for the current fire
                        // index.
                        SetFireAnim(0, m_scbFire.CurIndex);
                        break;
                    }
                //------------------------------------------
                case ePotStatus.Refining:
                    {
                        CommonCode.Ex_GameObject.to(m_goPot, true);
                        // Refining puts back the scoop, the floating icons and the pot effects,
                        // and locks the scroll buttons so the options stay fixed.
                        CommonCode.Ex_GameObject.to(m_goScoop, true);
                        m_skgScoop.AnimationState.SetAnimation(0, string.Format("{0}_rc", m_nPotID), false);
                        m_skgScoop.AnimationState.AddAnimation(0, GetScoopAnimName(m_scbStir.CurIndex), true, 0);

                        CommonCode.Ex_GameObject.to(m_goFXPot, true);
                        CommonCode.Ex_GameObject.to(m_goPotSteam, true);
                        CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, false);

                        if (_formulaView)
                        {
                            CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
                        }
                        EnableRefineSCB(false);
                        m_skgPot.AnimationState.SetAnimation(0, "xh3", true);
                        m_skgPot.AnimationState.SetAnimation(0, "xh2", true);
                        for (int i = 0; i < m_listMatID.Count; i++)
                        {
                            if (i >= m_nMaxMatAreaCnt)
                            {
                                break;
                            }
                            m_nCurMatCnt = i;
                            m_arrMatArea[m_nCurMatCnt].PutMatInto();
                            SetPutMat(m_nCurMatCnt, Vals_Season.Inst.getS1ItemData(m_listMatID[i]).Icon, false);
                        }
                        m_nCurMatCnt++;
                        // Restarts the remaining-time display in MagicBookUI for this pot.
                        SingletonUnity<MagicBookUI>.Instance.StartUpdateRefineTime(this);
                        break;
                    }
                //------------------------------------------
                case ePotStatus.Finish:
                    {
                        CommonCode.Ex_GameObject.to(m_btnReap.gameObject, true);
                        m_skgPot.AnimationState.SetAnimation(0, "xh4", true);
                        CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, false);
                        CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, false);
                        if (_formulaView && m_successFormula.Count > 0)
                        {
                            CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
                        }
                        // Finish shows the saved result again with the batch size, and hides the
                        // result item once its OnFinish runs.
                        m_tempItem.OnFinish = () =>
                        {
                            CommonCode.Ex_GameObject.to(m_tempItem.gameObject, false);
                        };
                        m_tempItem.transform.localPosition = m_origTempItemPos;
                        m_tempItem.Show(m_strResult, 1, false, m_refineCount, false, false, true, true);
                        m_tempItem.OnTaskEvent += (int count) => Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.makingPotions, 0, -1, count);
                        CommonCode.Ex.textSet(m_text_count_result, m_refineCount.ToString());
                        break;
                    }
                //------------------------------------------
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on every activation and also before Init on the first one. It handles a season data
        /// reset, restarts the timer while Refining, reloads the recorded recipes, and in the Added
        /// state recomputes the per-slot stock shares.
        /// </summary>
        void OnEnable()
        {
            // After a season data reset, each pot resets once, tracked under the page key
            // "pot{id}Go". This returns early when Init has not run yet, which also skips the
            // recipe loading below.
            if (SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted(string.Format("pot{0}Go", m_nPotID)))
            {
                if (m_realityDrug == null)
                {
                    return;
                }

                // Written to the field rather than PotStatus, so the Gray state is not saved here.
                m_ePotStatus = ePotStatus.Gray;
                m_realityDrug.saveKey = string.Format("pot{0}", PotID);
                refreshTranslateDrugs();
                refreshState();

            }else if(m_ePotStatus == ePotStatus.Refining)
            {
                SingletonUnity<MagicBookUI>.Instance.StartUpdateRefineTime(this);
            }
            
            // Rebuilt on every enable from the comma-separated string, for example "x,y" gives two
            // entries.
            m_successFormula = new List<string>();
            if (_formulaView)
            {
                m_strSuccessFormula = SeasonDataOp.getS1Data(keyFormula, string.Empty);

                if (m_strSuccessFormula.isNotNull())
                {
                    string[] fIDAry = m_strSuccessFormula.Split(',');
                    foreach (string item in fIDAry)
                    {
                        m_successFormula.Add(item);
                    }
                    RefreshFormula();
                }
                else
                {
                    CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
                }
            }

            // Every state except Reality hides the recipe list, even one RefreshFormula just
            // filled.
            switch (m_ePotStatus)
            {
                case ePotStatus.Gray:
                case ePotStatus.Added:
                case ePotStatus.Refining:
                case ePotStatus.Finish:
                    {
                        if (_formulaView)
                        {
                            CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
                        }
                        break;
                    }
            }

            // Splits stock among slots with the same ID the way SetMat does. Example with slots A,
            // A, B, batch 2 and 3 A in stock: A totals 2+3+2=7 over 2 slots, so slot 0 gets 3+1=4
            // and slot 1 gets 3, while B gets 2 plus its stock.
            if (m_ePotStatus == ePotStatus.Added)
            {
                Dictionary<string, int> matNumDic = new Dictionary<string, int>();
                Dictionary<string, int> matCountDic = new Dictionary<string, int>();
                for (int i = 0; i < m_nCurMatCnt; i++)
                {
                    if (!matNumDic.ContainsKey(m_szMatID[i]))
                    {
                        matNumDic.Add(m_szMatID[i], m_refineCount);
                        matNumDic[m_szMatID[i]] += SeasonDataOp.getItemNum(m_szMatID[i]);
                    }
                    else
                    {
                        matNumDic[m_szMatID[i]] += m_refineCount;
                    }

                    if (!matCountDic.ContainsKey(m_szMatID[i]))
                    {
                        matCountDic.Add(m_szMatID[i], 1);
                    }
                    else
                    {
                        matCountDic[m_szMatID[i]] += 1;
                    }
                }
                // Tracks the IDs already handled, so only the first slot of each ID takes the
                // remainder.
                HashSet<string> remDone = new HashSet<string>();
                for (int i = 0; i < m_nCurMatCnt; i++)
                {
                    m_matOldCount[i] = matNumDic[m_szMatID[i]] / matCountDic[m_szMatID[i]];
                    if (remDone.Add(m_szMatID[i]))
                    {
                        m_matOldCount[i] += matNumDic[m_szMatID[i]] % matCountDic[m_szMatID[i]];
                    }
                }
            }

        }

        /// <summary>
        /// Stops this pot's fire loop sound, keyed per pot by keyFireId.
        /// </summary>
        void OnDisable()
        {
            JalmeDex.Ex.fmod_stop(keyFireId);
        }

        /// <summary>
        /// Called through the RealityDrug's OnTrigger. The setter saves the Reality state, the pot
        /// plays "dl" once and then loops "xh", and the gray placeholders are hidden.
        /// </summary>
        public void Reality()
        {
            PotStatus = ePotStatus.Reality;

            m_skgPot.color = Color.white;
            m_skgPot.AnimationState.SetAnimation(0, "dl", false);
            m_skgPot.AnimationState.AddAnimation(0, "xh", true, 0);

            CommonCode.Ex_GameObject.to(m_goPot, true);
            CommonCode.Ex_GameObject.to(m_goPotCollider, true);

     
            CommonCode.Ex_GameObject.to(m_goPotGrayL, false);
            CommonCode.Ex_GameObject.to(m_goPotGrayR, false);
            CommonCode.Ex_GameObject.to(m_goPutTip, true);

            CommonCode.Ex_GameObject.to(m_goPotSteam, true);

            JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["s1PotReality"]);
        }

        /// <summary>
        /// Puts one material in through SetMat, then hides the tip and runs SetMatCount. That
        /// recomputes the batch, adjusts stock and saves the status.
        /// </summary>
        public bool PutMat(string strID, bool isFormula = false)
        {

            if (!SetMat(strID, isFormula))
            {
                return false;
            }

            CommonCode.Ex_GameObject.to(m_goPutTip, false);
            SetMatCount();
            return false;
        }

        /// <summary>
        /// Adds one material to the next slot and switches to Added without saving. It is refused
        /// while Refining or Finish, and once three slots are full. isPlayAni false skips the pot,
        /// scoop and fire animations.
        /// </summary>
        public bool SetMat(string strID, bool isFormula = false,bool isPlayAni = true)
        {
            if (m_ePotStatus == ePotStatus.Finish)
            {
                return false;
            }

            if (m_ePotStatus == ePotStatus.Refining)
            {
                return false;
            }

            // The three material areas are shown before the full-pot check, so they appear even
            // when the material is refused.
            for (int i = 0; i < 3; i++)
            {
                CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, true);
            }
            if (m_nCurMatCnt >= 3)
            {
                return false;
            }

            m_bDragingMat = false;
            m_arrMatArea[m_nCurMatCnt].PutMatInto();
            // The slot is marked filled and the ID appended before any icon or stock work, because
            // both SetPutMat and the share loop read the new count.
            m_nCurMatCnt++;
            MatIDList.Add(strID);

            if (isPlayAni)
            {
                m_skgPot.AnimationState.SetAnimation(0, "xh2", true);
            }
            m_ePotStatus = ePotStatus.Added;
            CommonCode.Ex_GameObject.to(m_scbCount.gameObject, true);
            CommonCode.Ex_GameObject.to(m_scbStir.gameObject, true);
            CommonCode.Ex_GameObject.to(m_scbFire.gameObject, true);

            if (_formulaView)
            {
                CommonCode.Ex_GameObject.to(_formulaView.gameObject, false);
            }
            if (m_nCurMatCnt > 0)
            {
                CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, true);
                CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, true);

                CommonCode.Ex_GameObject.to(m_goFXPot, true);
                CommonCode.Ex_GameObject.to(m_goScoop, true);
                if (isPlayAni)
                {
                    m_skgScoop.AnimationState.SetAnimation(0, string.Format("{0}_rc", m_nPotID), false);
                    m_skgScoop.AnimationState.AddAnimation(0, GetScoopAnimName(m_scbStir.CurIndex), true, 0);
                    SetFireAnim(0, m_scbFire.CurIndex);
                }
                // With isFormula false and no forced icon, SetPutMat takes the icon from ItemMgr's
                // current drag item.
                SetPutMat(m_nCurMatCnt - 1,null,isFormula);
                m_szMatID[m_nCurMatCnt - 1] = strID;
                // When the new ID already fills earlier slots, that ID's units are pooled and
                // split evenly. Example with A in slot 0, adding A, batch 1 and 4 A in stock:
                // nSameCnt is 2 and nSameMatCnt is 1+4=5, so slot 0 gets 2+1=3 and slot 1 gets 2.
                int nSameCnt = 1;
                int nSameMatCnt = 0;
                for (int i = 0; i < m_nCurMatCnt - 1; i++)
                {
                    if (strID == m_szMatID[i])
                    {
                        nSameCnt++;
                        nSameMatCnt += m_refineCount;
                    }
                }
                if (nSameCnt > 1)
                {
                    nSameMatCnt += SeasonDataOp.getItemNum(strID);
                    bool isChged = true;
                    for (int i = 0; i < m_nCurMatCnt; i++)
                    {
                        if (strID == m_szMatID[i])
                        {
                            m_matOldCount[i] = nSameMatCnt / nSameCnt;

                            if (isChged)
                            {
                                isChged = false;
                                // For non-negative totals this adds nSameMatCnt % nSameCnt, and
                                // only the first matching slot receives it.
                                m_matOldCount[i] += (nSameMatCnt - (m_matOldCount[i] * nSameCnt));
                            }
                        }
                        else if (m_nCurMatCnt - 1 == i)
                        {
                            m_matOldCount[i] = SeasonDataOp.getItemNum(strID);
                        }
                    }
                }
                else
                {
                    // A new ID with no earlier match records only its current stock as its share.
                    m_matOldCount[m_nCurMatCnt - 1] = SeasonDataOp.getItemNum(strID);
                }
            }
            return true;
        }

        /// <summary>
        /// Locks in the stir and fire choices before the PotStatus setter runs, so saveStatu writes
        /// them with the Refining state.
        /// </summary>
        public void StartRefine()
        {
            m_eStirType = (eStirType)m_scbStir.CurIndex;
            m_eFireType = (eFireType)m_scbFire.CurIndex;
            EnableRefineSCB(false);

            PotStatus = ePotStatus.Refining;
            m_skgPot.AnimationState.SetAnimation(0, "xh2_xh3", false);
            m_skgPot.AnimationState.AddAnimation(0, "xh3", true, 0);
            CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, false);
            CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, false);
            for (int i = 0; i < 3; i++)
            {
                CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, false);
            }

            // The end time is server time plus 2 seconds, which is 20,000,000 ticks, stored in the
            // Refine tick field for this pot ID. Pot IDs other than 1, 2 and 3 store no end time.
            m_lTotalTime = 2;

            switch (m_nPotID)
            {
                case 1:
                    {

                        SeasonDataOp.rwS1Refine1Ticks = JalmeDex.Game_SaveLoad.rTimeOnServer + TimeSpan.FromSeconds(m_lTotalTime).Ticks;
                        break;
                    }
                case 2:
                    {
                        SeasonDataOp.rwS1Refine2Ticks = JalmeDex.Game_SaveLoad.rTimeOnServer + TimeSpan.FromSeconds(m_lTotalTime).Ticks;
                        break;
                    }
                case 3:
                    {
                        SeasonDataOp.rwS1Refine3Ticks = JalmeDex.Game_SaveLoad.rTimeOnServer + TimeSpan.FromSeconds(m_lTotalTime).Ticks;
                        break;
                    }
            }

            // MagicBookUI counts down for this pot from here.
            SingletonUnity<MagicBookUI>.Instance.StartUpdateRefineTime(this);

            CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
            CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
            CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
        }
        /// <summary>
        /// Gives the materials back and resets the pot to an empty Reality state. Each slot drops
        /// m_refineCount units of its material from the floating icon's position.
        /// </summary>
        public void CancelPutMats()
        {
            PotStatus = ePotStatus.Reality;
            //---------------------------------------
            CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
            CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
            CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
            if (_formulaView && m_successFormula.Count > 0)
            {
                CommonCode.Ex_GameObject.to(_formulaView.gameObject, true);
            }

            JalmeDex.Ex.fmod_stop(keyFireId);

            //---------------------------------------
            CommonCode.Ex_GameObject.to(m_goPutTip, true);
            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                SingletonUnity<MagicBookUI>.Instance.dropNewItem(m_szMatID[i], m_arrPutMat[i].transform.position, Vector3.zero, null, false, false, false, 1, m_refineCount);

                CommonCode.Ex_GameObject.to(m_arrPutMat[i].gameObject, false);
            }
            // Each area is activated for RemoveMat and hidden again, for all three areas whether
            // filled or not.
            for (int i = 0; i < 3; i++)
            {
                CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, true);
                m_arrMatArea[i].RemoveMat();
                CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, false);
            }
            CommonCode.Ex_GameObject.to(m_goSpecPutMat, false);

            CommonCode.Ex_GameObject.to(m_btnRefine.gameObject, false);
            CommonCode.Ex_GameObject.to(m_btnCancel.gameObject, false);

            CommonCode.Ex_GameObject.to(m_goFXSoftFire, false);
            CommonCode.Ex_GameObject.to(m_goFXMediumFire, false);
            CommonCode.Ex_GameObject.to(m_goFXHardFire, false);
            CommonCode.Ex_GameObject.to(m_goFXPot, false);
            //---------------------------------------
            m_skgPot.AnimationState.SetAnimation(0, "xh", true);
            m_skgScoop.AnimationState.SetAnimation(0, string.Format("{0}_tc", m_nPotID), false);
            //---------------------------------------
            m_formulaData = null;
            m_nCurMatCnt = 0;
            //---------------------------------------
            MatIDList.Clear();
            //---------------------------------------
            EnableRefineSCB(true);

            // Batch size, count type, slot IDs and stock shares all return to their starting
            // values before the final save.
            m_refineCount = 1;
            m_eCountType = eCountType.One;
            m_scbCount.resetId(m_eCountType);
            m_szMatID = new string[m_nMaxMatAreaCnt];
            m_matOldCount = new int[m_nMaxMatAreaCnt];

            saveStatu();
        }
        /// <summary>
        /// Runs when the refine time is over. It clears the slots with a destroy effect, asks
        /// JudgeRefine for the result, plays the success or failure path, and sets PotStatus last.
        /// JudgeRefine has already set m_strResult by then, so the Finish save includes it.
        /// </summary>
        public void FinishRefine()
        {
            #region
            // RemoveMat runs only for slots that held a material, but the destroy effect is
            // spawned at every slot icon.
            for (int i = 0; i < m_nMaxMatAreaCnt; i++)
            {
                if (i < MatIDList.Count)
                {
                    CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, true);
                    m_arrMatArea[i].RemoveMat();
                }
                CommonCode.Ex_GameObject.to(m_arrMatArea[i].gameObject, false);
                CommonCode.Ex_GameObject.to(m_arrPutMat[i].gameObject, false);

                GameObject.Instantiate(m_goFXMatDestory, m_arrPutMat[i].transform.position, Quaternion.identity, m_goPot.transform);
            }
            CommonCode.Ex_GameObject.to(m_goSpecPutMat, false);
            GameObject.Instantiate(m_goFXMatDestory, m_goSpecPutMat.transform.position, Quaternion.identity, m_goPot.transform);
            CommonCode.Ex_GameObject.to(m_goFXSoftFire, false);
            CommonCode.Ex_GameObject.to(m_goFXMediumFire, false);
            CommonCode.Ex_GameObject.to(m_goFXHardFire, false);
            #endregion

            // JudgeRefine has to run before MatIDList is cleared below, because it builds its
            // recipe query from that list.
            bool bSuccess = JudgeRefine();
            if (bSuccess)
            {
                CommonCode.Ex.log("炼制成功", Color.red);
                CommonCode.Ex_GameObject.to(m_btnReap.gameObject, true);
                m_skgPot.AnimationState.SetAnimation(0, "xh3_xh4", false);
                m_skgPot.AnimationState.AddAnimation(0, "xh4", true, 0);
                GameObject.Instantiate(m_goFXSuccess, m_trfFXPoint);



                // The result item shows m_strResult with the batch size and hides itself once its
                // OnFinish runs.
                m_tempItem.OnFinish = () =>
                {
                    CommonCode.Ex_GameObject.to(m_tempItem.gameObject, false);
                };

                m_tempItem.transform.localPosition = m_origTempItemPos;
                m_tempItem.Show(m_strResult, 1, false, m_refineCount);
                m_tempItem.OnTaskEvent += (int count) => Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.makingPotions, 0, -1, count);

                CommonCode.Ex.textSet(m_text_count_result, m_refineCount.ToString());

                // Raises the result item's canvas so it draws above the pot while shown.
                m_tempItem.GetComponent<Canvas>().sortingOrder = 116;
            }
            else
            {
                CommonCode.Ex.log("炼制失败", Color.red);
                CommonCode.Ex_GameObject.to(m_goFXPot, false);
                // "sb" raises a "CF" event that the Init handler turns into the failure effect,
                // and the pot then falls back to the "xh" loop.
                m_skgPot.AnimationState.SetAnimation(0, "sb", false);
                m_skgPot.AnimationState.AddAnimation(0, "xh", true, 0);

                if (_formulaView && m_successFormula.Count > 0)
                {
                    CommonCode.Ex_GameObject.to(_formulaView.gameObject, true);
                }
            }
            //---------------------------------------
            m_skgScoop.AnimationState.SetAnimation(0, string.Format("{0}_tc", m_nPotID), false);
            //---------------------------------------
            m_formulaData = null;
            m_nCurMatCnt = 0;
            //---------------------------------------
            MatIDList.Clear();
            //---------------------------------------
            EnableRefineSCB(true);
            //---------------------------------------
            if (bSuccess)
            {
                // Success ends in Finish, which keeps the result until Reap. Failure returns to
                // Reality and shows the put tip again.
                PotStatus = ePotStatus.Finish;
                JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["refine_success"]);
            }
            else
            {
                PotStatus = ePotStatus.Reality;
                CommonCode.Ex_GameObject.to(m_goPutTip, true);
                JalmeDex.Ex.fmod_play("", JalmeDex.Vals_Audio.Inst["refine_fail"]);
            }
            JalmeDex.Ex.fmod_stop(keyFireId);
            //---------------------------------------

            if (_formulaView && m_successFormula.Count > 0)
            {
                CommonCode.Ex_GameObject.to(_formulaView.gameObject, true);
                RefreshFormula();
            }
        }
        /// <summary>
        /// Looks up the exact recipe for the slot materials in order, plus the stir and fire types
        /// when those scrolls exist, and stores its result ID. It returns false only when no recipe
        /// matches. A recipe whose result is new to the recipe list is recorded as successful.
        /// </summary>
        bool JudgeRefine()
        {
            m_curFormula = null;
            if (m_formulaData == null)
            {
                var data = new FormulaData();
                data.PotID = m_nPotID;
                data.Mats = MatIDList.ToArray();
                if (m_bHasStirPro)
                {
                    data.StirType = m_eStirType;
                }
                if (m_bHasFirePro)
                {
                    data.FireType = m_eFireType;
                }
                m_formulaData = Vals_Season.Inst.getExactFormula(data);
                if (m_formulaData == null)
                {
                    CommonCode.Ex.log("没找到配方", Color.yellow);
                    return false;
                }
                else
                {
                    m_strResult = m_formulaData.Result;
                }
            }
            else
            {
                m_strResult = m_formulaData.Result;
            }

            // A result already shown in the recipe list counts as success but is not recorded a
            // second time.
            if (_formulaItemList.Find((formulItem) => formulItem._formulaData.Result == m_formulaData.Result) != null)
                return true;

            if (_formulaView)
            {
                if (m_successFormula == null)
                {
                    m_successFormula = new List<string>();
                }
                m_successFormula.Add(m_formulaData.ID);
                // Reloads the persisted string before appending, so any change saved since
                // OnEnable is kept. For example "p" plus new ID "q" becomes "p,q".
                string tempStr = SeasonDataOp.getS1Data(keyFormula, string.Empty);
                if (tempStr != m_strSuccessFormula)
                {
                    m_strSuccessFormula = tempStr;
                }
                if (m_strSuccessFormula.isNotNull())
                {
                    m_strSuccessFormula = m_strSuccessFormula + "," + m_formulaData.ID;
                }
                else
                {
                    m_strSuccessFormula = m_formulaData.ID;
                }
                SeasonDataOp.saveS1Data(keyFormula, m_strSuccessFormula, true);
            }

            return true;
        }

        /// <summary>
        /// Collects a finished brew: it plays "cg" and then loops "xh", and the Init event handler
        /// flies the result out on "CF". The setter saves Reality, the saved batch keys are
        /// deleted, and the batch resets to 1.
        /// </summary>
        public void Reap()
        {
            CommonCode.Ex_GameObject.to(m_goFXPot, false);
            CommonCode.Ex_GameObject.to(m_btnReap.gameObject, false);
            m_skgPot.AnimationState.SetAnimation(0, "cg", false);
            m_skgPot.AnimationState.AddAnimation(0, "xh", true, 0);
            PotStatus = ePotStatus.Reality;
            //---------------------------------------
            CommonCode.Ex_GameObject.to(m_scbCount.gameObject, false);
            CommonCode.Ex_GameObject.to(m_scbStir.gameObject, false);
            CommonCode.Ex_GameObject.to(m_scbFire.gameObject, false);
            if (_formulaView && m_successFormula.Count > 0)
            {
                CommonCode.Ex_GameObject.to(_formulaView.gameObject, true);
                RefreshFormula();
            }
            //---------------------------------------
            CommonCode.Ex_GameObject.to(m_goPutTip, true);

            SeasonDataOp.delS1Data(keyRefineCount);
            SeasonDataOp.delS1Data(keyCountType);

            m_refineCount = 1;
            m_eCountType = eCountType.One;
            m_scbCount.resetId(m_eCountType);
            m_szMatID = new string[m_nMaxMatAreaCnt];
            m_matOldCount = new int[m_nMaxMatAreaCnt];
        }

        /// <summary>
        /// Shows a floating icon and gives it a random direction, a start X in the bounce range and
        /// a speed offset of 10 to 30. Index -1 targets the extra icon instead of a slot.
        /// </summary>
        void SetPutMat(int nIndex,Sprite forceIcon=null,bool _isFormula=false)
        {
            GameObject goTarget = null;
            if (nIndex == -1)
            {
                goTarget = m_goSpecPutMat;
                m_eSpecMoveDir = UnityEngine.Random.Range(0, 2) == 0 ? ePageDir.Left : ePageDir.Right;
                m_fSpecPosX = UnityEngine.Random.Range(m_fAreaMin, m_fAreaMax);
                m_fSpecSpeedOffsetX = UnityEngine.Random.Range(10f, 30f);
            }
            else
            {
                goTarget = m_arrPutMat[nIndex].gameObject;
                m_arrMoveDir[nIndex] = UnityEngine.Random.Range(0, 2) == 0 ? ePageDir.Left : ePageDir.Right;
                m_arrPosX[nIndex] = UnityEngine.Random.Range(m_fAreaMin, m_fAreaMax);
                m_arrSpeedOffsetX[nIndex] = UnityEngine.Random.Range(10f, 30f);
            }
            CommonCode.Ex_GameObject.to(goTarget, true);


            Image image = goTarget.GetComponent<Image>();

            // Without isFormula the icon is forceIcon or, when that is null, ItemMgr's current
            // drag item. With isFormula the icon comes from the ItemMgr item whose ID matches the
            // slot's entry in MatIDList.
            if(!_isFormula)
                image.sprite = forceIcon == null ? SingletonUnity<ItemMgr>.Instance.CurDragItem.ItemIcon : forceIcon;
            else{
                List<ItemProto> items = SingletonUnity<ItemMgr>.Instance.ItemList;
                if (nIndex >= 0)
                {
                    ItemProto item = items.Find(x => x.CurItemData.ID.Equals(MatIDList[nIndex]));
                    image.sprite = item.IconImage.sprite;
                }
                else
                {
                    image.sprite = forceIcon;
                }
            }
            // The icon takes its sprite's native size and fades in over 0.1 s of unscaled time, so
            // the fade runs even while time scale is 0.
            image.SetNativeSize();
            image.DOFade(1f, 0.1f).SetUpdate(true);
        }


        /// <summary>
        /// Both the ScrollBtn and its ScrollRect have to be toggled so a locked choice can neither
        /// snap nor scroll.
        /// </summary>
        void EnableRefineSCB(bool bEnable)
        {
            m_scbCount.enabled = bEnable;
            m_scbStir.enabled = bEnable;
            m_scbFire.enabled = bEnable;
            m_scrCount.enabled = bEnable;
            m_scrStir.enabled = bEnable;
            m_scrFire.enabled = bEnable;
        }

        /// <summary>
        /// Returns the scoop loop name and also sets the icon speeds as a side effect. No stirring
        /// keeps each icon's random direction; CW sends every icon left and CCW sends every icon
        /// right. Pot 2 with CW gives "2_xh_ssz". An index outside the three types gives "{id}_xh_"
        /// and leaves the speeds unchanged.
        /// </summary>
        string GetScoopAnimName(int nIndex)
        {
            string strAnim = string.Empty;
            eStirType eST = (eStirType)nIndex;
            switch (eST)
            {
                case eStirType.No:
                    {
                        strAnim = "jz";
                        for (int i = 0; i < m_nMaxMatAreaCnt; ++i)
                        {
                            m_arrSpeedX[i] = m_fSpeedX;
                        }
                        m_fSpecSpeedX = m_fSpeedX;
                        break;
                    }
                case eStirType.CW:
                    {
                        strAnim = "ssz";
                        for (int i = 0; i < m_nMaxMatAreaCnt; ++i)
                        {
                            m_arrSpeedX[i] = m_fExSpeedX;
                            m_arrMoveDir[i] = ePageDir.Left;
                        }
                        m_fSpecSpeedX = m_fExSpeedX;
                        m_eSpecMoveDir = ePageDir.Left;
                        break;
                    }
                case eStirType.CCW:
                    {
                        strAnim = "nsz";
                        for (int i = 0; i < m_nMaxMatAreaCnt; ++i)
                        {
                            m_arrSpeedX[i] = m_fExSpeedX;
                            m_arrMoveDir[i] = ePageDir.Right;
                        }
                        m_fSpecSpeedX = m_fExSpeedX;
                        m_eSpecMoveDir = ePageDir.Right;
                        break;
                    }
            }
            return string.Format("{0}_xh_{1}", m_nPotID, strAnim);
        }

        /// <summary>
        /// Sets the batch size from the count scroll and re-levels stock. Each slot material is
        /// first set to zero stock, then each slot adds back its share minus the batch. All zeroing
        /// finishes before any stock is added back, so slots that share an ID add up instead of
        /// wiping each other.
        /// </summary>
        void RefreshRefineCount()
        {
            // Index 0 always means a batch of 1. Example with slots A and A holding shares 3 and
            // 2: A is set to 0, then 2+1 are added back, leaving 3.
            if (m_scbCount.CurIndex == 0)
            {
                m_refineCount = 1;
                for (int i = 0; i < m_nCurMatCnt; i++)
                {
                    if (m_szMatID[i].isNotNull())
                    {
                        SeasonDataOp.addItem(m_szMatID[i], -(SeasonDataOp.getItemNum(m_szMatID[i])), false, false, false);
                    }
                }
                for (int i = 0; i < m_nCurMatCnt; i++)
                {
                    if (m_szMatID[i].isNotNull())
                    {
                        SingletonUnity<ItemMgr>.Instance.AddItem(m_szMatID[i], m_matOldCount[i] - m_refineCount, false, false);
                    }
                }
                return;
            }

            // The batch depends on the smallest share among filled slots. Index 1 takes half of it
            // rounded down, so a minimum of 7 gives 3; index 2 takes all of it; a minimum of 1
            // always gives 1.
            int min = -1;
            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                if (m_szMatID[i].isNotNull())
                {
                    if (min == -1 || min > m_matOldCount[i])
                    {
                        min = m_matOldCount[i];
                    }
                    SeasonDataOp.addItem(m_szMatID[i], -(SeasonDataOp.getItemNum(m_szMatID[i])), false, false, false);
                }
            }
            if (min == 1)
            {
                m_refineCount = 1;

            }
            else if (m_scbCount.CurIndex == 1)
            {
                m_refineCount = min / 2;

            }
            else if (m_scbCount.CurIndex == 2)
            {
                m_refineCount = min;
            }

            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                if (m_szMatID[i].isNotNull())
                {
                    SingletonUnity<ItemMgr>.Instance.AddItem(m_szMatID[i], m_matOldCount[i] - m_refineCount, false, false);
                }
            }
        }

        /// <summary>
        /// Called by the count scroll when it settles, and by PutMat with both indexes 0.
        /// RefreshRefineCount reads the scroll's CurIndex, not this argument, which only sets the
        /// count type that gets saved.
        /// </summary>
        void SetMatCount(int nPreIndex = 0, int nCurIndex = 0)
        {
            m_eCountType = (eCountType)nCurIndex;
            RefreshRefineCount();

            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                if (m_arrPutMat[i] != null)
                    CommonCode.Ex.textSet(m_arrPutMat[i].transform.GetChild(0).GetComponent<Text>(), m_refineCount.ToString());
            }
            // saveStatu writes the Added state's materials, batch size and count type, and the
            // game save stores them.
            saveStatu();
            JalmeDex.Game_SaveLoad.save(false);
        }
        /// <summary>
        /// Stirring changes are shown only in Added; during Refining the scrolls are locked anyway.
        /// </summary>
        void SetScoopAnim(int nPreIndex, int nCurIndex)
        {
            if (m_ePotStatus == ePotStatus.Added)
            {
                m_skgScoop.AnimationState.SetAnimation(0, GetScoopAnimName(nCurIndex), true);
            }
        }
        /// <summary>
        /// Shows exactly one of the three fire effects for Added or Refining. The loop sound starts
        /// only if none is playing under keyFireId, so a sound already playing keeps running when
        /// the fire level changes.
        /// </summary>
        void SetFireAnim(int nPreIndex, int nCurIndex)
        {
            if (m_ePotStatus == ePotStatus.Added || m_ePotStatus == ePotStatus.Refining)
            {
                eFireType eFT = (eFireType)nCurIndex;
                switch (eFT)
                {
                    case eFireType.Soft:
                        {
                            CommonCode.Ex_GameObject.to(m_goFXSoftFire, true);
                            CommonCode.Ex_GameObject.to(m_goFXMediumFire, false);
                            CommonCode.Ex_GameObject.to(m_goFXHardFire, false);
                            if (!JalmeDex.Ex.fmod_isPlaying(keyFireId))
                            {
                                JalmeDex.Ex.fmod_play(keyFireId, JalmeDex.Vals_Audio.Inst["pot_fireLoop_s"]);
                            }
                            break;
                        }
                    case eFireType.Medium:
                        {
                            CommonCode.Ex_GameObject.to(m_goFXSoftFire, false);
                            CommonCode.Ex_GameObject.to(m_goFXMediumFire, true);
                            CommonCode.Ex_GameObject.to(m_goFXHardFire, false);
                            if (!JalmeDex.Ex.fmod_isPlaying(keyFireId))
                            {
                                JalmeDex.Ex.fmod_play(keyFireId, JalmeDex.Vals_Audio.Inst["pot_fireLoop_m"]);
                            }
                            break;
                        }
                    case eFireType.Hard:
                        {
                            CommonCode.Ex_GameObject.to(m_goFXSoftFire, false);
                            CommonCode.Ex_GameObject.to(m_goFXMediumFire, false);
                            CommonCode.Ex_GameObject.to(m_goFXHardFire, true);
                            if (!JalmeDex.Ex.fmod_isPlaying(keyFireId))
                            {
                                JalmeDex.Ex.fmod_play(keyFireId, JalmeDex.Vals_Audio.Inst["pot_fireLoop_l"]);
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Subscribed to the pot skeleton's UpdateWorld, so it runs every frame after the bones are
        /// updated. Movement uses unscaled time: speed 10 plus offset 20 moves an icon 30 units a
        /// second, about 0.5 units a frame at 60 fps.
        /// </summary>
        void UpdateBindPotWorld(Spine.Unity.ISkeletonAnimation anim)
        {
            m_goScoop.transform.localPosition = new Vector2(m_boneScoop.WorldX, m_boneScoop.WorldY);
            //---------------------------------------
            if (!m_bDragingMat)
            {
                // Moves every slot icon, filled or not, and reverses it once it reaches or passes
                // a bound, so an icon can overshoot by one frame's step.
                for (int i = 0; i < m_nMaxMatAreaCnt; i++)
                {
                    switch (m_arrMoveDir[i])
                    {
                        case ePageDir.Left:
                            {
                                m_arrPosX[i] -= (m_arrSpeedX[i] + m_arrSpeedOffsetX[i]) * Time.unscaledDeltaTime;
                                if (m_arrPosX[i] <= m_fAreaMin)
                                {
                                    m_arrMoveDir[i] = ePageDir.Right;
                                }
                                break;
                            }
                        case ePageDir.Right:
                            {
                                m_arrPosX[i] += (m_arrSpeedX[i] + m_arrSpeedOffsetX[i]) * Time.unscaledDeltaTime;
                                if (m_arrPosX[i] >= m_fAreaMax)
                                {
                                    m_arrMoveDir[i] = ePageDir.Left;
                                }
                                break;
                            }
                    }
                    m_arrPutMat[i].transform.localPosition = new Vector2(m_boneMat.WorldX + m_arrPosX[i], m_boneMat.WorldY + m_fOffsetY);
                }
            }
            //---------------------------------------
            switch (m_eSpecMoveDir)
            {
                case ePageDir.Left:
                    {
                        m_fSpecPosX -= (m_fSpecSpeedX + m_fSpecSpeedOffsetX) * Time.unscaledDeltaTime;
                        if (m_fSpecPosX <= m_fAreaMin)
                        {
                            m_eSpecMoveDir = ePageDir.Right;
                        }
                        break;
                    }
                case ePageDir.Right:
                    {
                        m_fSpecPosX += (m_fSpecSpeedX + m_fSpecSpeedOffsetX) * Time.unscaledDeltaTime;
                        if (m_fSpecPosX >= m_fAreaMax)
                        {
                            m_eSpecMoveDir = ePageDir.Left;
                        }
                        break;
                    }
            }
            m_goSpecPutMat.transform.localPosition = new Vector2(m_boneMat.WorldX + m_fSpecPosX, m_boneMat.WorldY + m_fOffsetY);
        }

        /// <summary>
        /// Places the pot just above MagicBookUI's top sorting order M: the pot at M+1, the buttons
        /// and scoop at M+2, slot icons from M+3 up, and the extra icon at M+6. For M=110 the slot
        /// icons get 113 to 115.
        /// </summary>
        void AdjustSortingOrder()
        {
            int orderOffset = SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder + 1;
            m_btnRefine.GetComponent<Canvas>().sortingOrder = orderOffset + 1;
            m_btnCancel.GetComponent<Canvas>().sortingOrder = orderOffset + 1;
            m_btnReap.GetComponent<Canvas>().sortingOrder = orderOffset + 1;
            m_goPot.GetComponent<Canvas>().sortingOrder = orderOffset;
            m_goScoop.GetComponent<Canvas>().sortingOrder = orderOffset + 1;
            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                m_arrPutMat[i].GetComponent<Canvas>().sortingOrder = orderOffset+2+i;
            }
            m_goSpecPutMat.GetComponent<Canvas>().sortingOrder = orderOffset + 5;
        }

        /// <summary>
        /// Set by Close and cleared by Open. It keeps a late Open completion from fading the
        /// material areas back in.
        /// </summary>
        bool isClosing = false;

        /// <summary>
        /// Fades the pot, scoop and icons in from zero alpha, then raises sorting and restores the
        /// fire effects. After that it rotates the pot, and on completion calls Opened and fades
        /// the material areas in. A Gray pot is skipped.
        /// </summary>
        public void Open()
        {
            if (m_ePotStatus == ePotStatus.Gray)
            {
                return;
            }
            isClosing = false;
            Sequence seq = DOTween.Sequence();
            // Stops earlier fades on the pot before the new sequence, so a Close still in progress
            // cannot fight the fade-in.
            m_skgPot.DOKill();
            var mat = m_skgPot.color;
            mat.a = 0;
            m_skgPot.color = mat;
            seq.Append(m_skgPot.DOFade(1f, closeFadeTime));
            seq.Join(m_skgScoop.DOFade(1f, closeFadeTime));
            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                if (m_arrPutMat[i].ItemIcon != null)
                    seq.Join(m_arrPutMat[i].ItemIcon.DOFade(1f, closeFadeTime));
            }
            seq.Join(m_goSpecPutMat.GetComponent<Image>().DOFade(1f, closeFadeTime));
            seq.AppendCallback(new TweenCallback(() =>
            {
                AdjustSortingOrder();
                SetFireAnim(0, m_scbFire.CurIndex);
                if (m_ePotStatus == ePotStatus.Added || m_ePotStatus == ePotStatus.Refining)
                    CommonCode.Ex_GameObject.to(m_goFXPot, true);
            }));
            m_goPot.transform.DOKill();
            m_goPot.transform.localRotation = Quaternion.Euler(0, 0, -37.23f);
            seq.Append(m_goPot.transform.DOLocalRotate(new Vector3(-25.06f, 0, 0), closeFadeTime));
            if (m_tempItem.ItemIcon != null)
            {
                // The result item's canvas is raised at the start and its icon and count fade in
                // from 0.5 s, running alongside the rest of the sequence.
                seq.InsertCallback(0, () => m_tempItem.GetComponent<Canvas>().sortingOrder = 116);
                seq.Insert(.5f, m_tempItem.ItemIcon.DOFade(1f, closeFadeTime));
                seq.Insert(.5f, m_text_count_result.DOFade(1f, closeFadeTime));
            }
            // Unscaled time lets the sequence play while time scale is 0.
            seq.SetUpdate(true);
            fadeMatArea(0, 0);
            seq.OnComplete(() =>
            {
                Opened();
                fadeMatArea(1f, closeFadeTime);
            });
        }

        /// <summary>
        /// Reverses Open: it raises sorting for the exit, rotates the pot away, turns off the fire
        /// effects, and fades everything out in half the open time. Once done, every pot canvas
        /// goes back to sorting order 103.
        /// </summary>
        public void Close()
        {
            if (m_ePotStatus == ePotStatus.Gray)
            {
                return;
            }
            isClosing = true;
            AdjustSortingOrder();
            fadePutTip(.0f,.2f);
            Sequence seq = DOTween.Sequence();
            m_goPot.transform.DOKill();
            seq.Append(m_goPot.transform.DOLocalRotate(new Vector3(0, 0, -37.23f), closeFadeTime));
            seq.AppendCallback(() =>
            {
                CommonCode.Ex_GameObject.to(m_goFXSoftFire, false);
                CommonCode.Ex_GameObject.to(m_goFXMediumFire, false);
                CommonCode.Ex_GameObject.to(m_goFXHardFire, false);
                CommonCode.Ex_GameObject.to(m_goFXPot, false);
            });
            m_skgPot.DOKill();
            seq.Insert(.1f, m_skgPot.DOFade(0, closeFadeTime * .5f));
            seq.Join(m_skgScoop.DOFade(0, closeFadeTime * .5f));
            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                if (m_arrPutMat[i].ItemIcon != null)
                    seq.Join(m_arrPutMat[i].ItemIcon.DOFade(0, closeFadeTime * .5f));
            }
            seq.Join(m_goSpecPutMat.GetComponent<Image>().DOFade(0, closeFadeTime * .5f));
            if (m_tempItem.ItemIcon != null)
            {
                seq.Join(m_tempItem.ItemIcon.DOFade(0, closeFadeTime * .5f));
                seq.Join(m_text_count_result.DOFade(0, closeFadeTime * .5f));
            }
            seq.OnComplete(() =>
            {
                m_btnRefine.GetComponent<Canvas>().sortingOrder = 103;
                m_btnCancel.GetComponent<Canvas>().sortingOrder = 103;
                m_btnReap.GetComponent<Canvas>().sortingOrder = 103;
                m_goPot.GetComponent<Canvas>().sortingOrder = 103;
                m_goScoop.GetComponent<Canvas>().sortingOrder = 103;
                for (int i = 0; i < m_nCurMatCnt; i++)
                {
                    m_arrPutMat[i].GetComponent<Canvas>().sortingOrder = 103;
                }
                m_goSpecPutMat.GetComponent<Canvas>().sortingOrder = 103;
                m_tempItem.GetComponent<Canvas>().sortingOrder = 103;
            });
            seq.SetUpdate(true);
            fadeMatArea(0, closeFadeTime * .5f);
        }
        /// <summary>
        /// Fixed sorting orders for the open book: pot 105, scoop 106, buttons 107, slot icons from
        /// 108 up, and the extra icon 110. The put tip then fades in after its delay.
        /// </summary>
        public void Opened()
        {
            fadePutTip(1f, 0.2f);

            m_btnRefine.GetComponent<Canvas>().sortingOrder = 107;
            m_btnCancel.GetComponent<Canvas>().sortingOrder = 107;
            m_btnReap.GetComponent<Canvas>().sortingOrder = 107;
            m_goPot.GetComponent<Canvas>().sortingOrder = 105;
            m_goScoop.GetComponent<Canvas>().sortingOrder = 106;
            for (int i = 0; i < m_nCurMatCnt; i++)
            {
                m_arrPutMat[i].GetComponent<Canvas>().sortingOrder = 108+i;
            }
            m_goSpecPutMat.GetComponent<Canvas>().sortingOrder = 110;
        }

        /// <summary>
        /// Fade-ins are ignored while closing, but fade-outs always run.
        /// </summary>
        void fadeMatArea(float endVal, float duration)
        {
            if (endVal > 0 && isClosing)
            {
                return;
            }
            foreach (MaterialArea area in m_arrMatArea)
            {
                area.fade(endVal, duration);
            }
        }

        float closeFadeTime = 0.5f;

        private int fadeID = 0;
        private CanvasGroup _putTipGroup;
        /// <summary>
        /// Each call takes a new fadeID. A fade-in waits 0.2 s and is dropped if another call came
        /// in meanwhile or the book is flipping a page, while a fade-out starts at once. The
        /// CanvasGroup is added on first use.
        /// </summary>
        void fadePutTip(float endVal, float time =.2f)
        {
            fadeID++;
            int curId = fadeID;
            if (_putTipGroup == null)
            {
                _putTipGroup = m_goPutTip.AddComponent<CanvasGroup>();
            }
            if (endVal == 1)
            {
                CommonCode.Ex.delayCallAbsLite(0.2f, () =>
                {
                    if (curId != fadeID) return;
                    if (SingletonUnity<MagicBookUI>.Instance.isPageFliping()) return;
                    _putTipGroup.DOFade(endVal, time).SetUpdate(true);
                });
            }
            else
                _putTipGroup.DOFade(endVal, time).SetUpdate(true);
        }

        /// <summary>
        /// The price is one gem for each started minute, taken when the box opens: 4 min 30 s gives
        /// 4+1=5. On confirm with enough gems, the pot's end time is set to now, so the next timer
        /// check finds the brew done.
        /// </summary>
        public void speedUp()
        {
            ObscuredInt cost = (int)m_tsRemainingTime.TotalMinutes + 1;
            string msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_speedUpRefine"), cost);
            JalmeDex.Game_ExFunc.popMsgBox("ui_msgBox_title_speedUpRefine", msg, "ok", false
                , () =>
                {
                    if (JalmeDex.Game_SaveLoad.rwGem >= cost)
                    {
                        JalmeDex.Game_SaveLoad.rwGem -= cost;
                        switch (m_nPotID)
                        {
                            case 1:
                                {
                                    SeasonDataOp.rwS1Refine1Ticks = JalmeDex.Game_SaveLoad.rTimeOnServer;
                                    break;
                                }
                            case 2:
                                {
                                    SeasonDataOp.rwS1Refine2Ticks = JalmeDex.Game_SaveLoad.rTimeOnServer;
                                    break;
                                }
                            case 3:
                                {
                                    SeasonDataOp.rwS1Refine3Ticks = JalmeDex.Game_SaveLoad.rTimeOnServer;
                                    break;
                                }
                        }
                        Ui_TopNavBar.Inst.showGemGold();
                        JalmeDex.Game_SaveLoad.save(false);
                        // Reports the gem spend as a sink event for the season category.
                        JalmeDex.Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Sink, cost, GA_itemType.Season, "speedUpRefine");
                    }
                    else
                    {
                        // Without enough gems a second box opens, and its button interrupts the
                        // current UI and opens the shop.
                        JalmeDex.Game_ExFunc.popMsgBox("ui_msgBox_title_speedUpRefine", "ui_msgBox_msg_lackGem", "ok", false, () =>
                        {
                            Ui_Generic._opOnInterrupt?.Invoke();
                            CommonCode.Glb<Ui_Battle>.Inst.ui_btnShop(1);
                        });
                    }
                });
        }

        /// <summary>
        /// Matches the clone pool to the recorded recipes and fills the clones in order. The
        /// template is shown only while cloning so the clones start active.
        /// </summary>
        void RefreshFormula()
        {
            CommonCode.Ex_GameObject.to(_formulItem.gameObject, true);
            int _needAddCount = m_successFormula.Count - _formulaItemList.Count;
            for (int i = 0; i < _needAddCount; i++)
            {
                PotFormulaItem item = UnityEngine.Object.Instantiate(_formulItem, _formulItem.parent).GetComponent<PotFormulaItem>();
                _formulaItemList.Add(item);
            }

            int _formulaIndex = 0;
            for (int i = 0; i < _formulaItemList.Count; i++)
            {
                if (_formulaIndex < m_successFormula.Count)
                {
                    
                    // A recorded ID that no longer resolves is removed from the list and its item
                    // hidden. The index does not advance, so the next item takes the entry that
                    // moved into that position.
                    FormulaData _data = Vals_Season.Inst.getExactFormula(m_successFormula[_formulaIndex]);
                    if (_data == null)
                    {
                        //移除数据
                        m_successFormula.Remove(m_successFormula[_formulaIndex]);
                        _formulaItemList[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        _formulaItemList[i].Init(_data);
                        // Recipes without enough materials are moved to the end of the list.
                        if (!_formulaItemList[i]._isNumEnough)
                        {
                            _formulaItemList[i].GetComponent<RectTransform>().SetAsLastSibling();
                        }
                        _formulaIndex++;
                    }
                }
                else
                {
                    _formulaItemList[i].gameObject.SetActive(false);
                }

            }
            CommonCode.Ex_GameObject.to(_formulItem.gameObject, false);
        }

        /// <summary>
        /// Called from a recipe item. Materials in stock fly from their inventory item into the
        /// scoop, and each arrival calls PutMat in recipe order. A missing material has its icon
        /// set on the areas from the last one backwards, and a tip is shown.
        /// </summary>
        public void OnBtnRefine(FormulaData formulaData)
        {
            if (formulaData == null)
            {
                Debug.LogError("配方异常！");
                return;
            }
            m_curFormula = formulaData;
            int index = 0;
            int lackMatCount = 0;
            List<string> enough = new List<string>();
            List<ItemProto> items = SingletonUnity<ItemMgr>.Instance.ItemList;
            for (int i = 0; i < formulaData.Mats.Length; i++)
            {
                int count = SeasonDataOp.getItemNum(formulaData.Mats[i]);
                ItemProto item = items.Find(x => x.CurItemData.ID.Equals(formulaData.Mats[i]));
                if (count < 1 || item == null)
                {
                    ItemData _itemData = Vals_Season.Inst.getS1ItemData(formulaData.Mats[i]);
                    // Missing icons fill areas 2, 1, 0 while available ones fill from 0 up, so the
                    // two kinds do not overwrite each other for up to three materials.
                    m_arrMatArea[2 - lackMatCount].SetIcon(_itemData.Icon);
                    lackMatCount++;
                }
                else
                {

                    m_arrMatArea[i - lackMatCount].SetIcon(null);
                    enough.Add(formulaData.Mats[i]);
                    Vector3 formPos = Vector3.zero;
                    Action callback;
                    if (item != null)
                    {
                        formPos = item.transform.position;
                        // index is shared by all callbacks, so each landing takes the next
                        // available ID. This works whatever order the drops finish in.
                        callback = () => PutMat(enough[index++], true);
                        SingletonUnity<MagicBookUI>.Instance.dropNewItem(formulaData.Mats[i], formPos, m_goScoop.transform.position, callback, false, false, false, 2);
                    }
                }
            }

            // The drops for materials in stock have already started by this point, even when the
            // check below fails.
            if (lackMatCount > 0)
            {
                Ex.showTip(CommonCode.Ex.local("tip_magicBook_materialsLack"), Color.red);
                return;
            }

            // Sets the stir and fire scrolls to the recipe's choices, so StartRefine picks them
            // up.
            m_scbStir.CurIndex = (int)formulaData.StirType;
            m_scbFire.CurIndex = (int)formulaData.FireType;

            for (int i = 0; i < _formulaItemList.Count; i++)
            {
                if (!_formulaItemList[i].Refresh())
                {
                    _formulaItemList[i].GetComponent<RectTransform>().SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Writes the status and deletes every key specific to a state, then writes back only what
        /// the current state needs. Materials join with commas, so [A, B] becomes "A,B". Batch size
        /// and count type are not deleted here; Reap deletes them.
        /// </summary>
        void saveStatu()
        {
            StringBuilder temp = new StringBuilder();
            for (int i = 0; i < MatIDList.Count; i++)
            {
                temp.Append(MatIDList[i]).Append(i + 1 < MatIDList.Count ? "," : "");
            }

            SeasonDataOp.saveS1Data(keyStatu, (int)m_ePotStatus, false);
            SeasonDataOp.delS1Data(keyMat);
            SeasonDataOp.delS1Data(keyResult);
            SeasonDataOp.delS1Data(keyTimeType);
            SeasonDataOp.delS1Data(keySpMat);
            SeasonDataOp.delS1Data(keyStirType);
            SeasonDataOp.delS1Data(keyFireType);

            switch (m_ePotStatus)
            {
                case ePotStatus.Added:
                    SeasonDataOp.saveS1Data(keyMat, temp.ToString(), false);
                    SeasonDataOp.saveS1Data(keyRefineCount, m_refineCount, false);
                    SeasonDataOp.saveS1Data(keyCountType, (int)m_eCountType, false);
                    break;
                case ePotStatus.Refining:
                    SeasonDataOp.saveS1Data(keyMat, temp.ToString(), false);
                    SeasonDataOp.saveS1Data(keyFireType, (int)m_eFireType, false);
                    SeasonDataOp.saveS1Data(keyStirType, (int)m_eStirType, false);
                    break;
                case ePotStatus.Finish:
                    SeasonDataOp.saveS1Data(keyResult, m_strResult, false);
                    break;
                case ePotStatus.Gray:
                case ePotStatus.Reality:
                default:
                    break;
            }
        }
        /// <summary>
        /// Reads back what saveStatu wrote, using 0 for missing keys, so a pot with nothing saved
        /// starts Gray with batch 0. An empty material string splits into one empty entry, which
        /// the isNull check skips, and anything past the slot count is dropped.
        /// </summary>
        void getStatu()
        {
            m_ePotStatus = (ePotStatus)SeasonDataOp.getS1Data(keyStatu, 0);
            string[] szAry = SeasonDataOp.getS1Data(keyMat, string.Empty).Split(',');
            for (int i = 0; i < szAry.Length; i++)
            {
                if (i >= m_nMaxMatAreaCnt)
                {
                    break;
                }
                string temp = szAry[i];
                if (!temp.isNull())
                {
                    m_szMatID[i] = temp;
                    MatIDList.Add(temp);
                }
            }
            m_strResult = SeasonDataOp.getS1Data(keyResult, string.Empty);
            m_eCountType = (eCountType)SeasonDataOp.getS1Data(keyCountType, 0);
            m_eStirType = (eStirType)SeasonDataOp.getS1Data(keyStirType, 0);
            m_eFireType = (eFireType)SeasonDataOp.getS1Data(keyFireType, 0);
            m_refineCount = SeasonDataOp.getS1Data(keyRefineCount, 0);
        }
    }
}
