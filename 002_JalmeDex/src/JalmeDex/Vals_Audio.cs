/*
 * Maps the game's named sound events to configured audio entries through one asset loaded on
 * demand. Callers name an event with one of the string constants, get the asset through Inst, and
 * index it. The first index builds a static Hashtable from the serialized _cfgs array, and every
 * later lookup reads that table. The static dropdown list gathers constant values in the form Odin
 * Inspector value dropdowns accept. The cached asset and the table both live in static fields, so
 * the whole program shares them.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    [CreateAssetMenu(menuName = "Data/Vals_Audio")]
    public class Vals_Audio : ScriptableObject
    {
        /// <summary>
        /// Cached asset shared by every caller; it stays set after the first successful load.
        /// </summary>
        static Vals_Audio _buf;

        /// <summary>
        /// Loads the asset named "Vals_Audio" through ResLoader on first access. The null check
        /// uses UnityEngine.Object equality, so a destroyed or never-loaded asset compares as null
        /// and the next access loads it again.
        /// </summary>
        public static Vals_Audio Inst
        {
            get
            {
                if (_buf == null)
                {
                    _buf = ResLoader.Load<Vals_Audio>("Vals_Audio");
                }
                return _buf;
            }
        }

        /// <summary>
        /// Each constant's value is the key looked up in _cfgs through the indexer. Renaming a
        /// value therefore means changing the matching _key in the asset data; the field names are
        /// only compile-time handles.
        /// </summary>
        public const string bgm_normal = "bgm_normal";
        public const string bgm_boss = "bgm_boss";
        public const string bgm_arena = "bgm_arena";
        public const string onBossComing = "onBossComing";
        public const string onBossEnter = "onBossEnter";
        public const string onBossWoosh = "onBossWoosh";
        public const string onBossShow = "onBossShow";
        public const string onBossShowLong = "onBossShowLong";
        public const string onBossDie = "onBossDie";
        public const string onJumpNextLevel = "onJumpNextLevel";
        public const string onLevelVictory = "onLevelVictory";
        public const string onLevelFail = "onLevelFail";
        public const string onEndlessFinish = "onEndlessFinish";
        public const string onEndlessNewRecord = "onEndlessNewRecord";
        public const string onLevelTeleportIn = "onLevelTeleportIn";
        public const string onLevelTeleportOut = "onLevelTeleportOut";
        public const string onLevelTimeOutHint = "onLevelTimeOutHint";
        public const string onBtDropGold = "onBtDropGold";
        public const string onBtDropItem = "onBtDropItem";
        public const string onBtDropSpItem = "onBtDropSpItem";
        public const string onUiBossChestOpen = "onUiBossChestOpen";
        public const string onUiBossChestOpenSp = "onUiBossChestOpenSp";
        public const string onUiCollectGold = "onUiCollectGold";
        public const string onUiPopUp = "onUiPopUp";
        public const string onSkillCdOk = "onSkillCdOk";
        public const string onPlayerMoveClick = "onPlayerMoveClick";
        public const string onUiForgeResult = "onUiForgeResult";
        public const string onUiPerkAdd = "onUiPerkAdd";
        public const string onUiDungeonGear = "onUiDungeonGear";
        public const string onUiLockedBtn = "onUiLockedBtn";
        public const string onResLackHint = "onResLackHint";
        public const string onPerkSelect = "onPerkSelect";
        public const string onEquipChange = "onEquipChange";
        public const string onForgeSlotDrop = "onForgeSlotDrop";
        public const string onShopPurchase = "onShopPurchase";
        public const string onCollectGems = "onCollectGems";
        public const string onRunePlaceSucc = "onRunePlaceSucc";
        public const string onRunePlaceFail = "onRunePlaceFail";
        public const string onDescEquipPop = "onDescEquipPop";
        public const string onPlayerLvUp = "onPlayerLvUp";
        public const string onArenaStart = "onArenaStart";
        public const string onEndTime_5 = "onEndTime_5";
        public const string onEndTime_4 = "onEndTime_4";
        public const string onEndTime_3 = "onEndTime_3";
        public const string onEndTime_2 = "onEndTime_2";
        public const string onEndTime_1 = "onEndTime_1";
        public const string onArenaScoreAdd = "onArenaScoreAdd";
        public const string onArenaScoreDec = "onArenaScoreDec";
        /// <summary>
        /// The key string here is "onArenaShout", so config entries for this event must use that
        /// text rather than the field name.
        /// </summary>
        public const string onArenaRoleShout = "onArenaShout";
        public const string onArenaRoleWin = "onArenaRoleWin";
        public const string onArenaRoleLose = "onArenaRoleLose";
        public const string onArenaRoleWhistle = "onArenaRoleWhistle";
        public const string onSummonCreatureFallGround = "onSummonCreatureFallGround";
        public const string onSummonTotem = "onSummonTotem";
        public const string onSummonTrap = "onSummonTrap";
        public const string onSummonPortal = "onSummonPortal";
        public const string onPackAdd = "onPackAdd";
        public const string onUnEquipItem = "onUnEquipItem";
        public const string onBossDropGold = "onBossDropGold";
        public const string onPerkDrop = "onPerkDrop";
        public const string onShopChestShow = "onShopChestShow";
        public const string onShopChestShowHit = "onShopChestShowHit";
        public const string onShopChestOpen = "onShopChestOpen";
        public const string onShopChestOpenSuper = "onShopChestOpenSuper";
        public const string onShopChestOpenTen = "onShopChestOpenTen";
        public const string onOpenTen_show = "onOpenTen_show";
        public const string onOpenTen_show_super = "onOpenTen_show_super";
        public const string onForgeSwitchAttri = "onForgeSwitchAttri";
        public const string onForgeSwitchConfirm = "onForgeSwitchConfirm";
        public const string onPlayerGuide = "onPlayerGuide";
        public const string onBookForge = "onBookForge";
        public const string onBreakGift = "onBreakGift";
        public const string onUiBtnClick = "onUiBtnClick";
        public const string onRebelGiftOpen = "onRebelGiftOpen";
        public const string onRebelGiftOpenItem = "onRebelGiftOpenItem";
        public const string onRebelGiftOpenRare = "onRebelGiftOpenRare";
        public const string onNovicesRewardUncle = "onNovicesRewardUncle";
        public const string s1PotReality = "s1PotReality";
        public const string s1Get_item = "s1Get_item";
        public const string s1Boss_show = "s1Boss_show";
        public const string uncle_saved = "uncle_saved";
        public const string uncle_hurt = "uncle_hurt";
        public const string unlock_page = "unlock_page";
        public const string refine_fail = "refine_fail";
        public const string refine_success = "refine_success";
        public const string pha_refineLoop = "pha_refineLoop";
        public const string pot_fireLoop_s = "pot_fireLoop_s";
        public const string pot_fireLoop_m = "pot_fireLoop_m";
        public const string pot_fireLoop_l = "pot_fireLoop_l";
        public const string page_flip = "page_flip";
        public const string onDropPotion_Wrong = "onDropPotion_Wrong";
        public const string onDropPotion_Right = "onDropPotion_Right";
        public const string onDropPotion = "onDropPotion";
        public const string onBreakUpReward = "onBreakUpReward";
        public const string onBreakUpLightUp = "onBreakUpLightUp";
        public const string onBreakUpFly = "onBreakUpFly";
		/// <summary>
		/// These keys use snake_case text, unlike the field names, and lookups must match that text
		/// exactly.
		/// </summary>
		public const string skinChestOpen = "skin_chest_open";
		public const string skinChestNormal = "skin_chest_normal";
		public const string skinChestSuit = "skin_chest_suit";
		public const string skinEquipped = "skin_equipped";
		public const string skinUnequipped = "skin_unequipped";
		public const string skinTransform = "skin_transform";
		public const string skinTransformCancel = "skin_transform_cancel";

        /// <summary>
        /// Only the values listed here appear as choices. A constant declared above is offered only
        /// if it is also added to this list.
        /// </summary>
        static IEnumerable _glbAudioCfg = 
        new ValueDropdownList<string>()
        {
            bgm_normal, 
            bgm_boss, 
            bgm_arena,
            onBossComing, 
            onBossEnter, 
            onBossWoosh, 
            onBossShow,
            onBossDie, 
            onBossShowLong, 
            onJumpNextLevel, 
            onLevelVictory, 
            onLevelFail, 
            onLevelTeleportIn,
            onLevelTeleportOut, 
            onLevelTimeOutHint, 
            onBtDropGold, 
            onBtDropItem, 
            onBtDropSpItem, 
            onUiBossChestOpen,
            onUiBossChestOpenSp, 
            onUiCollectGold, 
            onUiPopUp, 
            onSkillCdOk, 
            onPlayerMoveClick, 
            onUiForgeResult,
            onUiPerkAdd, 
            onUiDungeonGear, 
            onUiLockedBtn, 
            onResLackHint, 
            onPerkSelect, 
            onEquipChange, 
            onForgeSlotDrop,
            onShopPurchase, 
            onRunePlaceSucc, 
            onRunePlaceFail, 
            onDescEquipPop, 
            onPlayerLvUp, 
            onArenaStart, 
            onEndTime_5,
            onEndTime_4, 
            onEndTime_3, 
            onEndTime_2, 
            onEndTime_1, 
            onArenaScoreAdd, 
            onArenaScoreDec,
            onArenaRoleShout, 
            onArenaRoleWin, 
            onArenaRoleLose, 
            onArenaRoleWhistle, 
            onSummonCreatureFallGround,
            onSummonTotem, 
            onSummonTrap, 
            onSummonPortal
        };

        /// <summary>
        /// Pairs of event key and audio set in the asset. They are read once, on the first indexer
        /// call, to fill _cfgBuf.
        /// </summary>
        [SerializeField] Vals_Audio_Cfg[] _cfgs;
        /// <summary>
        /// Static lookup table from key to audio. The indexer builds it lazily and never rebuilds
        /// it, so edits to _cfgs after the first lookup are not seen.
        /// </summary>
        static Hashtable _cfgBuf;
        
        /// <summary>
        /// Returns the audio for an event key, or null when the key has no entry or its stored
        /// value is not a string. Example: if _cfgs holds {_key "bgm_boss", _audio "Boss01"},
        /// this["bgm_boss"] yields "Boss01" and this["bgm_arena"] yields null.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (_cfgBuf == null)
                {
                    // 64 is only the initial capacity; the table grows if _cfgs holds more
                    // entries.
                    _cfgBuf = new Hashtable(64);
                    // With duplicate keys, the later entry in _cfgs overwrites the earlier one.
                    // The table is filled from whichever instance makes the first call.
                    foreach (var c in _cfgs)
                    {
                        _cfgBuf[c._key] = c._audio;
                    }
                }

                // Hashtable returns null for a missing key, and the as cast turns any non-string
                // value into null. A null key throws ArgumentNullException.
                return _cfgBuf[key] as string;
            }
        }
    }
}
