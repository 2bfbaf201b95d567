/*
 * Keeps the game's save data behind static accessors that read and write through one lazily
 * created CommonCode.SaveLoad component, PlayerPrefs, and a few season and network helpers. Most
 * properties map a fixed key, sometimes inside a named group such as the equipment or perk group,
 * to a typed value; several integers are written through Sec_Bit.encode with _secKey and read back
 * through Sec_Bit.decode with the same key. save gathers the main save string and the season
 * string and runs the season DAO saves. It then either records a local save time or calls
 * trySaveToServer, which tracks parallel uploads through a BatchOpCount and attaches saveTime to
 * both outcomes. The equipment region turns a group index into an object array, and searches items
 * and runes across one group or every unlocked group.
 */
using DataNet;
using CommonCode;
using System;
using DataNet;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Concurrent;
using Season;
using System.Text;
using SCompet;
using System.Linq;
using UnityEngine.SceneManagement;

namespace JalmeDex
{
	public static partial class Game_SaveLoad
	{
        /// <summary>
        /// Cached component behind Inst; it stays null until Inst is first read.
        /// </summary>
        private static CommonCode.SaveLoad _inst;

        /// <summary>
        /// Most accessors in this class go through Inst, so the first read or write of such a save
        /// value may spawn the SaveLoad object. Unity's overloaded null check also treats a
        /// destroyed component as null, which leads to a fresh instantiation here.
        /// </summary>
        internal static CommonCode.SaveLoad Inst
        {
            get
            {
                if (_inst == null)
                {
                    // Instantiating gives the clone the name "SaveLoad(Clone)"; the next line
                    // restores the plain name.
                    GameObject pfb = GameObject.Instantiate(ResLoader.Load<GameObject>("SaveLoad"));
                    pfb.name = "SaveLoad";

                    // Keeps the object alive across scene loads, so the cached _inst stays valid
                    // after SceneManager loads.
                    GameObject.DontDestroyOnLoad(pfb);

                    _inst = pfb.GetComponent<CommonCode.SaveLoad>();
                }

                return _inst;
            }
        }

        /// <summary>
        /// Invoked at the start of save, before Inst.save is called, so subscribers run ahead of
        /// building the main save string.
        /// </summary>
        public static Action onSave;

        /// <summary>
        /// Enumerator of the running coUpdateTimeOnServer coroutine, kept so keepSyncTime can end
        /// it before starting another.
        /// </summary>
        private static IEnumerator _coSyncTime;
        /// <summary>
        /// Ends any earlier enumerator through Glb.endCo before starting a new one, and assigns
        /// _coSyncTime inside the startCo call. Repeated calls therefore leave one enumerator
        /// tracked in _coSyncTime instead of stacking copies.
        /// </summary>
        public static void keepSyncTime()
        {
            if (_coSyncTime != null)
            {
                Glb.endCo(_coSyncTime);
            }

            Ex.log("keep sync time");

            Glb.startCo(_coSyncTime = coUpdateTimeOnServer());
        }

