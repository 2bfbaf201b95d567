/*
 * Holds shared static data for the game: message-name strings, tile geometry, layer offsets, skill
 * and rune limits, audio, analytics and cheat tags, settings keys, and dropdown lists built with
 * Odin's ValueDropdownList. Two small caches are filled on demand rather than up front.
 * GeteRoleMsgTypeString stores each eRoleMsgType's name the first time it is asked for. getEhtOff
 * builds a string-to-float table from the _ehtOffset array on its first call. Everything is
 * static, so all callers share the same caches and the same mutable fields.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    public static class Const
    {
        /// <summary>
        /// Starts empty and gains one entry for each distinct enum value passed to
        /// GeteRoleMsgTypeString; entries are never removed.
        /// </summary>
        private static Dictionary<eRoleMsgType, string> _dicRoleMsgTypeString = new Dictionary<eRoleMsgType, string>();

        /// <summary>
        /// Returns e.ToString() but computes it only once per value, so later calls reuse the
        /// stored string instead of allocating a new one. A value the enum doesn't define is cached
        /// too, under its numeric text, because Enum.ToString returns the number in that case.
        /// </summary>
        public static string GeteRoleMsgTypeString(eRoleMsgType e)
        {
            if (_dicRoleMsgTypeString.ContainsKey(e))
            {
                return _dicRoleMsgTypeString[e];
            }
            string typeString = e.ToString();
            // Add throws if the key already exists; the ContainsKey check above is what keeps this
            // call from seeing a duplicate.
            _dicRoleMsgTypeString.Add(e, typeString);
            return typeString;
        }
        /// <summary>
        /// Dropdown source for Odin inspector fields; it offers only msg_enchant_cast. Because that
        /// field is a const, its value is already set when this list is built.
        /// </summary>
        public static IEnumerable _msgList_enchant = new ValueDropdownList<string>() { msg_enchant_cast };

        /// <summary>
        /// Tiles are 3 by 3 world units. _tileSizeHalf is (1.5, 1.5) and _tileDiv is (1/3, 1/3), so
        /// a coordinate can be scaled by multiplying: 7.5 times 1/3 gives 2.5 tiles.
        /// </summary>
        public static readonly Vector2 _tileSize = new Vector2(3f, 3f);
        /// <summary>
        /// Static initializers run in textual order, so this line and the next depend on _tileSize
        /// being declared above them. Moved above it, they would read (0, 0), and _tileDiv would
        /// become infinite.
        /// </summary>
        public static readonly Vector2 _tileSizeHalf = _tileSize * 0.5f;
        public static readonly Vector2 _tileDiv = new Vector2(1f / _tileSize.x, 1f / _tileSize.y);

        /// <summary>
        /// Each message value repeats its field's name as text. Renaming a field leaves the string
        /// unchanged, but editing a value changes what is matched.
        /// </summary>
        public const string msg_generic = "msg_generic";

        public const string msg_on_atk = "msg_on_atk";
        public const string msg_on_miss = "msg_on_miss";
        public const string msg_on_hit = "msg_on_hit";
        public const string msg_on_fatal = "msg_on_fatal";
        public const string msg_on_kill = "msg_on_kill";
        public const string msg_on_update = "msg_on_update";
        public const string msg_on_skillEvt = "msg_on_skillEvt";
        public const string msg_on_castObj = "msg_on_castObj";
        public const string msg_on_flyEnd = "msg_on_flyEnd";
        public const string msg_on_castSkill = "msg_on_castSkill";
        public const string msg_on_resistBuff = "msg_on_resistBuff";
        public const string msg_on_skillCd = "msg_on_skillCd";
        public const string msg_on_restoreHpEx = "msg_on_restoreHpEx";
        public const string msg_on_addBuff = "msg_on_addBuff";
        public const string msg_on_finishSkill = "msg_on_finishSkill";
        public const string msg_on_generateSummon = "msg_on_generateSummon";
        public const string msg_on_checkAoe = "msg_on_checkAoe";
        public const string msg_on_trapTrigger = "msg_on_trapTrigger";
        public const string msg_on_generateTrap = "msg_on_generateTrap";
        public const string msg_on_generateTotem = "msg_on_generateTotem";
        public const string msg_on_generateTrapFake = "msg_on_generateTrapFake";
        public const string msg_on_manaCost = "msg_on_manaCost";
        public const string msg_on_iceFrozen = "msg_on_iceFrozen";
        public const string msg_on_hitEnd = "msg_on_hitEnd";
        public const string msg_on_controlFaild = "msg_on_controlFaild";
        public const string msg_on_controlSuccess = "msg_on_controlSuccess";
        public const string msg_on_del = "msg_on_del";
        public const string msg_on_hitStart = "msg_on_hitStart";
        public const string msg_on_teleportEnd = "msg_on_teleportEnd";
        public const string msg_on_damageReturn = "msg_on_damageReturn";
        public const string msg_on_pushEnd = "msg_on_pushEnd";
        public const string msg_on_trapHit = "msg_on_trapHit";
        public const string msg_on_addBuffEx = "msg_on_addBuffEx";
        public const string msg_on_addArrowStack = "msg_on_addArrowStack";
        public const string msg_on_overflowHp = "msg_on_overflowHp";
        public const string msg_on_consumeHp = "msg_on_consumeHp";
        public const string msg_on_blockSucceed = "msg_on_blockSucceed";


        public const string glbMsg_on_kill = "glbMsg_on_kill";

        public const string msg_enchant_cast = "msg_enchant_cast";
        public const string msg_on_bossGenerate = "msg_on_bossGenerate";
        public const string msg_on_bossEnter = "msg_on_bossEnter";

        public const string msg_setSkillData = "msg_setSkillData";
        public const string msg_shieldRestoreLock = "msg_shieldRestoreLock";
        public const string msg_initRoleStatus = "msg_initRoleStatus";
        public const string msg_setRoleStaus = "msg_setRoleStaus";
        public const string msg_setRoleBuff = "msg_setRoleBuff";
        public const string msg_setProgress = "msg_setProgress";
        public const string msg_setRoleStatusVisible = "msg_setRoleStatusVisible";
        public const string msg_on_roleEquipsChange = "msg_on_roleEquipsChange";
        #region 

        public const string msg_exAddAtkBuffWithList = "msg_exAddAtkBuffWithList";
        public const string msg_exAddAtkBuff = "msg_exAddAtkBuff";
        public const string msg_on_shootHealBullet = "msg_on_shootHealBullet";
        public const string msg_spPoisonDamage = "msg_spPoisonDamage";
        public const string msg_spSummonNumKill = "msg_spSummonNumKill";
        public const string msg_recalBuff = "msg_recalBuff";
        public const string msg_useS1BuffItem = "msg_useS1BuffItem";
        public const string msg_on_beamDivision = "msg_on_beamDivision";
        public const string msg_on_objTrigger = "msg_on_objTrigger";
        public const string msg_on_objTrapAffect = "msg_on_objTrapAffect";
        #endregion

        public const float _layerOff = 0.01f;
        public const float _terrainOff = 0.1f;

        public const float _aiSearchCd = 0.25f;


        /// <summary>
        /// These are const, so their values are copied into callers when they compile; any assembly
        /// that uses them must be rebuilt after a change.
        /// </summary>
        public const int _playerSkillNum = 6;
        public const int _itemRuneMax = 6;
        public const int _itemRuneLvMax = 5;

        public const float _roleAniTimeMin = 0.1f;

        /// <summary>
        /// Bone names offered in an Odin dropdown. Picking from this list avoids typing names by
        /// hand, but only the names listed here can be chosen.
        /// </summary>
        public static IEnumerable _boneList = new ValueDropdownList<string>()
        {
        "root",
        "atk",
        "atk1",
        "atk2",
        "atk3",
        "atk4",
        "atk5",
        "hit",
        "atk_hit",
        "shenti",
        "shou_zuo",
        "shou_you",
        "zui",
        "yanjing2",
        "bone2",
        "zuoshou",
        "guci",
        "mao",
        "jineng",
        "yan_zuiba",
        "fazhang_shang",
        "body",
        "dimian",
        "stone2",
        "shit",
        "buff",
        "tou",
        "yan",
        "yanqiu",
        "fire",
        "fazhang",
        "jiguang",
        "shetou",
        "shenti2",
        "atk_fashe",
        "shexian",
        "texiao",
        "erduo_zuo",
        "erduo_you",
        "head",
    };
        #region audio
        public const string _audioRoleShout = "shout";
        public const string _audioRoleHit = "hit";
        public const string _audioRoleStep = "step";
        public const string _audioRoleDie = "die";
        public const string _audioRoleRoar = "roar";
        public const string _audioRoleOnHit = "onhit";
        /// <summary>
        /// Dropdown for role audio settings. The leading empty string lets a field hold no sound.
        /// _audioRoleRoar and _audioRoleOnHit are not in the list, so they can't be chosen from it.
        /// </summary>
        public static IEnumerable _audioCfgRole = new ValueDropdownList<string>()
        {
            "",
            _audioRoleShout,
            _audioRoleHit,
            _audioRoleStep,
            _audioRoleDie,
        };
        #endregion
        #region GAEvent
        /// <summary>
        /// Event category strings for the GAEvent group, with the module names in the nested region
        /// below.
        /// </summary>
        public const string _gaEvt_Debug = "debug";
        public const string _gaEvt_Tag = "【Solo Knight】";
        public const string _gaEvt_Data = "data";
        public const string _gaEvt_Cheat = "cheat";
        public const string _gaEvt_Server = "Server";
        public const string _gaEvt_Game = "game";
        public const string _gaEvt_IAP = "IAP";
        public const string _gaEvt_Activity = "Activity";
        public const string _gaEvt_ExResource = "ExResource";
        public const string _gaEvt_level = "level";
        public const string _gaEvt_S2 = "s2";
        public const string _gaEvt_S7 = "s7";
        public const string _gaEvt_S6 = "s6";
        public const string _gaEvt_User = "user";
        public const string _gaEvt_Process = "Process";
        #region module
        public const string _gaEvt_gameActivity = "gameActivity";
        public const string _gaEvt_wildpark = "Wildpark";
        public const string _gaEvt_seasonProperty = "SeasonProperty";
        public const string _gaEvt_warehouse = "Warehouse";
        public const string _gaEvt_seasonpass = "SeasonPass";
        public const string _gaEvt_bdRecomm = "BDRecomm";
        public const string _gaEvt_legendPropForge = "LegendPropForge";
        public const string _gaEvt_seasonRace = "SeasonRace";
        #endregion
        #region CheatFunction
        /// <summary>
        /// Cheat keys. The last three values end in an underscore, unlike the rest, so they read as
        /// prefixes rather than whole keys.
        /// </summary>
        public const string _chect_golds = "golds";
        public const string _chect_gems = "gems";
        public const string _chect_coins = "coins";
        public const string _chect_items = "items";
        public const string _cheat_shards = "shards";
        public const string _cheat_equips = "equips";
        public const string _chect_signature = "Signature";
        public const string _chect_perks = "perks";
        public const string _cheat_randProps = "randProps";
        public const string _cheat_legendProp = "legendProp";
        public const string _cheat_changeMemory = "changeMemory";
        public const string _cheat_itemMonitors = "itemMonitors";
        public const string _chect_addSpeed = "addSpeed";
        public const string _chect_rebelGift = "_chect_rebelGift_";
        public const string _dungeonShard = "dungeonShard_";
        public const string _bossCard = "bosscard_";
        #endregion


        #endregion
        #region setting
        /// <summary>
        /// Setting keys; each value differs from the others, so the three settings never share a
        /// key.
        /// </summary>
        public const string _setting_bgm_key = "setting_bgm";
        public const string _setting_snd_key = "setting_snd";
        public const string _setting_masterVolume_key = "setting_masterVolume";
        #endregion

        #region StoreItemType
        public const string _monGift2 = "monGift2";
        public const string _monGift1 = "monGift1";
        /// <summary>
        /// _s6MonGift is declared here but is not offered in the _iap_flags dropdown below, which
        /// holds the empty string, _monGift1 and _monGift2.
        /// </summary>
        public const string _s6MonGift = "s6MonGift";
        /// <summary>
        ///  iap标记
        /// </summary>
        public static IEnumerable _iap_flags = new ValueDropdownList<string>()
        {
            "",
            _monGift1,
            _monGift2,
        };
        #endregion
        /// <summary>
        /// Null until the first getEhtOff call, which fills it from _ehtOffset; after that the same
        /// dictionary is reused.
        /// </summary>
        private static Dictionary<string, float> _ehtOffBuf = null;
        /// <summary>
        /// Key and offset pairs read by getEhtOff. If a key were repeated, the later entry would
        /// win, because the table is filled by indexer assignment rather than Add.
        /// </summary>
        static readonly EhtOffset[] _ehtOffset = new EhtOffset[]
        {
            new EhtOffset("zuoshou_zhu",-0.06f),
            new EhtOffset("zuoshou_zhu1",-0.02f),
            new EhtOffset("zuoshou_zhu2",-0.02f),
            new EhtOffset("zuoshou_zhu3",-0.02f),

            new EhtOffset("youshou_zhu",-0.06f),
            new EhtOffset("shenti_nei",-0.06f),
            new EhtOffset("duzi",-0.06f),
            new EhtOffset("shou_you_shang",-0.06f),
            new EhtOffset("shou_you_xia",-0.06f),
            new EhtOffset("shou_you",-0.06f),
            new EhtOffset("shou_zuo_shang",-0.06f),
            new EhtOffset("shou_zuo_xia",-0.06f),
            new EhtOffset("shou_zuo",-0.06f),
            new EhtOffset("tui_zuo_xia",-0.06f),
            new EhtOffset("tui_zuo",-0.06f),
            new EhtOffset("tui_you_xia",-0.06f),
            new EhtOffset("tui_you",-0.06f),
            new EhtOffset("tou_zhu",-0.06f),
            new EhtOffset("za_qian",-0.06f),
        };
        /// <summary>
        /// Extension method on string: "zuoshou_zhu".getEhtOff() returns -0.06, and a key not in
        /// the table returns -3. A null key makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static float getEhtOff(this string key)
        {
            if (_ehtOffBuf == null)
            {
                // A capacity of 32 exceeds the 19 entries in _ehtOffset, so filling the table
                // needs no resize.
                _ehtOffBuf = new Dictionary<string, float>(32);
                foreach (EhtOffset item in _ehtOffset)
                {
                    _ehtOffBuf[item._key] = item._val;
                }
            }

            float val = 0;
            if (!_ehtOffBuf.TryGetValue(key, out val))
            {
                // An unknown key returns -3 rather than throwing, and nothing is cached for it, so
                // each miss repeats the lookup.
                return -3;
            }
            return val;
        }
        /// <summary>
        /// With two arguments, the Vector3 constructor sets z to 0, giving (0, 100000, 0). The
        /// field is static but not readonly, so any caller can overwrite it for everyone.
        /// </summary>
        public static Vector3 _objInitPos = new Vector3(0, 100000);
        /// <summary>
        /// Each of these is its own object instance, so a reference comparison between _objEmpty
        /// and _objTemp is always false. readonly keeps either reference from being replaced.
        /// </summary>
        public static readonly object _objEmpty = new object();
        public static readonly object _objTemp = new object();

        /// <summary>
        /// Declared as a double const, so the value 1 is copied into each caller at compile time.
        /// </summary>
        public const double _arenaResetTime = 1;
        public const string _updateUrl = "";
    }
}
