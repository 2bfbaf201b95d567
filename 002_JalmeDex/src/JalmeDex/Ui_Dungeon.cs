/*
 * Runs the dungeon setup screen. A top row of T1..Tn cells picks the dungeon, and gear lists pick
 * one owned mode shard, one room shard and, for normal dungeons, one feature shard, all filtered
 * to shards whose _belong matches that dungeon. Dungeons with _unlockOnGetStar above zero are
 * advanced: there, feature cells are toggled, and the summed _addFeatureProGress of the picks
 * unlocks reward tiers and special features. Picking a dungeon runs showDungeonDetail, which
 * rebuilds lists, award preview, info texts and GO button, while gear changes rerun only the
 * matching parts. coBtnGo packs the choices into a Hashtable, matches an opponent for Competition
 * mode and changes level; the recovery and buy handlers rework owned shards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DataNet;

using FENNERA;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Ui_Dungeon
      : Ui_Generic_ex
    {
        ////////////////////////////////////////////////////////////////////////

        private Dictionary<int, eItemType> _awardType = new Dictionary<int, eItemType>();
        /// <summary>
        /// Awards passed to the level under "award". Normal mode holds one copy built by
        /// refreshAwardList; advanced mode holds the tier award or base award built by
        /// refreshAdvFeature. In advanced mode an empty list keeps GO locked (see IsShowBtn).
        /// </summary>
        private List<Vals_Dungeon.DungeonAward> _unlockAwardList = new List<Vals_Dungeon.DungeonAward>();

        /// <summary>
        /// Owned shards of one group for the shown dungeon, as (shard id, count) pairs in the order
        /// Game_SaveLoad.getDungeonShards returns them. A pair's position equals its gear cell
        /// index.
        /// </summary>
        private List<KeyValuePair<string, int>> _modeShards = new List<KeyValuePair<string, int>>();
        private List<KeyValuePair<string, int>> _roomShards = new List<KeyValuePair<string, int>>();
        private List<KeyValuePair<string, int>> _featureShards = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Concatenation of the mode, room and feature lists, rebuilt at the end of
        /// showDungeonDetail.
        /// </summary>
        private List<KeyValuePair<string, int>> _allShards = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// The index is the cell's _levelId, and cell i shows dungeon "T" + (i + 1).
        /// </summary>
        private Ui_Dungeon_TopCell[] _topCellList;

        /// <summary>
        /// Frame sprites for normal dungeons. The _adv set below replaces them wherever the
        /// dungeon's _unlockOnGetStar is above zero.
        /// </summary>
        [SerializeField] private Sprite _sprTopCell_notSel;
        [SerializeField] private Sprite _sprTopCell;
        [SerializeField] private Sprite _sprTopCell_lock;

        [SerializeField] private Sprite _sprTopCell_notSel_adv;
        [SerializeField] private Sprite _sprTopCell_adv;
        [SerializeField] private Sprite _sprTopCell_lock_adv;

        [SerializeField] private Color _colorText_notSel;
        [SerializeField] private Color _colorText;

        [Header("------")] [SerializeField] private Color _colorOptionOk;
        [SerializeField] private Color _colorOptionText;
        [SerializeField] private Color _colorOptionText_notSel;

        [SerializeField] private UiComp_GearList _dungeonTypeList;
        [SerializeField] private Ui_Dungeon_TypeCfg[] _dungeonTypeCfg;

        [SerializeField] private UiComp_GearList _dungeonRoomList;
        [SerializeField] private UiComp_GearList _dungeonFeatureList;
        [SerializeField] private UiComp_GearList _dungeonLevelList;

        [SerializeField] 
        private GameObject _dungeonAdvFeatureList;
        [SerializeField]
        private RectTransform _advFeatureCell;
        [SerializeField]
        private RectTransform _advFeatureContent;
        [SerializeField]
        private GridLayoutGroup _advFeatureGroup;
        [SerializeField]
        private ContentSizeFitter _advFeatureContentFitter;
        [SerializeField]
        private GameObject _specialFeature;
        [SerializeField]
        private GameObject _advFeatureInfoCell;
        /// <summary>
        /// Pooled clones of _advFeatureCell. The clone at index i shows _featureShards[i], and that
        /// index is how OnSelAdvFeatureCell maps a tapped cell back to its shard.
        /// </summary>
        private List<RectTransform> _advFeatureCellList = new List<RectTransform>();
        /// <summary>
        /// Indices into _featureShards of advanced features whose pick is complete. These count
        /// toward feature progress and are sent to the level.
        /// </summary>
        private List<int> _curSelectadvFeatureIndexList = new List<int>();
        /// <summary>
        /// Indices whose fly animation is still running. They are already highlighted and checked
        /// for group conflicts but not yet counted; the end of the animation moves them into the
        /// confirmed list. Taps on them are ignored.
        /// </summary>
        private List<int> _curSelectadvFeatureIndexList2 = new List<int>();
        /// <summary>
        /// _unlockShardID of every reward tier reached by the current progress total.
        /// refreshAdvFeature rebuilds it, and coBtnGo sends it to the level as special features.
        /// </summary>
        private List<string> _curActivateSpecialFeature = new List<string>();
        /// <summary>
        /// Pooled description rows under the reward progress bar: selected features use the first
        /// slots and special features follow.
        /// </summary>
        private List<RectTransform> _advFeatureInfo = new List<RectTransform>();

        /// <summary>
        /// Frame sprite and shine colors, looked up by a shard's _iconFrame.
        /// </summary>
        [SerializeField] private Ui_Dungeon_CellCfg[] _sprCellQuality;
        [SerializeField] private UiComp_DrapList _uiAward;
        [SerializeField] private GameObject _itemLvAndDrop;
        /// <summary>
        /// Four info rows filled by refreshAwardMsg; which ones are shown depends on award type and
        /// mode.
        /// </summary>
        [SerializeField] private GameObject[] _awardMsg;

        [Header("———infos———")] [SerializeField]
        private ui_tool_groupChange _rightFrame;
        [SerializeField] private GameObject[] _featureInfo;

        [SerializeField] private RectTransform _infoContent;
        /// <summary>
        /// Only index 0 is resized, in refreshAwardList, to the sum of its active children's
        /// heights.
        /// </summary>
        [SerializeField] private RectTransform[] _infoChilds;

        /// <summary>
        /// One bar per star step. Bars below _curStarLevel are marked complete, the bar at it
        /// active, and the rest locked.
        /// </summary>
        [SerializeField] private Ui_Dungeon_Progress[] _dungeon_Progresses;
        [SerializeField] private RefGameObject _fxProgress;
        [SerializeField] private GameObject _levelStarComplete;

        [SerializeField] private GameObject _btnGo;
        [SerializeField] private GameObject _btnLockGo;
        [SerializeField] private GameObject _btnAwardDesc;
        ////////////////////////////////////////////////////////////////////////

        [SerializeField] private Vector3 _advModePos;
        [SerializeField] private Vector3 _advRoomPos;

        [SerializeField] private Vector3 _notAdvModePos;
        [SerializeField] private Vector3 _notAdvRoomPos;

        [SerializeField] private Vector3 _advModeScale;
        [SerializeField] private Vector3 _advRoomScale;

        [SerializeField] private Vector3 _notAdvModeScale;
        [SerializeField] private Vector3 _notAdvRoomScale;

        [SerializeField] private RefGameObject _fxFly;
        [SerializeField] private RefGameObject _fxStart;
        [SerializeField] private RefGameObject _fxHit;
        [SerializeField] private RefGameObject _fxHit2;

        [SerializeField] private GameObject _advFeatureText;
        
        [SerializeField] private Ui_Dungeon_RewardProgress _advRewardProgress;
        [SerializeField] private Text _advRewardTitle;
        
        [SerializeField] private Ui_Dungeon_ShowItemPanel _showItemPanel;
        
        [SerializeField] private GameObject _dungeonProgressUp;

        /// <summary>
        /// Shard count label for each top cell, at the same index as _topCellList.
        /// </summary>
        private Text[] _topShardHint;
        /// <summary>
        /// Star level of the shown dungeon. A value of 3 counts as complete for progress bars and
        /// cell shine, and the value indexes _baseDropNum when that holds more than one pack.
        /// </summary>
        private int _curStarLevel;
        /// <summary>
        /// True when the shown dungeon's _unlockOnGetStar is above zero; it chooses every
        /// advanced-versus-normal branch below.
        /// </summary>
        private bool _isAdv;
        private Ui_Dungeon_TopCell _selectTopCell;
        private Vals_Dungeon.DungeonAward[] _curAwardData;
        /// <summary>
        /// Config of the shown dungeon, set by refreshItemLvDrop. refreshInfo and refreshAwardMsg
        /// read it, so it has to be set before they run.
        /// </summary>
        private Data_Level _curSelLevel;
        /// <summary>
        /// Generation counter for refreshProgress. Each call increments it, and a delayed redraw
        /// compares its captured value, so only the latest call's redraw runs.
        /// </summary>
        private int refreshId;
        /// <summary>
        /// Normal-mode award config for the carousel's current type, set by refreshAwardList. When
        /// the carousel is rebuilt for another dungeon, it keeps the same type selected.
        /// </summary>
        private Vals_Dungeon.DungeonAward _awardData;
        
        ////////////////////////////////////////////////////////////////////////
        [Header("———recovery———")]
        [SerializeField] private Text _text_btn_recovery;
        [SerializeField] private Text _text_recovery_count;

        [SerializeField] private Image _img_btn_recovery;
        [SerializeField] private Color _imgColor;

        [SerializeField] private TweenColor_uGui _tween_recovery;

        ////////////////////////////////////////////////////////////////////////
        [Header("———buy———")]
        [SerializeField] private RefGameObject _ui_msgBox_buyShard;

        ////////////////////////////////////////////////////////////////////////

        protected override void onInit()
        {
            // ui_destroy sets DOTween.timeScale to 0 when it creates a game mode screen; this puts
            // it back to 1. ui_btnHandbook's close callback also reruns onInit.
            DOTween.timeScale = 1;

            _showItemPanel.gameObject.SetActive(false);
        }

        void Start()
        {
            // Star levels are refreshed before the first cell is picked, because the pick reads
            // them for stars, progress bars and award ranges.
            Vals.Inst.refreshAllDungeonStarLevel();

            initDungeonLevel();

            // Gear handlers are attached after a 0.2 s delay, so index changes raised while
            // initDungeonLevel builds the first view reach no handler.
            CommonCode.Ex.delayCallAbsLite(0.2f, () =>
            {
                _dungeonTypeList.evtIndexChange += onTypesChange;
                _dungeonRoomList.evtIndexChange += onRoomTypesChange;
                _dungeonFeatureList.evtIndexChange += onFeatureTypesChange;
                _dungeonLevelList.evtIndexChange += onLevelChange;
            });
            _advFeatureCell.gameObject.SetActive(false);
            _advFeatureInfoCell.SetActive(false);
            _advFeatureText.SetActive(false);
            
            showDungeonShardHint();
            guide_dungeon();

            // Set last and cleared in ui_destroy.
            Glb<Ui_Dungeon>.Inst = this;
        }

        void showDungeonShardHint()
        {
            // The hint label's parent is shown only when at least one shard of that dungeon is
            // owned.
            for (int i = 0; i < _topCellList.Length; i++)
            {
                var txt = _topShardHint[i];
                var shardCount = Vals.Inst.getDunegonShardNums(_topCellList[i]._dungeonId);

                Ex_GameObject.to(txt.transform.parent.gameObject, shardCount > 0);
                Ex.textSet(txt, shardCount.ToString());
            }
        }

        void guide_dungeon()
        {
            // The guide is marked complete before its coroutine starts, so it is never shown
            // twice, even if the screen closes partway through.
            if (Game_SaveLoad.isGuideComplete("_guide_dungeon", false))
                return;

            Game_SaveLoad.setGuideComplete("_guide_dungeon");
            Glb.startCo(coGuide_dungeon());
        }

        IEnumerator coGuide_dungeon()
        {
            // Real time is used so that a near-zero Time.timeScale cannot stretch the wait.
            yield return new WaitForSecondsRealtime(0.1f);
            // The screen may have been destroyed during the wait.
            if (this == null) yield break;

            bool bOk = false;
            // Each step shows one message and spins until its onOpSucc sets bOk, and bOk is reset
            // before the next step. Steps with an opArea pass the marked rect's position and a
            // size.
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_dungeon_3")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                animDataId = 1,
                onOpSucc = (PointerEventData eventData) => { bOk = true; }
            }, EInputAction.None);
            while (!bOk)
                yield return null;

            var rect = Ui_Guide_PosList.getRect("dungeonGear");
            // Fixed highlight sizes are used for the gear and GO areas; the later steps use the
            // marked rect's own sizeDelta.
            Vector3 size = new Vector3(144, 384);
            bOk = false;
            var info = new GuideInfos("ui_guide_msg_dungeon_4");
            info.posType = GuidePos.LeftCenter_Down;
            info.animDataId = 1;
            info.opArea = new Vector3[] { rect.position, size };
            info.onOpSucc = (PointerEventData eventData) => { bOk = true; };
            Ui_Guide.showGuide(info, EInputAction.None);
            while (!bOk)
                yield return null;

            rect = Ui_Guide_PosList.getRect("dungeonGo");
            size = new Vector3(208, 96);
            bOk = false;
            info = new GuideInfos("ui_guide_msg_dungeon_5");
            info.posType = GuidePos.LeftUp;
            info.animDataId = 1;
            info.opArea = new Vector3[] { rect.position, size };
            info.onOpSucc = (PointerEventData eventData) => { bOk = true; };
            Ui_Guide.showGuide(info, EInputAction.None);
            while (!bOk)
                yield return null;

            bOk = false;
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_dungeon_6")
            {
                posType = GuidePos.LeftDown,
                opType = GuideOpType.NoOp,
                animDataId = 1,
                onOpSucc = (PointerEventData eventData) => { bOk = true; }
            }, EInputAction.None);
            while (!bOk)
                yield return null;

            rect = Ui_Guide_PosList.getRect("dungeonLevel");
            size = rect.sizeDelta;
            bOk = false;
            info = new GuideInfos("ui_guide_msg_dungeon_7");
            info.posType = GuidePos.LeftDown;
            info.animDataId = 1;
            info.opArea = new Vector3[] { rect.position, size };
            info.onOpSucc = (PointerEventData eventData) => { bOk = true; };
            Ui_Guide.showGuide(info, EInputAction.None);
            while (!bOk)
                yield return null;

            rect = Ui_Guide_PosList.getRect("dungeonExp");
            size = rect.sizeDelta;
            bOk = false;
            info = new GuideInfos("ui_guide_msg_dungeon_8");
            info.posType = GuidePos.LeftDown;
            info.animDataId = 1;
            info.opArea = new Vector3[] { rect.position, size };
            info.onOpSucc = (PointerEventData eventData) => { bOk = true; };
            Ui_Guide.showGuide(info, EInputAction.None);
            while (!bOk)
                yield return null;

            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_dungeon_9")
            {
                posType = GuidePos.LeftDown,
                opType = GuideOpType.NoOp,
                animDataId = 1,
                onOpSucc = (PointerEventData eventData) => { bOk = true; }
            }, EInputAction.None);
        }

        public override void ui_destroy()
        {
            // Closes this screen and hands control back to the game mode screen. When none exists,
            // one is created with time scale 0.0001, BGM at 0.5 and DOTween.timeScale 0; an
            // existing one is just reactivated.
            Ex_GameObject.safeDestory(gameObject);
            Game_GlbRtData._gStopLootTimeCost = false;

            if(!Glb<Ui_GameMode>.hasInst)
            {
                var ui_gm = Glb.glbInst(Vals.Inst._ui_refs._uiGameMode.loaded);
                ui_gm.gameObject.SetActive(true);
                Game_ExFunc.timeScaleSet(0.0001f);
                Ex.fmod_volume("bgm", 0.5f);
                DOTween.timeScale = 0;
            }
            else
            {
                Glb<Ui_GameMode>.Inst.gameObject.SetActive(true);
            }
            Glb<Ui_Dungeon>.Inst = null;
        }

        public void ui_btnGo()
        {
            // Runs as a coroutine because Competition mode waits on network matching.
            StartCoroutine(coBtnGo());
        }

        public void ui_btnLockGo()
        {
            // Feedback for the locked GO button in advanced mode. The conditions are those of
            // IsShowBtn, and a missing pick is reported before a missing reward.
            if (_curSelectadvFeatureIndexList.Count <= 0 ||
                 _modeShards.Count <= 0 ||
                 _dungeonTypeList.rSelectIndex == -1 ||
                 _roomShards.Count <= 0 ||
                 _dungeonRoomList.rSelectIndex == -1)
            {
                Ex.showTip(Ex.local("tip_dungeon_AdvNoselected"), Color.red, false);
            }
            else if(_unlockAwardList.Count <= 0)
            {
                Ex.showTip(Ex.local("tip_dungeon_AdvRewardUnlock"), Color.red, false);
            }
        }

        IEnumerator coBtnGo()
        {
            // Assumes the mode and room lists have valid selections; GO is only shown when they
            // do.
            var modeShard = _modeShards[_dungeonTypeList.rSelectIndex];
            var roomShard = _roomShards[_dungeonRoomList.rSelectIndex];
            var modeCfg = Vals.Inst.getDungeonShard(modeShard.Key);
            var roomCfg = Vals.Inst.getDungeonShard(roomShard.Key);
            // Everything the level needs travels in this table: dungeon, dungeonRoom,
            // dungeonFeature, award, isAdv and, for Competition, vsRole.
            Hashtable dungeonData = new Hashtable(32);
            dungeonData["dungeon"] = modeCfg;
            dungeonData["dungeonRoom"] = roomCfg;

            var levelData = Vals.Inst.getDungeon(_selectTopCell._dungeonId);

            // These keys let the screen restore the same choices when it is reopened.
            // refreshTypes, refreshRoomTypes, refreshFeatureTypes and refreshItemLvDrop each read
            // their key once and then clear it.
            Game_GlbRtData.sGlbRtDataStr("lastDropName", _selectTopCell._dungeonId);
            Game_GlbRtData.sGlbRtDataStr("lastDropModeId", modeCfg._id);
            Game_GlbRtData.sGlbRtDataStr("lastDropRoomId", roomCfg._id);

            List<Data_DungeonShard> dungeonShards = new List<Data_DungeonShard>();
            string strShard = "";
            string strSpecialFeature = "";
            // Normal mode sends the single selected feature. Advanced mode sends confirmed
            // features followed by special features in one list, joining their ids with commas, so
            // two features give "idA,idB". Only feature ids go into lastDropFeatureId.
            if (!_isAdv)
            {
                var featureShard = _featureShards[_dungeonFeatureList.rSelectIndex];
                var featureCfg = Vals.Inst.getDungeonShard(featureShard.Key);

                dungeonShards.Add(featureCfg);
                dungeonData["dungeonFeature"] = dungeonShards;
                strShard = featureCfg._id;
                Game_GlbRtData.sGlbRtDataStr("lastDropFeatureId", featureCfg._id);
            }
            else
            {
                for(int i = 0; i < _curSelectadvFeatureIndexList.Count; i++)
                {
                    var featureShard = _featureShards[_curSelectadvFeatureIndexList[i]];
                    var featureCfg = Vals.Inst.getDungeonShard(featureShard.Key);

                    if (i == 0)
                    {
                        strShard = featureCfg._id;
                    }
                    else
                    {
                        strShard += "," + featureCfg._id;
                    }
                    dungeonShards.Add(featureCfg);
                }

                for(int i = 0; i < _curActivateSpecialFeature.Count; i++)
                {
                    var itemCfg = Vals.Inst.getDungeonShard(_curActivateSpecialFeature[i]);

                    if(i == 0)
                    {
                        strSpecialFeature = itemCfg._id;
                    }
                    else
                    {
                        strSpecialFeature += "," + itemCfg._id;
                    }
                    dungeonShards.Add(itemCfg);
                }

                Game_GlbRtData.sGlbRtDataStr("lastDropFeatureId", strShard);
                dungeonData["dungeonFeature"] = dungeonShards;
            }

            if (!_isAdv)
            {
                // Normal mode stores the enum name of the selected award type; advanced mode
                // stores the raw _type string of the carousel's current entry. refreshItemLvDrop
                // turns either back into an eItemType.
                Game_GlbRtData.sGlbRtDataStr("lastDropAwardId", _awardData._type.ToString());
            }
            else
            {
                var advDungeonData = Vals_Dungeon.Inst._cfg._advData.find(val => val._id == _curSelLevel._id);
                if (advDungeonData != null)
                {
                    var awardData = advDungeonData._DungeonAward[_uiAward.curTypeID];
                    Game_GlbRtData.sGlbRtDataStr("lastDropAwardId", awardData._type);
                }
            }
            dungeonData["award"] = _unlockAwardList;
            dungeonData["isAdv"] = _isAdv;

            // getMode picks the level class suffix, so data containing "Defender" gives
            // Game_Level_Defender.
            string mode = getMode(modeCfg._data);
            string levelMode = "Game_Level_" + mode;

            bool isInfinite = false;
            bool successMatch = false;
            // Competition mode needs a matched opponent from the server before the level can
            // start.
            if (levelMode == "Game_Level_Competition")
            {
                Game_GlbFunc.screenLock(Ex.local("ui_screenMsg_connecting"), true, eScreenLock.msgBlink);

                List<ArenaMatchCondition> conditions = new List<ArenaMatchCondition>(1);
                JsonRW.loadStr<Dictionary<string, object>>(modeCfg._data, false);
                var condition = new ArenaMatchCondition();
                condition.lv = -1;
                condition.tags = null;

                var vsData = JsonRW.loadStr<Dictionary<string, object>>(modeCfg._data, false);
                // The opponent role level window runs from the player's level plus vsRoleLv minus
                // 2 (capped at the max player level) up to two above that. Level 30 with vsRoleLv
                // 0 and a cap of 80 gives 28 to 30.
                condition.minRoleLv = CommonCode.Ex.min(Game_SaveLoad.rwRoleLv + Ex.getVal<int>(vsData, "vsRoleLv", 0) - 2, Vals.Inst.getPlayerMaxLv());
                condition.maxRoleLv = condition.minRoleLv + 2;
                conditions.Add(condition);

                bool matchFailed = false;
                bool retryMatchPlayers;
                // The loop ends only after a successful match. A failure callback (bWait -1) or a
                // null entry shows a retry box and waits for its button before asking again.
                while (true)
                {
                    int bWait = 0;
                    matchFailed = false;
                    Ex_DataNetOp.getMatchPlayers(Game_SaveLoad.rwNetSaveSlot, conditions, (List<ArenaMatchEntity> resList) =>
                    {
                        // The callback can arrive after the screen is gone. It then does nothing,
                        // and this coroutine, started with StartCoroutine on this object, has
                        // already stopped with it.
                        if (this == null) return;
                        for (int i = 0; i < resList.Count; ++i)
                        {
                            var arenaPlayer = resList[i];

                            if (arenaPlayer == null)
                            {
                                matchFailed = true;
                                break;
                            }

                            //成功载入数据
                            ArenaRoleInfo arenaRole = new ArenaRoleInfo();
                            arenaRole._id = arenaPlayer.id;
                            arenaRole._userId = arenaPlayer.userId;
                            arenaRole._roleName = arenaPlayer.userName;
                            arenaRole._arenaLv = arenaPlayer.lv;
                            arenaRole._arenaScore = arenaPlayer.score;
                            arenaRole._arenaTag = arenaPlayer.tag;
                            arenaRole._roleLv = arenaPlayer.roleLv;

                            // Stored arena data may be GZIP compressed and is unpacked before
                            // Check.CheckArenaData. Each entry overwrites vsRole, so the last one
                            // processed is kept.
                            arenaRole._roleData = Check.CheckArenaData(
                                SG_GZIP.isGZIPData(arenaPlayer.data) ? SG_GZIP.Decompress(arenaPlayer.data) : arenaPlayer.data
                            );
                            dungeonData["vsRole"] = arenaRole;
                        }

                        // These flags are set even when a null entry was met; the retry decision
                        // below still sees matchFailed.
                        bWait = 1;
                        isInfinite = true;
                        successMatch = true;
                    }, () =>
                    {
                        bWait = -1;
                    });
                    while (bWait == 0)
                        yield return null;

                    retryMatchPlayers = matchFailed || bWait == -1;

                    if (!retryMatchPlayers) break;

                    {
                        bool retry = false;
                        Game_ExFunc.popMsgBox("error", "error_msgBox_msg_matchPlayersFailed", "retry",
                            true, () =>
                            {
                                retry = true;
                            }
                        );
                        while (!retry)
                            yield return null;
                    }
                }

                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
            }
            else
            {
                successMatch = true;
            }

            if (!successMatch) yield break;
            // From here on the screen is gone and the world is prepared for the teleport: time
            // scale, BGM and DOTween are restored, monsters are removed, and the player is
            // stopped, has AI off and is stealthed. The changeToLevel completion callback turns
            // revive, stealth and AI back and shows the battle UI.
            Ex_GameObject.safeDestory(gameObject);
            Ui_GameMode.onDestroy();
            Game_ExFunc.timeScaleSet(1);
            Ex.fmod_volume("bgm", 1);
            DOTween.timeScale = 1;
            Game_GlbRtData._gStopLootTimeCost = false;
            Game_GlbRtData._gStopCalDamage = true;

            GameRolesManager.killAllMon();

            Game_Role player = Game_Level.rwInst.rPlayer;
            player.actionStop();
            player.changeAni("", true, true);
            if (player.rAi != null)
            {
                player.rAi.to(false);
            }
            player.rwStealth = true;

            // Feature and special feature ids are passed as the comma-joined strings built above.
            Game_Level.setDungeonInfo(levelData._id, modeCfg._id, roomCfg._id, strShard, strSpecialFeature);
            
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.challengeDungeon, 0, -1, 1);
            Game_Level.changeToLevel(levelData, isInfinite, eGame_Level_Change.teleport, levelMode, dungeonData, () =>
            {
                player.isCanRevive = true;
                player.rwStealth = false;
                if (player.rAi != null)
                {
                    player.rAi.to(true);
                }
                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Ui_Battle>.Inst.wCanTouch = true;
                Game_ExFunc.sendProgressDungeon(levelData._id, GAProgressionStatus.Start);
                Game_ExFunc.sendYbEventStatistics("levelStart", levelData._id, "Dungeon");
            }, true);
        }

        public void ui_btnArena()
        {

        }

        public void ui_btnArenaLocked()
        {
            // The tip shows the clear level needed, read from _exVals._unlockArenaOnClear.
            Ex.showTip(string.Format(Ex.local("tip_unlockArenaLevel"), Vals.Inst._exVals._unlockArenaOnClear), Color.yellow);
        }

        void refreshInfo()
        {
            // isClear ends false when mode, room or (in normal mode) feature has no owned shard or
            // no selection. In normal mode it alone decides whether GO shows.
            bool isClear = true;
            if (_modeShards.Count > 0 &&
                _dungeonTypeList.rSelectIndex != -1)
            {
                var data = _modeShards[_dungeonTypeList.rSelectIndex];
                var modeCfg = Vals.Inst.getDungeonShard(data.Key);
                Ex.textSetLocal(_featureInfo[0].uiText("msg"), modeCfg._desc, LangPack.rFontS);
            }
            else
            {
                Ex.textSet(_featureInfo[0].uiText("msg"), "", LangPack.rFontS);
                isClear = false;
            }

            if (_roomShards.Count > 0 &&
                _dungeonRoomList.rSelectIndex != -1)
            {
                var data = _roomShards[_dungeonRoomList.rSelectIndex];
                var roomCfg = Vals.Inst.getDungeonShard(data.Key);
                Ex.textSetLocal(_featureInfo[1].uiText("msg"), roomCfg._desc, LangPack.rFontS);
            }
            else
            {
                Ex.textSet(_featureInfo[1].uiText("msg"), "", LangPack.rFontS);
                isClear = false;
            }

            // Normal mode hides the advanced rows and shows the third description. Advanced mode
            // swaps in the special feature panel and lets refreshAdvFeature rebuild rows and
            // reward state.
            if (!_isAdv)
            {
                foreach(var item in _advFeatureInfo)
                {
                    item.gameObject.SetActive(false);
                }

                _specialFeature.SetActive(false);
                _featureInfo[2].SetActive(true);
                if (_featureShards.Count > 0 &&
                    _dungeonFeatureList.rSelectIndex != -1)
                {
                    var data = _featureShards[_dungeonFeatureList.rSelectIndex];
                    var featureCfg = Vals.Inst.getDungeonShard(data.Key);
                    Ex.textSetLocal(_featureInfo[2].uiText("msg"), featureCfg._desc, LangPack.rFontS);
                }
                else
                {
                    Ex.textSet(_featureInfo[2].uiText("msg"), "", LangPack.rFontS);
                    isClear = false;
                }

                Ex_GameObject.to(_btnGo, isClear);

                var text = "GO";
                // When hasDungeonFireChallenge is true for this dungeon, the label becomes
                // ui_firstFree. _curSelLevel must already be set, which showDungeonDetail ensures
                // by calling refreshItemLvDrop first.
                if (Game_SaveLoad.hasDungeonFireChallenge(_curSelLevel._id))
                    text = Ex.local("ui_firstFree");

                var btnText = Ex.uiText(_btnGo, "Text");
                Ex.textSet(btnText, text);
                btnText.MyBestFit();
            }
            else
            {
                _specialFeature.SetActive(true);
                _featureInfo[2].SetActive(false);
                refreshAdvFeature();

                var tag = IsShowBtn();

                _btnGo.SetActive(tag);
                var text = "GO";
                if (Game_SaveLoad.hasDungeonFireChallenge(_curSelLevel._id))
                    text = Ex.local("ui_firstFree");

                var btnText = Ex.uiText(_btnGo, "Text");
                Ex.textSet(btnText, text);
                btnText.MyBestFit();
                _btnLockGo.SetActive(!tag);
            }

            // The layout is rebuilt at end of frame, after the text changes above are in place.
            StartCoroutine(refreshInfoHeight());
        }

        public bool IsShowBtn()
        {
            // Advanced-mode GO condition: at least one confirmed feature, owned and selected mode
            // and room, and at least one unlocked award. Features still flying are not counted.
            return _curSelectadvFeatureIndexList.Count > 0 &&
                _modeShards.Count > 0 &&
                _dungeonTypeList.rSelectIndex != -1 &&
                _roomShards.Count > 0 &&
                _dungeonRoomList.rSelectIndex != -1 &&
                _unlockAwardList.Count > 0;
        }

        /// <summary>
        /// Recomputes advanced reward state from the current picks. The progress total is the
        /// _addFeatureProGress of every confirmed feature plus that of the selected mode and room.
        /// Each tier of the current carousel award whose _unlockConditions is at or below the total
        /// unlocks its special shard; the first unlocked tier sets the award's loots and later ones
        /// only replace its drop count. With conditions 10, 20, 30 and a total of 25, tiers 0 and 1
        /// unlock, giving tier 0's loots and tier 1's drop count.
        /// </summary>
        public void refreshAdvFeature()
        {
            foreach(var item in _advFeatureInfo)
            {
                item.gameObject.SetActive(false);
            }

            _curActivateSpecialFeature.Clear();

            // When _curSelLevel is still null, it is taken from the selected top cell's dungeon.
            if (_curSelLevel == null && _selectTopCell != null)
            {
                _curSelLevel = Vals.Inst.getDungeon(_selectTopCell._dungeonId);
            }

            if (_curSelLevel == null)
            {
                return;
            }
            int totalFeatureProGress = 0;
            for(int i = 0; i < _curSelectadvFeatureIndexList.Count; i++)
            {
                var featureShard = _featureShards[_curSelectadvFeatureIndexList[i]];
                var featureCfg = Vals.Inst.getDungeonShard(featureShard.Key);

                totalFeatureProGress += featureCfg._addFeatureProGress;
            }

            if (_modeShards.Count > 0 &&
                _dungeonTypeList.rSelectIndex != -1)
            {
                var modeShard = _modeShards[_dungeonTypeList.rSelectIndex];
                var modeCfg = Vals.Inst.getDungeonShard(modeShard.Key);
                totalFeatureProGress += modeCfg._addFeatureProGress;
            }

            if (_roomShards.Count > 0 &&
                _dungeonRoomList.rSelectIndex != -1)
            {
                var roomShard = _roomShards[_dungeonRoomList.rSelectIndex];
                var roomCfg = Vals.Inst.getDungeonShard(roomShard.Key);
                totalFeatureProGress += roomCfg._addFeatureProGress;
            }
            var advData = Vals_Dungeon.Inst._cfg._advData.find(val => val._id == _curSelLevel._id);

            // A dungeon without an advanced config entry leaves rows, reward list and buttons as
            // they were.
            if (advData == null)
            {
                return;
            }

            var awardData = advData._DungeonAward[_uiAward.curTypeID];
            _advRewardProgress.refresh(awardData._award, totalFeatureProGress);
            //显示奖励
            _unlockAwardList.Clear();
            // The title starts with an empty count and is rewritten for each unlocked tier whose
            // _dropNum is above zero, so the last such tier's count is shown.
            Ex.textSet(_advRewardTitle, string.Format(Ex.local("ui_rewardNumber"), ""));
            for (int i = 0; i < awardData._award.Length; i++)
            {
                if (awardData._award[i]._unlockConditions <= totalFeatureProGress)
                {
                    _curActivateSpecialFeature.Add(awardData._award[i]._unlockShardID);

                    if (awardData._award[i]._dropNum > 0)
                    {
                        Ex.textSet(_advRewardTitle, string.Format(Ex.local("ui_rewardNumber"), string.Format("<color=#BA4415>[{0}]</color>", awardData._award[i]._dropNum)));
                    }
                    _advRewardTitle.MyBestFit();

                    if (_unlockAwardList.Count <= 0)
                    {
                        Vals_Dungeon.DungeonAward award = new Vals_Dungeon.DungeonAward();
                        award._type = Ex.toEnum<eItemType>(awardData._type);
                        award._loots = awardData._award[i]._loots;
                        award._isHighType = awardData._isHighType;
                        award._baseDropNum = new RandIntPack[1];
                        RandIntPack p = new RandIntPack();
                        p._valList = new RandValInt[1];
                        p._valList[0] = new RandValInt();
                        p._valList[0]._val = awardData._award[i]._dropNum;
                        p._valList[0]._rate = 100;
                        award._baseDropNum[0] = p;
                        _unlockAwardList.Add(award);
                    }
                    else
                    {
                        // The list entry was built above with a single _baseDropNum pack, so b is
                        // 0 on this path.
                        var b = _unlockAwardList[0]._baseDropNum.Length == 1 ? 0 : _curStarLevel;
                        _unlockAwardList[0]._baseDropNum[b]._valList[0]._val = awardData._award[i]._dropNum;
                    }
                }
            }

            // When features are chosen but no tier is reached yet, the base award is used instead.
            // _baseLoot holds comma-separated "loot rate" pairs with a rate of 1 when the rate is
            // missing, so "a 3,b" gives a at 3 and b at 1. The drop count is the fixed
            // _baseDropNum at rate 100.
            if (_curSelectadvFeatureIndexList.Count > 0 && _unlockAwardList.Count <= 0)
            {
                Vals_Dungeon.DungeonAward award = new Vals_Dungeon.DungeonAward();
                award._type = Ex.toEnum<eItemType>(awardData._type);
                var strs = awardData._baseLoot.Split(',');
                award._loots = new Vals_Dungeon.DungeonLoot[strs.Length];
                for (int e = 0; e < strs.Length; e++)
                {
                    var item = strs[e].Split(' ');
                    award._loots[e] = new Vals_Dungeon.DungeonLoot();
                    award._loots[e]._loot = item[0];
                    if (item.Length > 1)
                    {
                        award._loots[e]._rate = int.Parse(item[1]);
                    }
                    else
                    {
                        award._loots[e]._rate = 1;
                    }
                }
                award._isHighType = awardData._isHighType;
                RandIntPack p = new RandIntPack();
                p._valList = new RandValInt[1];
                p._valList[0] = new RandValInt();
                p._valList[0]._val = awardData._baseDropNum;
                p._valList[0]._rate = 100;
                award._baseDropNum = new RandIntPack[1];
                award._baseDropNum[0] = p;
                _unlockAwardList.Add(award);
                
                Ex.textSet(_advRewardTitle, string.Format(Ex.local("ui_rewardNumber"), string.Format("<color=#BA4415>[{0}]</color>", awardData._baseDropNum)));
            }

            // Rows are inserted right after the progress bar with SetSiblingIndex(siblingIndex +
            // 1), so each later insert lands above the earlier ones. The header text (placed last)
            // comes first, then special features, then selected features, each group in reverse;
            // _itemLvAndDrop, moved after that, goes above them all.
            int siblingIndex = _advRewardProgress.transform.GetSiblingIndex();
            for (int i = 0; i < _curSelectadvFeatureIndexList.Count; i++)
            {
                var info = getAdvFeatureInfo(i);
                info.gameObject.SetActive(true);

                var featureShard = _featureShards[_curSelectadvFeatureIndexList[i]];
                var featureCfg = Vals.Inst.getDungeonShard(featureShard.Key);
                var text = info.uiText("msg");
                Ex.textSetLocal(text, featureCfg._desc, LangPack.rFontS);
                text.color = Ex.strColor("#443C4Cff");
                info.uiImage("Image").color = Ex.strColor("#9E96A4FF");

                //pic
                info.uiImage("icon2").gameObject.SetActive(true);
                info.uiImage("icon").gameObject.SetActive(false);
                info.transform.SetSiblingIndex(siblingIndex + 1);
            }

            for (int i = 0; i < _curActivateSpecialFeature.Count; i++)
            {
                // Special rows follow the feature rows in the pool, so their index is offset by
                // the feature count.
                var info = getAdvFeatureInfo(i + _curSelectadvFeatureIndexList.Count);
                info.gameObject.SetActive(true);

                var featureCfg = Vals.Inst.getDungeonShard(_curActivateSpecialFeature[i]);
                var text = info.uiText("msg");
                Ex.textSetLocal(text, featureCfg._desc, LangPack.rFontS);
                text.color = Ex.strColor("#F1810Dff");
                info.uiImage("Image").color = Ex.strColor("#8A818DFF");

                //pic
                info.uiImage("icon2").gameObject.SetActive(false);
                info.uiImage("icon").gameObject.SetActive(true);
                info.transform.SetSiblingIndex(siblingIndex + 1);
            }

            // The header is shown only when at least one row is.
            _advFeatureText.SetActive(_curSelectadvFeatureIndexList.Count > 0 || _curActivateSpecialFeature.Count > 0);
            _advFeatureText.transform.SetSiblingIndex(siblingIndex + 1);
            _advRewardProgress.gameObject.SetActive(true);
            var tag = IsShowBtn();
            _btnGo.SetActive(tag);
            _btnLockGo.SetActive(!tag);

            _itemLvAndDrop.transform.SetSiblingIndex(_advRewardProgress.transform.GetSiblingIndex() + 1);
            refreshAwardMsg();
        }

        IEnumerator refreshInfoHeight()
        {
            // Waits for end of frame so that the text and activation changes made this frame are
            // in place before _infoContent is rebuilt.
            yield return new WaitForEndOfFrame();

            LayoutRebuilder.ForceRebuildLayoutImmediate(_infoContent);
        }

        public void ui_btnDungeon(Ui_Dungeon_TopCell sender)
        {
            // Tapping the cell that is already selected does nothing.
            if (_selectTopCell == sender) return;

            var dungeonData = Vals.Inst.getDungeon(sender._levelId);

            // _dungeonProgressUp is shown only for the first ten dungeons (_levelId 0 to 9).
            if (sender._levelId >= 10)
            {
                _dungeonProgressUp.gameObject.SetActive(false);
            }
            else
            {
                _dungeonProgressUp.gameObject.SetActive(true);
            }

            bool wasAdv = _isAdv;
            // _isAdv is set before the lock check and restored from wasAdv when the cell is
            // locked, so a refused tap leaves the current view's mode unchanged.
            _isAdv = dungeonData._unlockOnGetStar > 0;

            // initDungeonLevel clears the names of locked cells, and that empty text is how a
            // locked cell is recognised. An advanced dungeon's tip shows the stars still needed
            // (_unlockOnGetStar minus total stars, e.g. 30 - 22 = 8); a normal one shows its clear
            // level.
            if(Ex.isNull(sender._cellName.text))
            {
                if(_isAdv)
                {
                    Ex.showTip(string.Format(Ex.local("tip_dungeon_unlock_hint_star"), dungeonData._unlockOnGetStar - Vals.Inst.getTotalDunegonStars()), Color.yellow);
                    _isAdv = wasAdv;
                }
                else
                {
                    Ex.showTip(string.Format(Ex.local("tip_dungeon_unlock_hint"), dungeonData._unlockOnClearLv), Color.yellow);
                    _isAdv = wasAdv;
                }
                return;
            }

            // Every other unlocked cell gets the unselected frame for its kind, font size 36 and
            // no shadow; locked cells keep their lock frame.
            foreach (var item in _topCellList)
            {
                if (item == sender) continue;
                if (Ex.isNull(item._cellName.text)) continue;

                var itemDungeonData = Vals.Inst.getDungeon(item._dungeonId);
                if(itemDungeonData != null &&
                    itemDungeonData._unlockOnGetStar > 0)
                {
                    item._frame.sprite = _sprTopCell_notSel_adv;
                }
                else
                {
                    item._frame.sprite = _sprTopCell_notSel;
                }
                item._cellName.color = _colorText_notSel;
                item._frame.SetNativeSize();
                item._cellName.fontSize = 36;
                item._cellNameShadow.to(false);
                item._starLevel.showStar(Vals.Inst.getCurrentDungeonStarLevel(item._dungeonId), false);
            }

            sender._frame.sprite = _sprTopCell;
            sender._frame.sprite = _isAdv ? _sprTopCell_adv : _sprTopCell;
            sender._frame.SetNativeSize();
            sender._cellName.color =  _colorText;
            sender._cellName.fontSize = 60;
            sender._cellNameShadow.to(true);
            sender._starLevel.showStar(Vals.Inst.getCurrentDungeonStarLevel(sender._dungeonId), true);
            // _selectTopCell changes only after the lock check has passed, so a refused tap keeps
            // the previous dungeon.
            _selectTopCell = sender;
            
            // Saved so that initDungeonLevel reopens on this dungeon.
            Game_SaveLoad.setVal(lastIndex, sender._levelId);
            
            _dungeonLevelList.setContentPos(sender._levelId);

            _advFeatureText.SetActive(false);
            _advRewardProgress.gameObject.SetActive(false);
            
            //刷新addon
            showDungeonDetail(sender._dungeonId, true);
        }

        /// <summary>
        /// Rebuild order matters: mode and room lists before features, refreshItemLvDrop (which
        /// sets _curSelLevel) before refreshInfo, and _allShards after all three lists. resetPos
        /// scrolls the three gear lists back to the start when a new dungeon is picked.
        /// </summary>
        void showDungeonDetail(string dungeonId, bool resetPos = false)
        {
            var dungeonData = Vals.Inst.getDungeon(dungeonId);
            _curStarLevel = Vals.Inst.getCurrentDungeonStarLevel(dungeonId);
            
            //位置设置
            if (resetPos)
            {
                _dungeonTypeList.resetContentPos();
                _dungeonRoomList.resetContentPos();
                _dungeonFeatureList.resetContentPos();
            }

            _allShards.Clear();

            ((_dungeonTypeList.transform) as RectTransform).anchoredPosition = _isAdv ? _advModePos : _notAdvModePos;
            ((_dungeonRoomList.transform) as RectTransform).anchoredPosition = _isAdv ? _advRoomPos : _notAdvRoomPos;
            ((_dungeonTypeList.transform) as RectTransform).localScale = _isAdv ? _advModeScale : _notAdvModeScale;
            ((_dungeonRoomList.transform) as RectTransform).localScale = _isAdv ? _advRoomScale : _notAdvRoomScale;

            // Passing true rebuilds the cells together with their shine, which the gear change
            // handlers skip.
            refreshTypes(dungeonData, true);
            refreshRoomTypes(dungeonData, true);

            // The toggled feature panel exists only in advanced mode; the feature gear list and
            // award-desc button exist only in normal mode.
            _dungeonAdvFeatureList.gameObject.SetActive(_isAdv);
            _dungeonFeatureList.gameObject.SetActive(!_isAdv);
            _btnAwardDesc.SetActive(!_isAdv);
            refreshFeatureTypes(dungeonData, true);
            refreshItemLvDrop(dungeonData, true);

            refreshInfo();
            
            _allShards.AddRange(_modeShards);
            _allShards.AddRange(_roomShards);
            _allShards.AddRange(_featureShards);

            refreshRecoveryBtn();
            refreshProgress(dungeonId);
            _rightFrame.changeToID(_isAdv ? 1 : 0);
        }

        void refreshProgress(string dungeonId)
        {
            // Each call starts a new generation and captures it for the delayed redraw below.
            refreshId++;
            int curId = refreshId;
            var refreshOld = new System.Action(() =>
            {
                if (curId != refreshId) return;

                // At three stars only the completion marker is shown.
                if (_curStarLevel == 3)
                {
                    _levelStarComplete.to(true);
                    for (int j = 0, jn = _dungeon_Progresses.Length; j < jn; j++)
                    {
                        _dungeon_Progresses[j].gameObject.to(false);
                    }
                    return;
                }

                var rate = Vals.Inst.getCurrentDungeonRate(dungeonId);
                _levelStarComplete.to(false);
                for (int j = 0, jn = _dungeon_Progresses.Length; j < jn; j++)
                {
                    _dungeon_Progresses[j].gameObject.to(true);
                    // With _curStarLevel 1 and rate 0.4, bar 0 is complete, bar 1 is active at 0.4
                    // and bar 2 is locked.
                    if (j < _curStarLevel)
                    {
                        _dungeon_Progresses[j].showProgress(ProgressState.Complete, 1, 0);
                    }
                    else if (j == _curStarLevel)
                    {
                        _dungeon_Progresses[j].showProgress(ProgressState.Active, rate, 0);
                    }
                    else
                    {
                        _dungeon_Progresses[j].showProgress(ProgressState.Lock, 0, 0);
                    }
                }
            });
            {
                var dicProgressAdd = Vals.Inst._dungeonProcessAdd;
                // A pending gain for this dungeon is played once. The whole _dungeonProcessAdd
                // dictionary is cleared, the active bar animates the gain with refreshOld as its
                // end callback, and refreshOld then draws the settled state unless a newer refresh
                // has run meanwhile.
                if (dicProgressAdd.ContainsKey(dungeonId) && dicProgressAdd[dungeonId] > 0)
                {
                    var add = dicProgressAdd[dungeonId];
                    Vals.Inst._dungeonProcessAdd.Clear();
                    var rate = Vals.Inst.getCurrentDungeonRate(dungeonId);
                    if (rate == 0 && add == 0)
                    {
                        refreshOld();
                        return;
                    }

                    int rateAdd = 0;
                    // When the current rate is 0, the animation moves one bar back and is drawn at
                    // rate 1. With _curStarLevel 2 and rate 0, bar 1 animates, bar 0 is complete
                    // and bar 2 is locked.
                    if (rate == 0)
                    {
                        rateAdd = 1;
                        rate = 1;
                    }

                    _levelStarComplete.to(false);
                    for (int j = 0, jn = _dungeon_Progresses.Length; j < jn; j++)
                    {
                        _dungeon_Progresses[j].gameObject.to(true);
                        if (j < _curStarLevel - rateAdd)
                        {
                            _dungeon_Progresses[j].showProgress(ProgressState.Complete, 1, 0);
                        }
                        else if (j == _curStarLevel - rateAdd)
                        {
                            _dungeon_Progresses[j].showProgress(ProgressState.Active, rate, add, _fxProgress, refreshOld);
                        }
                        else
                        {
                            _dungeon_Progresses[j].showProgress(ProgressState.Lock, 0, 0);
                        }
                    }
                }
                else
                {
                    refreshOld();
                }
            }
        }

        void onLevelChange()
        {
            // The level gear only plays a sound; picking a dungeon goes through the cell buttons.
            Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);
        }

        /// <summary>
        /// A mode change rebuilds the mode cells without shine, recomputes the award rows without
        /// reinitialising the carousel, then redraws info texts and GO.
        /// </summary>
        void onTypesChange()
        {
            Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);
            var dungeonCfg = Vals.Inst.getDungeon(_selectTopCell._dungeonId);
            refreshTypes(dungeonCfg);
            refreshItemLvDrop(dungeonCfg, false);
            refreshAwardMsg();
            refreshInfo();
        }

        /// <summary>
        /// A room change does the same refresh for the room list.
        /// </summary>
        void onRoomTypesChange()
        {
            Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);
            var dungeonCfg = Vals.Inst.getDungeon(_selectTopCell._dungeonId);
            refreshRoomTypes(dungeonCfg);
            refreshItemLvDrop(dungeonCfg, false);
            refreshAwardMsg();
            refreshInfo();
        }

        /// <summary>
        /// A feature change does the same refresh for the normal-mode feature list.
        /// </summary>
        void onFeatureTypesChange()
        {
            Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);

            var dungeonCfg = Vals.Inst.getDungeon(_selectTopCell._dungeonId);
            refreshFeatureTypes(dungeonCfg);
            refreshItemLvDrop(dungeonCfg, false);
            refreshAwardMsg();
            refreshInfo();
        }

        string getMode(string data)
        {
            // The substring checks run in a fixed order, so data containing both "Hunter" and
            // "Combo" gives Hunter; no match gives Normal.
            if (data.Contains("Hunter"))
                return "Hunter";
            else if (data.Contains("Defender"))
                return "Defender";
            else if (data.Contains("Guard"))
                return "Guard";
            else if (data.Contains("Competition"))
                return "Competition";
            else if (data.Contains("Combo"))
                return "Combo";
            else if (data.Contains("Sumo"))
                return "Sumo";
            return "Normal";
        }

        /// <summary>
        /// Save key for the last picked top cell index; it reads as -1 when never set.
        /// </summary>
        string lastIndex = "lastDungeonIndex";
        void initDungeonLevel()
        {
            int curDungeonIndex = Game_SaveLoad.getVal<int>(lastIndex, -1);
            int count = Vals.Inst._rDungeonCount;
            int selectIndex = 0;
            _topCellList = new Ui_Dungeon_TopCell[count];
            _topShardHint = new Text[count];
            for (int i = 0; i < count; i++)
            {
                var cell = _dungeonLevelList.getCell(i);
                _topCellList[i] = cell.GetComponent<Ui_Dungeon_TopCell>();
                _topCellList[i]._levelId = i;
                // Dungeon ids follow the cell index, so index 0 is T1.
                var dungeonId = string.Format("T{0}", i + 1);
                _topCellList[i]._dungeonId = dungeonId;
                Ex.textSet(_topCellList[i]._cellName, _topCellList[i]._dungeonId);
                _topShardHint[i] = _topCellList[i]._text_shardNum;
                // cell is declared inside the loop body, so each listener captures its own cell.
                cell.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ui_btnDungeon(cell.GetComponent<Ui_Dungeon_TopCell>());
                });

                // Locked cells get the lock frame and an empty name, and ui_btnDungeon refuses
                // them by that empty name. Unlocked cells update selectIndex, so it ends on the
                // last unlocked one.
                if (!Vals.Inst.isDungeonUnlocked(i))
                {
                    var dungeonData = Vals.Inst.getDungeon(dungeonId);
                    if (dungeonData._unlockOnGetStar > 0)
                    {
                        _topCellList[i]._frame.sprite = _sprTopCell_lock_adv;
                    }
                    else
                    {
                        _topCellList[i]._frame.sprite = _sprTopCell_lock;
                    }
                    _topCellList[i]._frame.SetNativeSize();
                    Ex.textSet(_topCellList[i]._cellName, "");
                }
                else
                {
                    selectIndex = i;
                }
            }
            // A saved index in range overrides it: saved 2 with 5 dungeons selects T3, while saved
            // -1 keeps the last unlocked one.
            selectIndex = (curDungeonIndex < 0 || curDungeonIndex >= count) ? selectIndex : curDungeonIndex;
            
            var dungeonCfg = Vals.Inst.getDungeon(string.Format("T{0}", selectIndex + 1));
            // The chosen cell's frame is set here and set again by ui_btnDungeon.
            _topCellList[selectIndex]._frame.sprite = dungeonCfg._unlockOnGetStar > 0 ? _sprTopCell_adv : _sprTopCell;
            _topCellList[selectIndex]._frame.SetNativeSize();
            ui_btnDungeon(_topCellList[selectIndex]);
        }

        void refreshTypes(Data_Level dungeonCfg, bool refreshShine = false)
        {
            // Keeps owned shards whose config exists, belongs to this dungeon and is in group
            // mode; a missing config is logged and skipped.
            _modeShards = Game_SaveLoad.getDungeonShards((shardId) =>
            {
                var _featureCfg = Vals.Inst.getDungeonShard(shardId);

                if (_featureCfg == null)
                {
                    Ex.log(string.Format("词缀错误 {0}:{1}:{2}", shardId, _featureCfg, dungeonCfg), Color.red);
                    return false;
                }

                if (_featureCfg._belong != dungeonCfg._id)
                {
                    return false;
                }

                if (_featureCfg._group != "mode")
                {
                    return false;
                }

                return true;
            });

            for (int i = 0; i < _modeShards.Count; i++)
            {
                var data = _modeShards[i];
                var modeCfg = Vals.Inst.getDungeonShard(data.Key);

                var mode = getMode(modeCfg._data);
                // The icon comes from the _dungeonTypeCfg row whose key equals getMode's result.
                var modeShow = _dungeonTypeCfg.find(val => val._key == mode);

                var cell = _dungeonTypeList.getCell(i);
                // The mode used on the last run is selected again only once, because the key is
                // cleared after the loop.
                if (modeCfg._id == Game_GlbRtData.rGlbRtDataStr("lastDropModeId", string.Empty))
                {
                    _dungeonTypeList.rSelectIndex = i;
                    _dungeonTypeList.ui_onDragEnd();
                }

                var icon = cell.uiImage("icon");
                icon.sprite = modeShow._icon;
                icon.SetNativeSize();
                var name = cell.uiText("name");
                Ex.textSetLocal(name, modeCfg._gameName, LangPack.rFontS);
                name.MyBestFit();
                Ex.textSet(cell.uiText("num"), data.Value.ToString());
                var quality = modeCfg._iconFrame;
                var img = _sprCellQuality.find(val => val._key == quality);
                if (img != null)
                {
                    cell.uiImage("frame").sprite = img._val;
                }

                // The selected cell uses _colorOptionText and all others _colorOptionText_notSel.
                if (i == _dungeonTypeList.rSelectIndex)
                {
                    icon.color = _colorOptionText;
                    name.color = _colorOptionText;
                }
                else
                {
                    icon.color = _colorOptionText_notSel;
                    name.color = _colorOptionText_notSel;
                }

                var shine = cell.GetComponent<Ui_Dungeon_CellShine>();
                // Shine is applied only when the caller asks for it (a new dungeon shown), and
                // only to shards not yet completed while the dungeon has fewer than 3 stars.
                if (shine != null && refreshShine)
                {
                    shine.Shine(!Game_SaveLoad.isDungeonShardComplete(modeCfg._id) && _curStarLevel < 3, img._shineColors);
                }
            }
            Game_GlbRtData.sGlbRtDataStr("lastDropModeId", string.Empty);
        }

        void refreshRoomTypes(Data_Level dungeonCfg, bool refreshShine = false)
        {
            // Same as refreshTypes for group room, without the null config check and without an
            // icon.
            _roomShards = Game_SaveLoad.getDungeonShards((shardId) =>
            {
                var _featureCfg = Vals.Inst.getDungeonShard(shardId);

                if (_featureCfg._belong != dungeonCfg._id)
                {
                    return false;
                }

                if (_featureCfg._group != "room")
                {
                    return false;
                }

                return true;
            });

            for (int i = 0; i < _roomShards.Count; i++)
            {
                var data = _roomShards[i];
                var roomCfg = Vals.Inst.getDungeonShard(data.Key);

                var cell = _dungeonRoomList.getCell(i);
                if (roomCfg._id == Game_GlbRtData.rGlbRtDataStr("lastDropRoomId", string.Empty))
                {
                    _dungeonRoomList.rSelectIndex = i;
                    _dungeonRoomList.ui_onDragEnd();
                }

                var name = cell.uiText("name");
                Ex.textSetLocal(name, roomCfg._gameName, LangPack.rFontS);
                name.MyBestFit();
                Ex.textSet(cell.uiText("num"), data.Value.ToString());
                var quality = roomCfg._iconFrame;
                var img = _sprCellQuality.find(val => val._key == quality);
                if (img != null)
                {
                    cell.uiImage("frame").sprite = img._val;
                }

                if (i == _dungeonRoomList.rSelectIndex)
                {
                    name.color = _colorOptionText;
                }
                else
                {
                    name.color = _colorOptionText_notSel;
                }

                var shine = cell.GetComponent<Ui_Dungeon_CellShine>();
                if (shine != null && refreshShine)
                {
                    shine.Shine(!Game_SaveLoad.isDungeonShardComplete(roomCfg._id) && _curStarLevel < 3, img._shineColors);
                }
            }
            Game_GlbRtData.sGlbRtDataStr("lastDropRoomId", string.Empty);
        }

        void refreshFeatureTypes(Data_Level dungeonCfg, bool refreshShine = false)
        {

            // Same filter for group feature.
            _featureShards = Game_SaveLoad.getDungeonShards((shardId) =>
            {
                var _featureCfg = Vals.Inst.getDungeonShard(shardId);
                if (_featureCfg._belong != dungeonCfg._id)
                {
                    return false;
                }

                if (_featureCfg._group != "feature")
                {
                    return false;
                }

                return true;
            });

            // Advanced mode reuses pooled toggle cells: all are hidden first and confirmed picks
            // are cleared. Under 14 shards the grid is flexible and unconstrained; from 14 on it
            // is two fixed rows at preferred width, so it grows sideways. The content goes back to
            // the start in both cases.
            if(_isAdv)
            {
                foreach(var item in _advFeatureCellList)
                {
                    item.gameObject.SetActive(false);
                }

                _curSelectadvFeatureIndexList.Clear();

                if (_featureShards.Count < 14)
                {
                    _advFeatureContentFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    _advFeatureContent.offsetMax = new Vector2(_advFeatureGroup.padding.right, _advFeatureContent.offsetMax.x);
                    _advFeatureContent.anchoredPosition = Vector3.zero;
                    _advFeatureGroup.constraint = GridLayoutGroup.Constraint.Flexible;
                }
                else
                {
                    _advFeatureContentFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    _advFeatureGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                    _advFeatureGroup.constraintCount = 2;
                    _advFeatureContent.anchoredPosition = Vector3.zero;
                }
            }

            for (int i = 0; i < _featureShards.Count; i++)
            {
                var data = _featureShards[i];
                var featureCfg = Vals.Inst.getDungeonShard(data.Key);

                // Normal mode uses gear list cells; advanced mode uses pooled cells, activated
                // here.
                var cell = _isAdv ? getAdvFeatureCell(i) : _dungeonFeatureList.getCell(i);
                if (_isAdv)
                {
                    cell.gameObject.SetActive(true);
                }

                if (!_isAdv)
                {
                    if (featureCfg._id == Game_GlbRtData.rGlbRtDataStr("lastDropFeatureId", string.Empty))
                    {
                        _dungeonFeatureList.rSelectIndex = i;
                        _dungeonFeatureList.ui_onDragEnd();
                    }
                }
                else
                {
                    // Advanced restore: every id in the last run's comma list is picked again
                    // without animation, which confirms it at once and applies the group rule.
                    var ids = Game_GlbRtData.rGlbRtDataStr("lastDropFeatureId", string.Empty).Split(',');
                    for(int id = 0; id < ids.Length; id++)
                    {
                        if (ids[id].isNotNull() && featureCfg._id == ids[id])
                        {
                            OnSelAdvFeatureCell(cell, false);
                        }
                    }
                }

                var name = cell.uiText("name");
                Ex.textSetLocal(name, featureCfg._gameName, LangPack.rFontS);
                name.MyBestFit();
                Ex.textSet(cell.uiText("num"), data.Value.ToString());
                var quality = featureCfg._iconFrame;
                var img = _sprCellQuality.find(val => val._key == quality);
                if (img != null)
                {
                    cell.uiImage("frame").sprite = img._val;
                }

                if (!_isAdv)
                {
                    if (i == _dungeonFeatureList.rSelectIndex)
                    {
                        name.color = _colorOptionText;
                    }
                    else
                    {
                        name.color = _colorOptionText_notSel;
                    }
                }
                else
                {
                    // Unselected cells get no glow, no check mark and scale 0.8; selected ones get
                    // uiItemGlow, the check mark and scale 0.9, matching OnSelAdvFeatureCell.
                    if (_curSelectadvFeatureIndexList.IndexOf(i) < 0)
                    {
                        cell.uiImage("frame").material = null;
                        cell.uiImage("gou").gameObject.SetActive(false);
                        cell.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                        name.color = _colorOptionText_notSel;
                    }
                    else
                    {
                        //发光材质
                        var mat = ResLoader.Load<Material>("uiItemGlow");
                        cell.uiImage("frame").material = mat;
                        cell.uiImage("gou").gameObject.SetActive(true);
                        cell.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                        name.color = _colorOptionText;
                    }
                }

                var shine = cell.GetComponent<Ui_Dungeon_CellShine>();
                if (shine != null && refreshShine)
                {
                    shine.Shine(!Game_SaveLoad.isDungeonShardComplete(featureCfg._id) && _curStarLevel < 3, img._shineColors);
                }
            }
            // The key is cleared so the restore happens only once.
            Game_GlbRtData.sGlbRtDataStr("lastDropFeatureId", string.Empty);
        }

        void refreshItemLvDrop(Data_Level dungeonCfg, bool isRefreshAward = true)
        {
            // _curSelLevel is set before any early return. The stored award type is read and
            // cleared at once, so it applies to one rebuild only.
            _curSelLevel = dungeonCfg;
            var data = Game_GlbRtData.rGlbRtDataStr("lastDropAwardId", string.Empty);
            Game_GlbRtData.sGlbRtDataStr("lastDropAwardId", string.Empty);

            if (!_isAdv)
            {
                // When this dungeon has no award config, the carousel is left as it was.
                _curAwardData = Vals_Dungeon.Inst.FindAwardData(dungeonCfg._id);

                if (_curAwardData == null)
                {
                    return;
                }
                // Moves _itemLvAndDrop to the end and _uiAward directly before it.
                _itemLvAndDrop.transform.SetAsLastSibling();
                _uiAward.transform.SetSiblingIndex(_itemLvAndDrop.transform.GetSiblingIndex() - 1);
                _uiAward.gameObject.SetActive(true);
                _itemLvAndDrop.SetActive(true);
                // Only a newly shown dungeon rebuilds the carousel; gear changes pass false and
                // keep its items and index.
                if (isRefreshAward)
                {
                    _awardType.Clear();
                    //初始化奖励
                    string[] _itemNameKeys = new string[_curAwardData.Length];
                    // Every entry stays false, so no carousel entry gets the gold icon.
                    bool[] _goldIcons = new bool[_curAwardData.Length];
                    int defaultIndex = -1;
                    for (int awardShowIndex = 0; awardShowIndex < _curAwardData.Length; awardShowIndex++)
                    {
                        _awardType.Add(awardShowIndex, _curAwardData[awardShowIndex]._type);
                        // Each carousel index is mapped to its type in _awardType and given a
                        // label key, with separate keys for high and normal smelt. Types not
                        // listed leave their key null.
                        switch (_curAwardData[awardShowIndex]._type)
                        {
                            case eItemType.equip: _itemNameKeys[awardShowIndex] = "ui_shop_card_itemEquip"; break;
                            case eItemType.rune: _itemNameKeys[awardShowIndex] = "ui_shop_card_itemRune"; break;
                            case eItemType.smelt:
                                if (_curAwardData[awardShowIndex]._isHighType)
                                {
                                    _itemNameKeys[awardShowIndex] = "ui_shop_card_itemHighSmelt";
                                }
                                else
                                {
                                    _itemNameKeys[awardShowIndex] = "ui_shop_card_itemSmelt";
                                }
                                break;
                            case eItemType.enchant: _itemNameKeys[awardShowIndex] = "ui_shop_card_itemEnchant"; break;
                            case eItemType.medicine: _itemNameKeys[awardShowIndex] = "ui_type_medicine"; break;
                        }
                        var showItemType = eItemType.goods;
                        // Default index: the type stored by the last run if there is one, else the
                        // type of the current _awardData, else 0.
                        if (data.isNotNull())
                        {
                            showItemType = Ex.toEnum<eItemType>(data);
                            if (_curAwardData[awardShowIndex]._type == showItemType)
                            {
                                defaultIndex = awardShowIndex;
                            }
                        }
                        else if (_awardData != null && _awardData._type == _curAwardData[awardShowIndex]._type)
                        {
                            defaultIndex = awardShowIndex;
                        }
                    }
                    if (defaultIndex == -1)
                    {
                        defaultIndex = 0;
                    }

                    _uiAward.InitItem(_itemNameKeys, _goldIcons);
                    _uiAward.curTypeID = defaultIndex;
                    _uiAward.onDragEnd();
                    refreshAwardList(defaultIndex);
                    //循环触发
                    _uiAward.onRefresh = refreshAwardList;
                }
            }
            ////高级模式
            else
            {
                // Advanced mode reads its awards from the _advData entry for this dungeon and
                // places the carousel right after the special feature panel.
                var advData = Vals_Dungeon.Inst._cfg._advData.find(val => val._id == _curSelLevel._id);

                _uiAward.gameObject.SetActive(true);
                _uiAward.transform.SetSiblingIndex(_specialFeature.transform.GetSiblingIndex() + 1);

                if (isRefreshAward)
                {
                    var awardData = advData._DungeonAward;
                    //初始化奖励
                    string[] _itemNameKeys = new string[awardData.Length];
                    bool[] _goldIcons = new bool[awardData.Length];
                    int defaultIndex = 0;
                    _awardType.Clear();
                    for (int awardShowIndex = 0; awardShowIndex < awardData.Length; awardShowIndex++)
                    {
                        _awardType.Add(awardShowIndex, Ex.toEnum<eItemType>(awardData[awardShowIndex]._type));
                        switch (Ex.toEnum<eItemType>(awardData[awardShowIndex]._type))
                        {
                            case eItemType.equip: _itemNameKeys[awardShowIndex] = "ui_shop_card_itemEquip"; break;
                            case eItemType.rune: _itemNameKeys[awardShowIndex] = "ui_shop_card_itemRune"; break;
                            case eItemType.smelt:
                                if (awardData[awardShowIndex]._isHighType)
                                {
                                    _itemNameKeys[awardShowIndex] = "ui_shop_card_itemHighSmelt";
                                }
                                else
                                {
                                    _itemNameKeys[awardShowIndex] = "ui_shop_card_itemSmelt";
                                }
                                break;
                            case eItemType.enchant: _itemNameKeys[awardShowIndex] = "ui_shop_card_itemEnchant"; break;
                            case eItemType.medicine: _itemNameKeys[awardShowIndex] = "ui_type_medicine"; break;
                        }
                        var showItemType = eItemType.goods;
                        // The stored type from the last run wins when it matches; with no stored
                        // type the carousel keeps its current index. A stored type matching
                        // nothing gives 0.
                        if (data.isNotNull())
                        {
                            showItemType = Ex.toEnum<eItemType>(data);
                            if (Ex.toEnum<eItemType>(awardData[awardShowIndex]._type) == showItemType)
                            {
                                defaultIndex = awardShowIndex;
                            }
                        }
                        else
                        {
                            defaultIndex = _uiAward.curTypeID;
                        }
                    }

                    _uiAward.InitItem(_itemNameKeys, _goldIcons);
                    _uiAward.curTypeID = defaultIndex;
                    _uiAward.onDragEnd();
                    // In advanced mode, carousel changes rebuild the reward tiers for the new
                    // award instead of calling refreshAwardList.
                    _uiAward.onRefresh = val =>
                    {
                        refreshAdvFeature();
                    };
                    _itemLvAndDrop.SetActive(true);
                }
            }
        }

        void refreshAwardList(int index)
        {
            // Ignored before the normal award config is loaded, or for an index missing from the
            // carousel map.
            if (_curAwardData == null || _curAwardData.Length == 0)
            {
                return;
            }
            if (!_awardType.ContainsKey(index))
            {
                return;
            }
            var type = _awardType[index];
            _unlockAwardList.Clear();
            // Takes the first award config with this type.
            _awardData = _curAwardData.find(val => val._type == type);

            // A single drop count pack serves every star level; otherwise the pack is chosen by
            // star level, so three packs at 2 stars use pack 2.
            var b = _awardData._baseDropNum.Length == 1 ? 0 : _curStarLevel;
            var awardBaseRand = (_awardData._baseDropNum[b]);
            // A new award record is built so its single-pack _baseDropNum can be set without
            // changing the config; the loots are the config's own array.
            Vals_Dungeon.DungeonAward unlockAward = new Vals_Dungeon.DungeonAward();
            unlockAward._type = _awardData._type;
            unlockAward._isHighType = _awardData._isHighType;
            unlockAward._loots = _awardData._loots;
            unlockAward._baseDropNum = new RandIntPack[1];
            unlockAward._baseDropNum[0] = awardBaseRand;
            unlockAward._baseRate = _awardData._baseRate;
            _unlockAwardList.Add(unlockAward);

            refreshAwardMsg();

            // The height of info block 0 becomes the sum of the heights of its active children.
            var newCellSizeY = _infoChilds[0].sizeDelta;
            newCellSizeY.y = 0;
            for (int i = 0; i < _infoChilds[0].transform.childCount; i++)
            {
                var child = _infoChilds[0].transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    newCellSizeY.y += child.GetComponent<RectTransform>().sizeDelta.y;
                }
            }
            _infoChilds[0].sizeDelta = newCellSizeY;

            // The advanced GO check here skips the reward condition that IsShowBtn adds. Normal GO
            // needs owned and selected mode, room and feature, and the lock button never shows in
            // normal mode.
            if (_isAdv)
            {
                var tag = _curSelectadvFeatureIndexList.Count > 0 &&
                _modeShards.Count > 0 &&
                _dungeonTypeList.rSelectIndex != -1 &&
                _roomShards.Count > 0 &&
                _dungeonRoomList.rSelectIndex != -1;
                _btnGo.SetActive(tag);
                _btnLockGo.SetActive(!tag);
            }
            else
            {
                var tag = _featureShards.Count > 0 &&
                    _dungeonFeatureList.rSelectIndex != -1 &&
                _modeShards.Count > 0 &&
                _dungeonTypeList.rSelectIndex != -1 &&
                _roomShards.Count > 0 &&
                _dungeonRoomList.rSelectIndex != -1;

                _btnGo.SetActive(tag);
                _btnLockGo.SetActive(false);
            }
            StartCoroutine(refreshInfoHeight());
        }

        public void refreshAwardMsg()
        {
            // Guards against a carousel index not present in _awardType.
            if (_uiAward.curTypeID < 0 ||
                _uiAward.curTypeID >= _awardType.Count)
            {
                return;
            }
            _itemLvAndDrop.gameObject.SetActive(true);
            var type = _awardType[_uiAward.curTypeID];

            // Normal mode sums the item level bonus and decay rate over the selected mode, room
            // and feature. Advanced mode zeroes both below and uses the unlocked award, or a base
            // award built from config when none is unlocked yet.
            var itemLv = 0;
            var rate = 0;
            if (_modeShards.Count > 0 &&
                _dungeonTypeList.rSelectIndex != -1)
            {
                var data = _modeShards[_dungeonTypeList.rSelectIndex];
                var modeCfg = Vals.Inst.getDungeonShard(data.Key);

                itemLv += modeCfg._addItemLv;
                rate += modeCfg._subRate;
            }

            if (_roomShards.Count > 0 &&
                _dungeonRoomList.rSelectIndex != -1)
            {
                var data = _roomShards[_dungeonRoomList.rSelectIndex];
                var roomCfg = Vals.Inst.getDungeonShard(data.Key);

                itemLv += roomCfg._addItemLv;
                rate += roomCfg._subRate;
            }

            if (_featureShards.Count > 0 &&
                _dungeonFeatureList.rSelectIndex != -1)
            {
                var data = _featureShards[_dungeonFeatureList.rSelectIndex];
                var featureCfg = Vals.Inst.getDungeonShard(data.Key);

                itemLv += featureCfg._addItemLv;
                rate += featureCfg._subRate;
            }

            Vals_Dungeon.DungeonAward awardData = null;

            if (_isAdv)
            {
                itemLv = 0;
                rate = 0;

                if (_unlockAwardList.Count <= 0)
                {
                    // Same base award parsing as refreshAdvFeature's fallback: "loot rate" pairs,
                    // a rate of 1 when missing, and a fixed drop count.
                    var advData = Vals_Dungeon.Inst.FindAdvData(_curSelLevel._id)[_uiAward.curTypeID];

                    awardData = new Vals_Dungeon.DungeonAward();
                    awardData._type = Ex.toEnum<eItemType>(advData._type);
                    var strs = advData._baseLoot.Split(',');
                    awardData._loots = new Vals_Dungeon.DungeonLoot[strs.Length];
                    for(int i = 0; i < strs.Length; i++)
                    {
                        var item = strs[i].Split(' ');
                        awardData._loots[i] = new Vals_Dungeon.DungeonLoot();
                        awardData._loots[i]._loot = item[0];

                        if(item.Length > 1)
                        {
                            awardData._loots[i]._rate = int.Parse(item[1]);
                        }
                        else
                        {
                            awardData._loots[i]._rate = 1;
                        }
                    }
                    awardData._isHighType = advData._isHighType;
                    RandIntPack p = new RandIntPack();
                    p._valList = new RandValInt[1];
                    p._valList[0] = new RandValInt();
                    p._valList[0]._val = advData._baseDropNum;
                    p._valList[0]._rate = 100;
                    awardData._baseDropNum = new RandIntPack[1];
                    awardData._baseDropNum[0] = p;
                }
                else
                {
                    awardData = _unlockAwardList[0];
                }
            }

            // Equipment shows the boss drop level (0 shown as 1), the bonus as a signed number
            // only from 1 up (3 shows "+3"), and the boss drop quality name in its quality color.
            if (type == eItemType.equip)
            {
                _curSelLevel.refreshStarLevel(false);
                var lv = _curSelLevel._rBossItemCfg._dropItemLv;
                lv = lv == 0 ? 1 : lv;
                Ex.textSet(_awardMsg[0].uiText("title"), string.Format(Ex.local("drop_itemLvShow"), ""), LangPack.rFontS);
                Ex.textSet(_awardMsg[0].uiText("msg"), lv.ToString(), LangPack.rFontS);
                _awardMsg[0].transform.Find("Button").gameObject.SetActive(false);
                if (itemLv < 1)
                {
                    Ex.textSet(_awardMsg[0].uiText("add"), "");
                }
                else
                {
                    Ex.textSet(_awardMsg[0].uiText("add"), itemLv.ToString("+#0;-#0"));
                }

                var color = Ex.getVal<Color>(Vals.Inst._itemQuaColorBright, (int)_curSelLevel._rBossItemCfg._dropItemQuality, Color.white);
                string desc = "";
                switch (_curSelLevel._rBossItemCfg._dropItemQuality)
                {
                    case eItemQuality.normal:
                        desc = Ex.local("drop_itemColorWhite");
                        break;
                    case eItemQuality.masterwork:
                        desc = Ex.local("drop_itemColorGreen");
                        break;
                    case eItemQuality.perfect:
                        desc = Ex.local("drop_itemColorBlue");
                        break;
                    case eItemQuality.epic:
                        desc = Ex.local("drop_itemColorPurple");
                        break;
                    case eItemQuality.legend:
                        desc = Ex.local("drop_itemColorOrange");
                        break;
                    case eItemQuality.unique:
                        desc = Ex.local("drop_itemColorGolden");
                        break;
                }
                Ex.rich(desc, color);
                Ex.textSet(_awardMsg[1].uiText("title"), string.Format(Ex.local("drop_itemQualityShow"), ""), LangPack.rFontS);
                Ex.textSet(_awardMsg[1].uiText("msg"), Ex.rich(desc, color), LangPack.rFontS);
                _awardMsg[1].transform.Find("Button").gameObject.SetActive(false);

                _awardMsg[0].SetActive(true);
                _awardMsg[1].SetActive(true);
                _awardMsg[2].SetActive(false);
                _awardMsg[3].SetActive(false);
            }
            else if(_isAdv && type == eItemType.rune)
            {
                // Advanced runes show the share of loot weight not tagged "all": weights all 2, a
                // 1, b 1 give 2 / 4 = 50.0%. A button lists those loots.
                var items = new List<string>();

                _awardMsg[0].SetActive(true);

                Ex.textSet(_awardMsg[0].uiText("title"), string.Format(Ex.local("ui_dungeon_fortifiedRuneRate"), ""), LangPack.rFontS);
                float amount = 0;
                float total = 0;
                for (int i = 0; i < awardData._loots.Length; i++)
                {
                    total += awardData._loots[i]._rate;
                    if (awardData._loots[i]._loot != "all")
                    {
                        amount += awardData._loots[i]._rate;
                        items.Add(awardData._loots[i]._loot);
                    }
                }
                amount /= (float)total;

                Ex.textSet(_awardMsg[0].uiText("msg"), (amount * 100).ToString("f1") + "%");
                Ex.textSet(_awardMsg[0].uiText("add"), "");

                var uiButton = _awardMsg[0].uiButton("Button");
                uiButton.gameObject.SetActive(true);
                _awardMsg[1].SetActive(false);
                _awardMsg[2].SetActive(false);
                _awardMsg[3].SetActive(false);

                // Listeners are cleared first because this row is reused on every refresh.
                uiButton.onClick.RemoveAllListeners();
                uiButton.onClick.AddListener(() =>
                {
                    _showItemPanel.Show(items.ToArray(), _curSelLevel);
                });
            }
            else
            {
                //基础获取
                Vals_Dungeon.DungeonAward baseData = null;
                if(_isAdv)
                {
                    baseData = awardData;
                }
                else
                {
                    baseData = _awardData;
                }
                // Same pack choice as in refreshAwardList.
                var b = baseData._baseDropNum.Length == 1 ? 0 : _curStarLevel;
                
                _awardMsg[1].SetActive(true);
                    
                if(!_isAdv)
                {
                    // Shows the count range from the pack's first value to its last, for example
                    // 2-5.
                    Ex.textSet(_awardMsg[0].uiText("title"), string.Format(Ex.local("ui_dungeon_awardItemNum"), ""), LangPack.rFontS);
                    Ex.textSet(_awardMsg[0].uiText("msg"), string.Format("{0}-{1}", baseData._baseDropNum[b]._valList[0]._val, baseData._baseDropNum[b]._valList[baseData._baseDropNum[b]._valList.Length - 1]._val), LangPack.rFontS);
                    Ex.textSet(_awardMsg[0].uiText("add"), "");
                    _awardMsg[0].transform.Find("Button").gameObject.SetActive(false);
                    _awardMsg[0].SetActive(true);
                }
                else
                {
                    _awardMsg[0].SetActive(false);
                }
                    
                //基础衰减加法计算
                rate += baseData._baseRate;
                
                // The decay rate shown is the shard sum plus the award's _baseRate (5 + 10 + 20
                // gives 35%). In advanced mode it is only _baseRate, since the sum was zeroed.
                Ex.textSet(_awardMsg[1].uiText("title"), Ex.local("ui_dungeon_awardSubRateDesc"), LangPack.rFontS);
                Ex.textSet(_awardMsg[1].uiText("msg"), rate.ToString() + "%", LangPack.rFontS);
                _awardMsg[1].transform.Find("Button").gameObject.SetActive(false);
                if (type == eItemType.rune || type == eItemType.medicine)
                {
                    _awardMsg[2].SetActive(false);
                    _awardMsg[3].SetActive(false);
                }
                else if (type == eItemType.smelt)
                {
                    // Smelt shows the rate of the last loot entry.
                    Ex.textSet(_awardMsg[2].uiText("title"), Ex.local("ui_dungeon_awardHighSmeltRate"), LangPack.rFontS);
                    Ex.textSet(_awardMsg[2].uiText("msg"), baseData._loots[baseData._loots.Length - 1]._rate.ToString() + "%", LangPack.rFontS);
                    _awardMsg[2].SetActive(true);
                    _awardMsg[2].transform.Find("Button").gameObject.SetActive(false);
                    _awardMsg[3].SetActive(false);
                }
                else if (type == eItemType.enchant)
                {
                    // Enchant shows loot entries 1 and 2, or 0 when an entry is missing. Advanced
                    // mode uses rows 0 and 1 and hides rows 2 and 3; normal mode uses rows 2 and
                    // 3.
                    var cfgIndex = _isAdv ? 0 : 2;

                    Ex.textSet(_awardMsg[cfgIndex].uiText("title"), Ex.local("ui_dungeon_awardMidEnchantRate"), LangPack.rFontS);
                    Ex.textSet(_awardMsg[cfgIndex].uiText("msg"), (baseData._loots.Length > 1 ? baseData._loots[1]._rate : 0).ToString() + "%", LangPack.rFontS);
                    Ex.textSet(_awardMsg[cfgIndex + 1].uiText("title"), Ex.local("ui_dungeon_awardHighEnchantRate"), LangPack.rFontS);
                    Ex.textSet(_awardMsg[cfgIndex + 1].uiText("msg"), (baseData._loots.Length > 2 ? baseData._loots[2]._rate : 0).ToString() + "%", LangPack.rFontS);
                    _awardMsg[cfgIndex].transform.Find("Button").gameObject.SetActive(false);
                    _awardMsg[cfgIndex + 1].transform.Find("Button").gameObject.SetActive(false);
                    _awardMsg[cfgIndex].SetActive(true);
                    _awardMsg[cfgIndex + 1].SetActive(true);

                    if(_isAdv)
                    {
                        _awardMsg[2].gameObject.SetActive(false);
                        _awardMsg[3].gameObject.SetActive(false);
                    }
                }
            }
            // The parent layout is rebuilt now so that the rows shown or hidden above take effect.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_itemLvAndDrop.transform.parent.GetComponent<RectTransform>());
        }

        RectTransform getAdvFeatureCell(int index)
        {
            // The pool grows by one clone when index equals the count. Callers ask in order from
            // 0, so each missing index is created exactly when it is reached; clones share the
            // template's parent.
            if (_advFeatureCellList.Count <= index)
            {
                var cell = Instantiate(_advFeatureCell.transform, _advFeatureCell.transform.parent) as RectTransform;
                _advFeatureCellList.Add(cell);
            }
            return _advFeatureCellList[index];
        }

        RectTransform getAdvFeatureInfo(int index)
        {
            // Same pooling as getAdvFeatureCell; a new clone is returned directly.
            if (_advFeatureInfo.Count <= index)
            {
                var cell = Instantiate(_advFeatureInfoCell, _advFeatureInfoCell.transform.parent).transform as RectTransform;
                _advFeatureInfo.Add(cell);
                return cell;
            }
            return _advFeatureInfo[index];
        }

        public void ui_btnAdvFeatureCell(RectTransform cell)
        {
            // Taps animate the pick; restoring a pick passes false instead.
            OnSelAdvFeatureCell(cell, true);
        }

        public void OnSelAdvFeatureCell(RectTransform cell, bool isTween)
        {
            // A cell not in the pool gives -1 and is ignored, and so is a cell still flying.
            var index = _advFeatureCellList.IndexOf(cell);

            if(_curSelectadvFeatureIndexList2.IndexOf(index) >= 0)
            {
                return;
            }

            if (index >= 0)
            {
                var text = cell.uiText("name");
                // Tapping a confirmed cell unselects it and refreshes rewards. The layout is
                // rebuilt at end of frame and again 0.1 s later.
                if (_curSelectadvFeatureIndexList.IndexOf(index) >= 0)
                {
                    _curSelectadvFeatureIndexList.Remove(index);
                    cell.uiImage("frame").material = null;
                    cell.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    cell.uiImage("gou").gameObject.SetActive(false);
                    text.color = _colorOptionText_notSel;

                    refreshAdvFeature();
                    StartCoroutine(refreshInfoHeight());

                    
                    CommonCode.Ex.delayCallAbsLite(0.1f, () =>
                    {
                        if (this == null) return;
                        StartCoroutine(refreshInfoHeight());
                    });

                    var tag = IsShowBtn();

                    _btnGo.SetActive(tag);
                    _btnLockGo.SetActive(!tag);
                    return;
                }

                var featureShard = _featureShards[index];
                var featureCfg = Vals.Inst.getDungeonShard(featureShard.Key);

                // A feature whose group is not -1 may not share that group with any confirmed or
                // flying pick; the tip names the pick already made.
                if(featureCfg._featureGroup != -1)
                {
                    for (int i = 0; i < _curSelectadvFeatureIndexList.Count; i++)
                    {
                        var pickedShard = _featureShards[_curSelectadvFeatureIndexList[i]];
                        var pickedCfg = Vals.Inst.getDungeonShard(pickedShard.Key);
                        if (featureCfg._featureGroup == pickedCfg._featureGroup)
                        {
                            Ex.showTip(string.Format(Ex.local("tip_dungeon_featureGroupRepetition"), Ex.local(pickedCfg._gameName)), Color.red, false);
                            return;
                        }
                    }

                    for (int i = 0; i < _curSelectadvFeatureIndexList2.Count; i++)
                    {
                        var pickedShard = _featureShards[_curSelectadvFeatureIndexList2[i]];
                        var pickedCfg = Vals.Inst.getDungeonShard(pickedShard.Key);
                        if (featureCfg._featureGroup == pickedCfg._featureGroup)
                        {
                            Ex.showTip(string.Format(Ex.local("tip_dungeon_featureGroupRepetition"), Ex.local(pickedCfg._gameName)), Color.red, false);
                            return;
                        }
                    }
                }
                //发光材质
                var mat = ResLoader.Load<Material>("uiItemGlow");
                cell.uiImage("frame").material = mat;
                cell.uiImage("gou").gameObject.SetActive(true);
                cell.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                text.color = _colorOptionText;

                // The pick goes to the flying list first, so refreshAdvFeature does not count it
                // yet.
                _curSelectadvFeatureIndexList2.Add(index);

                refreshAdvFeature();
                var fxStart = Instantiate(_fxStart.loaded, cell.transform);
                fxStart.transform.localPosition = Vector3.zero;

                // Runs when the fly effect lands, or at once without animation. It moves the index
                // to the confirmed list, recounts rewards, plays a hit effect on the current award
                // item, and rebuilds the layout twice as above.
                var action = new System.Action(() =>
                {
                    if (this == null) return;
                    Ex.fmod_eventPlay("", "UI/ui_dungeon_affix_fly_end");
                    _curSelectadvFeatureIndexList2.Remove(index);
                    _curSelectadvFeatureIndexList.Add(index);
                    refreshAdvFeature();

                    var item = _uiAward.GetCurSelItem();
                    if (item != null)
                    {
                        Instantiate(_fxHit2.loaded, item.transform);
                    }

                    fxStart.transform.localPosition = Vector3.zero;
                    Ex.fmod_eventPlay("", "UI/ui_dungeon_affix_light");
                    StartCoroutine(refreshInfoHeight());
                    CommonCode.Ex.delayCallAbsLite(0.1f, () =>
                    {
                        if (this == null) return;
                        StartCoroutine(refreshInfoHeight());
                    });
                        var tag = IsShowBtn();

                    _btnGo.SetActive(tag);
                    _btnLockGo.SetActive(!tag);
                });

                // The fly effect targets the current award item; without one, no tween is started.
                if (isTween)
                {
                    var graphic = _uiAward.GetCurSelItem();
                    if (graphic != null)
                    {
                        FxFlyTween(cell, graphic.transform.position, action);
                    }
                }
                else
                {
                    if(action != null)
                    {
                        action.Invoke();
                    }
                }
            }
        }

        public void FxFlyTween(Transform beginTran, Vector3 endPos, System.Action onEnd = null)
        {
            var fxFly = Instantiate(_fxFly.loaded, beginTran.transform.position, Quaternion.identity).transform;
            Ex.fmod_eventPlay("", "UI/ui_dungeon_affix_fly");
            fxFly.SetParent(beginTran);
            fxFly.transform.localScale = Vector3.one * 2;

            // Catmull-Rom path through a middle point: paths[1] = start * rate + end * (1 - rate),
            // with rate between 0.5 and 0.8 so the point sits nearer the start. It is then offset
            // upward by 0.1 to 0.3 times -0.55 or 0.45, because Random.Range(0, 2) gives 0 or 1.
            // With rate 0.6 the point is 60% start and 40% end.
            Vector3[] paths = new Vector3[3];
            paths[0] = beginTran.transform.position;
            paths[2] = endPos;
            var rate = UnityEngine.Random.Range(0.5f, 0.8f);
            paths[1] = paths[0] * rate + paths[2] * (1 - rate) + Vector3.up * Random.Range(0.1f, 0.3f) * (Random.Range(0, 2) - 0.55f);
            float time = Ex.rand(0.3f, 0.6f);
            // SetUpdate(true) runs the tween on unscaled time; the end callback is skipped if the
            // screen is gone.
            fxFly.DOPath(paths, time, PathType.CatmullRom, PathMode.Full3D, 10, null).SetUpdate(true).SetEase(Ease.InQuad).OnComplete(() =>
            {
                if (this != null)
                {
                    onEnd?.Invoke();
                }
            });
        }

        public void BtnAwardDesc()
        {
            Game_ExFunc.popMsgBox("ui_dungeon_awardDescTitle", "ui_dungeon_awardDescMsg", "ok", true, null, null);
        }
        #region recovery

        void refreshRecoveryBtn()
        {
            // A stored recovery turns the button into recreate, with a count of floor(stored value
            // * rDungeonRecoveryRate); 10.0004 * 0.5 gives 5.
            var recoveryShards = Game_SaveLoad._rwRecoveryShards;
            if (recoveryShards != null)
            {
                Ex.textSet(_text_btn_recovery, Ex.local("dungeon_ui_btn_recreate"));
                _text_recovery_count.gameObject.to(true);
                var rate = Vals.Inst._exVals.rDungeonRecoveryRate;
                Ex.textSet(_text_recovery_count, Mathf.FloorToInt(recoveryShards._val * rate).ToString());

                _tween_recovery.enabled = true;
            }
            else
            {
                Ex.textSet(_text_btn_recovery, Ex.local("dungeon_ui_btn_recovery"));
                _text_recovery_count.gameObject.to(false);
                _tween_recovery.enabled = false;
                _img_btn_recovery.color = _imgColor;
            }
        }

        public void ui_randomClips()
        {
            // Uses the ui_btn_buyShards key, the same key as the other shard buttons.
            if (Ex.isLocked("ui_btn_buyShards", 0.5f)) return;

            int count = 0;
            // Counts every owned shard of the selected dungeon; more than one is needed.
            var shards = Game_SaveLoad.getDungeonShards(shardId =>
            {
                if (Vals.Inst.getDungeonShard(shardId)._belong != _selectTopCell._dungeonId) return false;
                return true;
            });
            for (int i = 0, n = shards.Count; i < n; i++)
            {
                count += shards[i].Value;
            }
            if (count > 1)
            {
                var countBelong = _selectTopCell._dungeonId;
                Game_ExFunc.popMsgBox(Ex.local("dungeon_ui_btn_random"),
                    Game_SaveLoad.rwPrivilegePackageDungeonLv < 1 ? "dungeon_ui_random_msg_ok" : "dungeon_ui_random_msg2_ok",
                    "OK", false, () =>
                    {
                        // The dialog may close after a different dungeon was picked, and the
                        // choice then does nothing.
                        if (countBelong != _selectTopCell._dungeonId) return;
                        var recoveryShards = new KeyValF();
                        recoveryShards._key = _selectTopCell._dungeonId;
                        // The number of new shards is floor(count * rDungeonRecoveryRate), so 7
                        // owned at a rate of 0.6 give 4.
                        recoveryShards._val = count + Random.Range(0.0f, 0.001f);
                        KeyValI keyVal = new KeyValI();
                        keyVal._key = _selectTopCell._dungeonId;
                        keyVal._val = 1;

                        var data = Vals.Inst.randDungeonShards(new KeyValI[] { keyVal }, Mathf.FloorToInt(recoveryShards._val * Vals.Inst._exVals.rDungeonRecoveryRate));

                        // Old shards of this dungeon are cleared before the new ones are added;
                        // totals are recomputed and saved after the view refresh.
                        Game_SaveLoad.CleanDungeonShards(recoveryShards._key);
                        for (int i = 0, n = data.Length; i < n; i++)
                        {
                            Game_SaveLoad.addDungeonShard(data[i]._id, 1, false, true);
                        }

                        showDungeonDetail(_selectTopCell._dungeonId, true);
                        showDungeonShardHint();
                        Game_SaveLoad.reCalTotalShardNums();
                        Game_SaveLoad.save();
                    });
            }
            else
            {
                Ex.showTip(Ex.local("dungeon_ui_recovery_msg_lack"), Color.yellow);
            }
        }

        /// <summary>
        /// Works in two steps. Without a stored recovery, the selected dungeon's shards (more than
        /// one needed) are removed and kept in _rwRecoveryShards as a count. With one stored, that
        /// count becomes floor(count * rDungeonRecoveryRate) new random shards of the selected
        /// dungeon, and the store is cleared.
        /// </summary>
        public void ui_recoveryClips()
        {
            if (Ex.isLocked("ui_btn_buyShards", 0.5f)) return;
            var recoveryShards = Game_SaveLoad._rwRecoveryShards;
            if (recoveryShards != null)
            {
                var doRecreate = new System.Action(() =>
                {
                    // The login check may answer after the screen was closed or hidden.
                    if (!this.isActiveAndEnabled) return ;
                    var countBelong = _selectTopCell._dungeonId;

                    Game_ExFunc.popMsgBox(Ex.local("dungeon_ui_recreate_title"), "dungeon_ui_recreate_msg",
                        "OK", false, () =>
                        {
                            if (countBelong != _selectTopCell._dungeonId) return;

                            // Dungeon numbers come from ids without the T, so T4 is 4. Targets
                            // above 10 are refused, and a stored id above 10 is treated as the
                            // target and logged. The stored dungeon must be at or above the
                            // target: T5 into T3 passes, while T2 into T4 shows
                            // tip_dungeon_idIsDifferent.
                            int id;
                            if (int.TryParse(_selectTopCell._dungeonId.Replace("T", ""), out id))
                            {
                                if (id > 10)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                Debug.LogError("副本异常");
                                return;
                            }

                            int recoveryDunId;
                            if (int.TryParse(recoveryShards._key.Replace("T", ""), out recoveryDunId))
                            {
                                if (recoveryDunId > 10)
                                {
                                    recoveryDunId = id;

                                    Ex_DataNetOp.SendGameLog(DataNet.LogTag.Error, "副本词缀异常", 
                                        "回收异常：" + recoveryShards._key + " => " + countBelong,
                                        LogScene.None, LogSourceType.None, null, false);
                                }
                            }
                            else
                            {
                                Debug.LogError("副本异常");
                                return;
                            }

                            if (recoveryDunId < id)
                            {
                                Ex.showTip(string.Format(Ex.local("tip_dungeon_idIsDifferent"), recoveryShards._key), Color.red, false);
                                return;
                            }

                            KeyValI keyVal = new KeyValI();
                            keyVal._key = _selectTopCell._dungeonId;
                            keyVal._val = 1;
                            float rate = Vals.Inst._exVals.rDungeonRecoveryRate;
                            var data = Vals.Inst.randDungeonShards(new KeyValI[] { keyVal }, Mathf.FloorToInt(recoveryShards._val * rate));
                            
                            for (int i = 0, n = data.Length; i < n; i++)
                            {
                                Game_SaveLoad.addDungeonShard(data[i]._id, 1, false, true);
                            }
                            // The store is cleared only after the new shards have been added.
                            Game_SaveLoad._rwRecoveryShards = null;

                            showDungeonShardHint();
                            showDungeonDetail(_selectTopCell._dungeonId, true);
                            Game_SaveLoad.reCalTotalShardNums();
                            Game_SaveLoad.save();
                        }
                    );
                });

                // For a different dungeon, the same rules are checked before the login step, so a
                // refused target gets its tip at once. The check repeats inside the dialog because
                // the selection may change meanwhile.
                if (recoveryShards._key != _selectTopCell._dungeonId)
                {
                    {
                        int id;
                        if (int.TryParse(_selectTopCell._dungeonId.Replace("T", ""), out id))
                        {
                            if (id > 10)
                            {
                                return;
                            }
                        }
                        else
                        {
                            Debug.LogError("副本异常");
                            return;
                        }

                        int recoveryDunId;
                        if (int.TryParse(recoveryShards._key.Replace("T", ""), out recoveryDunId))
                        {
                            if (recoveryDunId > 10)
                            {
                                recoveryDunId = id;
                            }
                        }
                        else
                        {
                            Debug.LogError("副本异常");
                            return;
                        }

                        if (recoveryDunId < id)
                        {
                            Ex.showTip(string.Format(Ex.local("tip_dungeon_idIsDifferent"), recoveryShards._key), Color.red, false);
                            return;
                        }
                    }

                    Ex_DataNetOp.checkIsLogin(() => {
                        doRecreate();
                    });
                }
                else
                {
                    Ex_DataNetOp.checkIsLogin(() => {
                        doRecreate();
                    });
                }
            }
            else
            {
                // With no stored recovery, a selected dungeon above T10 returns without a message.
                var countBelong = _selectTopCell._dungeonId;
                int count = 0;

                {
                    int id;
                    if (int.TryParse(_selectTopCell._dungeonId.Replace("T", ""), out id))
                    {
                        if (id > 10)
                        {
                            return;
                        }
                    }
                }

                var shards = Game_SaveLoad.getDungeonShards(shardId =>
                {
                    if (Vals.Inst.getDungeonShard(shardId)._belong != _selectTopCell._dungeonId) return false;
                    return true;
                });
                for (int i = 0, n = shards.Count; i < n; i++)
                {
                    count += shards[i].Value;
                }
                if (count > 1)
                {
                    countBelong = _selectTopCell._dungeonId;
                    Game_ExFunc.popMsgBox(Ex.local("dungeon_ui_recovery_title"),
                        Game_SaveLoad.rwPrivilegePackageDungeonLv < 1 ? "dungeon_ui_recovery_msg_ok" : "dungeon_ui_recovery_msg2_ok",
                        "OK", false, () =>
                        {
                            if (countBelong != _selectTopCell._dungeonId) return;
                            var newRecoveryShards = new KeyValF()
                            {
                                _key = _selectTopCell._dungeonId,
                                _val = count + Random.Range(0.0f, 0.001f)
                            };
                            // The stored count gets the same random fraction below 0.001 as in
                            // ui_randomClips.
                            Game_SaveLoad._rwRecoveryShards = newRecoveryShards;
                            Game_SaveLoad.CleanDungeonShards(newRecoveryShards._key);

                            showDungeonDetail(_selectTopCell._dungeonId, true);
                            showDungeonShardHint();
                            Game_SaveLoad.reCalTotalShardNums();
                            Game_SaveLoad.save();
                        });
                }
                else
                {
                    Ex.showTip(Ex.local("dungeon_ui_recovery_msg_lack"), Color.yellow);
                }
            }
        }
        #endregion

        public void ui_btnHandbook()
        {
            // Opens the handbook on dungeon items for the current cell; its close callback reruns
            // onInit if this screen still exists.
            Glb.glbInst(Vals.Inst._ui_refs._uiHandbook.loaded);
            Glb<Ui_HandBook>.Inst.showHandnook(HandbookType.Dungeon, _selectTopCell._levelId, -1, () =>
            {
                if (this != null)
                {
                    onInit();
                }
            });
        }

        #region buy

        public void ui_btn_buyShards()
        {
            if (Ex.isLocked("ui_btn_buyShards", 0.3f)) return;
            // Refused when the purchase would pass the cap: 95 owned plus 10 bought is 105, which
            // exceeds a cap of 100, so a tip is shown.
            if (Game_SaveLoad.getTotalShardNums() + Vals.Inst._exVals._buyShardCount > Game_SaveLoad._maxShardNum)
            {
                Ex.showTip(Ex.local("tip_buyShard_full"), Color.yellow);
                return;
            }
            var doBuyShard = new System.Action(() =>
            {
                if (!this.isActiveAndEnabled) return;
                {
                    int id;
                    // Dungeons above T10 are skipped without a message.
                    if (int.TryParse(_selectTopCell._dungeonId.Replace("T", ""), out id) && id > 10)
                    {
                        return;
                    }
                }
                // The first callback refreshes the view (if still active) and the hints, then
                // saves; the second closes the game mode screen and this one.
                Glb.glbInst(_ui_msgBox_buyShard.loaded).GetComponent<Ui_MsgBox_BuyShard>().initMsg(_selectTopCell._dungeonId, () =>
                {
                    if (this.isActiveAndEnabled)
                    {
                        showDungeonDetail(_selectTopCell._dungeonId, true);
                    }
                    showDungeonShardHint();
                    Game_SaveLoad.save();
                }, () =>
                {
                    Ui_GameMode.onDestroy();
                    ui_destroy();
                });
            });

            Ex_DataNetOp.checkIsLogin(() => {
                doBuyShard();
            });
        }
        #endregion
    }
}