        /// <summary>
        /// Mirrors the static slot number held by CommonCode.SaveLoad. Setting it also sets
        /// wCurSlotRoleInfo to null and clears NewComerRankCache, so values held for the old slot
        /// are not reused for the new one.
        /// </summary>
        public static int rwNetSaveSlot{
            get{
                return CommonCode.SaveLoad.rwNetSaveSlot;
            }
            set
            {
                CommonCode.SaveLoad.rwNetSaveSlot = value;
                wCurSlotRoleInfo = null;

                NewComerRankCache.ClearAll();
            }
        }
        /// <summary>
        /// Slot to load next, kept in PlayerPrefs under "nextLoadSlot". When the key is absent it
        /// reads as -1, and the getter falls back to rwNetSaveSlot and writes that value back; e.g.
        /// with no key and save slot 2, it stores and returns 2. Only the setter calls
        /// PlayerPrefs.Save.
        /// </summary>
        public static int rwNetLoadSlot{
            get{
                int lastSlot = PlayerPrefs.GetInt("nextLoadSlot", -1);
                if (lastSlot == -1)
                {
                    lastSlot = rwNetSaveSlot;
                    PlayerPrefs.SetInt("nextLoadSlot", lastSlot);
                }
                return lastSlot;
            }
            set{
                PlayerPrefs.SetInt("nextLoadSlot", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Computed on each read from SCBattleManager.running; nothing is stored for it.
        /// </summary>
        public static bool inSeasonCompet
        {
            get
            {
                return SCBattleManager.running;
            }
        }

        /// <summary>
        /// Constant slot number returned on every read; it is not read from storage.
        /// </summary>
        public static int rSeasonRaceSlot
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// Kept in PlayerPrefs instead of through Inst, and defaults to 0 when unset; the setter
        /// does not call PlayerPrefs.Save.
        /// </summary>
        public static int rwSeasonRaceHighRecord
        {
            get
            {
                return PlayerPrefs.GetInt("rwSeasonRaceHighRecord", 0);
            }
            set
            {
                PlayerPrefs.SetInt("rwSeasonRaceHighRecord", value);
            }
        }

        /// <summary>
        /// Written through Inst under a fixed key; GetLevelKillCount reads the same key back.
        /// </summary>
        public static void SetLevelKillCount(int count)
        {
            Inst.setData("seasonRaceLevelKillCount", count);
        }

        /// <summary>
        /// Returns 0 when nothing has been stored under the key yet.
        /// </summary>
        public static int GetLevelKillCount()
        {
            return Inst.getData("seasonRaceLevelKillCount", 0);
        }

        /// <summary>
        /// Defaults to "" when the key has no value; the Ex variant below uses its own key with the
        /// same default.
        /// </summary>
        public static string rwSeasonRaceBossTreasure
        {
            get
            {
                return Inst.getData("rwSeasonRaceBossTreasure", "");
            }
            set
            {
                Inst.setData("rwSeasonRaceBossTreasure", value);
            }
        }

        public static string rwSeasonRaceBossTreasureEx
        {
            get
            {
                return Inst.getData("rwSeasonRaceBossTreasureEx", "");
            }
            set
            {
                Inst.setData("rwSeasonRaceBossTreasureEx", value);
            }
        }

        /// <summary>
        /// Cleared by rwClearRaceCustomSave, which deletes the key instead of writing "".
        /// </summary>
        public static string rwSeasonRaceCustomSave
        {
            get
            {
                return Inst.getData("rwSeasonRaceCustomSave", "");
            }
            set
            {
                Inst.setData("rwSeasonRaceCustomSave", value);
            }
        }

        /// <summary>
        /// Removes the key through Inst.delData rather than storing an empty string.
        /// </summary>
        public static void rwClearRaceCustomSave()
        {
            Inst.delData("rwSeasonRaceCustomSave");
        }

        /// <summary>
        /// Stored as a string. float.TryParse sets val to 0 on failure, so a missing or unparsable
        /// entry reads as 0; e.g. "" gives 0 and "1.5" gives 1.5. ToString and TryParse both use
        /// the current culture, so a value round-trips on the same device settings.
        /// </summary>
        public static float rwDurabilityRaceGameTicks
        {
            get
            {
                float val = 0f;
                float.TryParse(Inst.getData("rwDurabilityRaceGameTicks", ""), out val);

                return val;
            }
            set
            {
                Inst.setData("rwDurabilityRaceGameTicks", value.ToString());
            }
        }

        /// <summary>
        /// Passes slotId to Inst._rSaveKeyById and returns its result unchanged.
        /// </summary>
        public static string getSaveKey(int slotId)
        {
            return Inst._rSaveKeyById(slotId);
        }

        /// <summary>
        /// trySaveToServer calls each subscriber with an ok Action and an error Action. The batch
        /// holds a tag open for each subscriber until that subscriber calls the ok Action.
        /// </summary>
        public static event SaveDataToServerDelegate OnSaveDataToServerEvent;

        public static event Func<string, int, bool> addItemProxy;

        /// <summary>
        /// The order is onSave, then Inst.save, then the season string, then the DAO saves, and
        /// last the local or server branch. Calling with no arguments only records the local save
        /// time.
        /// </summary>
        public static void save(bool saveToServer = false, Action onOk = null, Action onError = null)
        {
            if(onSave != null)
            {
                onSave();
            }
            var saveStr = Inst.save();
            var seasonSaveStr = Season.SeasonDataOp.saveSeasonData();
            // The five DAO saves share one try block, so an exception from one skips the DAO saves
            // after it, and save carries on to the local or server branch.
            try
            {
                Season2.Season2Dao.Save(true);
                Season3.Season3Dao.Save(true);
                Season4.Season4Dao.SaveSelf(true);
                Season6.S6Dao.Save(true);
                Season7.S7Dao.Save(true);
            }
            catch (Exception e)
            {
            }
            // Replaces null with "" so the check and the upload below always get a string.
            if (saveStr == null)
            {
                saveStr = "";
            }

            if (saveToServer)
            {
                // When Ex.isNull reports the save string, onError runs and the method returns
                // without uploading or calling saveTime.
                if (Ex.isNull(saveStr))
                {
                    if(onError != null)
                    {
                        onError();
                    }
                    return;
                }
                trySaveToServer(saveStr, seasonSaveStr, onOk, onError);
            }
            else
            {
                // Local-only saves record the save time at once; server saves record it from the
                // batch callbacks instead.
                saveTime();
            }

        }

        /// <summary>
        /// Last score SetRankScore had accepted, kept in the glbData group so an equal or lower
        /// score is not uploaded again.
        /// </summary>
        private static int rwOldRankScore
        {
            get { return Inst.getData(_key_glbData, "rwOldRankScore", 0); }
            set { Inst.setData(_key_glbData, "rwOldRankScore", value); }
        }

        /// <summary>
        /// Uploads rwEndlessRecordLevel to the season ranking only when it is higher than
        /// rwOldRankScore. E.g. a stored 40 and a record of 40 send nothing, while a record of 41
        /// is sent, and 41 is stored only when the callback returns code 0. The main weapon type
        /// goes along as a string.
        /// </summary>
        private static void SetRankScore()
        {
            var score = rwEndlessRecordLevel;
            if (rwOldRankScore >= score) return;
            var id = rwNetSaveSlot;
            var str = rMainEquipType.ToString();
            SeasonNetDao.SetAllData(id, Vals_Season.Inst._seasonRankID, score, "", str, (code) =>
            {
                if (code == 0) rwOldRankScore = score;
            });
        }

        /// <summary>
        /// Runs five fixed uploads, plus one per OnSaveDataToServerEvent subscriber, side by side
        /// and tracks them with one BatchOpCount. A locked feature completes its tag at once
        /// instead of uploading, so it does not hold the batch open. Callbacks are attached in
        /// order: the caller's, then saveTime on both outcomes, then the cheat-check reset on
        /// success or the warning on error.
        /// </summary>
        private static void trySaveToServer(string saveStr, string seasonStr, Action onOk, Action onError)
        {
            // Each name listed here is completed by exactly one branch below; renaming one here
            // means renaming the matching complete call too.
            BatchOpCount batchOp = new BatchOpCount(new string[]
            {
                "saveInfo",
                "save",
                "saveArena",
                "saveArenaMap",
                "saveSeasonData"
            });
            batchOp._onOk += onOk;
            batchOp._onError += onError;

            // saveTime is attached to both outcomes, so the save time is recorded whether the
            // upload batch succeeds or fails.
            batchOp._onOk += saveTime;
            batchOp._onError += saveTime;
            batchOp._onOk += () =>
            {
                Ex_CheatCheck.Inst.resetFailWarnTime();
            };

            batchOp._onError += () =>
            {
                Ex_CheatCheck.Inst.showSaveFailWarning();
            };

            // Each subscriber gets its own tag, added before it is invoked; two subscribers, for
            // example, add "_other_save_0" and "_other_save_1".
            if (OnSaveDataToServerEvent != null)
            {
                var subs = OnSaveDataToServerEvent.GetInvocationList();
                for (int i = 0; i < subs.Length; i++)
                {
                    var proc = subs[i];
                    // tagKey is declared inside the loop, so each onOk1 closure captures its own
                    // tag and not the last one.
                    var tagKey = "_other_save_" + i;
                    batchOp.AddTag(tagKey);

                    Action onOk1 = () =>
                    {
                        batchOp.complete(tagKey);
                    };

                    Action onError2 = () =>
                    {
                        batchOp.error();
                    };

                    try
                    {
                        // DynamicInvoke passes onOk1 and onError2 as the two arguments. A
                        // subscriber that throws is logged, and the loop moves on to the next
                        // subscriber.
                        proc.DynamicInvoke(new object[] { onOk1, onError2 });
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            // The rank upload runs on its own and is not one of the batch tags, so its result does
            // not affect onOk or onError.
            SetRankScore();
            // Uploads the slot's role summary (name, level, VIP level, play time, creation season,
            // head icon) and completes the "saveInfo" tag.
            Ex_DataNetOp.saveInfoToServer(rwNetSaveSlot, rwRoleName, rwRoleLv, () =>
            {
                batchOp.complete("saveInfo");
            }, batchOp.error, rwVipLv, rwTotalPlayTimeInMin, rwCreateRoleSeasonNumber, rwHeadIconId);


            // Uploads the main save string for rwNetSaveSlot and completes the "save" tag.
            Ex_DataNetOp.saveToServer(rwNetSaveSlot, saveStr, () =>
            {
                batchOp.complete("save");
            }, batchOp.error);
            // Arena data is sent when either the newcomer rank or the arena is unlocked; otherwise
            // the tag is completed without a request.
            if (Check.isNewcomerRankUnlocked() || Check.isArenaUnlocked())
            {
                Game_GlbFunc.saveArenaData(() =>
                {
                    batchOp.complete("saveArena");
                },
                batchOp.error);
            }
            else
            {
                batchOp.complete("saveArena");
            }

            // The arena map is sent only while the arena itself is unlocked.
            if (Check.isArenaUnlocked())
            {
                Ex_DataNetOp.setArenaMapData(rwNetSaveSlot, rwArenaMapData, () =>
                {
                    batchOp.complete("saveArenaMap");
                }, batchOp.error, true);
            }
            else
            {
                batchOp.complete("saveArenaMap");
            }

            // Season data is sent only when agentia is unlocked and Ex.isNotNull accepts
            // seasonStr; otherwise its tag is completed right away.
            if (Check.isAgentiaUnlocked() && Ex.isNotNull(seasonStr))
            {
                Ex_DataNetOp.saveSeasonData(seasonStr, () =>
                {
                    batchOp.complete("saveSeasonData");
                }
                , batchOp.error);
            }
            else
            {
                batchOp.complete("saveSeasonData");
            }
        }

        /// <summary>
        /// Clears one slot's data in four places: the PlayerPrefs save time, the arena data, the
        /// Inst slot data and the season data.
        /// </summary>
        public static void clearSave(int slotIndex, Action onOk = null, Action onError = null)
        {
            Ex.log("clear save index : " + slotIndex);
            clearSaveTime(slotIndex);
            clearArenaData(slotIndex);
            Inst.clearData(slotIndex);
            Season.SeasonDataOp.clearSeasonData(slotIndex);
        }

        /// <summary>
        /// Passes through to Inst.getLocalSaveStr and returns its result unchanged.
        /// </summary>
        public static string getLocalSaveStr()
        {
            return Inst.getLocalSaveStr();
        }

        /// <summary>
        /// Passes through to Inst.hasLocalSave and returns its result unchanged.
        /// </summary>
        public static bool hasLocalSave()
        {
            return Inst.hasLocalSave();
        }

        /// <summary>
        /// Loads the main store before the local season data.
        /// </summary>
        public static void loadLocal()
        {
            Inst.load();
            Ex.log("加载本地赛季数据", Color.red);
            Season.SeasonDataOp.loadLocalData();

        }

        /// <summary>
        /// Returns whatever Inst.loadFromStr reports for the given string.
        /// </summary>
        public static bool loadFromStr(string saveStr)
        {
            return Inst.loadFromStr(saveStr);
        }

        /// <summary>
        /// Returns the result of Ex.randGet over _randLetters, converted to a string.
        /// </summary>
        public static string getRandLetter()
        {
            return Ex.randGet(_randLetters).ToString();
        }

        /// <summary>
        /// Appends 16 results of Ex.randGet over _randChars, then the decimal digits of
        /// DateTime.Now.Ticks with no separator. The tick suffix makes two ids made at different
        /// moments differ even when the random part repeats.
        /// </summary>
        private static string genAccount()
        {
            var str = new StringBuilder();
            for(int i = 0; i < 16; ++i)
            {
                str.Append(Ex.randGet(_randChars));
            }
            str.Append(DateTime.Now.Ticks.ToString());

            return str.ToString();
        }

        /// <summary>
        /// Random hex key used to encrypt _rLocalAccountPkey; a new one is made on every non-empty
        /// set.
        /// </summary>
        private static string _rLocalAccountPkey_key;
        /// <summary>
        /// Encrypted form of the value, or the raw null or empty value when one was assigned.
        /// </summary>
        private static string _rLocalAccountPkey;
        /// <summary>
        /// Decrypted plaintext cached for the frame stored in _frameCount.
        /// </summary>
        private static string _decryptKey;

        /// <summary>
        /// The getter decrypts at most once per frame and serves the cached plaintext for the rest
        /// of that frame. The setter resets _frameCount to -1, so a read in the same frame as a
        /// write decrypts again instead of returning the old plaintext.
        /// </summary>
        public static string rLocalAccountPkey
        {
            get
            {
                // A null or empty stored value was never encrypted, so it is returned as is.
                if(string.IsNullOrEmpty(_rLocalAccountPkey))
                {
                    return _rLocalAccountPkey;
                }

                if(_frameCount != Time.frameCount)
                {
                    _frameCount = Time.frameCount;
                    _decryptKey = SecurityUtil.Decrypt(_rLocalAccountPkey, _rLocalAccountPkey_key);
                }

                return _decryptKey;
            }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    _rLocalAccountPkey = value;
                }
                else
                {
                    // Sixteen random bytes give a 32-character key once the dashes are stripped;
                    // e.g. bytes 0x0A, 0xFF become "0A-FF" from BitConverter and then "0AFF".
                    var keyBytes = new byte[16];
                    using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                    {
                        rng.GetBytes(keyBytes);
                    }
                    _rLocalAccountPkey_key = BitConverter.ToString(keyBytes).Replace("-", "");
                    _rLocalAccountPkey = SecurityUtil.Encrypt(value, _rLocalAccountPkey_key);
                }
                _frameCount = -1;
            }
        }

        // 账号id
        private const string _accountSaveKey = "rLocalAccountId";

        /// <summary>
        /// Generated on first read: when Ex.isNull reports the stored string, a new id from
        /// genAccount is saved and flushed to disk, so later reads return the same id.
        /// </summary>
        public static string rLocalAccountId
        {
            get
            {
                var localIdStr = PlayerPrefs.GetString(_accountSaveKey, "");

                if (Ex.isNull(localIdStr))
                {
                    localIdStr = genAccount();
                    PlayerPrefs.SetString(_accountSaveKey, localIdStr);
                    PlayerPrefs.Save();
                }

                return localIdStr;
            }
            set
            {
                PlayerPrefs.SetString(_accountSaveKey, value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Read straight from Unity's SystemInfo on every access; nothing is stored.
        /// </summary>
        public static string rDeviceId
        {
            get {
                return SystemInfo.deviceUniqueIdentifier;
            }
        }

        /// <summary>
        /// Key passed to Sec_Bit.encode and Sec_Bit.decode for the encoded integers below; values
        /// written with it must be read back with the same key.
        /// </summary>
        public const int _secKey = 1933332497;

        private const string _saveTimeKey = "saveTime";
        /// <summary>
        /// Per-slot PlayerPrefs key; e.g. slot 3 gives "saveTime3". getSaveTime and clearSaveTime
        /// build the same string from an explicit slot.
        /// </summary>
        private static string rSaveTimeKey
        {
            get
            {
                return string.Format("{0}{1}", _saveTimeKey, rwNetSaveSlot);
            }
        }


        public const int _secKey_s = 1050;

        /// <summary>
        /// Skipped while _rtIsFirstGameStart is set. Otherwise it stores rTimeOnServer as a string
        /// under the current slot's key, without calling PlayerPrefs.Save.
        /// </summary>
        private static void saveTime()
        {
            if(_rtIsFirstGameStart)
            {
                return;
            }
            PlayerPrefs.SetString(rSaveTimeKey, rTimeOnServer.ToString());
        }

        /// <summary>
        /// Returns 0 when the slot has no stored time or the text does not parse as a long.
        /// </summary>
        public static long getSaveTime(int saveSlot)
        {
            var timeStr = PlayerPrefs.GetString(string.Format("{0}{1}", _saveTimeKey, saveSlot), "0");
            long ret = 0;
            long.TryParse(timeStr, out ret);

            return ret;
        }

        /// <summary>
        /// Deletes the slot's save-time key; getSaveTime then falls back to 0.
        /// </summary>
        public static void clearSaveTime(int saveSlot)
        {
            PlayerPrefs.DeleteKey(string.Format("{0}{1}", _saveTimeKey, saveSlot));
        }

        /// <summary>
        /// Kept in the glbData group and defaults to false until set.
        /// </summary>
        public static bool rwIsFirstPlayEnd
        {
            get { return Inst.getData(_key_glbData, "rwIsFirstPlayEnd", false); }
            set { Inst.setData(_key_glbData, "rwIsFirstPlayEnd", value); }
        }

        /// <summary>
        /// Reads true until wFirstPlay has been assigned.
        /// </summary>
        public static bool rIsFirstPlay{
            get{
                return Inst.getData(_key_glbData, "rFirstPlay", true);
            }
        }

        /// <summary>
        /// The setter ignores the assigned value and always stores false, so any assignment ends
        /// the first-play state.
        /// </summary>
        public static bool wFirstPlay{
            set{
                Inst.setData(_key_glbData, "rFirstPlay", false);
            }
        }

        //装备栏        
        #region 装备栏
        private const string _key_EquipGroup = "key_equipGroup";
        /// <summary>
        /// Key inside the equipment group; rwEquipGroupUnlockCount's setter writes here, but its
        /// getter computes the count from the two row properties.
        /// </summary>
        private const string _key_EquipGroupUnlockCount = "equipGroupUnlockCount";
        private const string _key_CurEquipGroupIndex = "curEquipGroupIndex";
        private const string _key_EquipCustomIndex = "_key_EquipCustomIndex";

        /// <summary>
        /// The unlocked group count is derived as gold rows plus gem rows plus one; e.g. 2 gold
        /// rows and 1 gem row give 4 groups, IDs 0 to 3.
        /// </summary>
        public static int rwEquipGroupUnlockCount
        {
            get
            {
                return rwEquippackGoldRow + rwEquippackGemRow + 1;
            }
            set
            {
                Inst.setData(_key_EquipGroup, _key_EquipGroupUnlockCount, Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// The default is the encoded form of 0, so an unset index goes through the same decode
        /// path and reads as group 0.
        /// </summary>
        public static int rwCurEquipGroupIndex
        {
            get
            {
                return Sec_Bit.decode(Inst.getData(_key_EquipGroup, _key_CurEquipGroupIndex, Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set
            {
                Inst.setData(_key_EquipGroup, _key_CurEquipGroupIndex, Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// Group 0 always goes through oldEquipDataCompatibility, whatever the grouped read found.
        /// Any other group that has no data yet gets a new six-slot array, which is stored
        /// immediately, so reading a group has a write side effect.
        /// </summary>
        public static object[] rwEquipsGroup(int groupID)
        {
            var equips = Inst.getData<object[]>(_key_EquipGroup, groupID.ToString(), null);
            if (groupID == 0)
            {
                equips = oldEquipDataCompatibility(groupID);
            }
            else if (equips == null)
            {
                equips = new object[6];
                Inst.setData(_key_EquipGroup, groupID.ToString(), equips);
            }

            return equips;
        }

        /// <summary>
        /// The top-level "rEquips" key takes priority when present. Otherwise the grouped entry or
        /// a new six-slot array is used, and it is written under both keys, so later reads of group
        /// 0 find it under "rEquips".
        /// </summary>
        private static object[] oldEquipDataCompatibility(int groupID)
        {
            var equips = Inst.getData<object[]>("rEquips", null);
            if (equips == null)
            {
                equips = Inst.getData<object[]>(_key_EquipGroup, groupID.ToString(), null);
                if (equips == null)
                {
                    equips = new object[6];
                }
                Inst.setData("rEquips", equips);
                Inst.setData(_key_EquipGroup, groupID.ToString(), equips);
            }

            return equips;
        }

        /// <summary>
        /// Encoded row count read inside the equipment group; it is one of the three terms of
        /// rwEquipGroupUnlockCount.
        /// </summary>
        public static int rwEquippackGoldRow
        {
            get
            {
                return Sec_Bit.decode(Inst.getData(_key_EquipGroup, "rwEquippackGoldRow", Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set
            {
                Inst.setData(_key_EquipGroup, "rwEquippackGoldRow", Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// Encoded like the gold rows and added into rwEquipGroupUnlockCount the same way.
        /// </summary>
        public static int rwEquippackGemRow
        {
            get
            {
                return Sec_Bit.decode(Inst.getData(_key_EquipGroup, "rwEquippackGemRow", Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set
            {
                Inst.setData(_key_EquipGroup, "rwEquippackGemRow", Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// Equipment array of the group chosen by rwCurEquipGroupIndex, read through rwEquipsGroup
        /// with its side effects.
        /// </summary>
        public static object[] rEquips
        {
            get
            {
                return rwEquipsGroup(rwCurEquipGroupIndex);
            }
        }

        /// <summary>
        /// A null array is replaced by six empty slots. Group 0 is also written to the top-level
        /// "rEquips" key, because rwEquipsGroup(0) reads that key first.
        /// </summary>
        public static void SetEquips(object[] equips, int groupID)
        {
            if (equips == null)
            {
                equips = new object[6];
            }

            if (groupID == 0)
            {
                Inst.setData("rEquips", equips);
            }
            Inst.setData(_key_EquipGroup, groupID.ToString(), equips);
        }

        /// <summary>
        /// Concatenates groups 0 up to the unlock count minus one, in order. With six slots per
        /// group, group 1 slot 2 lands at index 8. The loop bound is recomputed on each pass, and
        /// missing groups are created on the way.
        /// </summary>
        public static object[] rAllGroupEquips
        {
            get
            {
                var allEquips = new List<object>();
                for (int i = 0; i < rwEquipGroupUnlockCount; i++)
                {
                    foreach (var equip in rwEquipsGroup(i))
                    {
                        allEquips.Add(equip);
                    }
                }

                return allEquips.ToArray();
            }
        }

        /// <summary>
        /// Derives the main weapon type from slot 0 of the current group. The slot's item data is
        /// split; element 0 selects the equipment prefab, and element 1 gives the sub-type list,
        /// whose first space-separated word is looked up as an item label. The result is empty when
        /// slot 0 is unset, the label is missing, or the lookup just echoes the word back.
        /// </summary>
        public static eWeaponType rMainEquipType
        {
            get
            {
                var mainStr = rEquips[0] as string;
                if (Ex.isNull(mainStr))
                {
                    return eWeaponType.empty;
                }

                var itemData = Ex.toItemData(mainStr);
                var pfb = Game_Item.getPfb(itemData[0]) as Game_ItemEquip;
                var subTypes = Game_ItemEquip_Save.loadStr(itemData[1]).getSubType(pfb).Split(' ');
                var label = Vals.Inst.getItemLabel(subTypes[0]);
                if (Ex.isNull(label) || label == subTypes[0])
                {
                    return eWeaponType.empty;
                }

                return Ex.toEnum<eWeaponType>(label);
            }
        }

        /// <summary>
        /// Returns the slot index in the current group whose string equals itemStr, or -1.
        /// Non-string slots compare as null.
        /// </summary>
        public static int isEquiped(string itemStr)
        {
            var equips = rEquips;
            for (int i = 0; i < equips.Length; i++)
            {
                if (itemStr == equips[i] as string)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Same search as isEquiped, but over the array the caller passes in.
        /// </summary>
        public static int isGroupEquiped(object[] groupEquip, string itemStr)
        {
            for (int i = 0; i < groupEquip.Length; i++)
            {
                if (itemStr == groupEquip[i] as string)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The returned index points into the flattened rAllGroupEquips array, not a slot within
        /// one group.
        /// </summary>
        public static int isGroupEquiped(string itemStr)
        {
            var equips = rAllGroupEquips;
            for (int i = 0; i < equips.Length; i++)
            {
                if (itemStr == equips[i] as string)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first group ID, counting up from 0, that holds an exact match for itemStr,
        /// or -1.
        /// </summary>
        public static int FindGroupEquipID(string itemStr)
        {
            for (int groupID = 0; groupID < rwEquipGroupUnlockCount; groupID++)
            {
                foreach (var equip in rwEquipsGroup(groupID))
                {
                    if (itemStr == equip as string)
                    {
                        return groupID;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Falls back to "fist" when slot 0 holds no string, and passes "error" as Ex.getVal's
        /// fallback for element 0 of the item data.
        /// </summary>
        public static string rMainWpName
        {
            get
            {
                var mainStr = rEquips[0] as string;
                string wpName = "fist";
                if (mainStr != null)
                {
                    wpName = Ex.getVal(Ex.toItemData(mainStr), 0, "error");
                }

                return wpName;
            }
        }

        /// <summary>
        /// Matches by substring, so any slot string that contains runeStr counts; the first such
        /// slot index is returned.
        /// </summary>
        public static int isRuneAttached(string runeStr)
        {
            var equips = rEquips;
            for (int i = 0; i < equips.Length; i++)
            {
                if (equips[i] != null && (equips[i] as string).Contains(runeStr))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Substring search over the flattened array of all unlocked groups; the index is a
        /// flattened position.
        /// </summary>
        public static int isGroupRuneAttached(string runeStr)
        {
            var equips = rAllGroupEquips;
            for (int i = 0; i < equips.Length; i++)
            {
                if (equips[i] != null && (equips[i] as string).Contains(runeStr))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Substring search over the array the caller passes in, returning the first matching
        /// position or -1.
        /// </summary>
        public static int isGroupRuneAttached(object[] groupEquip, string runeStr)
        {
            for (int i = 0; i < groupEquip.Length; i++)
            {
                if (groupEquip[i] != null && (groupEquip[i] as string).Contains(runeStr))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first group ID whose slot strings contain runeStr; slots that Ex.isNull
        /// reports are skipped.
        /// </summary>
        public static int FindRuneInGroupEquipID(string runeStr)
        {
            for (int groupID = 0; groupID < rwEquipGroupUnlockCount; groupID++)
            {
                foreach (var equip in rwEquipsGroup(groupID))
                {
                    var equipStr = equip as string;
                    if (!Ex.isNull(equipStr) && equipStr.Contains(runeStr))
                    {
                        return groupID;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null when the group has no custom order stored.
        /// </summary>
        public static int[] GetEquipCustomIndex(int groupID)
        {
            return Inst.getData<int[]>(_key_EquipCustomIndex, groupID.ToString(), null);
        }

        /// <summary>
        /// Stored per group ID under the custom-index group; passing null stores null for that
        /// group.
        /// </summary>
        public static void SetEquipCustomIndex(int groupID, int[] data)
        {
            Inst.setData(_key_EquipCustomIndex, groupID.ToString(), data);
        }
        #endregion

        //perks
        #region perks
        private const string _key_perks = "perks";
        private const string _key_perksRepair = "perks_repair";
        public const string _key_perksRepairFirst = "perks_repairFirst";
        private const string _key_PerksGroup = "key_PerksGroup";
        private const string _key_PerksGroupUnlockCount = "key_PerksGroupUnlockCount";
        private const string _key_CurPerksGroupIndex = "_key_CurPerksGroupIndex";

        /// <summary>
        /// Derived the same way as the equipment count: perk gold rows plus perk gem rows plus one.
        /// </summary>
        public static int rwPerksGroupUnlockCount
        {
            get
            {
                return rwPerkspackGoldRow + rwPerkspackGemRow + 1;
            }
            set
            {
                Inst.setData(_key_PerksGroup, _key_PerksGroupUnlockCount, Sec_Bit.encode(value, _secKey));
            }
        }

        /// <summary>
        /// After storing the new encoded index, the setter runs checkUselessPerks, so any switch of
        /// perk group passes through that check.
        /// </summary>
        public static int rwCurPerksGroupIndex
        {
            get
            {
                return Sec_Bit.decode(Inst.getData(_key_PerksGroup, _key_CurPerksGroupIndex, Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set
            {
                Inst.setData(_key_PerksGroup, _key_CurPerksGroupIndex, Sec_Bit.encode(value, _secKey));
                checkUselessPerks();
            }
        }

        /// <summary>
        /// Read and written under the equipment group key, with the same encoding as the equipment
        /// rows.
        /// </summary>
        public static int rwPerkspackGoldRow
        {
            get
            {
                return Sec_Bit.decode(Inst.getData(_key_EquipGroup, "rwPerkspackGoldRow", Sec_Bit.encode(0, _secKey)), _secKey);
            }
            set
            {
                Inst.setData(_key_EquipGroup, "rwPerkspackGoldRow", Sec_Bit.encode(value, _secKey));
            }
        }
        #endregion

        //Weapon Perks
        #region Weapon Perks
        private const string _key_WeaponPerk = "_key_WeaponPerks";
        private const string _key_WeaponPerkID = "_key_WeaponPerksID";
        #endregion

        //道具
        #region 道具
        private const string _key_tempItem = "tempItem";
        private const string _key_tempItem2 = "tempItem2";
        private const string _key_hideItem = "hideItem";
        private const string _key_item = "item";
        #endregion

        //副本
        #region 副本
        private const string _key_dungeonShard = "dungeonShard";
        private const string _key_dungeonShardTotalNums = "dungeonShard_totalNums";
        private const string _key_dungeonFireChallenge = "dungeon_fireChallenge";
        private const string _key_dungeonShardState = "dungeonShardState";
        private const string _key_recoveryShards = "recoveryShards";
        private const string _key_dungeonStarLevel = "dungeonStarLevel";
        private const string _key_dungeonStarLevelExp = "dungeonStarLevelExp";

        #endregion

        #region 新解锁副本
        private const string KeyNextUnlockDungeonNum = "KeyNextUnlockDungeonNum";
        private const string KeyUnlockDungeonHint = "KeyUnlockDungeonHint";
        private const string KeyNewUnlockDungeonIndex = "KeyNewUnlockDungeonIndex";

        #endregion

        /// <summary>
        /// Group holding global flags such as rwOldRankScore, rwIsFirstPlayEnd and the first-play
        /// flag.
        /// </summary>
        private const string _key_glbData = "glbData";

        public const int _gemEqualGold = 10;

        private static string _rtNewAddedPerk;

        #region 武器升级相关
        private const string _keyWeaponLv = "_keyWeaponLv";
        private const string _keyWeaponExp = "_keyWeaponExp";

        #endregion

        /// <summary>
        /// Default role id and nickname values, exposed as public constants.
        /// </summary>
        public const string origRoleId = "NULL";
        public const string origNickName = "Player";

        /// <summary>
        /// Two public static strings declared in one statement, with no storage behind them here.
        /// </summary>
        public static string rwThirdId, rwGameClientId;

        #region 竞技场

        private static int _rtOldArenaScore;
        private const string _arenaWeekEndBuffs = "ArenaWeekEndBuffs";

        #endregion

        #region 引导

        private const string _key_hintData = "hint";
        private const string _key_loot = "loot";

        public const string _hint_unlockAgentia = "_hint_unlockAgentia";
        public const string _hint_unlockGhost = "_hint_unlockGhost";

        public const string _hint_unlockWareHouse = "_hint_unlockWareHouse";

        public const string _hint_unlockS3 = "_hint_unlockS3";
        public const string _hint_unlockS4 = "_hint_unlockS4";
        public const string _hint_unlockS6 = "_hint_unlockS6";
        public const string _hint_unlockSmelt = "_hint_unlockSmelt";
        public const string _hint_unlockPerk = "_hint_unlockPerk";
        public const string _hint_unlockarena = "_guide_arena";
        public const string _hint_unlockSeason = "_hint_unlockSeason";

        /// <summary>
        /// Guide keys are public, so the key values are part of the save data and should not be
        /// changed once saves exist.
        /// </summary>
        public const string _guide_firstPlay = "_guide_firstPlay";
        public const string _guide_levelBar = "_guide_levelBar";
        public const string _guide_checkBossSkill = "_guide_checkBossSkill";
        public const string _guide_smelt = "_guide_smelt";
        public const string _guide_breakup = "_guide_breakup";
        public const string _guide_upgrade = "_guide_upgrade";
        public const string _guide_rune = "_guide_rune";
        public const string _guide_smeltItem = "_guide_smeltItem";
        public const string _guide_perk = "_guide_perk";
        public const string _guide_dungeon = "_guide_dungeon";
        public const string _guide_fightBoss = "_guide_fightBoss";
        public const string _guide_nextLevel = "_guide_nextLevel";
        public const string _guide_offlineRes = "_guide_offlineRes";

        public const string _guide_skillType_active = "_guide_skillType_active";
        public const string _guide_skillType_hold_auto = "_guide_skillType_hold_auto";
        public const string _guide_skillType_hold_ctrl = "_guide_skillType_hold_ctrl";
        public const string _guide_skillType_press = "_guide_skillType_press";
        public const string _guide_shop = "_guide_shop";
        public const string _guide_arena = "_guide_arena_map";
        public const string _guide_suit = "_guide_suit";
        public const string _guide_login = "_guide_login";
        public const string _guide_summonAiBtn = "_guide_summonAiBtn";
        public const string _guide_closeNoManaConsumption = "_guide_closeNoManaConsumption";
        public const string _guide_settingsForum = "_guide_settingsForum";
        public const string _guide_autoAgentia = "_guide_autoAgentia";
        public const string _guide_bakcpackFull = "_guide_bakcpackFull";
        public const string _guide_seasonView = "_guide_seasonView";
        public const string _guide_sw_first = "_guide_sw_first1";
        public const string _guide_sw_battle = "_guide_sw_battle";
        public const string _guide_sw_shop = "_guide_sw_shop";
        public const string _guide_autoFindPath = "_guide_autoFindPath";
        public const string _guide_ghostTrain = "_guide_ghostTrain";

        private const string _key_guide = "guide";

        #endregion

        #region 无尽挑战

        private const string _keyEndlessBossComplete = "EndlessBossComplete";

        private const string _keyIsPlayEndlessBossState = "IsPlayEndlessBossState";

        #endregion

        #region 限时礼包

        private const string _key_limited_pack = "limitedPack";
        private const string _key_limited_pack_purchased = "purchasedPack";
        private const string _key_limited_pack_hint = "limitedPackHint";
        public const string _pack_newcommer_hint = "_pack_newcommer_hint";
        public const string _pack_key_hint = "_pack_key_hint";
        public const string _pack_rune_hint = "_pack_rune_hint";
        public const string _pack_arena_hint = "_pack_arena_hint";
        public const string _pack_sCard_hint = "_pack_sCard_hint";
        public const string _pack_sCardHigh_hint = "_pack_sCardHigh_hint";
        public const string _pack_DropUnlock_hint = "_pack_DropUnlock_hint";


        #endregion


        private const string _key_googleplay_games = "googleplayGames";

        public const string _frist_send_score = "firstSendScore";

        private const string _key_glbVal = "glbVal";
        private const string _key_presetContent = "presetContent";
        private const string _key_presetContentNew = "presetEvt";
        private const string _key_randomContent = "randomContent";

        /// <summary>
        /// Public table shared by the other parts of this partial class.
        /// </summary>
        public static Hashtable _rtOldPerks;

        /// <summary>
        /// Runtime-only counters; they are not written through Inst here.
        /// </summary>
        private static float _rtLevelStayTime;
        private static int _rtLevelKillCount;

        public const int _btRec_maxKillPerMin = 100;
        private const string _key_btRec = "btRec";
        private const string _key_btSpd = "btSpd";
        private const string _lastSpd = "lastSpd";
        private const string _curSpd = "curSpd";

        private const float _syncTimeInv = 120;
        private const string _zoneOffsetKey = "rZoneOffset";

        /// <summary>
        /// Evaluates to 1440, stored as a double.
        /// </summary>
        public const double _lootTimeUseMax = 24 * 60;

        #region 增益活动相关
        private const string _keyIapGemDowble = "_keyIapGemDowble";
        private const string _iapGemDowbleNewKey = "_iapGemDowbleNewKey";
        #endregion

        #region NewcomerRank 新手冲榜 相关
        private const string _key_newcomerRankState = "_newcomerRankState";
        private const string _key_newcomerRankAwardClaimed = "_newcomerRankAwardClaimed";
        private const string _key_newcomerRankFinalRank = "_newcomerRankFinalRank";
        private const string _key_newcomerRankShowingEndTime = "_newcomerRankShowingEndTime";
        private const string _key_newcomerRankOpened = "_newcomerRankOpened";
        #endregion

        #region 赛季成就系统
        private const string ss_achKey = "ss_achvData";
        private const int _achKey = 105022;
        #endregion

        #region 镇守特权排行榜
        /// <summary>
        /// Created at class initialisation, so it is never null unless something assigns null to
        /// it.
        /// </summary>
        public static breakKey rwlastBreakKey = new breakKey();
        #endregion

        /// <summary>
        /// Shared list created once at class initialisation.
        /// </summary>
        private static List<String> _lockItems = new List<String>();

        #region RoguelikeMode
        private const string _rogueLikemKey = "_rogueLikeKey";
        #endregion


        #region 区域任务
        private const string _key_areaTaskResetCode = "_key_areaTaskResetCode";
        private const string _key_areaTask = "_key_areaTask";
        private const string _key_areaTaskCompleted = "_key_areaTaskCompleted";
        #endregion

        #region 游戏模式门槛重设

        private const string _key_gameModeIsOldDataConversion = "_key_gameModeIsOldDataConversion";
        private const string _key_gameModeNewUiState = "_key_gameModeNewUiState";
        private const string _key_gameModeNewUiId = "_key_gameModeNewUiId";

        #endregion

        #region 皮肤系统
        private const string _key_item_skins = "item_skins";

        #endregion
        #region 皮肤积分奖励
        private const string _key_skin_rewardkey = "_skin_rewardkey";
        private const string _key_skin_rewardscore = "_skin_rewardscore";
        #endregion

        #region 内测解锁功能
        private const string _key_functionNewUnlock = "_key_functionNewUnlock";
        #endregion

        #region BD推荐版领取
        private const string _key_BDRecommendation = "_key_BDRecommendation";
        private const string _key_BDRecommendationId = "id";
        private const string _key_BDRecommendationFirstOpen = "firesetOpen";
        private const string _key_BDRecommendationFirstUse = "firesetUse";
        public const string _key_BDRecommendation_guide = "_key_BDRecommendation_guide";
        #endregion

        #region 新手奖励
        private const string _key_novices = "_key_novices";
        //选择奖励
        private const string _novicesRewardSelect = "_novicesRewardSelect";
        private const string _novicesReward_receivedID = "_novicesReward_receivedID";
        private const string _isHaveNovicesReceived = "_isHaveNovicesReceived";
        //解锁奖励
        private const string _isPayNovicesReward = "_isPay";
        private const string _novicesRewardPaySelect = "_paySelect";
        private const string _novicesReward_payReceivedID = "_payReceivedID";
        #endregion

        #region 叛逆礼包
        private const string _key_rebelGift = "_key_rebelGift";
        private const string _rebelGiftCount = "_rebelGiftCount";
        public const int _rebelGiftMaxCount = 99; 

        #endregion

        #region 伙伴皮肤对应技能
        private const string _key_player_skill = "_key_player_skill";//职业记录技能
        #endregion

        #region 自动打怪
        private const string _key_AutoAgentia = "_key_AutoAgentia";
        #endregion

        #region 新春活动
        private const string _key_newYear = "_key_newYear2022";
        private const string _key_newYearIap = "_key_newYearIap2022";
        #endregion

        #region 挑战活动

        private const string _key_challengeActivities = "_key_challengeActivities";

        #endregion

        #region 幽灵战士
        private const string _key_ghostPack = "_key_ghostPack";
        private const string _key_ghostCost = "ghostCost";

        #endregion

        /// <summary>
        /// Public delegate with an int argument; subscribers are attached and invoked outside this
        /// file.
        /// </summary>
        public static Action<int> onRoleLvUp;

        public static Action<int> onNewLevelReach;

        #region 广告
        private const string _keyAds = "_keyAds";
        private const string _keyAdsCd = "_keyAdsCd";

        private const string _keyRewardedAdTotalPrice = "_keyRewardedAdTotalPrice";
        private const string _keyRewardedAdTotalCount = "_keyRewardedAdTotalCount";
        private const string _keyRewardedAdAccumulatedPrice = "_keyRewardedAdAccumulatedPrice";
        private const string _key_adsGemRefresh_hint = "_key_adsGem_hint";
        #endregion

        #region	赛季活动岛
        private const string _keySeasonProperty = "_keySeasonProperty";//荒野之约积分

        private const string _keySeasonWildparkBattle = "_keySeasonWildparkBattle";
        private const string _keySWBattleDamageRecord = "_SWBattleDamageRecord";
        private const string _keySWRankAward = "_keySWRankAward";
        private const string _keySWLastDailyReset = "SWLastDailyReset";

        private const string _subShopChange = "shopChange";
        private const string _subShopCoin = "shopCoin";

        private const string _keySWAllRankAward = "_keySWAllRankAward";

        private const string _keySWParticipatedSeasonId = "_keySWParticipatedSeasonId";
        #endregion

        #region 特权赛季卡
        private const string _keyPrivilegePackage = "_keyPrivilegePackage";
        private const string _keyPPSeasonLevel = "_keyPPSeasonLevel";
        private const string _keyPPDungeon = "_keyPPDungeon"; 
        #endregion

        #region 仓库
        private const string _keyWarehouse = "_keyWarehouse";
        #endregion

        #region 新赛季卡活动
        private const string _keyNewSeasonCard = "_keyNewSeasonCard";
        #endregion

        #region 传奇符文锻造
        private const string _keyLegendPropForge = "_keyLegendPropForge"; 
        #endregion

        #region steam
        private const string STEAMLASTSEVERZONE = "steamLastSelectSeverZone";
        /// <summary>
        /// Public delegate carrying an eServerZoneType; subscribers are attached and invoked
        /// outside this file.
        /// </summary>
        public static Action<eServerZoneType> onChangeSeverZone;

		private const string BINDACCOUNTCODECACHE = "bindAccountCodeCache";

		#endregion
    }
}
