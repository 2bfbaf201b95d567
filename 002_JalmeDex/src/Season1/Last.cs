/*
 * Drives a season-one book page through three stages held in m_btStatusIndex: 1 shows collectable
 * items on two tab-1 panels, 2 shows the boss on tab 2, and 3 shows the seals after victory. Each
 * time the page is enabled, it may reset items, reloads the stage from season data, activates
 * items already collected and shows the matching panels through SwitchTab. The book calls
 * StartOpen, Opened and StartClose around page turns. Opened advances to stage 2 once every item
 * is collected, and the "cf" event of the resulting "jh" animation gathers the items and reveals
 * the boss. Challenge leads into the boss level, and Victory switches to the sealed layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using CommonCode;
using DG.Tweening;
using UnityEngine.UI;

namespace Season1 {

    public class Last : MonoBehaviour {

        /// <summary>
        /// Current stage, compared against 1, 2 and 3 throughout; getStatu reloads it from the
        /// "bossStatu" save entry, and any other value makes SwitchTab, StartOpen and StartClose do
        /// nothing.
        /// </summary>
        DInt m_btStatusIndex = 1;
        Transform m_trfSelf;

        [SerializeField, HideInInspector] Transform m_trfCenterPoint;
        [SerializeField, HideInInspector] Transform m_trfFXSwitchPoint;
        [SerializeField, HideInInspector] Transform m_trfTab1L;
        [SerializeField, HideInInspector] Transform m_trfTab1R;
        [SerializeField, HideInInspector] Transform m_trfTab2L;
        [SerializeField, HideInInspector] Transform m_trfTab2R;
        [SerializeField, HideInInspector] GameObject m_goSealL;
        [SerializeField, HideInInspector] GameObject m_goSealR;

        [SerializeField, HideInInspector] Transform m_trfBossNail;

        [SerializeField, HideInInspector] Spine.Unity.SkeletonGraphic m_skgUnknow;
        Spine.Unity.SkeletonGraphic _skgBoss;
        /// <summary>
        /// Created on first access from Prefabs/S1_book_Boss under bossPos, 100 units below it. If
        /// the prefab fails to load, the getter returns null and tries again on the next access.
        /// </summary>
        Spine.Unity.SkeletonGraphic skgBoss {
            get {
                if (_skgBoss == null) {
                    var pfb = ResLoader.Load<Spine.Unity.SkeletonGraphic>("Prefabs/S1_book_Boss");
                    if (pfb != null) {
                        _skgBoss = Instantiate(pfb, bossPos);
                        _skgBoss.transform.localPosition = Vector3.down * 100f;
                        _skgBoss.gameObject.SetActive(true);
                    }
                }
                return _skgBoss;
            }
        }

        [SerializeField, HideInInspector] GameObject m_goFXExplode;
        [SerializeField, HideInInspector] GameObject m_goFXSwitch;

        System.Action m_onShowOver;
        public System.Action OnShowOver {
            get => m_onShowOver;
            set => m_onShowOver = value;
        }

        Dictionary<string, CollectItem> m_dicCollectItem;
        /// <summary>
        /// Keys are CollectItem.ID values from initCollections; Dictionary.Add throws if two
        /// children share an ID.
        /// </summary>
        public Dictionary<string, CollectItem> CollectItemDic {
            get {
                if (m_dicCollectItem == null) {
                    m_dicCollectItem = new Dictionary<string, CollectItem>();
                }
                return m_dicCollectItem;
            }
        }
        /// <summary>
        /// Written by checkCollections and read by Opened to decide whether to advance to stage 2.
        /// </summary>
        bool m_bCollectAllItem = false;

        /// <summary>
        /// initCollections must run here, before OnEnable iterates CollectItemDic; the event
        /// subscription routes every Spine event of m_skgUnknow to OnSwitchToTab2.
        /// </summary>
        void Awake() {
            CommonCode.Ex.log("Awake", Color.red);

            m_trfSelf = transform;

            initCollections();

            m_skgUnknow.AnimationState.Event += OnSwitchToTab2;
        }

        void Start() {
            refreshTranslateDrugs();
        }

        /// <summary>
        /// Keys follow hierarchy order: under the left tab the first TranslateDrug gets "LastL_0"
        /// and the second "LastL_1", and the right tab restarts at 0 with "LastR_". Reordering
        /// children changes which saved key each one uses, and GetComponentsInChildren without
        /// includeInactive skips inactive ones.
        /// </summary>
        void refreshTranslateDrugs() {
            var drugs = m_trfTab1L.GetComponentsInChildren<TranslateDrug>();
            var idx = 0;
            foreach (var item in drugs) {
                var key = string.Format("LastL_{0}", idx++);
                item.saveKey = key;
            }
            drugs = m_trfTab1R.GetComponentsInChildren<TranslateDrug>();
            idx = 0;
            foreach (var item in drugs) {
                var key = string.Format("LastR_{0}", idx++);
                item.saveKey = key;
            }
        }

        /// <summary>
        /// Only direct children of each tab are examined, so a CollectItem nested deeper is not
        /// registered.
        /// </summary>
        void initCollections() {
            for (int i = 0; i < m_trfTab1L.childCount; i++) {
                var ci = m_trfTab1L.GetChild(i).GetComponent<CollectItem>();
                if (ci != null) {
                    ci.Init();
                    CollectItemDic.Add(ci.ID, ci);
                }
            }

            for (int i = 0; i < m_trfTab1R.childCount; i++) {
                var ci = m_trfTab1R.GetChild(i).GetComponent<CollectItem>();
                if (ci != null) {
                    ci.Init();
                    CollectItemDic.Add(ci.ID, ci);
                }
            }
        }

        void OnEnable() {
            // A season reset clears items and save keys only once per reset for this page, as
            // tracked under "lastPage".
            if (Season.SeasonDataOp.isSeasonDataReset) { //若重置
                if (!Season.SeasonDataOp.hasPageReseted("lastPage")) { //若本页未重置
                    foreach (var item in CollectItemDic.Values) {
                        item.Reset();
                    }
                    refreshTranslateDrugs();
                }
            }

            // The stage has to be loaded first, because checkCollections and SwitchTab both branch
            // on it.
            getStatu();

            if (m_btStatusIndex == 1) {
                checkCollections();
            }

            SwitchTab();
        }

        void checkGuide() {
            if (Season.SeasonDataOp.isGuideComplete("_guide_s1_uncle")) {
                return;
            }
            StartCoroutine(guideUncle());
        }

        IEnumerator guideUncle() {
            while (SingletonUnity<MagicBookUI>.Instance.isPageFliping()) {
                yield return null;
            }
            // The guide ends quietly if, after the flip, the book is no longer on this component's
            // parent Page.
            if (SingletonUnity<MagicBookUI>.Instance.CurPage != m_trfSelf.parent.GetComponent<Page>().PageNum) {
                yield break;
            }
            var isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_s1_uncle_1") {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (eventData) => {
                    isOk = true;
                }
            });
            // The second guide step is shown only after the first step's onOpSucc callback sets
            // isOk.
            while (!isOk) {
                yield return null;
            }
            Ui_Guide.showGuide(new GuideInfos("ui_guide_s1_uncle_3") {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (eventData) => {
                    // While CommonCode.Ex.isLocked reports the "_uiUncleGift" key locked, the tap
                    // returns early and the guide is not marked complete.
                    if (CommonCode.Ex.isLocked("_uiUncleGift", 2f)) {
                        return;
                    }

                    Season.SeasonDataOp.setGuideComplete("_guide_s1_uncle");

                    JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onUiBossChestOpen"]);

                    Instantiate(m_goFXOpenBox.GetComponent<Ex_ParPlayAbs>(), m_trfFXSealPoint);

                    Instantiate(Vals_Season.Inst._uiUncleGift.loaded).GetComponent<Ui_S1_Uncle_Gifts>().initGifts(1, () => {
                    });
                }
            });
        }

        /// <summary>
        /// For example, with A and B on the page and only A saved as collected, A is activated and
        /// the flag ends false. When the saved list or the dictionary is empty, the loop is skipped
        /// and the flag stays true.
        /// </summary>
        void checkCollections() {
            var items = Season.SeasonDataOp.getCollectItems();
            m_bCollectAllItem = true;
            if (items.Length > 0 && CollectItemDic.Count > 0) {
                foreach (var item in CollectItemDic) {
                    if (items.contains(item.Key)) {
                        item.Value.Active();
                    } else {
                        m_bCollectAllItem = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each stage shows only its own panels and hides the rest; stage 2 also replays the boss
        /// entrance "rc" and then loops "xh".
        /// </summary>
        void SwitchTab() {
            CommonCode.Ex.log(string.Format("切换页面：{0}", m_btStatusIndex), Color.red);

            if (m_btStatusIndex == 1) {
                m_trfTab1L.gameObject.to(true);
                m_trfTab1R.gameObject.to(true);
                m_trfTab2L.gameObject.to(false);
                m_trfTab2R.gameObject.to(false);

                m_goSealL.to(false);
                m_goSealR.to(false);
            } else if (m_btStatusIndex == 2) {
                m_trfTab1L.gameObject.to(false);
                m_trfTab1R.gameObject.to(false);
                m_trfTab2L.gameObject.to(true);
                m_trfTab2R.gameObject.to(true);

                m_goSealL.to(false);
                m_goSealR.to(false);

                //显示boss动画
                skgBoss.AnimationState.SetAnimation(0, "rc", false);
                skgBoss.AnimationState.AddAnimation(0, "xh", true, 0f);
            } else if (m_btStatusIndex == 3) {
                // The sealed effect is spawned at the parent's centre only once "s1BossKilled" has
                // been saved by OnSwitchToTab2.
                if (Season.SeasonDataOp.getS1LocalData("s1BossKilled", false)) {
                    Instantiate(m_fx_Sealed, transform.parent).transform.localPosition = Vector3.zero;
                }

                m_trfTab1L.gameObject.to(false);
                m_trfTab1R.gameObject.to(false);
                m_trfTab2L.gameObject.to(false);
                m_trfTab2R.gameObject.to(false);

                m_goSealL.to(true);
                m_goSealR.to(true);
            }
        }

        [SerializeField] GameObject m_fx_Sealed;

        void StartToTab1() {
            m_btStatusIndex = 1;
        }

        /// <summary>
        /// The stage is saved before the "jh" animation starts, so a page re-enabled during it
        /// already loads stage 2.
        /// </summary>
        void StartToTab2() {
            m_btStatusIndex = 2;
            saveStatu();

            var nTrackIndex = 0;
            m_skgUnknow.AnimationState.SetAnimation(nTrackIndex, "jh", false);
        }

        void OnSwitchToTab2(Spine.TrackEntry entry, Spine.Event evt) {
            CommonCode.Ex.log(entry.Animation.Name + ":" + evt.Data.Name, Color.red);
            // Only the "cf" event of the "jh" animation triggers the transition; other events are
            // just logged.
            if (entry.Animation.Name == "jh" && evt.Data.Name == "cf") {
                var play = DG.Tweening.DOTween.Sequence();
                play.AppendCallback(() =>
                {
                    var items = new List<CollectItem>(CollectItemDic.Values);
                    for (int i = 0; i < items.Count; i++) {
                        // Random.Range on floats gives durations between 2.8 and 3.2 seconds, so
                        // every item reaches the centre by the time the 3.2 second interval ends
                        // and the effects spawn.
                        var offsetTime = UnityEngine.Random.Range(-0.2f, 0.2f);
                        items[i].transform.DOMove(m_trfCenterPoint.position, 3f + offsetTime).SetEase(DG.Tweening.Ease.InExpo).SetUpdate(true);
                    }
                });
                play.AppendInterval(3.2f);
                play.AppendCallback(() =>
                {
                    if (m_goFXExplode != null) {
                        Instantiate(m_goFXExplode, m_trfFXSwitchPoint);
                    }
                    if (m_goFXSwitch != null) {
                        Instantiate(m_goFXSwitch, m_trfFXSwitchPoint);
                    }
                    SwitchTab();
                });
                // SetUpdate(true) runs the sequence on unscaled time, so it still plays if
                // Time.timeScale is zero.
                play.SetUpdate(true);

                //显示boss爆炸
                m_trfBossNail.localEulerAngles = new Vector3(-23.5f, 0, 0);
                skgBoss.color = Color.white;
                var tr = skgBoss.AnimationState.SetAnimation(0, "rc", false);
                // The boss sound plays when the single "rc" entry ends, not when the looping "xh"
                // starts.
                tr.End += Last_Complete;
                skgBoss.AnimationState.AddAnimation(0, "xh", true, 0f);

                Season.SeasonDataOp.saveS1Data("s1BossKilled", true);
            }
        }

        private void Last_Complete(Spine.TrackEntry trackEntry) {
            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["s1Boss_show"]);
        }

        /// <summary>
        /// Lifts the current stage's skeleton canvas one above the book's highest order; with
        /// MaxSortingOrder 120 it becomes 121.
        /// </summary>
        void AdjustSortingOrder() {
            var nSortingOrder = SingletonUnity<MagicBookUI>.Instance.MaxSortingOrder + 1;
            if (m_btStatusIndex == 1) {
                m_skgUnknow.GetComponent<Canvas>().sortingOrder = nSortingOrder;
            } else if (m_btStatusIndex == 2) {
                skgBoss.GetComponent<Canvas>().sortingOrder = nSortingOrder;
            }
        }

        /// <summary>
        /// The fade completes before the order is raised, and the rotation starts only after that.
        /// </summary>
        public void StartOpen() {
            if (m_btStatusIndex == 1) {
                var play = DG.Tweening.DOTween.Sequence();
                play.Append(m_skgUnknow.DOFade(1f, 0.5f));
                play.AppendCallback(()=> {
                    AdjustSortingOrder();
                });
                play.Append(m_skgUnknow.transform.DOLocalRotate(new Vector3(-22.22f, 0, 0), 0.5f));
                play.SetUpdate(true);
            } else if (m_btStatusIndex == 2) {
                var play = DG.Tweening.DOTween.Sequence();
                play.Append(skgBoss.DOFade(1f, 0.5f));
                play.AppendCallback(() => {
                    AdjustSortingOrder();
                });
                play.Append(m_trfBossNail.DOLocalRotate(new Vector3(-23.5f, 0, 0), 0.5f));
                play.SetUpdate(true);
            }
        }

        /// <summary>
        /// The rotation takes 0.5 seconds and the fade starts at 0.3 and lasts 0.2, so both finish
        /// together, after which the canvas drops back to order 105.
        /// </summary>
        public void StartClose() {
            AdjustSortingOrder();

            if (m_btStatusIndex == 1) {
                var play = DG.Tweening.DOTween.Sequence();
                play.Append(m_skgUnknow.transform.DOLocalRotate(new Vector3(0, 0, -68.5f), 0.5f));
                play.Insert(0.3f, m_skgUnknow.DOFade(0f, 0.2f));
                play.OnComplete(() => {
                    m_skgUnknow.GetComponent<Canvas>().sortingOrder = 105;
                });
                play.SetUpdate(true);
            } else if (m_btStatusIndex == 2) {
                var play = DG.Tweening.DOTween.Sequence();
                play.Append(m_trfBossNail.DOLocalRotate(new Vector3(0, 0, -49.3f), 0.5f));
                play.Insert(0.3f, skgBoss.DOFade(0f, 0.2f));
                play.OnComplete(() => {
                    skgBoss.GetComponent<Canvas>().sortingOrder = 105;
                });
                play.SetUpdate(true);
            }
        }

        public void Opened() {
            CommonCode.Ex.log("Opened", Color.red);
            // Advancing happens only from stage 1 with every item collected; StartToTab2 changes
            // the stage, so the following branch then treats the boss canvas.
            if (m_btStatusIndex == 1 && m_bCollectAllItem) {
                StartToTab2();
            }

            if (m_btStatusIndex == 1) {
                m_skgUnknow.GetComponent<Canvas>().sortingOrder = 105;
            } else if (m_btStatusIndex == 2) {
                skgBoss.GetComponent<Canvas>().sortingOrder = 105;
            }
        }

        /// <summary>
        /// Refused with a tip while another gameplay mode blocks entry; otherwise the book closes
        /// and fightBoss runs inside the screen-lock callback.
        /// </summary>
        public void Challenge() {
            if (!Check.isCanEnterOtherGameplay()) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_InSpecialNotEnter"), Color.red);
                return;
            }
            Game_GlbFunc.screenLock("ui_msg_fight_S1_Boss", true, eScreenLock.msgBlink, "uiFx_arenaLoading", () => {
                if (Glb<Ui_MagicBook>.hasInst) {
                    Glb<Ui_MagicBook>.Inst.IsOpen(false, true);
                }
                fightBoss();
            });
        }

        /// <summary>
        /// Restores time scales and BGM volume, clears monsters and stops the player before loading
        /// the "Game_Level_Season1Boss" arena; the screen lock is released when the level change
        /// finishes.
        /// </summary>
        void fightBoss() {
            Game_ItemEquip_Save.clearCache();
            Game_ExFunc.timeScaleSet();
            JalmeDex.Ex.fmod_volume("bgm", 1);
            DG.Tweening.DOTween.timeScale = 1;

            Game_GlbRtData._gStopLootTimeCost = false;
            Game_GlbRtData._gStopCalDamage = true;

            Game_Role.killAllMon();
            var pp = Game_Level.rwInst.rPlayer;
            pp.actionStop();
            pp.changeAni("");
            if (pp.rAi != null) {
                pp.rAi.to(false);
            }
            Glb<Ui_Battle>.Inst.wCanTouch = false;
            Game_Level.changeToLevel(Data_Level._null, true, eGame_Level_Change.blackScreenArena, "Game_Level_Season1Boss", null, () => {
                Game_GlbFunc.screenLock("");
            });
        }

        /// <summary>
        /// The seals are shown first, then OnShowOver listeners run, then achievement progress is
        /// added.
        /// </summary>
        public void Victory() {
            m_btStatusIndex = 3;

            SwitchTab();

            if (m_onShowOver != null)
                m_onShowOver.Invoke();
            Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S1WinBoss, 1);
        }

        public void Failed() {

        }

        /// <summary>
        /// Entries of type Null are skipped. Without bOverlay, IDs already present under either tab
        /// are skipped. Each new item lands on the left or right tab with even chance because
        /// Random.Range on ints excludes 2. New items are not added to CollectItemDic.
        /// </summary>
        public void CreateItems(bool bOverlay) {
            if (bOverlay) { //重置
                ClearItems();
            }

            var arrItem = Vals_Season.Inst.getAllS1ItemData();
            for (int i = 0; i < arrItem.Length; i++) {
                if (arrItem[i].Type != eItemType_S1.Null) {
                    if (!bOverlay) {
                        var check = new List<CollectItem>(m_trfTab1L.GetComponentsInChildren<CollectItem>());
                        check.AddRange(m_trfTab1R.GetComponentsInChildren<CollectItem>());
                        // Find returns a CollectItem, and Unity's implicit bool conversion makes
                        // the test true when a match exists.
                        if (check.Find(x => x.ID == arrItem[i].ID)) {
                            continue;
                        }
                    }

                    Transform tr = null;
                    if (Random.Range(0, 2) == 0) {
                        tr = m_trfTab1L;
                    } else {
                        tr = m_trfTab1R;
                    }
                    var item = Instantiate(ResLoader.Load<CollectItem>("Prefabs/CollectItem"), tr);
                    item.Init();
                    item.SetItemData(arrItem[i].ID, arrItem[i].Icon, arrItem[i].Name);
                }
            }
        }

        public void ClearItems() {
            // DestroyImmediate removes items at once rather than at frame end, and any exception
            // from it is ignored.
            var check = new List<CollectItem>(m_trfTab1L.GetComponentsInChildren<CollectItem>());
            check.AddRange(m_trfTab1R.GetComponentsInChildren<CollectItem>());
            for (int i = 0; i < check.Count; i++) {
                try {
                    DestroyImmediate(check[i].gameObject);
                } catch { }
            }
        }

        void getStatu() {
            // Defaults to stage 1 when nothing is saved; a loaded stage 3 adds achievement
            // progress on every enable.
            m_btStatusIndex = Season.SeasonDataOp.getS1Data("bossStatu", 1);
            if (m_btStatusIndex == 3) {
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.S1WinBoss, 1);
            }
        }

        void saveStatu() {
            Season.SeasonDataOp.saveS1Data("bossStatu", m_btStatusIndex);
        }

        [SerializeField, HideInInspector] GameObject m_endTag;
        /// <summary>
        /// Parent of the lazily created boss skeleton; it must be set before skgBoss is first read.
        /// </summary>
        public Transform bossPos;

        public GameObject m_goFXOpenBox;

        public Transform m_trfFXSealPoint;
    }

}
