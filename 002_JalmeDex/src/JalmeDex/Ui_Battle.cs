/*
 * Drives the in-battle HUD: it shows the role or weapon level bar, the level name and progress,
 * the drop-rate panels, the kill-rate record, a monster health bar, menu hint badges and the
 * buttons that leave the fight for other screens. Unity's lifecycle ties it together. onInit wires
 * message listeners and builds the skills panel. OnEnable starts a one-second slowUpdate repeat
 * and a coroutine that walks _checkList. OnDisable stops the repeat and clears caches so the next
 * enable recomputes them. _checkList is an ordered chain of popups and tutorials, and on each tick
 * the first check that returns true ends the walk. Buttons that open another screen share one
 * pause pattern: hide this HUD, slow the game clock to 0.0001, halve music volume, stop DOTween
 * and halt loot-time cost.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DataNet;
using DG.Tweening;
using JsonFx.Json;
using Season7;
using Season;
using Season2;
using Season6;
using FENNERA;
using JalmeDex.Ads;
using MiroVex;
using Shimmer;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using JalmeDex;
using SCompet;

namespace JalmeDex
{
    public class Ui_Battle : Ui_Generic
    {
        /// <summary>
        /// Global single instance through Glb; hasInst lets callers test for it without touching
        /// Inst.
        /// </summary>
        public static Ui_Battle Inst { get { return Glb<Ui_Battle>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Battle>.hasInst; } }
        /// <summary>
        /// Raised at the end of ui_btnOpenSubUi, after the equipment screen has opened and the game
        /// is paused.
        /// </summary>
        public System.Action onOpenSubUIEvent;
        /// <summary>
        /// Static, so its listeners are not tied to one HUD instance; quitEndlessLevel raises it
        /// just before the level change back to the last normal level starts.
        /// </summary>
        public static System.Action onQuitEndlessEvent; 

        private readonly bool[] _bShowBtSeasonCard = { false, false };

        /// <summary>
        /// Created once in onInit and enabled or disabled together with the HUD in OnEnable and
        /// OnDisable; OnDestroy disables it and drops the reference.
        /// </summary>
        private UIBattleInput _uiInput;

        /// <summary>
        /// Prefab for the skills panel; onInit makes a separate instance (_uiSkills) whose
        /// visibility follows this HUD's enable state.
        /// </summary>
        [SerializeField] private Ui_Battle_Skills _uiSkillsPfb;


        [SerializeField] private Image _exp;
        /// <summary>
        /// Index 0 colours the bar for role experience and index 1 for weapon experience, as chosen
        /// in refreshRoleLv.
        /// </summary>
        [SerializeField] private Color[] _expColor;
        [SerializeField] private Image _icFrame;
        [SerializeField] private Text _lv;
        [SerializeField] private Image _weaponTypeIcon;

        /// <summary>
        /// Level info panels, one per mode; showLevelInfo and getLevelInfo pick one by its
        /// GameObject name, "levelInfo_" followed by the mode.
        /// </summary>
        [SerializeField] private Ui_Battle_LevelInfo[] _levelInfo;

        [SerializeField] private Text _levelName_boss;

        [SerializeField] private Text _levelName_next;

        [SerializeField] private Text _levelName_next_endless;

        [SerializeField] private Text _text_btnNextLevel;
        [SerializeField] private Text _text_btnNextEndless;

        [SerializeField] private GameObject _btnObj_boss;

        [SerializeField] private GameObject _btnObj_nextLevel;

        [SerializeField] private GameObject _btn_nextLevel_endless;

        [SerializeField] private GameObject _btRecFrame;
        [SerializeField] private Text _lootTimes;
        [SerializeField] private CustomUiState _lootState;
        [SerializeField] private GameObject _tagTimes;

        [SerializeField] private Text _textEndlessDrop;

        [SerializeField] private GameObject _topFrame;

        [SerializeField] private Text[] _btRec_kill;

        [SerializeField] private GameObject _killMaxHint;

        /// <summary>
        /// Named colours looked up by key in setBtRec: "normal", "hint_break", "hint_below" and
        /// "hint_below_dark".
        /// </summary>
        [SerializeField] private KeyValColor[] _colorCfg;

        [SerializeField] private GameObject _normalDropFrame;
        [SerializeField] private GameObject _btnOpenUiDungeon;
        [SerializeField] private GameObject _btnExitDungeon;
        [SerializeField] private GameObject _btnQuitEndless;
        [SerializeField] private RefGameObject _uiLevelInfo;
        [SerializeField] private RefGameObject _uiLevelInfoEndless;
        [SerializeField] private RefGameObject _uiChallengeEndless;
        [SerializeField] private LevelContentCfg[] _levelContentCfgs;
        [SerializeField] private Ui_Battle_evtState _evtState;

        //shard collect fx
        [Header("------")]
        [SerializeField] private RefGameObject _fxFlyShardClick;
        /// <summary>
        /// Fly-effect prefab pools; fxFly picks one entry at random for every sprite it spawns.
        /// </summary>
        [SerializeField] private RefGameObject[] _fxFlyShard;
        [SerializeField] private RefGameObject _fxFlyShard_hit;
        [SerializeField] private RefGameObject _fxFlyLootTimeClick;
        [SerializeField] private RefGameObject[] _fxFlyLootTime;
        [SerializeField] private RefGameObject _fxFlyLootTime_hit;
        [SerializeField] private RectTransform _fxFlyRoot;
        [SerializeField] private RectTransform _fxFlyShardEnd;
        [SerializeField] private RectTransform _fxFlyLootTimeEnd;
        [SerializeField] private RectTransform _fxFlyGemEnd;
        /// <summary>
        /// fxFly picks one curve at random per wave, and that curve bends each sprite's straight
        /// path sideways along _offDir.
        /// </summary>
        [SerializeField] private AnimationCurve[] _fxCurve;
        /// <summary>
        /// Direction of the sideways bend in anchored units; its length is scaled by the curve
        /// value and by a per-sprite factor between 0.1 and 0.3.
        /// </summary>
        [SerializeField] private Vector2 _offDir;

        [SerializeField] private SkeletonAnimation _arenaEndTime;
        [SerializeField] private UI_Common_FxFly _fxFly;

        [SerializeField] private Button _btnAuxiliary;


        [SerializeField] private GameObject _evtHighDropRate;
        [SerializeField] private Text _textHighDropRate;

        [SerializeField] private GameObject _btnExitSeaseRaceDurablity;
        [SerializeField] private UI_BattleDurabilityRaceModeTip _btDurablityTips;

        [SerializeField] private GameObject _uiDamage;

        [SerializeField] private Text _textDamage;

        [SerializeField] private Text _textDamageDesc;

        [SerializeField] private GameObject _evtBtnTime;

        [SerializeField] private Text _evtBtnTimeText;

        private Ui_Battle_Skills _uiSkills;

        [SerializeField] private CustomUiState _backPackState;
        [SerializeField] private GameObject _btnShopBtn;
        [SerializeField] private GameObject _btnGameMode;
        [SerializeField] private GameObject _btnBackPack;
        [SerializeField] private CustomUiState _headHintState;
        [SerializeField] private Text _levelEventTime;

        public GameObject _frameTL;
        public GameObject _frameTR;
        public GameObject _frameB;

        /// <summary>
        /// Root of the shared monster health bar; OnMonsterHpState looks up its "txt_tag",
        /// "monster_name" and "hp" children by name.
        /// </summary>
        public Transform ComMonsterHP;

        public Transform TranUIBattlePlayerState;

        public ui_battle_summonAI_ex ui_battle_summonAI_ex;

        private UIBattlePlayerState _uiBattlePlayerState;

        private System.Action _onEvtBtnTimeCallBack;

        /// <summary>
        /// Shard ids given first, in place of random shards, the first time the player collects
        /// shards; the rest of that award is random.
        /// </summary>
        [SerializeField] private string[] _freeShardsFirst;

        /// <summary>
        /// Incremented by each showBtRec call; a delayed show compares against it, so only the most
        /// recent call's timer can reveal the record frame.
        /// </summary>
        private int repeatTime;

        /// <summary>
        /// Handle of the colour animation started by setBtRec, kept so that a newer kill-rate
        /// change can stop the one still running.
        /// </summary>
        private IEnumerator _coColor;
        private IEnumerator _coColor_1;

        [SerializeField] private GameObject _topBg;
        [SerializeField] private Image _PlayerHeadIcon;

        private Text _textMonsterName;
        private Image _imageComMonsterHP;
        /// <summary>
        /// Monster whose health the bar currently shows; a typ 1 notification sets it, and updates
        /// for any other monster are then ignored.
        /// </summary>
        private Game_Role _currMonster;

        /// <summary>
        /// Fetches the player-state component from TranUIBattlePlayerState once and caches it;
        /// later calls return the cached reference.
        /// </summary>
        private UIBattlePlayerState GetUIBattlePlayerState()
        {
            if (_uiBattlePlayerState == null)
            {
                _uiBattlePlayerState = TranUIBattlePlayerState.GetComponent<UIBattlePlayerState>();
            }
            return _uiBattlePlayerState;
        }

        public GameObject rBtnOpenUiDungeon
        {
            get
            {
                return _btnOpenUiDungeon;
            }
        }

        /// <summary>
        /// Runs once when the HUD is set up. The input wrapper is created before OnEnable uses it.
        /// The player-state panel is initialised before its methods are registered as message
        /// listeners. InitCheckList fills _checkList before coUpdateCheckEvent can walk it.
        /// </summary>
        protected override void onInit()
        {
            if (_uiInput == null)
            {
                _uiInput = new UIBattleInput(this);
            }
            base.InitView();

            GetUIBattlePlayerState().Init();
            ComMonsterHP.SetActive(false);
            // The monster health listener receives an int type plus the monster; OnMonsterHpState
            // explains how type 1 picks the tracked monster.
            MsgGroup.AddListener<int, Game_Role>(ENotify.MonsterHpState, OnMonsterHpState);
            MsgGroup.AddListener(ENotify.LangChange, GetUIBattlePlayerState().RefreshAllBuff);
            MsgGroup.AddListener(ENotify.PlayerDie, GetUIBattlePlayerState().OnPlayerDie);
            MsgGroup.AddListener<bool, bool, bool, bool, bool, bool, bool, bool>(ENotify.PlayerHpState, GetUIBattlePlayerState().OnComPlayerHPState);
            MsgGroup.AddListener<List<Game_RoleBuff>,List<int>,List<Sprite>>(ENotify.PlayerBuffState, GetUIBattlePlayerState().OnPlayerBuffState);
            MsgGroup.AddListener<List<Game_RoleBuff>,List<float>>(ENotify.PlayerBuffDisapear, GetUIBattlePlayerState().OnPlayerBuffDisapear);

            // The boss, next-level and endless buttons start hidden; showBtnBoss and
            // showBtnNextLevel reveal them when the level reaches that point.
            Ex_GameObject.to(_btnObj_boss, false);
            Ex_GameObject.to(_btnObj_nextLevel, false);
            Ex_GameObject.to(_btn_nextLevel_endless, false);
            showBtRec(false);


            // The instance, not the prefab, is shown and hidden later; OnDestroy destroys it
            // together with this HUD.
            _uiSkills = Instantiate(_uiSkillsPfb);
            Ex_GameObject.to(_uiSkills.gameObject, false);

            Ex_GameObject.to(_arenaEndTime.gameObject, false);
            // Arena players get the frame for their arena level and everyone else gets the default
            // frame; slowUpdate repeats this choice every second.
            _icFrame.sprite = Check.isArenaUnlocked()
                ? Vals.Inst._arenaIcFrame[Game_SaveLoad.rArenaLv]
                : Vals.Inst._origIcFrame;
            _btnAuxiliary.gameObject.SetActive(false);
            _evtHighDropRate.gameObject.SetActive(false);
            _uiDamage.gameObject.SetActive(false);
            _evtBtnTime.gameObject.SetActive(false);
            _backPackRect = _backPackState.GetComponent<RectTransform>();
            // _bCheckPerks is set true at its declaration and is not assigned anywhere else in
            // this class, so this clear runs on every init.
            if (_bCheckPerks)
            {
                Game_SaveLoad.delPerksFirstState();
            }
            Game_SaveLoad.CheckCreateRoleSeasonNum();
            UpdateHead();
            InitCheckList();
            RefreshHeadHint();
            // Keeps the head badge in step with menu-state changes; OnDestroy removes this handler
            // so the event does not keep calling a destroyed HUD.
            BattleUiEventManager.Inst.onUpdateMenuState += this.RefreshHeadHint;
            Singleton<JalmeDex.Ads.SG_AdsManager>.Instance.StartAdsRoleBuff();
            // The newcomer-rank button is hooked into slowUpdate only when the rank state asks for
            // a refresh at init time.
            if(NewcomerRankState.isNeedRefresh)
            {
                _onSlowUpdate += CheckNewComerRank;
            }

        }

        /// <summary>
        /// Hides the given button in season competition mode and shows it otherwise.
        /// </summary>
        private void CheckBtnShow(GameObject btnObj)
        {
            btnObj.SetActive(!Game_SaveLoad.inSeasonCompet);
        }

        /// <summary>
        /// Shows the high-drop-rate banner only while boosted time remains and the current level is
        /// infinite. It restarts the countdown coroutine, stopping any earlier one so that two
        /// never tick the same counter. Nothing happens while the HUD object is inactive.
        /// </summary>
        public void checkShowHighDropRate()
        {
            if (!gameObject.activeSelf) return;
            if (Game_SaveLoad.rwHighDropRate > 0 && Game_Level.rwInst != null && Game_Level.rwInst.rIsInfinite)
            {
                _evtHighDropRate.gameObject.SetActive(true);
                Ex.textSet(_textHighDropRate, string.Format(Ex.local("ui_rollMsg_highDropRate"), GetTimeStr(Game_SaveLoad.rwHighDropRate)), LangPack.rFontL);
                if (_coRefreshHighDropRateTime != null) StopCoroutine(_coRefreshHighDropRateTime);
                _coRefreshHighDropRateTime = coRefreshHighDropRateTime();
                StartCoroutine(_coRefreshHighDropRateTime);
            }
            else
            {
                _evtHighDropRate.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Seconds left until the next one-second tick of the high-drop-rate counter.
        /// </summary>
        private float timeStamp;

        private IEnumerator _coRefreshHighDropRateTime;
        /// <summary>
        /// Counts Game_SaveLoad.rwHighDropRate down in whole seconds and saves after each
        /// decrement. Time.deltaTime is scaled, so while a menu slows the game clock to 0.0001 the
        /// countdown all but stops. The loop hides the banner when the boost runs out, when the
        /// level is no longer infinite, or when Check.isLevelDropLow turns false.
        /// </summary>
        private IEnumerator coRefreshHighDropRateTime()
        {
            while (true)
            {
                // this == null is Unity's destroyed-object test; yield break skips the banner
                // cleanup below because those objects may already be gone.
                if (Game_Level.rwInst == null || this == null) yield break;

                if (Game_SaveLoad.rwHighDropRate <= 0 || !Game_Level.rwInst.rIsInfinite || !Check.isLevelDropLow)
                    break;

                // Example: a frame of 0.016 s lowers timeStamp from 0.5 to 0.484. Once it is no
                // longer above zero, the next frame resets it to 1 and takes one second off the
                // saved counter.
                if (timeStamp > 0f)
                {
                    timeStamp -= Time.deltaTime;
                }
                else
                {
                    timeStamp = 1f;
                    Game_SaveLoad.rwHighDropRate--;
                    Ex.textSet(_textHighDropRate, string.Format(Ex.local("ui_rollMsg_highDropRate"), GetTimeStr(Game_SaveLoad.rwHighDropRate)));
                    Game_SaveLoad.save();
                }
                yield return null;
            }
            timeStamp = 0f;
            _evtHighDropRate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Formats a second count as minutes and seconds with at least two digits each: 125 gives
        /// "02:05" and 3600 gives "60:00", because hours are not split out.
        /// </summary>
        private string GetTimeStr(int time)
        {
            int m = time / 60;
            int s = time % 60;
            return string.Format("{0:#00}:{1:#00}", m, s);
        }


        /// <summary>
        /// Releases what onInit created: it disables input, destroys the separate skills panel,
        /// unsubscribes RefreshHeadHint and drops the slow-update hooks.
        /// </summary>
        private void OnDestroy()
        {
            _uiInput.Disable();
            _uiInput = null;
            if (_uiSkills != null)
            {
                Ex_GameObject.safeDestory(_uiSkills.gameObject);
            }
            BattleUiEventManager.Inst.onUpdateMenuState -= this.RefreshHeadHint;
            _onSlowUpdate = null;
        }

        /// <summary>
        /// Each time the HUD appears, it hides the transient damage and timer widgets, refreshes
        /// once at once, then repeats slowUpdate every second and restarts the check coroutine.
        /// CancelInvoke and StopCoroutine come first so that enabling again does not stack
        /// duplicate repeats.
        /// </summary>
        private void OnEnable()
        {
            _uiInput.Enable();
            rUiDamage.gameObject.SetActive(false);
            rEvtBtnTimeGo.gameObject.SetActive(false);
            slowUpdate();

            CancelInvoke("slowUpdate");
            InvokeRepeating("slowUpdate", 1f, 1f);
            StopCoroutine("coUpdateCheckEvent");
            StartCoroutine("coUpdateCheckEvent");

            if (_uiSkills != null)
            {
                Ex_GameObject.to(_uiSkills.gameObject, true);
            }

            // Tells the save layer that the player is entering the level after the furthest one
            // reached.
            Game_SaveLoad.enterNewLevel(Game_SaveLoad.rwReachLevel + 1);
            checkShowHighDropRate();

            CheckMenuState();
        }

        /// <summary>
        /// Undoes OnEnable and closes the tips and popups tied to the battle view. Resetting the
        /// magic-book cache and hint time to -1 makes CheckMagicBookState recompute them on the
        /// next enable.
        /// </summary>
        private void OnDisable()
        {
            _uiInput.Disable();
            Shimmer.Singleton<UIManager>.I.Close<UITips>();
            _uiBattlePlayerState.CloseBuffClickState();
            _magicBookPointCache = -1;
            _nextHintTime = -1;

            CancelInvoke("slowUpdate");

            if (_uiSkills != null)
            {
                Ex_GameObject.to(_uiSkills.gameObject, false);
            }
            
            // The level-info and endless panels are destroyed rather than hidden, so they are
            // built fresh when reopened.
            Ex_GameObject.to(_arenaEndTime.gameObject, false);
            if (Glb<Ui_LevelInfo>.hasInst)
            {
                Glb<Ui_LevelInfo>.Inst.ui_destroy();
            }
            if (Glb<Ui_EndlessChallenge>.hasInst)
            {
                Glb<Ui_EndlessChallenge>.Inst.ui_destroy();
            }
            if (Glb<Ui_LevelInfoEndless>.hasInst)
            {
                Glb<Ui_LevelInfoEndless>.Inst.ui_destroy();
            }
            // Unity stops this object's coroutines when it is deactivated, so the daily-window
            // handle is cleared to let ShowDailyWindow start the sequence again later.
            _coShowDailyWindow = null;
        }

        public GameObject rTopFrame
        {
            get { return _topFrame; }
        }


        /// <summary>
        /// Writes the same name into every level-info panel that has a name label and into the
        /// boss, next-level and endless labels. It then refreshes the dungeon buttons, because a
        /// new name comes with a new level.
        /// </summary>
        public void setLevelName(string levelName)
        {
            foreach (var item in _levelInfo)
            {
                if (item._levelName != null) Ex.textSet(item._levelName, levelName);
            }
            Ex.textSet(_levelName_boss, levelName);
            Ex.textSet(_levelName_next, levelName);
            Ex.textSet(_levelName_next_endless, levelName);
            refreshDungeonBtn();
        }

        /// <summary>
        /// Sets the progress fill on every panel, hidden ones included, so switching modes shows
        /// the current value; the default of 1 means full.
        /// </summary>
        public void setLevelBar(float rate = 1f)
        {
            foreach (var item in _levelInfo)
            {
                item.SetLevelBarFilAmount(rate);
            }
        }

        /// <summary>
        /// Activates only the panel named "levelInfo_" plus the mode and hides the rest; for
        /// example, mode "boss" shows "levelInfo_boss". A "base" request inside an endless level
        /// shows "levelInfo_endless" instead. If no panel matches, all of them end up hidden.
        /// </summary>
        public void showLevelInfo(string mode)
        {
            if (mode == "base" && Check.isInEndlessLevel)
            {
                mode = "endless";
            }

            var childName = string.Format("levelInfo_{0}", mode);

            foreach (var item in _levelInfo)
            {
                if (item.name != childName)
                {
                    Ex_GameObject.to(item.gameObject, false);
                }
            }

            var val = Ex.find(_levelInfo, (val) => { return val.name == childName; });
            if (val != null)
            {
                Ex_GameObject.to(val.gameObject, true);
            }
        }

        /// <summary>
        /// Uses the same name mapping as showLevelInfo, including the base-to-endless switch, but
        /// only looks the panel up and changes no visibility.
        /// </summary>
        public Ui_Battle_LevelInfo getLevelInfo(string mode)
        {
            if (mode == "base" && Check.isInEndlessLevel)
            {
                mode = "endless";
            }

            var childName = string.Format("levelInfo_{0}", mode);
            return Ex.find(_levelInfo, (val) => { return val.name == childName; });
        }

        public LevelContentCfg[] rLevelContentCfgs
        {
            get { return _levelContentCfgs; }
        }

        public Ui_Battle_evtState rEvtState
        {
            get { return _evtState; }
        }

        public void showBtnBoss(bool bShow)
        {
            Ex_GameObject.to(_btnObj_boss, bShow);
        }

        public void showBtnQuitEndless(bool bShow)
        {
            Ex_GameObject.to(_btnQuitEndless, bShow);
        }

        /// <summary>
        /// The player counts as in endless mode once the furthest level reached is at or past the
        /// number of normal levels; with 100 normal levels, reach 100 shows the endless button
        /// instead of the normal one. When a button is shown, its label gets a language-change
        /// handler that formats the localised text with the last level id plus one.
        /// </summary>
        public void showBtnNextLevel(bool bShow)
        {
            var isInEndlessModel = Game_SaveLoad.rwReachLevel >= Vals.Inst.getTotalNormalLevelCount();
            Ex_GameObject.to(_btnObj_nextLevel, bShow && !isInEndlessModel);
            // With two plain bool operands, & gives the same result as &&.
            Ex_GameObject.to(_btn_nextLevel_endless, bShow & isInEndlessModel);

            if (bShow)
            {
                var text = isInEndlessModel ? _text_btnNextEndless : _text_btnNextLevel;
                text.GetComponent<LangPack_Comp>().setOnLangChange((text_, origText) => { Ex.textSet(text_, string.Format(Ex.local(origText), Vals.Inst.getLastLevelId() + 1), LangPack.rFontL); });
            }
        }

        /// <summary>
        /// Warns when the current level requires a role level the player has not reached; a block
        /// level of 0 or less means no requirement.
        /// </summary>
        public void ui_levelBlock()
        {
            int blockLv = Game_Level.rwInst.rData._blockBelowLv;
            if (blockLv > 0 && Game_SaveLoad.rwRoleLv < blockLv)
            {
                Ex.showTip(Ex.local("ui_battle_levelBlockHint"), Color.yellow);
            }
        }

        /// <summary>
        /// Updates the level label and the experience bar. Below the role cap it shows role level
        /// and experience. At the cap with no main weapon it shows "Lv Max" and a full bar. At the
        /// cap with a weapon it shows that weapon's level and experience, its type icon and the
        /// second bar colour. Any experience that reaches the upgrade threshold is spent through
        /// Game_ExFunc.checkPlayerUpgrade.
        /// </summary>
        public void refreshRoleLv()
        {
            if (!Game_SaveLoad.rIsRoleLvFull)
            {
                var roleLv = Game_SaveLoad.rwRoleLv;
                var exp = Game_SaveLoad.rwExp;

                // A non-zero offset is taken off the displayed experience. The displayed level
                // steps down when the offset is larger than the experience in the current level,
                // and at level 1 the displayed experience stops at 0.
                if (Game_SaveLoad.rwRoleExpOffset != 0)
                {
                    var to = Game_SaveLoad.rwRoleExpOffset;
                    while (to > 0)
                    {
                        // Simple case: experience 80 with an offset of 30 shows 50 on the same
                        // level.
                        if (exp - to >= 0)
                        {
                            exp -= to;
                            to = 0;
                        }
                        else
                        {
                            if (roleLv <= 1)
                            {
                                exp = 0;
                                break;
                            }
                            roleLv--; roleLv = Ex.max(roleLv, 1);
                            to -= exp;
                            exp = Vals.Inst.getPlayerUpgradeExp(roleLv - 1) - to;
                        }
                    }
                }

                // Each pass reads the threshold from the saved role level, not from the local
                // copy, so it uses whatever level the save holds after the previous upgrade call.
                while (Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1) <= exp)
                {
                    exp -= Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);
                    Game_ExFunc.checkPlayerUpgrade(true);
                }

                _weaponTypeIcon.gameObject.SetActive(false);
                _exp.color = _expColor[0];
                // The label and fill are written only when they change, so unchanged values cause
                // no text or layout rebuild on each one-second refresh.
                var lvText = string.Format("Lv {0}", roleLv);
                if (_lv.text != lvText) Ex.textSet(_lv, lvText);
                int lvBound = Vals.Inst.getPlayerUpgradeExp(roleLv - 1);
                // The fill is the share of the current level's threshold; for example, 50 of 200
                // gives 0.25.
                var valExp = (float)exp / lvBound;
                if (_exp.fillAmount != valExp) _exp.fillAmount = valExp;
            }
            else if (Game_SaveLoad.rMainEquipType == eWeaponType.empty)
            {
                _weaponTypeIcon.gameObject.SetActive(false);
                _exp.color = _expColor[0];
                if (_lv.text != "Lv Max") Ex.textSet(_lv, "Lv Max");
                // Any fill below 0.9999 counts as not full; the tolerance keeps float rounding
                // from rewriting the value every second.
                if (_exp.fillAmount < 0.9999f) _exp.fillAmount = 1f;
            }
            else
            {
                // Weapon branch: the offset handling is the same as above, but thresholds come
                // from getWeaponUpgradeExp indexed by the level itself rather than by level minus
                // one.
                var roleLv = Game_SaveLoad.rwCurWeaponLv;
                var exp = Game_SaveLoad.rwCurWeaponExp;

                if (Game_SaveLoad.rwRoleExpOffset != 0)
                {
                    var to = Game_SaveLoad.rwRoleExpOffset;
                    while (to > 0)
                    {
                        if (exp - to >= 0)
                        {
                            exp -= to;
                            to = 0;
                        }
                        else
                        {
                            if (roleLv <= 1)
                            {
                                exp = 0;
                                break;
                            }
                            roleLv--; roleLv = Ex.max(roleLv, 1);
                            to -= exp;
                            exp = Vals.Inst.getWeaponUpgradeExp(roleLv) - to;
                        }
                    }
                }

                while (Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv) <= exp)
                {
                    exp -= Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv);
                    Game_ExFunc.checkPlayerUpgrade(true);
                }

                // The icon is chosen by using the weapon type's enum value as an index into
                // rWeaponTypeIcons.
                _weaponTypeIcon.sprite = Vals.Inst.rWeaponTypeIcons[(int)Game_SaveLoad.rMainEquipType];
                _weaponTypeIcon.gameObject.SetActive(true);
                _exp.color = _expColor[1];
                var lvText = string.Format("Lv {0}", roleLv);
                if (_lv.text != lvText) Ex.textSet(_lv, lvText);
                int lvBound = Vals.Inst.getWeaponUpgradeExp(roleLv);
                var valExp = (float)exp / lvBound;
                // At the weapon's cap, the label switches to "Lv Max" and the bar shows full
                // whatever the stored experience is.
                if (Game_SaveLoad.rIsWeaponLvFull(Game_SaveLoad.rMainEquipType))
                {
                    if (_lv.text != "Lv Max") Ex.textSet(_lv, "Lv Max");
                    valExp = 1f;
                }
                if (_exp.fillAmount != valExp) _exp.fillAmount = valExp;
            }
        }

        /// <summary>
        /// Extra work appended to slowUpdate; onInit may add CheckNewComerRank here, and OnDestroy
        /// clears it.
        /// </summary>
        private UnityAction _onSlowUpdate;

        /// <summary>
        /// Once-a-second refresh driven by InvokeRepeating, and run once on enable. It does nothing
        /// outside a level or without a player. Otherwise it refreshes the level bar, menu badges,
        /// head frame, backpack state, perk checks and drop panels, and runs any extra hooks last.
        /// </summary>
        public void slowUpdate()
        {
            if (!Game_Level.rIsInLevel)
            {
                return;
            }

            if (Game_Level.rwInst.rPlayer == null)
            {
                return;
            }
            this.refreshRoleLv();
            CheckMenuState();
            if (Check.isArenaUnlocked())
            {
                _icFrame.sprite = Vals.Inst._arenaIcFrame[Game_SaveLoad.rArenaLv];
            }
            else
            {
                _icFrame.sprite = Vals.Inst._origIcFrame;
            }

            this.uiBtnPackRefresh();
            this.checkShowHintBtn();
            // Reapplies the last requested drop-panel state so it follows level changes, such as
            // entering an endless or low-drop level.
            this.showBtRec(this._bShowBtRec);
            _onSlowUpdate?.Invoke();
        }

        /// <summary>
        /// If the level-bar guide is not complete, this slows time nearly to a stop, starts the
        /// guide coroutine and returns true, so no later check runs this tick.
        /// </summary>
        private bool guide_levelBar()
        {
            if (Game_SaveLoad.isGuideComplete("_guide_levelBar"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuidelevelBar());
            return true;
        }
        /// <summary>
        /// Asks the season-competition battle manager for rank rewards with no callback; once
        /// hasCheckRankReward is set, the check falls through.
        /// </summary>
        private bool CheckSCRankReward()
        {
            if (ASingleton<SCBattleManager>.instance.hasCheckRankReward)
            {
                return false;
            }
            ASingleton<SCBattleManager>.instance.CheckGetRankReward(null);
            return true;
        }
        private bool CheckSCGuid()
        {
            if (Game_SaveLoad.inSeasonCompet)
            {
                return false;
            }
            return SCompet.SCGuideEnter.CheckGuide();
        }
        private bool CheckSeasonRacePop()
        {
            if (Game_SaveLoad.inSeasonCompet)
            {
                return false;
            }
            return SCEEnterPopCanvas.CheckPop();
        }

        /// <summary>
        /// The backpack-full guide waits until the first-pop window sequence is over and at least
        /// one temporary item exists.
        /// </summary>
        private bool guide_bakcpackFull()
        {
            if (Game_SaveLoad.isGuideComplete("_guide_bakcpackFull") || Game_SaveLoad._rtIsFirstPopWindows || Game_SaveLoad.getAllTempItemCount() <= 0) return false;
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideBakcpackFull());
            return true;
        }

        /// <summary>
        /// Ordered checks walked by coUpdateCheckEvent, earlier entries first. Each returns true
        /// when it has opened something, and that stops the walk for the current tick.
        /// </summary>
        public List<System.Func<bool>> _checkList = new List<System.Func<bool>>();

        /// <summary>
        /// Cleared and rebuilt, so calling it again does not duplicate entries. The newcomer-rank
        /// award check is added only if the rank state at this moment is before Showing; a later
        /// state change does not add it.
        /// </summary>
        private void InitCheckList()
        {
            _checkList.Clear();
            _checkList.Add(CheckSeasonRacePop);
            _checkList.Add(guide_levelBar);
            _checkList.Add(guide_smelt);
            _checkList.Add(guide_perk);
            _checkList.Add(guide_login);
            _checkList.Add(guide_Breakup);
            _checkList.Add(guide_autoFindPath);
            _checkList.Add(CheckCloseNoManaConsumptionGuide);
            _checkList.Add(guide_settingsForum);
            _checkList.Add(checkS2DeptCount);
            _checkList.Add(ShowS2Window);
            _checkList.Add(ShowDailyWindow);
            _checkList.Add(checkReviewGuide);
            _checkList.Add(checkShowAreaGuide);
            _checkList.Add(checkShowSeasonReturnBox);
            _checkList.Add(CheckS7);
            _checkList.Add(CheckSCGuid);
            _checkList.Add(CheckSCRankReward);
            if(NewcomerRankState.rwState < eNewcomerRankState.Showing)
            {
                _checkList.Add(CheckNewComerRankAward);
            }
            _checkList.Add(guide_bakcpackFull);
            _checkList.Add(guide_s6Tool);
            _checkList.Add(guide_seasonView);
            _checkList.Add(guide_s2);
        }

        private bool _bCheckPerks = true;

        private readonly WaitForSeconds _checkInterval = new WaitForSeconds(0.3f);
        /// <summary>
        /// WaitForSeconds counts scaled time, so while the game clock is slowed to 0.0001 the next
        /// tick is far off; the timeScale guard below also skips the walk in that state.
        /// </summary>
        private IEnumerator coUpdateCheckEvent()
        {
            while (true)
            {
                if (!Game_Level.isInLoading() && !Game_GlbFunc.isScreenLocked())
                {
                    // The walk runs only in a normal level with no special mode object, with a
                    // player, outside any guide and with time running, so a guide already on
                    // screen is not started twice.
                    if (Game_Level.rwInst && Ex.isNull(Game_Level.rwInst.rMode) && Game_Level.rwInst.rPlayer != null && !Ui_Guide.isInGuide() && Time.timeScale > 0.01f)
                    {
                        for (int index = 0; index < _checkList.Count; index++)
                        {
                            if (_checkList[index]())
                            {
                                break;
                            }
                        }
                    }
                }
                yield return _checkInterval;
            }
        }



        /// <summary>
        /// Level-bar tutorial. A player still named "Player" is first asked for a nickname, then
        /// sees a confirmation with the new name highlighted and must tap to continue. The guide
        /// then points at the "levelBar" rect. Tapping there restores time and marks the guide
        /// complete, which stops guide_levelBar from firing again.
        /// </summary>
        private IEnumerator coGuidelevelBar()
        {
            if (Game_SaveLoad.rwRoleName == "Player")
            {
                bool isInput = true;
                Game_ExFunc.sendGa("Process", "guide", "nickName");
                Ui_Guide.showGuide(new GuideInfos("ui_guide_nickname")
                {
                    opType = GuideOpType.NoOp,
                    posType = GuidePos.LeftUp,
                    OnInputCfm = (string newName) =>
                    {
                        isInput = false;
                        Game_SaveLoad.rwRoleName = newName;
                        Game_SaveLoad.save(false);
                    },
                });
                while (isInput)
                {
                    yield return null;
                }
                string nameText = Ex.local("ui_guide_nickname_ok").Replace("{nickname}", "<color=#f0aa13>" + Game_SaveLoad.rwRoleName + "</color>");
                bool isguide = true;
                Ui_Guide.showGuide(new GuideInfos(nameText)
                {
                    opType = GuideOpType.NoOp,
                    onOpSucc = (PointerEventData eventData) =>
                    {
                        isguide = false;
                    },
                    isMask = true
                });
                while (isguide)
                {
                    yield return null;
                }
            }

            Vector3 opArea0 = Ui_Guide_PosList.getRect("levelBar").position;
            // opArea pairs a position with a 300 by 60 extent; the other guides here use square
            // extents of 50, 100 or 110.
            Vector3 opArea1 = new Vector3(300, 60);

            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_hintLevelProc")
            {
                posType = GuidePos.LeftDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Game_ExFunc.timeScaleSet(1f);
                    Game_SaveLoad.setGuideComplete("_guide_levelBar");
                    Game_ExFunc.sendYbEventStatistics("custom", "guide_2");
                }
            });
        }

        /// <summary>
        /// Breakup guide: it runs once breakup is unlocked until the "_guide_breakup" key is set,
        /// and its last step opens the equipment screen.
        /// </summary>
        private bool guide_Breakup()
        {
            if (!Check.isBreakupUnlocked() || Game_SaveLoad.isGuideComplete("_guide_breakup"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideBreakup());
            return true;
        }

        private RectTransform _backPackRect;

        public RectTransform rBackPackRect
        {
            get
            {
                return _backPackRect;
            }
        }


        /// <summary>
        /// Two steps: an info bubble dismissed by any tap, then a pointer at the backpack button.
        /// Tapping the button plays the click sound and opens the equipment screen through
        /// ui_btnOpenSubUi.
        /// </summary>
        private IEnumerator coGuideBreakup()
        {
            bool isOk = false;

            isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_breakup_1")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }

            // The position is read after the first step, so it matches the layout at that moment.
            Vector3 opArea0 = rBackPackRect.position;
            Vector3 opArea1 = new Vector3(50, 50);

            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_breakup_2")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[]{
                    opArea0
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnOpenSubUi();
                }
            });
        }
        /// <summary>
        /// Same two-step shape as coGuideBreakup, using the backpack-full texts.
        /// </summary>
        private IEnumerator coGuideBakcpackFull()
        {
            bool isOk = false;

            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bakcpackFull_1")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }

            Vector3 opArea0 = rBackPackRect.position;
            Vector3 opArea1 = new Vector3(50, 50);

            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bakcpackFull_2")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[]{
                    opArea0
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnOpenSubUi();
                }
            });
        }

        /// <summary>
        /// Shown once the role is within five levels of the new power skill level, the active-skill
        /// guide is done, and some active skill has a button in the skills panel. The guide points
        /// at the first such skill. If any condition fails, it returns false without pausing.
        /// </summary>
        public bool CheckCloseNoManaConsumptionGuide()
        {
            if (Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._newPowerSkillLv - 5)
            {
                return false;
            }
            if (!Game_SaveLoad.isGuideComplete("_guide_skillType_active"))
            {
                return false;
            }
            if (Game_SaveLoad.isGuideComplete("_guide_closeNoManaConsumption"))
            {
                return false;
            }
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
            {
                return false;
            }

            var rtSkills = Game_Level.rwInst.rPlayer.rRtSkills;
            if (rtSkills == null || rtSkills.Count <= 0) return false;
            Game_RoleSkill skill = null;
            for (int i = 0; i < rtSkills.Count; i++)
            {
                if (rtSkills[i] == null)
                    continue;

                if (rtSkills[i].rSkillIconType == eSkillIconType.active)
                {
                    // Without the skills panel there is no button to point at, so the check gives
                    // up at the first active skill it meets.
                    if (!Glb<Ui_Battle_Skills>.hasInst)
                    {
                        return false;
                    }
                    if (Glb<Ui_Battle_Skills>.Inst.getSkillBtn(rtSkills[i]) != null)
                    {
                        skill = rtSkills[i];
                        break;
                    }
                }
            }
            if (skill == null) return false;

            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideCloseNoManaConsumption(skill));
            return true;
        }

        /// <summary>
        /// Waits one frame, then picks the text by level. With a new power skill level of 30,
        /// levels 25 to 29 get text _1 and level 30 and above get _2. If the button has vanished,
        /// time is restored and no guide is shown, so the guide stays incomplete and can fire
        /// again.
        /// </summary>
        private IEnumerator coGuideCloseNoManaConsumption(Game_RoleSkill skill)
        {
            yield return null;
            string text = "";
            if (Game_SaveLoad.rwRoleLv >= Vals.Inst._exVals._newPowerSkillLv - 5 && Game_SaveLoad.rwRoleLv < Vals.Inst._exVals._newPowerSkillLv)
            {
                text = "ui_guide_msg_CloseNoManaConsumption_1";
            }
            else
            {
                text = "ui_guide_msg_CloseNoManaConsumption_2";
            }
            Ui_Battle_SkillBtn btn = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(skill);
            if (btn == null)
            {
                Game_ExFunc.timeScaleSet(1f);
                yield break;
            }

            Vector3 opArea0 = btn.transform.position;
            Vector3 opArea1 = new Vector3(110, 110);
            Ui_Guide.showGuide(new GuideInfos(text)
            {
                opType = GuideOpType.OpArea,
                posType = GuidePos.LeftUp,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Game_ExFunc.timeScaleSet(1f);
                    Game_SaveLoad.setGuideComplete("_guide_closeNoManaConsumption");
                }
            });
        }

        /// <summary>
        /// Forum guide, skipped in the jp version and below reached level 40; its tap opens the
        /// menu at the forum guide.
        /// </summary>
        private bool guide_settingsForum()
        {
            if(Vals.Inst._versionType._curVersion == versionType.jp)
            {
                return false;
            }
            if (Game_SaveLoad.rwReachLevel < 40)
            {
                return false;
            }
            if (Game_SaveLoad.isGuideComplete("_guide_settingsForum"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideSettingsForum());
            return true;
        }

        private IEnumerator coGuideSettingsForum()
        {
            // Waits for the end of the frame so the head icon's position is settled before it is
            // used as the tap area.
            yield return new WaitForEndOfFrame();
            Vector3 opArea0 = _PlayerHeadIcon.transform.position;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_settingsForum_1")
            {
                posType = GuidePos.RightCenter_Up,
                opArea = new Vector3[]{
                    opArea0,
                    new Vector3(110, 110)
                },
                hintPos = new Vector3[]{
                    opArea0,
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnMenu();
                    Glb<Ui_Menu>.Inst.OpenGuideForum();
                }
            });
        }

        /// <summary>
        /// Season view guide: an info bubble, then a tap on the head icon that opens the menu at
        /// its season guide.
        /// </summary>
        private bool guide_seasonView()
        {
            if (!Check.isSeasonUnlocked() || Game_SaveLoad.isGuideComplete("_guide_seasonView"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideSeasonView());
            return true;
        }

        private IEnumerator coGuideSeasonView()
        {
            yield return new WaitForEndOfFrame();
            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_seasonView")
            {
                opType = GuideOpType.NoOp,
                posType = GuidePos.RightCenter_Up,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }
            Vector3 opArea0 = _PlayerHeadIcon.transform.position;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_seasonView_1")
            {
                posType = GuidePos.RightCenter_Down,
                opArea = new Vector3[]{
                            opArea0,
                            new Vector3(110, 110)
                        },
                hintPos = new Vector3[]{
                            opArea0,
                        },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnMenu();
                    Glb<Ui_Menu>.Inst.OpenGuideSeason();
                }
            });
        }
        /// <summary>
        /// Forge guide: the two info bubbles _forge_1 and _forge_2, then a pointer at the backpack.
        /// </summary>
        private bool guide_smelt()
        {

            if (!Check.isSmeltUnlocked() || Game_SaveLoad.isGuideComplete("_guide_smelt"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideSmelt());
            return true;
        }

        private IEnumerator coGuideSmelt()
        {
            bool isOk = false;
            Game_ExFunc.sendGa("Process", "guide", "forge");
            for (int index = 0; index < 2; index++)
            {
                // isOk is reset before each bubble, so the loop waits for a fresh tap on every
                // one.
                isOk = false;
                Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_forge_" + (index + 1))
                {
                    posType = GuidePos.RightDown,
                    opType = GuideOpType.NoOp,
                    onOpSucc = (PointerEventData eventData) =>
                    {
                        isOk = true;
                    }
                });
                while (!isOk)
                {
                    yield return null;
                }
            }
            Vector3 opArea0 = rBackPackRect.position;
            Vector3 opArea1 = new Vector3(50, 50);
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_forge_3")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[]{
                    opArea0
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnOpenSubUi();
                }
            });
        }

        /// <summary>
        /// If auto path-finding is already on, the guide is marked complete without being shown.
        /// </summary>
        private bool guide_autoFindPath()
        {
            if (!Check.isAutoFindPathUnlocked() || Game_SaveLoad.isGuideComplete("_guide_autoFindPath"))
            {
                return false;
            }
            if (Game_SaveLoad.autoFindPath)
            {
                Game_SaveLoad.setGuideComplete("_guide_autoFindPath");
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideAutoFindPath());
            return true;
        }

        private IEnumerator coGuideAutoFindPath()
        {
            yield return new WaitForEndOfFrame();
            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_autoFindPath1")
            {
                posType = GuidePos.RightCenter_Up,
                opType = GuideOpType.NoOp,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }
            isOk = false;
            Vector3 opArea0 = _PlayerHeadIcon.transform.position;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_autoFindPath2")
            {
                posType = GuidePos.RightCenter_Up,
                opArea = new Vector3[]{
                            opArea0,
                            new Vector3(110, 110)
                        },
                hintPos = new Vector3[]{
                            opArea0,
                        },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnMenu();
                    Glb<Ui_Menu>.Inst.OpenGuideAutoFindPath();
                }
            });
        }

        /// <summary>
        /// Perk guide; its last step also passes EInputAction.Pack to showGuide, alongside the
        /// backpack tap area.
        /// </summary>
        private bool guide_perk()
        {
            if (!Check.isPerkUnlocked() || Game_SaveLoad.isGuideComplete("_guide_perk"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuidePerk());
            return true;
        }

        private IEnumerator coGuidePerk()
        {
            yield return new WaitForEndOfFrame();
            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_perkTalk1")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                isMask = true,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }
            Vector3 opArea0 = rBackPackRect.position;
            Vector3 opArea1 = new Vector3(50, 50);
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_openPack_perk")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[]{
                    opArea0
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnOpenSubUi();
                }
            }, EInputAction.Pack);
        }

        /// <summary>
        /// Ghost guide. It is marked complete without being shown when the player already has
        /// groups on the current page or has free members.
        /// </summary>
        private bool guide_s2()
        {
            if (!Check.isGhostUnlocked())
            {
                return false;
            }
            if (Game_SaveLoad.isGuideComplete("_hint_unlockGhost"))
            {
                return false;
            }
            if (Season2Data.Data.nowPage.groups.Count > 0)
            {
                Game_SaveLoad.setGuideComplete("_hint_unlockGhost");
                return false;
            }
            if (Season2Data.Data.freeMembers.Count > 0)
            {
                Game_SaveLoad.setGuideComplete("_hint_unlockGhost");
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideS2());
            return true;
        }

        private IEnumerator coGuideS2()
        {
            yield return new WaitForEndOfFrame();
            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bttle_ghost_1")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                isMask = true,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }
            Vector3 opArea0 = rBackPackRect.position;
            Vector3 opArea1 = new Vector3(50, 50);
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bttle_ghost_2")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[]{
                    opArea0
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnOpenSubUi();
                }
            }, EInputAction.Pack);
        }

        /// <summary>
        /// Public, so other code can trigger the S6 tool guide; its second step points at the
        /// dungeon button and opens the game-mode screen at the S6 guide.
        /// </summary>
        public bool guide_s6Tool()
        {
            if (!Check.isS6Unlocked() || S6Data.Data.IsfinishToolGuide())
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);

            StartCoroutine(coGuideS6Tool());

            return true;
        }

        private IEnumerator coGuideS6Tool()
        {
            yield return new WaitForEndOfFrame();
            bool isOk = false;

            Ui_Guide.showGuide(new GuideInfos("s6_guideTool_1")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                animDataId = 0,
                isMask = true,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });

            while (!isOk)
            {
                yield return null;
            }

            Vector3 opArea0 = rBtnOpenUiDungeon.transform.position;
            Vector3 opArea1 = new Vector3(50, 50);
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_s6_2")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]
                {
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[] { opArea0 },
                animDataId = 0,
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    // Goes through Glb rather than this, so the callback acts on whichever HUD
                    // instance is global when the tap happens.
                    Glb<Ui_Battle>.Inst.ui_btnGameModeUi();
                    Glb<Ui_GameMode>.Inst.ShowGuide(eGameMode.S6, 0);
                }
            });
        }

        /// <summary>
        /// S7 checks in order: the enter guide, then a notice for a player no longer in a gang (it
        /// clears oldGangId and saves), then the received-invite canvas. Only the guide and the
        /// invite canvas stop the check walk; the notice returns false after its tip.
        /// </summary>
        private bool CheckS7()
        {
            if(!Check.isS7Unlocked())
            {
                return false;
            }
            if(Season7.S7EnterGuide.CheckGuide())
            {
                return true;
            }
            if(!Season7.S7Data.Data.HasGang() && Season7.S7Data.Data.self.oldGangId > 0)
            {
                Season7.S7Data.Data.self.oldGangId = 0;
                Season7.S7Dao.Save(false);
                Ex.showTip(Ex.local("s7_tip_kicked"));
            }
            if(Season7.S7Data.Data.inviteMeList.Count > 0 && !Season7.S7Data.Data.hasShowInviteMe && !Season7.S7Data.Data.HasGang())
            {
                AComCanvas<S7ReceivedInviteCanvas>.instance.Show();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public entry point for the build recommendation guide. Unlike the list checks, it guards
        /// itself against starting inside another guide.
        /// </summary>
        public void GuideBDRecommendation()
        {
            if (Ui_Guide.isInGuide())
            {
                return;
            }
            if (Game_SaveLoad.isGuideComplete("_key_BDRecommendation_guide"))
            {
                return;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            StartCoroutine(coGuideBDRecommendation());
        }

        private IEnumerator coGuideBDRecommendation()
        {
            yield return new WaitForEndOfFrame();
            bool isOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bdRecommend1")
            {
                posType = GuidePos.RightCenter_Up,
                opType = GuideOpType.NoOp,
                onOpSucc = (PointerEventData eventData) =>
                {
                    isOk = true;
                }
            });
            while (!isOk)
            {
                yield return null;
            }
            isOk = false;
            Vector3 opArea0 = _PlayerHeadIcon.transform.position;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bdRecommend2")
            {
                posType = GuidePos.RightCenter_Up,
                opArea = new Vector3[]{
                    opArea0,
                    new Vector3(110, 110)
                },
                hintPos = new Vector3[]{
                    opArea0,
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnMenu();
                    Glb<Ui_Menu>.Inst.OpenGuideBDRecommendation();
                }
            });
        }

        /// <summary>
        /// Login guide, skipped for the jp, sea and tw versions, for email logins, below the guide
        /// level and once completed.
        /// </summary>
        private bool guide_login()
        {
            if (Vals.Inst._versionType._curVersion == versionType.jp ||
                Vals.Inst._versionType._curVersion == versionType.sea ||
                Vals.Inst._versionType._curVersion == versionType.tw)
            {
                return false;
            }
            if (Ex_DataNetOp._rIsEmailLogin)
            {
                return false;
            }
            if (!Check.isReachGuideLevel())
            {
                return false;
            }
            if (Game_SaveLoad.isGuideComplete("_guide_login"))
            {
                return false;
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            coGuideLogin();
            return true;
        }

        /// <summary>
        /// A plain method, not a coroutine: it shows a single guide step on the head frame that
        /// opens the menu's login guide.
        /// </summary>
        private void coGuideLogin()
        {
            Vector3 opArea0 = _icFrame.transform.position;
            Vector3 opArea1 = new Vector3(100, 100);
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_openSetting_login")
            {
                posType = GuidePos.RightDown,
                opArea = new Vector3[]{
                    opArea0,
                    opArea1
                },
                hintPos = new Vector3[]{
                    opArea0
                },
                onOpSucc = (PointerEventData eventData) =>
                {
                    Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                    ui_btnMenu();
                    Glb<Ui_Menu>.Inst.OpenGuideLogin();
                }
            });
        }
        private bool ShowS2Window()
        {
            // this == null is Unity's destroyed-object test, covering a check that runs after the
            // HUD is gone.
            if (this == null || MoneyAndDisputeListener.instance == null)
            {
                return false;
            }
            return MoneyAndDisputeListener.instance.CheckCompensateWindow();

        }
        /// <summary>
        /// While the first-pop-windows flag is set, outside season competition and after the first
        /// play, this keeps returning true so later checks wait. It starts the window sequence only
        /// when none is running.
        /// </summary>
        private bool ShowDailyWindow()
        {
            if (!Game_SaveLoad.inSeasonCompet && !Game_SaveLoad.rIsFirstPlay && Game_SaveLoad._rtIsFirstPopWindows)
            {
                if (_coShowDailyWindow == null)
                {
                    _coShowDailyWindow = coShowDailyWindow();
                    StartCoroutine(_coShowDailyWindow);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handle of the running daily popup sequence; null means none is running.
        /// </summary>
        protected IEnumerator _coShowDailyWindow;
        /// <summary>
        /// Shows the daily popups one after another, each finishing before the next. The order is:
        /// the announcement (on a new day, after the first play ended), season award, wildpark rank
        /// award, season honour reward (not in season competition), then four activity and import
        /// popups. Clearing _rtIsFirstPopWindows at the end lets ShowDailyWindow return false, so
        /// the rest of the check list can run.
        /// </summary>
        protected IEnumerator coShowDailyWindow()
        {
            if (Game_SaveLoad.rIsNewDayAnnouncement && Game_SaveLoad.rwIsFirstPlayEnd)
            {
                yield return StartCoroutine(showAnnouncement());
            }
            Game_ExFunc.timeScaleSet(1f);
            yield return StartCoroutine(Vals_SeasonAward.Inst.CheckShowUI());
            yield return StartCoroutine(SingletonConfig<SeasonWildpark.SWConfig>.instance.coCheckRankAward());
            if (!Game_SaveLoad.inSeasonCompet)
            {
                Game_ExFunc.timeScaleSet(1f);
                yield return StartCoroutine(Ui_SeasonHonor.checkSeasonHonorReward());
            }
            yield return GActivityCapsuleToysAD.instance.coShow();
            yield return GActivityCookingWorkshopAD.instance.coShow();
            yield return Ui_Import_Steam_Windows.coShow();
            yield return GActivityWheelDiscContestAD.instance.coShow();
            Game_SaveLoad._rtIsFirstPopWindows = false;
            Game_ExFunc.timeScaleSet(1f);
            _coShowDailyWindow = null;
        }

        /// <summary>
        /// Slows time and shows the bind-email box. Its button opens the account page, creating the
        /// menu if it is missing. The coroutine waits until the box and that menu are both
        /// destroyed before restoring time.
        /// </summary>
        protected IEnumerator coCheckBindEmail()
        {
            Game_ExFunc.timeScaleSet(0.000001f);
            Ui_Menu ui = null;
            Game_Cell msgUi = Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_bindEmailMsg", "ui_msgBox_btnOk_bindEmail", false, () =>
            {
                if (!Glb<Ui_Menu>.hasInst)
                {
                    ui = Glb.glbInst(Vals.Inst._ui_refs._uiMenu.loaded).GetComponent<Ui_Menu>();
                }
                else
                {
                    ui = Glb<Ui_Menu>.Inst;
                }
                ui.gameObject.SetActive(true);
                ui.ShowAccount();
            });
            while (msgUi)
            {
                yield return null;
            }
            if (ui)
            {
                while (ui)
                {
                    yield return null;
                }
            }
            Game_ExFunc.timeScaleSet(1f);
        }

        /// <summary>
        /// Marks today's announcement as shown as soon as it opens, then waits until the
        /// announcement UI is destroyed.
        /// </summary>
        protected IEnumerator showAnnouncement()
        {
            Game_ExFunc.timeScaleSet(0.000001f);
            GameObject ui = Glb.glbInst(Vals.Inst._ui_refs._uiAnnouncement.loaded);
            Game_SaveLoad.wIsNewDayAnnouncement();
            while (ui != null)
            {
                yield return null;
            }
            Game_ExFunc.timeScaleSet(1f);
        }

        /// <summary>
        /// Area guides are keyed by the level about to be entered. For example, with reached level
        /// 9 and an area-guide entry of 10 at index 2, page 3 is shown, provided the save still
        /// allows the guide for level 9.
        /// </summary>
        private bool checkShowAreaGuide()
        {
            var curlevel = Game_SaveLoad.rwReachLevel;
            var guideLevel = Vals.Inst._exVals._areaGuide;
            var index = Ex.findIndex(guideLevel, (val) => { return (int)val == curlevel + 1; });
            if (index >= 0)
            {
                if (Game_SaveLoad.getIsShowAreaGuide(curlevel))
                {
                    StartCoroutine(coCheckShowAreaGuide(curlevel, index));
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Opens the season return box for characters created in an earlier season; the flag is
        /// cleared right after opening, so it shows once.
        /// </summary>
        private bool checkShowSeasonReturnBox()
        {
            if (Game_SaveLoad.isShowSeasonReturnBox)
            {
                if (Game_SaveLoad.rwCreateRoleSeasonNumber < (int)Vals.Inst._exVals._seasonNumber)
                {
                    Glb.glbInst(Vals.Inst._ui_refs._uiSeasonReturnBox.loaded);
                    Game_SaveLoad.isShowSeasonReturnBox = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Caps ghost departments across all groups at _s2DeptMaxCount. Departments are counted in
        /// group order, and every one past the cap is deleted and pays _s2DeptRemoveCompensation.
        /// With a cap of 10 and groups of 6 and 7, the first 6 and the next 4 stay and the last 3
        /// are removed for three compensations. If any were removed, a message box pauses play
        /// until confirmed.
        /// </summary>
        private bool checkS2DeptCount()
        {
            if (Check.isGhostUnlocked())
            {
                int count = 0;
                bool isRemove = false;
                for (int i = 0; i < Season2Data.Data.groups.Count; i++)
                {
                    var depts = Season2Data.Data.groups[i].depts;
                    for (int d = 0; d < depts.Count; d++)
                    {
                        if (count + 1 > (int)Vals.Inst._exVals._s2DeptMaxCount)
                        {
                            GroupDao.DeleteDept(i, d, false);
                            Season2Data.Data.money += ((int)Vals.Inst._exVals._s2DeptRemoveCompensation);
                            isRemove = true;
                            // d is stepped back, so slot d is read again after DeleteDept.
                            d--;
                        }
                        else
                        {
                            count++;
                        }
                    }
                }
                if (isRemove)
                {
                    Game_ExFunc.timeScaleSet(0.0000001f);
                    Game_ExFunc.popMsgBox("ui_topNav_tabGhost", "ui_msg_s2DeptExceedMaxCount", "ok", true, () =>
                    {
                        Game_ExFunc.timeScaleSet(1f);
                    });
                    return true;
                }
                return false;
            }
            return false;
        }

        private bool checkReviewGuide()
        {
            if ((Vals.Inst._versionType._curVersion != versionType.jp && Vals.Inst._versionType._curVersion != versionType.sea) && !Game_SaveLoad.CheckReviewGuide() && Vals.Inst._exVals._reviewGuideUnlockLevel <= Game_SaveLoad.rwReachLevel)
            {
                StartCoroutine(coCheckReviewGuide());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the area guide as shown for this level before displaying it. It reuses an existing
        /// instance or creates one, then waits until that UI is destroyed before restoring time.
        /// </summary>
        private IEnumerator coCheckShowAreaGuide(int level, int index)
        {
            Game_ExFunc.timeScaleSet(0.0001f);
            Game_SaveLoad.setIsShowAreaGuide(level);
            GameObject ui;
            if (Glb.getGlbInst(Vals.Inst._ui_refs._uiAreaGuide.loaded) != null)
            {
                ui = Glb.getGlbInst(Vals.Inst._ui_refs._uiAreaGuide.loaded);
                ui.GetComponent<Ui_AreaGuide>().Show(index + 1);
                while (ui)
                {
                    yield return null;
                }
            }
            else
            {
                ui = Glb.glbInst(Vals.Inst._ui_refs._uiAreaGuide.loaded);
                ui.GetComponent<Ui_AreaGuide>().Show(index + 1);
                while (ui)
                {
                    yield return null;
                }
            }
            Game_ExFunc.timeScaleSet(1f);
        }

        private IEnumerator coCheckReviewGuide()
        {
            GameObject loadUi = Glb.glbInst(Vals.Inst._ui_refs._uiReviewGuide.loaded);
            while (loadUi)
            {
                yield return null;
            }
        }
        
        /// <summary>
        /// CheckPerksState runs on every call; the exception check is skipped once the first-state
        /// flag has been set.
        /// </summary>
        private void CheckPerksExceptionState()
        {
            //检查天赋
            Game_SaveLoad.CheckPerksState();
            if (!Game_SaveLoad.gelPerksFirstState() && Game_SaveLoad.CheckPerksExceptionState())
            {
                Game_SaveLoad.selPerksFirstState(); //天赋异常检查完毕，不进行每次玩家进入战斗触发
            }
        }

        /// <summary>
        /// Claims the shards for a newly unlocked dungeon slot. If the award would pass the shard
        /// cap, it refuses with a tip and an error sound. Otherwise it hides the button, plays the
        /// fly effect and adds random shards of tier "T" plus index+1 (index 0 gives "T1"). It then
        /// moves the index from the "unlock" list to the "award" list and saves.
        /// </summary>
        public void ui_btnNewUnlockDungeon(RectTransform sender, int index)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            if (Game_SaveLoad.getTotalShardNums() + Vals.Inst._exVals._dungeonUnlockAddShardCount > Game_SaveLoad._maxShardNum)
            {
                Ex.showTip(Ex.local("ui_tip_dungeonShardFull"), Color.yellow);
                Ex.fmod_eventPlay("", "UI/rune_equiped_wrong");
                return;
            }
            sender.gameObject.SetActive(false);
            Ex.fmod_eventPlay("", "UI/daily_getDungeonPiece");
            (Instantiate(_fxFlyShardClick.loaded, _fxFlyRoot).transform as RectTransform).position = sender.position;
            // Five waves of 10 sprites each, 0.1 s of real time apart.
            StartCoroutine(coFxFly(sender, _fxFlyShardEnd, 5, _fxFlyShard, _fxFlyShard_hit));
            var id = "T" + (index + 1);

            var shards = Vals.Inst.randDungeonShards(new KeyValI[] { new KeyValI() { _key = id, _val = 1 } }, Vals.Inst._exVals._dungeonUnlockAddShardCount);
            for (int i = 0, iMax = shards.Length; i < iMax; i++)
            {
                Game_SaveLoad.addDungeonShard(shards[i]._id);
            }
            Game_SaveLoad.RemoveUnlockDungeonIndex("unlock", index);
            Game_SaveLoad.wNewUnlockDungeonIndex("award", index);
            BattleUiEventManager.Inst.RemoveGift("dungeonNewLock"+index);
            Game_SaveLoad.save(true);
        }

        void checkShowHintBtn()
        {
            CheckPerksExceptionState();
        }

        /// <summary>
        /// Backpack badge priority: new items first, then any full backpack, then normal.
        /// </summary>
        void uiBtnPackRefresh()
        {
            if (Game_SaveLoad.hasItemHint() > 0)
            {
                _backPackState.Change("new");
            }
            else if (Bp_dataHelper.rIsAnyBakcpackFull)
            {
                _backPackState.Change("full");
            }
            else
            {
                _backPackState.Change("normal");
            }
        }
        /// <summary>
        /// Write-only switch for map input; quitEndlessLevel and the arena exit turn it back on
        /// after loading.
        /// </summary>
        public bool wCanTouch
        {
            set
            {
                _canTouch = value;
            }
        }

        private bool _canTouch = true;

        /// <summary>
        /// Extra handlers that run on every accepted touch before the tap-to-move logic, joystick
        /// mode included.
        /// </summary>
        public System.Action<BaseEventData> _touchDown, _touchUp;


        /// <summary>
        /// Tap-to-move. When touches are allowed, joystick mode is off and the player is alive, it
        /// raycasts from the camera through the scene and ui layers. A terrain hit wins wherever it
        /// sits in the results, and the player moves there. Otherwise a touch-plane hit is turned
        /// into a move point relative to the player through findMovePos. The move hint shows even
        /// when the player has no AI to move.
        /// </summary>
        public void onTouchDown(BaseEventData eventData)
        {
            if (!_canTouch)
            {
                return;
            }
            _touchDown?.Invoke(eventData);

            if (Game_SaveLoad.isJoystick)
            {
                return;
            }

            var player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
            {
                return;
            }
            var data = eventData as PointerEventData;
            RaycastHit[] hitObj = Physics.RaycastAll(Glb<Game_CamMgr>.Inst.rCam.ScreenPointToRay(data.position), float.MaxValue, Ex.toFlag(eLayer.scene) | Ex.toFlag(eLayer.ui));
            if (hitObj.Length > 0)
            {
                foreach (var item in hitObj)
                {
                    if (item.collider.tag == eTag.col_terrain.ToString())
                    {
                        Game_ExFunc.showCtrlHint(item.point);
                        if (player.rAi != null)
                        {
                            player.rAi.move(item.point, true);
                        }
                        return;
                    }
                }
                foreach (var item in hitObj)
                {
                    if (item.collider.tag == eTag.col_touchPlane.ToString())
                    {
                        Vector3 posHint = Game_ExFunc.findMovePos(item.point, player.rTrans.position);
                        Game_ExFunc.showCtrlHint(posHint);
                        if (player.rAi != null)
                        {
                            player.rAi.move(posHint, true);
                        }
                        return;
                    }
                }
            }
        }

        public void onTouchUp(BaseEventData eventData)
        {
            if (!_canTouch)
            {
                return;
            }
            _touchUp?.Invoke(eventData);
        }

        /// <summary>
        /// Hides all three buttons: dungeon entry, dungeon exit and endless quit.
        /// </summary>
        public void hideDungeonBtn()
        {
            _btnOpenUiDungeon.SetActive(false);
            Ex_GameObject.to(_btnExitDungeon, false);
            Ex_GameObject.to(_btnQuitEndless, false);
        }

        /// <summary>
        /// In season competition, all three stay hidden. Outside a dungeon, an endless level shows
        /// the quit-endless button and hides the dungeon entry, while a normal level shows the
        /// entry. Inside a dungeon, only the exit button shows.
        /// </summary>
        public void refreshDungeonBtn()
        {
            if (Game_SaveLoad.inSeasonCompet)
            {
                _btnOpenUiDungeon.SetActive(false);
                Ex_GameObject.to(_btnExitDungeon, false);
                Ex_GameObject.to(_btnQuitEndless, false);
                return;
            }
            var level = Game_Level.rwInst.rData;
            if (Vals.Inst.getDungeon(level._id) == null)
            {
                var isInEndlessLevel = Check.isInEndlessLevel;
                Ex_GameObject.to(_btnQuitEndless, isInEndlessLevel);
                _btnOpenUiDungeon.SetActive(!isInEndlessLevel);
                Ex_GameObject.to(_btnExitDungeon, false);
            }
            else
            {
                _btnOpenUiDungeon.SetActive(false);
                Ex_GameObject.to(_btnExitDungeon, true);
                Ex_GameObject.to(_btnQuitEndless, false);
            }
        }

        /// <summary>
        /// Opens the equipment change screen. It refuses during loading, when the player is dead,
        /// or when opening the backpack is blocked (with a red tip). Otherwise it hides this HUD,
        /// checks equipment upgrades and applies the shared pause.
        /// </summary>
        public void ui_btnOpenSubUi()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            if (Check.isCantOpenBackpack())
            {
                Ex.showTip(Ex.local("hint_saCantBackpack"), Color.red);
                return;
            }
            Ex_GameObject.to(this.gameObject, false);
            Game_ExFunc.checkEquipUpgrade();
            Glb.glbInst(Vals.Inst._ui_refs._uiEquipChange.loaded);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
            this.onOpenSubUIEvent?.Invoke();
        }


        /// <summary>
        /// Asks before leaving endless mode, with a different warning when an endless multiplier is
        /// active in an endless level. Time is frozen while the box is up; both buttons restore it,
        /// and only confirm quits.
        /// </summary>
        public void ui_btnQuitEndlessLevel()
        {
            if (Glb<Ui_LevelInfoEndless>.hasInst)
            {
                Glb<Ui_LevelInfoEndless>.Inst.ui_destroy();
            }
            Game_ExFunc.timeScaleSet(0f);
            string textID = "ui_hint_quitEndlessLevel";
            if (Game_SaveLoad.rwEndlessMultipleNum > 0 && Check.isInEndlessLevel)
            {
                textID = "ui_hint_quitMultipleEndlessLevel";
            }
            Game_ExFunc.popMsgBox("hint", textID, "ok", false, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
                quitEndlessLevel();
            }, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
            });
        }

        /// <summary>
        /// Returns to the last normal level (normal count minus one) unless that is already the
        /// play level. It clears monsters, hides this HUD, stops the player and AI, resets the
        /// endless blessing rate and record flag, raises onQuitEndlessEvent and teleports. The load
        /// callback re-enables the AI, the HUD and touch. Damage-activity handlers are unhooked and
        /// any _uiChristmasBox instance is destroyed.
        /// </summary>
        private void quitEndlessLevel()
        {
            var lastClearLevel = Vals.Inst.getTotalNormalLevelCount() - 1;
            if (lastClearLevel != Game_SaveLoad.rwPlayLevel)
            {
                Ex.log(Game_Level.isInLoading(), Color.red);
                if (Game_Level.isInLoading())
                {
                    return;
                }
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player == null)
                {
                    return;
                }
                GameRolesManager.killAllMon();
                Ex_GameObject.to(gameObject, false);
                player.isCanRevive = true;
                player.actionStop();
                if (player.rAi != null) player.rAi.to(false);
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
                Game_ExFunc.timeScaleSet(1f);

                Game_SaveLoad.rwPlayLevel = lastClearLevel;
                var lastLevel = Vals.Inst.getLevelByIndex(lastClearLevel);
                Season.SeasonDataOp.rwEndLessBlessRate = Vals_Season.Inst._blessRate;
                Season.SeasonDataOp.rwIsNewEndlessRecord = false;
                onQuitEndlessEvent?.Invoke();

                // The second argument is true when the target level has already been cleared.
                Game_Level.changeToLevel(lastLevel, (lastClearLevel <= Game_SaveLoad.rwClearLevel), eGame_Level_Change.teleport, null, null, () =>
                {
                    if (player.rAi != null) player.rAi.to(true);
                    Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                    Glb<Ui_Battle>.Inst.wCanTouch = true;
                }, true);
                Game_TileMap.onCreateCallback -= Vals_GameActivity.Inst.rDamageActivitiesCfg.OnRoomLoadEndActiviyEvent;
                Game_Level.onBeforeLoadLevelEvent -= Vals_GameActivity.Inst.rDamageActivitiesCfg.OnBeforeLoadLevelInActivityEvent;
                if (Glb.getGlbInst(Vals_GameActivity.Inst.rDamageActivitiesCfg._uiChristmasBox.loaded) != null)
                {
                    Ex_GameObject.safeDestory(Glb.getGlbInst(Vals_GameActivity.Inst.rDamageActivitiesCfg._uiChristmasBox.loaded));
                }
            }
        }
        /// <summary>
        /// Opens the dungeon screen with the shared pause; blocked during loading, boss fights and
        /// death.
        /// </summary>
        public void ui_btnOpenDungeonUi()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            Game_ExFunc.showCtrlHint(null);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
            Ex_GameObject.to(this.gameObject, false);
            Ui_GameMode.OpenDungeonUi();
        }

        /// <summary>
        /// Opens the game-mode screen with the shared pause, behind the same gates as the dungeon
        /// entry.
        /// </summary>
        public void ui_btnGameModeUi()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            Game_ExFunc.showCtrlHint(null);
            Ex_GameObject.to(this.gameObject, false);
            Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded).gameObject.SetActive(true);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
        }

        /// <summary>
        /// Same as the dungeon entry, but opens the arena screen and removes the "arenaRefresh"
        /// gift.
        /// </summary>
        public void ui_btnArenaRefresh()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            Game_ExFunc.showCtrlHint(null);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
            Ex_GameObject.to(this.gameObject, false);
            BattleUiEventManager.Inst.RemoveGift("arenaRefresh");
            Ui_GameMode.OpenArenaUi();
        }

        public void ui_btnDungeonLocked(RectTransform hint)
        {
            // The tip shows the clear level needed by the first dungeon entry.
            Ex.showTip(string.Format(Ex.local("tip_unlockDungeonLevel"), Vals.Inst.getDungeon(0)._unlockOnClearLv), Color.yellow);
        }

        /// <summary>
        /// Confirms leaving a dungeon. The confirm callback re-checks the player, because time
        /// passed while the box was open. It then clears monsters, stops the player, clears dungeon
        /// info and teleports back to the saved play level; once loading ends, the dungeon screen
        /// opens again.
        /// </summary>
        public void ui_btnExitDungeon()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Game_Level.rwInst.rIsInBossFight)
            {
                return;
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
            {
                return;
            }
            if (Glb<Ui_LevelInfo>.hasInst)
            {
                Glb<Ui_LevelInfo>.Inst.ui_destroy();
            }
            Game_ExFunc.timeScaleSet(0f);
            Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_exitDungeonConfirm", "ok", false, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
                if (player == null || !player.rIsAlive)
                {
                    return;
                }
                Game_ExFunc.showCtrlHint(null);
                Ex_GameObject.to(gameObject, false);
                GameRolesManager.killAllMon();
                player.actionStop();
                player.changeAni(string.Empty, true, true);
                if (player.rAi != null) player.rAi.to(false);

                Game_Level.clearDungeonInfo();
                var lastLevel = Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel);

                var playLevel = Game_SaveLoad.rwPlayLevel;
                var clearLevel = Game_SaveLoad.rwClearLevel;
                Game_Level.changeToLevel(lastLevel, (playLevel <= clearLevel), eGame_Level_Change.teleport, null, null, () =>
                {
                    if (player.rAi != null) player.rAi.to(true);

                    Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                    Glb<Ui_Battle>.Inst.ui_btnOpenDungeonUi();
                }, true);

            }, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
            });
        }

        /// <summary>
        /// Confirms leaving the arena, and stops if onLevelStop refuses. Arena buffs are stored as
        /// a space-separated list, and each one the player still has is removed. The saved play
        /// level then loads behind a black screen, and the arena screen reopens.
        /// </summary>
        public void ui_btnExitArena()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null || !player.rIsAlive)
            {
                return;
            }
            Game_ExFunc.timeScaleSet(0f);
            Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_exitArenaConfirm", "ok", false, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
                if (!Game_Level.rwInst.onLevelStop())
                {
                    return;
                }
                Ex_GameObject.to(gameObject, false);

                if (player != null && player.rIsAlive && Ex.isNotNull(Game_SaveLoad.rwArenaBuff))
                {
                    string[] buff = Game_SaveLoad.rwArenaBuff.Split(' ');
                    foreach (var item in buff)
                    {
                        if (player.hasBuff(item))
                        {
                            player.delBuff(item);
                        }
                    }
                }

                var playLevel = Game_SaveLoad.rwPlayLevel;
                var clearLevel = Game_SaveLoad.rwClearLevel;
                Game_Level.changeToLevel(Vals.Inst.getLevelByIndex(Game_SaveLoad.rwPlayLevel), (playLevel <= clearLevel), eGame_Level_Change.blackScreen, null, null, () =>
                {
                    if (player.rAi != null) player.rAi.to(true);

                    Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                    Glb<Ui_Battle>.Inst.wCanTouch = true;
                    Glb<Ui_Battle>.Inst.ui_btnArenaRefresh();
                }, false);

            }, () =>
            {
                Game_ExFunc.timeScaleSet(1f);
            });
        }

        /// <summary>
        /// Starts the boss fight. It hides the button, lets the player revive, and clears the event
        /// and dungeon buttons when boss entry is skipped. It then kills the remaining monsters,
        /// loads the boss map and reports the floor as reached level plus one.
        /// </summary>
        public void ui_btnBoss()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            showBtnBoss(false);
            if (Game_Level.rwInst.rPlayer)
            {
                Game_Level.rwInst.rPlayer.isCanRevive = true;
            }
            if (Game_SaveLoad.isSkipBossEnter)
            {
                hideDungeonBtn();
                rEvtState.clearEvts();
            }
            GameRolesManager.killAllMon();
            Game_Level.loadBossMap();
            List<FireBaseEventData> _eventData = new List<FireBaseEventData>();
            _eventData.Add(new FireBaseEventData() { name = "FloorEnter", value = Game_SaveLoad.rwReachLevel + 1 });
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.FloorStart, _eventData.ToArray());
        }

        /// <summary>
        /// Moves on from the current level, first closing open info panels and restoring time. Past
        /// the normal levels, the endless challenge panel opens and calls goNextLevel with the
        /// chosen level; otherwise the next level loads at once. The floor-start event is sent only
        /// while a later level exists.
        /// </summary>
        public void ui_btnNextLevel()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Game_Level.rwInst.rPlayer == null)
            {
                return;
            }
            if (Glb<Ui_LevelInfoEndless>.hasInst)
            {
                Glb<Ui_LevelInfoEndless>.Inst.ui_destroy();
            }
            if (Glb<Ui_LevelInfo>.hasInst)
            {
                Glb<Ui_LevelInfo>.Inst.ui_destroy();
            }

            Game_ExFunc.timeScaleSet(1f);
            if (Vals.Inst.getLastLevelId() >= Vals.Inst.getTotalNormalLevelCount())
            {
                if (Glb<Ui_EndlessChallenge>.hasInst)
                {
                    Glb<Ui_EndlessChallenge>.Inst.ui_destroy();
                }
                Glb.glbInst(_uiChallengeEndless.loaded).GetComponent<Ui_EndlessChallenge>().setCallBack(goNextLevel);
            }
            else
            {
                goNextLevel(Vals.Inst.getLastLevelId());
            }

            if (Game_SaveLoad.rwReachLevel + 1 < Vals.Inst.getTotalLevelCount())
            {
                List<FireBaseEventData> _eventData = new List<FireBaseEventData>();
                _eventData.Add(new FireBaseEventData() { name = "FloorEnter", value = Game_SaveLoad.rwReachLevel + 1 });
                SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.FloorStart, _eventData.ToArray());
            }
        }

        /// <summary>
        /// Loads the given level index. For endless levels it first winds progress back so the
        /// level counts as not yet cleared. With 100 normal levels, choosing 105 when clear is 110
        /// and reach is 110 sets clear to 104 and reach to 105, and ChallengeInfo is built from
        /// 106. A boss fight falls back to the plain level when that level is not set up as an
        /// endless boss level.
        /// </summary>
        void goNextLevel(int level, bool isFightBoss = false)
        {
            Game_SaveLoad.rwPlayLevel = level;
            if (level >= Vals.Inst.getTotalNormalLevelCount())
            {
                if (Game_SaveLoad.rwClearLevel >= level)
                {
                    Game_SaveLoad.rwClearLevel = level - 1;
                }
                if (Game_SaveLoad.rwReachLevel > level)
                {
                    Game_SaveLoad.rwReachLevel = level;
                }
                Season.SeasonDataOp.ChallengeInfo = new endlessChallengeInfo(level + 1);
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }
            GameRolesManager.killAllMon();
            player.actionStop();
            if (player.rAi != null) player.rAi.to(false);
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
            if (isFightBoss)
            {
                if (!Vals.Inst._levels_endLessBoss.isBossLevel(level))
                {
                    Ex.logError($"关卡：{level} 未配置为赛季挑战boss关卡");
                    isFightBoss = false;
                }
            }

            // Jump-fall transition; the boss variant passes "Game_Level_FightBoss", and the
            // cleared flag is computed after the wind-back above.
            Game_Level.changeToLevel(isFightBoss
                ? Vals.Inst._levels_endLessBoss.getLevel(level)
                : Vals.Inst.getLevelByIndex(level),
                            (level <= Game_SaveLoad.rwClearLevel), eGame_Level_Change.jumpFall, isFightBoss ? "Game_Level_FightBoss" : null, null, null, true);
            Ex_GameObject.to(_btnObj_nextLevel, false);
            Ex_GameObject.to(_btn_nextLevel_endless, false);
        }


        /// <summary>
        /// Only logs a line; it opens nothing.
        /// </summary>
        public void ui_btnSys()
        {
            Ex.log("open settings");
        }


        /// <summary>
        /// Opens the shop at the given tab through SendMessage, which does not fail when no
        /// receiver for changeTab exists. It is blocked in the arena, during loading, on death and
        /// before the first-play guide is done.
        /// </summary>
        public void ui_btnShop(int index)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Check.isInArena())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }

            if (!Game_SaveLoad.isGuideComplete("_guide_firstPlay"))
            {
                return;
            }
            Game_ExFunc.showCtrlHint(null);
            Ex_GameObject.to(gameObject, false);
            Glb.glbInst(Vals.Inst._ui_refs._uiShop.loaded).SendMessage("changeTab", index, SendMessageOptions.DontRequireReceiver);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
            BattleUiEventManager.Inst.RemoveGift("shopRefresh");
            Game_ExFunc.sendYbEventStatistics("custom", "shop");
            Game_ExFunc.sendYbEventStatistics("custom", "event_1");
        }




        /// <summary>
        /// Daily shard gift. The amount is the weekend amount for monGift1 holders and the daily
        /// amount otherwise, plus an S7 buff bonus. The gift is refused if the total would pass the
        /// shard cap, and the collect time is stored from the server clock.
        /// </summary>
        public void ui_btnDailyDungeonShard(RectTransform sender)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            var num = Game_SaveLoad.rIsMonthlyGift("monGift1") ? Vals.Inst._exVals._freeWeekendShardNum : Vals.Inst._exVals._freeDailyShardNum;
            num += S7BuffDao.GetDailyDungeonShard(num);
            if (Game_SaveLoad.getTotalShardNums() + num > Game_SaveLoad._maxShardNum)
            {
                Ex.showTip(Ex.local("ui_tip_dungeonShardFull"), Color.yellow);
                Ex.fmod_eventPlay("", "UI/rune_equiped_wrong");
                return;
            }

            Ex.fmod_eventPlay("", "UI/daily_getDungeonPiece");
            sender.gameObject.SetActive(false);
            (Instantiate(_fxFlyShardClick.loaded, _fxFlyRoot).transform as RectTransform).position = sender.position;
            StartCoroutine(coFxFly(sender, _fxFlyShardEnd, 5, _fxFlyShard, _fxFlyShard_hit));
            Game_SaveLoad.rwLastDailyShardCollect = Game_SaveLoad.rTimeOnServer;
            // First-time collectors get the fixed shards first and random shards for the rest; an
            // amount of 5 with 3 fixed ids gives those 3 plus 2 random. If the fixed list is
            // longer than the amount, all fixed shards are still given and no random ones.
            if (Game_SaveLoad.hasNoShardBefore())
            {
                foreach (var item in _freeShardsFirst)
                {
                    Game_SaveLoad.addDungeonShard(item);
                }
                num -= _freeShardsFirst.Length;
                for (int index = 0; index < num; index++)
                {
                    Game_ExFunc.addDungeonShard(1f);
                }
            }
            else
            {
                for (int index = 0; index < num; index++)
                {
                    Game_ExFunc.addDungeonShard(1f);
                }
            }
            BattleUiEventManager.Inst.RemoveGift("dungeonShare");
            Game_SaveLoad.save();
        }

        /// <summary>
        /// Monthly gem gift: gems are added at once, a gem source event is logged, and the collect
        /// sound plays when the fly effect lands.
        /// </summary>
        public void ui_btnMonthlyAward(RectTransform sender)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            sender.gameObject.SetActive(false);
            Game_SaveLoad.rwLastMonthlyAwardCollect = Game_SaveLoad.rTimeOnServer;
            Game_SaveLoad.rwGem += Vals.Inst._exVals._monthlyAwardGem;
            Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, Vals.Inst._exVals._monthlyAwardGem, GA_itemType.IAP, "monthlyAward");
            _fxFly.FxFlyEffect(sender, 1, () =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onCollectGems"]);
            });
            BattleUiEventManager.Inst.RemoveGift("monthlyGem");
            Game_SaveLoad.save();
        }

        /// <summary>
        /// Monthly S6 gift. The hole, drill bit and bomb amounts must each fit their cap, or the
        /// whole gift is refused with that item's tip; otherwise all three are added.
        /// </summary>
        public void ui_btnS6MonthlyAward(RectTransform sender)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            if (S6Data.Data.rwHole + MonMineBoosterConfig.Data._holeCount > SingletonConfig<S6Config>.instance.data.maxHole)
            {
                Ex.showTip(Ex.local("ui_tip_s6HoleFull"), Color.yellow);
                return;
            }
            if (S6Data.Data.rwDrillBit + MonMineBoosterConfig.Data._drillBitCount > SingletonConfig<S6Config>.instance.data.maxDrillBit)
            {
                Ex.showTip(Ex.local("ui_tip_s6DrillBitFull"), Color.yellow);
                return;
            }
            if (S6Data.Data.rwBomb + MonMineBoosterConfig.Data._bombCount > SingletonConfig<S6Config>.instance.data.maxBomb)
            {
                Ex.showTip(Ex.local("ui_tip_s6BombFull"), Color.yellow);
                return;
            }
            sender.gameObject.SetActive(false);
            Game_SaveLoad.rwLastS6MonthlyAwardCollect = Game_SaveLoad.rTimeOnServer;
            S6Dao.AddHoe(MonMineBoosterConfig.Data._holeCount);
            S6Dao.AddDrillBit(MonMineBoosterConfig.Data._drillBitCount);
            S6Dao.AddBomb(MonMineBoosterConfig.Data._bombCount);
            _fxFly.FxFlyEffect(sender, 1, () =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onCollectGems"]);
            });
            BattleUiEventManager.Inst.RemoveGift("s6Monthly");
            Game_SaveLoad.save();
        }

        /// <summary>
        /// Spawns wave groups of 10 sprites, 0.1 s of real time apart, so the effect keeps playing
        /// while the game clock is slowed.
        /// </summary>
        private IEnumerator coFxFly(RectTransform sender, RectTransform targetRect, int wave, RefGameObject[] flyFxPfb, RefGameObject fxEnd)
        {
            for (int i = 0; i < wave; i++)
            {
                fxFly(sender, targetRect, 10, flyFxPfb, fxEnd);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        /// <summary>
        /// Each sprite starts at sender with a random offset, jumps to full scale when its tween
        /// starts, and moves over 0.6 s to a random point near targetRect. Its path is the straight
        /// line bent by the wave's curve. SetUpdate(true) runs the tween on unscaled time. The hit
        /// effect spawns once, when the wave's last sprite finishes.
        /// </summary>
        private void fxFly(RectTransform sender, RectTransform targetRect, int num, RefGameObject[] flyFxPfb, RefGameObject fxEnd)
        {
            AnimationCurve curve = Ex.randGet(_fxCurve);
            for (int i = 0; i < num; i++)
            {
                int index = i;
                var fxLoaded = Ex.randGet(flyFxPfb).loaded;
                GameObject fx = Instantiate(fxLoaded, _fxFlyRoot);
                RectTransform fxRect = fx.transform as RectTransform;
                fxRect.position = sender.position;
                fxRect.localScale = Vector3.zero;
                fxRect.localEulerAngles = Vector3.zero;
                fxRect.anchoredPosition += new Vector2(Ex.rand(80), Ex.rand(80));


                var offLen = Ex.rand(0.1f, 0.3f);
                var startPos = fxRect.anchoredPosition;
                var endPos = targetRect.anchoredPosition + new Vector2(Ex.rand(32f), Ex.rand(32f));
                var moveDis = endPos - startPos;
                DOTween.To(() => { return 0f; }, val =>
                 {
                     // Example: at val 0.5 the base point lies halfway along the line and is then
                     // pushed along _offDir by curve(0.5) times offLen.
                     Vector2 pos = startPos + moveDis * val;
                     pos += _offDir * (curve.Evaluate(val) * offLen);
                     fxRect.anchoredPosition = pos;
                 }, 1f, 0.6f)
                .SetEase(Ease.InSine)
                .SetUpdate(true)
                .OnStart(() =>
                {
                    fxRect.localScale = Vector3.one;
                })
                .OnComplete(() =>
                 {
                     Ex_GameObject.safeDestory(fx.gameObject);
                     if (index == num - 1)
                     {
                         (Instantiate(fxEnd.loaded, _fxFlyRoot).transform as RectTransform).position = targetRect.position;
                     }
                 });
            }
        }
        /// <summary>
        /// Last state passed to showBtRec, reapplied on each slowUpdate.
        /// </summary>
        private bool _bShowBtRec = false;


        /// <summary>
        /// Chooses which drop panel shows. Endless levels show the drop rate with its blessing
        /// percentage, infinite or low-drop levels show the record frame, and other levels show the
        /// normal drop frame. The record frame appears after one second, only if no later call was
        /// made and the conditions still hold. For example, calls at 0 s (id 7) and 0.5 s (id 8)
        /// leave only the second timer able to show the frame.
        /// </summary>
        public void showBtRec(bool bShow)
        {
            repeatTime++;
            _bShowBtRec = bShow;
            if (bShow)
            {
                if (!Game_Level.rIsInLevel)
                {
                    return;
                }

                if (Check.isInEndlessLevel)
                {
                    Ex_GameObject.to(_btRecFrame, false);
                    Ex_GameObject.to(_normalDropFrame, false);
                    Ex_GameObject.to(_textEndlessDrop.gameObject, true);
                    // {0:0%} prints the rate as a whole percent, so 1.25 becomes "125%".
                    Ex.textSet(_textEndlessDrop, Ex.local("ui_battle_endlessDropRate") + "<size=32>" + string.Format("{0:0%}", Season.SeasonDataOp.rwEndLessBlessRate) + "</size>", LangPack.rFontS);
                }
                else
                {
                    if (Game_Level.rwInst.rIsInfinite || Check.isLevelDropLow)
                    {
                        int id = repeatTime;
                        Ex.delayCallAbsLite(1f, () =>
                        {
                            if (!Game_Level.rIsInLevel)
                            {
                                return;
                            }
                            if (Game_Level.rwInst.rIsInfinite || Check.isLevelDropLow)
                            {
                                if (id == repeatTime && _btRecFrame != null)
                                    Ex_GameObject.to(_btRecFrame, true);
                            }
                        });
                        Ex_GameObject.to(_normalDropFrame, false);
                        Ex_GameObject.to(_textEndlessDrop.gameObject, false);
                    }
                    else
                    {
                        Ex_GameObject.to(_btRecFrame, false);
                        Ex_GameObject.to(_normalDropFrame, true);
                        Ex_GameObject.to(_textEndlessDrop.gameObject, false);
                    }
                }
            }
            else
            {
                Ex_GameObject.to(_btRecFrame, false);
                Ex_GameObject.to(_normalDropFrame, false);
                Ex_GameObject.to(_textEndlessDrop.gameObject, false);
            }
        }

        /// <summary>
        /// Shows kills per minute and animates a change. A higher rate turns the hint_break colour,
        /// holds for 3 s, then fades to normal over 1 s. A lower rate flashes between two colours
        /// for 3 s, then returns to the normal colour showing oldKillPerMin. The max hint shows at
        /// 100 or more, and the task system receives the larger of the two rates.
        /// </summary>
        public void setBtRec(int oldKillPerMin, int killPerMin)
        {

            Ex_GameObject.to(_killMaxHint, (killPerMin >= 100));
            Color end = Ex.find(_colorCfg, (val) => { return val._key.Equals("normal"); })._val;
            if (killPerMin > oldKillPerMin)
            {
                var color = Ex.find(_colorCfg, (val) => { return val._key.Equals("hint_break"); })._val;
                _btRec_kill[0].color = color;
                _btRec_kill[1].color = color;
                Ex.textSet(_btRec_kill[1], string.Format("{0}{1}", killPerMin, Ex.rich("/Min", _btRec_kill[1].color, 16)));

                if (_coColor != null) StopCoroutine(_coColor);
                _coColor = Ex.delayCall(this, 3f, () =>
                {
                    _coColor = Ex.fromTo(0f, 1f, (val) =>
                    {
                        Color color_ = Color.Lerp(color, end, val);
                        _btRec_kill[0].color = color_;
                        _btRec_kill[1].color = color_;
                        Ex.textSet(_btRec_kill[1], string.Format("{0}{1}", killPerMin, Ex.rich("/Min", _btRec_kill[1].color, 16)));
                    }, 1f, delay: 0f, onEnd: () =>
                    {
                        _coColor = null;
                    });
                });
            }
            else if (killPerMin < oldKillPerMin)
            {
                var color = Ex.find(_colorCfg, (val) => { return val._key.Equals("hint_below"); })._val;
                var color_dark = Ex.find(_colorCfg, (val) => { return val._key.Equals("hint_below_dark"); })._val;
                _btRec_kill[0].color = color;
                _btRec_kill[1].color = color;
                Ex.textSet(_btRec_kill[1], string.Format("{0}{1}", killPerMin, Ex.rich("/Min", _btRec_kill[1].color, 16)));

                if (_coColor != null) StopCoroutine(_coColor);
                float singleTime = 0.2f;
                float time = 3f;
                // mulVal is 15, so the flash switches every 0.2 s: val 0.1 gives step 1
                // (hint_below_dark), and val 0.15 gives step 2 (hint_below).
                float mulVal = time / singleTime;
                _coColor = Ex.fromTo(0f, 1f, (val) =>
                {
                    Color color_ = ((int)(val * mulVal) % 2) == 0 ? color : color_dark;
                    _btRec_kill[0].color = color_;
                    _btRec_kill[1].color = color_;
                    Ex.textSet(_btRec_kill[1], string.Format("{0}{1}", killPerMin, Ex.rich("/Min", _btRec_kill[1].color, 16)));
                }, time, onEnd: () =>
                 {
                     _coColor = null;
                     _btRec_kill[0].color = end;
                     _btRec_kill[1].color = end;
                     Ex.textSet(_btRec_kill[1], string.Format("{0}{1}", oldKillPerMin, Ex.rich("/Min", _btRec_kill[1].color, 16)));
                 });
            }
            else
            {
                _btRec_kill[0].color = end;
                _btRec_kill[1].color = end;
                Ex.textSet(_btRec_kill[1], string.Format("{0}{1}", killPerMin, Ex.rich("/Min", _btRec_kill[1].color, 16)));
            }
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.SpeedKills, Ex.max(killPerMin, oldKillPerMin));
        }

        /// <summary>
        /// In free mode the badge shows the remaining free uses, and the tag shows only when that
        /// count is above zero. Otherwise, in ads mode, it shows the ad uses left for the day and
        /// hides the tag once they are spent.
        /// </summary>
        public void setLootTimeLeft(double timeLeft, bool forceRefresh = false)
        {
            if (Game_SaveLoad.rwLootTimeFreeTimes > 0 || !Singleton<JalmeDex.Ads.SG_AdsManager>.Instance._isEnable)
            {
                _tagTimes.SetActive(Game_SaveLoad.rwLootTimeFreeTimes > 0);
                Ex.textSet(_lootTimes, Game_SaveLoad.rwLootTimeFreeTimes.ToString());
                _lootState.Change("free");
            }
            else
            {
                var item = Game_SaveLoad.GetRewardedAdData(JalmeDex.Ads.eAdsRewardedIdType.lootTime);
                var config = SingletonConfig<JalmeDex.Ads.SG_AdsConfig>.instance.GetRewardedAdConfig(JalmeDex.Ads.eAdsRewardedIdType.lootTime);
                if (item._count < config._daysCount)
                {
                    _tagTimes.SetActive(true);
                    Ex.textSet(_lootTimes, (config._daysCount - item._count).ToString());
                    _lootState.Change("ads");
                }
                else
                {
                    _tagTimes.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Replaces any open level-info or challenge panel with the one for the current mode; not
        /// available in season competition.
        /// </summary>
        public void ui_btnLevelInfoDown()
        {
            if (Game_SaveLoad.inSeasonCompet)
            {
                return;
            }
            if (Glb<Ui_LevelInfoEndless>.hasInst)
            {
                Glb<Ui_LevelInfoEndless>.Inst.ui_destroy();
            }
            if (Glb<Ui_LevelInfo>.hasInst)
            {
                Glb<Ui_LevelInfo>.Inst.ui_destroy();
            }
            if (Glb<Ui_EndlessChallenge>.hasInst)
            {
                Glb<Ui_EndlessChallenge>.Inst.ui_destroy();
            }
            if (Check.isInEndlessLevel)
            {
                Glb.glbInst(_uiLevelInfoEndless.loaded);
            }
            else
            {
                Glb.glbInst(_uiLevelInfo.loaded);
            }
            Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
        }

        public void ui_btnLevelInfoUp()
        {

        }

        /// <summary>
        /// Opens the main menu with the shared pause, behind the same gates as the shop.
        /// </summary>
        public void ui_btnMenu()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (Check.isInArena())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }

            if (!Game_SaveLoad.isGuideComplete("_guide_firstPlay"))
            {
                return;
            }
            Game_ExFunc.showCtrlHint(null);
            Ex_GameObject.to(gameObject, false);
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
            Glb.glbInst(Vals.Inst._ui_refs._uiMenu.loaded).gameObject.SetActive(true);
        }

        /// <summary>
        /// Initialises the Spine skeleton on first use and reports false that time; later calls
        /// return true once the state exists.
        /// </summary>
        public bool IsArenaStateInit()
        {
            if (_arenaEndTime.state == null)
            {
                _arenaEndTime.Initialize(true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plays the countdown sound for 5 down to 1, with no sound for other values. It also plays
        /// an animation named after the number and hides the object when it completes.
        /// </summary>
        public void showArenaEndTime(int endTime)
        {
            switch (endTime)
            {
                case 5: Ex.fmod_play("", Vals_Audio.Inst["onEndTime_5"]); break;
                case 4: Ex.fmod_play("", Vals_Audio.Inst["onEndTime_4"]); break;
                case 3: Ex.fmod_play("", Vals_Audio.Inst["onEndTime_3"]); break;
                case 2: Ex.fmod_play("", Vals_Audio.Inst["onEndTime_2"]); break;
                case 1: Ex.fmod_play("", Vals_Audio.Inst["onEndTime_1"]); break;
                default: break;
            }
            Ex_GameObject.to(_arenaEndTime.gameObject, true);
            // The animation is looked up by name, so endTime must match an animation in the
            // skeleton.
            _arenaEndTime.state.SetAnimation(0, endTime.ToString(), false).Complete += delegate (TrackEntry e)
            {
                Ex_GameObject.to(_arenaEndTime.gameObject, false);
            };
        }

        /// <summary>
        /// Reads the message name, with "msg_generic" as the default, and returns null for every
        /// message.
        /// </summary>
        public override object onMsg(params object[] rawData)
        {
            var msg = Ex.getVal<string>(rawData, 0, "msg_generic");
            return null;
        }

        /// <summary>
        /// During a guide, the shop and game-mode buttons are hidden; the backpack button stays
        /// visible either way.
        /// </summary>
        public void guideUI(bool isGuide)
        {
            _btnShopBtn.SetActive(!isGuide);
            _btnGameMode.SetActive(!isGuide);
            _btnBackPack.SetActive(true);

        }

        /// <summary>
        /// Shows the auxiliary button with a localised label; a click runs the callback once.
        /// </summary>
        public void InitAuxiliaryBtn(string msg, Action onClick)
        {
            _btnAuxiliary.gameObject.SetActive(true);
            Ex.textSetLocal(Ex.uiText(_btnAuxiliary, "Text"), msg, LangPack.rFontL);
            _onAuxiliaryClick = onClick;
        }

        public void CloseAuxiliaryBtn()
        {
            _onAuxiliaryClick = null;
            _btnAuxiliary.gameObject.SetActive(false);
        }

        /// <summary>
        /// One-shot click callback, set by InitAuxiliaryBtn and cleared on use or close.
        /// </summary>
        private Action _onAuxiliaryClick;

        /// <summary>
        /// Runs and clears the callback, so a second click before InitAuxiliaryBtn is called again
        /// only hides the button.
        /// </summary>
        public void ui_btnAuxiliary()
        {
            if (_onAuxiliaryClick != null)
            {
                _onAuxiliaryClick();
                _onAuxiliaryClick = null;
            }
            _btnAuxiliary.gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens the activity screen; unlike the other screens, it does not slow time here.
        /// </summary>
        public void ui_btnActivity()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            Game_ExFunc.showCtrlHint(null);
            Ex_GameObject.to(gameObject, false);
            Game_ExFunc.cancelTimeCtrl();
            Glb.glbInst(Vals.Inst._ui_refs._uiGameActivity.loaded);
        }

        /// <summary>
        /// Slows time while the announcement is open and restores it through onClose.
        /// </summary>
        public void ui_btnAnnouncement()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            Game_ExFunc.timeScaleSet(0.00001f);
            Glb.glbInst(Vals.Inst._ui_refs._uiAnnouncement.loaded).GetComponent<Ui_Announcement>().onClose = () =>
            {
                Game_ExFunc.timeScaleSet(1f);
            };
        }

        public void ui_btnNovicesReward()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            Glb.glbInst(Vals.Inst._ui_refs._uINovicesReward.loaded);
        }
        public void SetExitSeaseRaceDurablityVisible(bool _visible)
        {
            _btnExitSeaseRaceDurablity.SetActive(_visible);
        }
        /// <summary>
        /// Shows or hides all durability tips and returns the tip component so the caller can fill
        /// it.
        /// </summary>
        public UI_BattleDurabilityRaceModeTip SetDurablilitiModeTipsvisible(bool _visible)
        {
            _btDurablityTips.SetAllVisible(_visible);
            return _btDurablityTips;
        }

        public GameObject rUiDamage
        {
            get
            {
                return _uiDamage;
            }
        }

        public Text rTextDamage
        {
            get
            {
                return _textDamage;
            }
        }

        public Text rTextDamageDesc
        {
            get
            {
                return _textDamageDesc;
            }
        }

        public GameObject rEvtBtnTimeGo
        {
            get
            {
                return _evtBtnTime;
            }
        }

        public Text rEvtBtnTimeText
        {
            get
            {
                return _evtBtnTimeText;
            }
        }

        //玩家头像的位置
        [HideInInspector]
        public Vector3 rHeadIconPos
        {
            get { return _PlayerHeadIcon.transform.position; }
        }
        [HideInInspector]
        public Transform rHeadIconTransform
        {
            get { return _PlayerHeadIcon.transform; }
        }

        /// <summary>
        /// The head image comes from Ui_ChangeHead; onInit calls this once.
        /// </summary>
        public void UpdateHead()
        {
            Ui_ChangeHead.ApplyHeadToImage(_PlayerHeadIcon);
        }

        public Action SetEvtBtnTimeCallBack
        {
            set
            {
                _onEvtBtnTimeCallBack = value;
            }
        }

        /// <summary>
        /// Forwards the timer-button click to whatever callback was last set.
        /// </summary>
        public void ui_EvtBtnTime()
        {
            _onEvtBtnTimeCallBack?.Invoke();
        }

        /// <summary>
        /// Claims the welfare rewards shown in battle whose status is -2, sets each claimed one to
        /// status 0 and saves. Gold, gem and coin entries map to currency types 0, 1 and 2. A shard
        /// entry is skipped without a status change when the shard cap would be passed, so it stays
        /// claimable.
        /// </summary>
        public void ui_btnWelfareGift(GameObject welfareActivit)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            if (!Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity)
            {
                return;
            }
            welfareActivit.SetActive(false);
            var data = Vals_GameActivity.Inst.rWelfareActivityCfg._data;
            for (int i = 0; i < data.Length; i++)
            {
                if (Vals_GameActivity.Inst.rWelfareActivityCfg.WelfareTypeIsShowBattle(data[i].rType))
                {
                    if (Vals_GameActivity.Inst.rWelfareActivityCfg.GetWelfareActivityStatus(data[i]._welfareID) == -2)
                    {
                        if (data[i].rType == eWelfareActivityType.gold)
                        {
                            WelfareAddCurrency(data[i]._count, 0);
                        }
                        else if (data[i].rType == eWelfareActivityType.gem)
                        {
                            WelfareAddCurrency(data[i]._count, 1);
                        }
                        else if (data[i].rType == eWelfareActivityType.coin)
                        {
                            WelfareAddCurrency(data[i]._count, 2);
                        }
                        else if (data[i].rType == eWelfareActivityType.dungeonShard)
                        {
                            bool shardFull = Game_SaveLoad.getTotalShardNums() + Vals.Inst._exVals._freeDailyShardNum > Game_SaveLoad._maxShardNum;
                            WelfareAddShard(welfareActivit);
                            if (shardFull)
                            {
                                continue;
                            }
                        }
                        Vals_GameActivity.Inst.rWelfareActivityCfg.SetWelfareActivityStatus(data[i]._welfareID, 0);
                        Game_SaveLoad.save();
                    }
                }
            }
            BattleUiEventManager.Inst.RemoveGift("welfareActivit");
        }

        /// <summary>
        /// Adds currency and shows a tip keyed by type, such as "hint_welfareGift1" for gems. With
        /// a live player, it drops a visual pile from the old amount to the new one: 16 pieces for
        /// gems and 24 otherwise. For example, adding 100 gold to 500 drops from 500 to 600.
        /// </summary>
        public void WelfareAddCurrency(int num, int type)
        {
            if (type == 0)
            {
                Game_SaveLoad.rwGold += num;
            }
            else if (type == 1)
            {
                Game_SaveLoad.rwGem += num;
            }
            else if (type == 2)
            {
                Game_SaveLoad.wNotEventCoin += num;
            }
            Ex.showTip(string.Format(Ex.local("hint_welfareGift" + type.ToString()), num), Color.green);

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return;
            }
            int currentAmount = 0;
            int oldAmount = 0;
            if (type == 0)
            {
                currentAmount = Game_SaveLoad.rwGold;
            }
            else if (type == 1)
            {
                currentAmount = Game_SaveLoad.rwGem;
            }
            else if (type == 2)
            {
                currentAmount = Game_SaveLoad.wNotEventCoin;
            }
            oldAmount = currentAmount - num;
            Game_Event.dropGoldGemCoin(player, type, oldAmount, currentAmount, type == 1 ? 16 : 24);
            Vector3 playerPos = player.rTrans.position;
            Game_ExFunc.instFx(Vals.Inst._lightGiftItem.loaded, playerPos, 1f);

            if (type == 1)
            {
                Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, num, GA_itemType.gamePlay, "welfareGift_Gem");
            }
        }

        /// <summary>
        /// Same shard award as the daily gift, using the daily amount. It hides the button's parent
        /// and shows a welfare tip, or refuses with the full tip when the cap would be passed.
        /// </summary>
        public void WelfareAddShard(GameObject welfareActivit)
        {
            var num = Vals.Inst._exVals._freeDailyShardNum;
            if (Game_SaveLoad.getTotalShardNums() + num > Game_SaveLoad._maxShardNum)
            {
                Ex.showTip(Ex.local("ui_tip_dungeonShardFull"), Color.yellow);
                Ex.fmod_eventPlay("", "UI/rune_equiped_wrong");
                return;
            }

            Ex.fmod_eventPlay("", "UI/daily_getDungeonPiece");
            Ex_GameObject.to(welfareActivit.transform.parent.gameObject, false);
            (Instantiate(_fxFlyShardClick.loaded, _fxFlyRoot).transform as RectTransform).position = welfareActivit.transform.position;
            StartCoroutine(coFxFly(welfareActivit.transform as RectTransform, _fxFlyShardEnd, 5, _fxFlyShard, _fxFlyShard_hit));
            if (Game_SaveLoad.hasNoShardBefore())
            {
                foreach (var item in _freeShardsFirst)
                {
                    Game_SaveLoad.addDungeonShard(item);
                }
                num -= _freeShardsFirst.Length;
                for (int index = 0; index < num; index++)
                {
                    Game_ExFunc.addDungeonShard(1f);
                }
            }
            else
            {
                for (int index = 0; index < num; index++)
                {
                    Game_ExFunc.addDungeonShard(1f);
                }
            }
            Ex.showTip(Ex.local("hint_welfareGiftShard"), Color.green);
        }

        /// <summary>
        /// Weekly S6 hole reward, refused when it would pass the hole cap.
        /// </summary>
        public void ui_btnS6Hole(RectTransform sender)
        {
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            if (S6Data.Data.rwHole + SingletonConfig<S6Config>.instance.data.weekRewardHole > SingletonConfig<S6Config>.instance.data.maxHole)
            {
                Ex.showTip(Ex.local("ui_tip_s6HoleFull"), Color.yellow);
                return;
            }
            S6Dao.GetWeekHoleReward();
            sender.gameObject.SetActive(false);
            Ex.fmod_eventPlay("", "UI/daily_getDungeonPiece");
            (Instantiate(_fxFlyShardClick.loaded, _fxFlyRoot).transform as RectTransform).position = sender.position;
            StartCoroutine(coFxFly(sender, _fxFlyShardEnd, 5, _fxFlyShard, _fxFlyShard_hit));
            BattleUiEventManager.Inst.RemoveGift("s6HoleReset");
            Game_SaveLoad.save(true);
        }

        #region GM
        /// <summary>
        /// Recomputes every source of menu badges; called on enable and from slowUpdate. The badges
        /// reach the head icon through BattleUiEventManager and RefreshHeadHint.
        /// </summary>
        public void CheckMenuState()
        {
            CheckPerksState();
            CheckMagicBookState();
            CheckGhostState();
            CheckS7State();
            CheckTaskState();
            CheckrGameActivity();
            CheckSeasonCardState();
        }

        private void CheckPerksState()
        {
            if (Check.isPerkUnlocked())
            {
                if (Game_SaveLoad.rHintPerkPoint > 0)
                {
                    BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.perks);
                }
                else
                {
                    BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.perks);
                }
            }
        }

        /// <summary>
        /// -1 means not computed since the last enable; OnDisable resets both values.
        /// </summary>
        int _magicBookPointCache = -1;
        long _nextHintTime = -1;
        /// <summary>
        /// Magic book badge. On the first call after enable, it asks for the number of ready points
        /// and collects the earliest future ready time, keeping the smallest value the callback
        /// reports. The badge then shows while points are ready, or once that earliest time has
        /// passed, without a new query.
        /// </summary>
        private void CheckMagicBookState()
        {
            if (Check.isAgentiaUnlocked())
            {
                if (_nextHintTime < 0)
                {
                    _nextHintTime = long.MaxValue;
                    _magicBookPointCache = Season.SeasonDataOp.getAllTimeInSecNum((newTime) =>
                    {
                        if (_nextHintTime > newTime)
                        {
                            _nextHintTime = newTime;
                        }
                    });
                }

                if (_magicBookPointCache > 0 || _nextHintTime - Game_SaveLoad.rTimeNowInSec <= 0)
                {
                    BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.magicBook);
                }
                else
                {
                    BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.magicBook);
                }
            }
        }

        /// <summary>
        /// The ghost badge is an exclamation mark while ghost money is zero or less.
        /// </summary>
        private void CheckGhostState()
        {
            if (Check.isGhostUnlocked())
            {
                if (Season2Data.Data.money <= 0)
                {
                    BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint, eMenuFunctionType.ghost);
                }
                else
                {
                    BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint, eMenuFunctionType.ghost);
                }
            }
        }
        /// <summary>
        /// S7 battle badge. For a battle with status 1, the fight window starts at creation time
        /// plus the ready interval and lasts for the battle interval. The badge shows while now
        /// lies inside that window. For other statuses, or without valid battle info, the badge is
        /// left as it was.
        /// </summary>
        private void CheckS7State()
        {

            if (Check.isS7Unlocked())
            {
                if (Season7.S7Data.Data.IsValidBattleInfo())
                {
                    if (Season7.S7Data.Data.battleInfo.battleStatus == 1)
                    {
                        DateTime dt = Season2.DateUtil.ParseTimeStamp(Season7.S7Data.Data.battleInfo.createTime);
                        dt = Season2.DateUtil.GetRealTimeFromGreen(dt);
                        long interval = Season7.S7Data.Data.GetReadyInterval();
                        long iTotal = Season7.S7Data.Data.GetBatteInterval();
                        dt = dt.AddSeconds(interval);
                        DateTime endTime = dt.AddSeconds(iTotal);

                        DateTime now = Game_SaveLoad.rDateNow;
                        TimeSpan stamp1 = dt - now;
                        TimeSpan stamp2 = endTime - now;
                        // Both window edges are moved onto the realtimeSinceStartup clock, so the
                        // test below is the same as start < now < end.
                        float konwTime1 = (float)(Time.realtimeSinceStartup + stamp1.TotalSeconds);
                        float konwTime2 = (float)(Time.realtimeSinceStartup + stamp2.TotalSeconds);

                        if (Time.realtimeSinceStartup > konwTime1 && Time.realtimeSinceStartup < konwTime2)
                        {
                            BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint, eMenuFunctionType.s7);
                            return;
                        }
                        BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint, eMenuFunctionType.s7);
                    }
                }
            }
        }

        private void CheckTaskState()
        {
            if (Vals_Task.Inst.rCurFinishedTaskCount > 0)
            {
                BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.task);
            }
            else
            {
                BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.task);
            }
        }

        private void CheckSeasonCardState()
        {
            if (SeasonCardSave.instance.CheckRedDotState())
            {
                BattleUiEventManager.Inst.AddMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.seasonCard);
            }
            else
            {
                BattleUiEventManager.Inst.RemoveMenuState(BattleUiEventManager.eMenuEventState.redDot, eMenuFunctionType.seasonCard);
            }
        }

        /// <summary>
        /// Counts card rewards up to the endless record level, walking card levels in order and
        /// stopping at the first level above the record. Each level adds one if it is missing from
        /// the first claimed list, counted only when that list is non-empty. It adds another if it
        /// is missing from the second list or that list is empty.
        /// </summary>
        private int SeasonCardToReceiveNum()
        {
            int result = 0;
            var config = Vals.Inst.SeasonCard;
            if (config == null)
            {
                return 0;
            }
            int level = 0;
            var seasonCardCommData = Game_SaveLoad.getSeasonCardVal<string>("high", (int)Vals.Inst._exVals._seasonNumber, string.Empty);
            var seasonCardHighData = Game_SaveLoad.getSeasonCardVal<string>("comm", (int)Vals.Inst._exVals._seasonNumber, string.Empty);
            for (int i = 0; i < config.commonCard.Length; i++)
            {
                level = config.commonCard[i]._level;
                if (level > Game_SaveLoad.rwEndlessRecordLevel)
                {
                    break;
                }
                if (Ex.isNotNull(seasonCardCommData))
                {
                    if (Ex.isNull(Ex.find(seasonCardCommData.Split(','), (v) => { return v == level.ToString(); })))
                    {
                        result++;
                    }
                }
                if (Ex.isNull(seasonCardHighData))
                {
                    result++;
                }
                else if (Ex.isNull(Ex.find(seasonCardHighData.Split(','), (v) => { return v == level.ToString(); })))
                {
                    result++;
                }
            }
            return result;
        }

        private void CheckrGameActivity()
        {
            Vals_GameActivity.Inst.RefreshGameAcitivtyEventState();
        }

        public void RefreshHeadHint()
        {
            //叹号优先级大于红点
            var list = BattleUiEventManager.Inst.GetMenuState(BattleUiEventManager.eMenuEventState.exclamationPoint);
            if (list != null && list.Count > 0)
            {
                _headHintState.Change("exclamationPoint");
                return;
            }
            list = BattleUiEventManager.Inst.GetMenuState(BattleUiEventManager.eMenuEventState.redDot);
            if (list != null && list.Count > 0)
            {
                _headHintState.Change("redDot");
                return;
            }
            // Neither badge type has entries, so the head hint is cleared.
            _headHintState.Change("none");
        }

        public void ShowLevelEventTime(bool isShow)
        {
            _levelEventTime.gameObject.SetActive(isShow);
        }

        public void SetLevelEventTime(int time)
        {
            // Shows the seconds as mm:ss through GetTimeStr.
            Ex.textSet(_levelEventTime, GetTimeStr(time));
        }

        //怪物血条
        public void OnMonsterHpState(int typ, Game_Role monster)
        {
            // Handler for ENotify.MonsterHpState. typ 1 makes the monster the tracked one, and
            // other types only update the bar for that tracked monster. The bar shows only for
            // Strengthen and Elite monsters with health above zero, and hides when there is no
            // level, player or monster.
            if (ComMonsterHP == null)
            {
                return;
            }
            var level = Game_Level.rwInst;
            if(level == null)
            {
                ComMonsterHP.SetActive(false);
                return;
            }
            var player = level.rPlayer;
            if (player == null || monster == null)
            {
                ComMonsterHP.SetActive(false);
                return;
            }
            if(player == monster)
            {
                return;
            }
            if (typ == 1)
            {
                _currMonster = monster;
            }
            else if (_currMonster != monster)
            {
                return;
            }
            if (monster.rwMonType != MonType.Strengthen && monster.rwMonType != MonType.Elite)
            {
                ComMonsterHP.SetActive(false);
                return;
            }
            float hp = Ex.getProp(monster.getFData(), eRolePropType.rtHp);
            if (hp <= 0)
            {
                ComMonsterHP.SetActive(false);
                return;
            }
            ComMonsterHP.SetActive(true);

            // The tag line lists the localised names of passive skills whose name contains "pool",
            // each followed by a space.
            Transform trans = ComMonsterHP.Find("txt_tag");
            if (trans != null)
            {
                Dictionary<string, Game_RoleSkill> skills = monster.rRtPassiveSkills;
                Text tagText = trans.GetComponent<Text>();
                if(skills == null || skills.Count == 0)
                {
                    tagText.text = "";
                }
                else
                {
                    string tagStr = "";
                    foreach (var skill in skills.Values)
                    {
                        if (skill.name.Contains("pool"))
                        {
                            tagStr += Ex.local(skill.rGameName) + " ";
                        }
                    }
                    tagText.text = tagStr;
                }


            }

            if (_textMonsterName == null)
            {
                _textMonsterName = ComMonsterHP.Find("monster_name").GetComponent<Text>();
            }
            _textMonsterName.text = Ex.local(monster.rGameName);
            float hpMax = Ex.getProp(monster.getFData(), eRolePropType.hp);
            if (_imageComMonsterHP == null)
            {
                _imageComMonsterHP = ComMonsterHP.Find("hp").GetComponent<Image>();
            }
            // The fill tweens to current over max health in 0.2 s; for example, 300 of 1200 gives
            // 0.25.
            _imageComMonsterHP.DOFillAmount(hp / hpMax, 0.2f);
        }

        /// <summary>
        /// Hook raised by UseSpecialSkill.
        /// </summary>
        public System.Action onUseSpecialSkill;
        public void UseSpecialSkill()
        {
            onUseSpecialSkill?.Invoke();
        }
        #endregion
#pragma warning disable 649
        [Header("新秀排行榜")]
        [SerializeField]
        private CustomUiState m_btnNewComerRank;
#pragma warning restore 649

        /// <summary>
        /// Newcomer rank button: hidden when the rank is not visible, "new" until it has been
        /// opened once, "normal" after that.
        /// </summary>
        private void CheckNewComerRank()
        {
            if(m_btnNewComerRank == null)
            {
                return;
            }
            if(!NewcomerRankState.isVisible)
            {
                m_btnNewComerRank.Change("hide");
                return;
            }
            var newcomerRankOpened = Game_SaveLoad.GetNewcomerRankOpened();
            m_btnNewComerRank.Change(newcomerRankOpened ? "normal" : "new");
        }

        /// <summary>
        /// In the Showing state it waits until the stored end time passes (0 means no stored time),
        /// then runs the state check and lets the walk continue. When Completed and unclaimed, it
        /// starts the award coroutine and stops the walk.
        /// </summary>
        private bool CheckNewComerRankAward()
        {
            if(NewcomerRankState.rwState == eNewcomerRankState.Showing)
            {
                var time = Game_SaveLoad.GetNewcomerRankShowingEndTime();
                // new DateTime(time) reads the stored value as ticks.
                if(time != 0 && Game_SaveLoad.rDateNow < new DateTime(time))
                {
                    return false;
                }
                NewcomerRankState.CheckNewcomerRankState();
                return false;
            }
            else if(NewcomerRankState.rwState == eNewcomerRankState.Completed)
            {
                if(!NewComerRankAwardManager.isClaimed)
                {
                    StartCoroutine(NewComerRankAwardManager.CheckAndShowAward());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the newcomer ranking with the shared pause and marks it opened on first use. The
        /// close callback restores time, music, DOTween, loot cost and the HUD, then refreshes at
        /// once. A cached list is used when present. Otherwise the list is fetched and cached only
        /// on a successful, non-empty result, and a failed fetch passes null to the UI.
        /// </summary>
        public void ShowNewComerRank()
        {
            if (Ex.isLocked("ShowNewComerRank"))
            {
                return;
            }
            if (Game_Level.isInLoading())
            {
                return;
            }
            if (!Check.isPlayerAlive())
            {
                return;
            }
            var newcomerRankOpened = Game_SaveLoad.GetNewcomerRankOpened();
            if(!newcomerRankOpened)
            {
                Game_SaveLoad.SetNewcomerRankOpened(true);
                m_btnNewComerRank?.Change("normal");
            }
            Game_ExFunc.cancelTimeCtrl();
            Game_ExFunc.timeScaleSet(0.0001f);
            Ex.fmod_volume("bgm", 0.5f);
            DOTween.timeScale = 0f;
            Game_GlbRtData._gStopLootTimeCost = true;
            Ex_GameObject.to(this.gameObject, false);
            var rankUI = RankUI_NewComer.instance;
            rankUI.Show(()=>
            {
                Game_ExFunc.timeScaleSet(1f);
                Ex.fmod_volume("bgm", 1f);
                DOTween.timeScale = 1f;
                Game_GlbRtData._gStopLootTimeCost = false;
                if(Glb<Ui_Battle>.hasInst)
                {
                    Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                    Glb<Ui_Battle>.Inst.slowUpdate();
                }
            });
            if (NewComerRankCache.rankList != null)
            {
                rankUI.InitRankList(NewComerRankCache.rankList);
            }
            else
            {
                NewComerRankDao.GetNewComerRankList((listResult, rankList) =>
                {
                    // Unity's null test: the HUD or the rank UI may be destroyed before the reply
                    // arrives.
                    if (this == null || rankUI == null)
                    {
                        return;
                    }
                    if (listResult == 0 && rankList != null && rankList.Count > 0)
                    {
                        NewComerRankCache.rankList = rankList;
                    }
                    rankUI.InitRankList(listResult == 0 ? rankList : null);
                });
            }
        }
    }
}
