/*
 * Editor-only debug component for viewing and editing a running game's save state from the Unity
 * Inspector. Init creates one persistent GameObject that carries this component and RtDataAddHelp.
 * Each public bool acts as a one-shot button: Update checks the flags in a fixed order, clears
 * each set flag, runs the matching routine and logs. Load routines copy values from Game_SaveLoad,
 * SeasonDataOp or Season2Dao into serializable fields, and set routines push the edited fields
 * back. Run a load before its set so the edits start from current values. Separate helpers convert
 * save strings between the encrypted, compressed form and readable JSON.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using DataNet;
using JalmeDex;
using Season;
using UnityEngine;

namespace GMHelp
{
    public class RtDataViewHelp : MonoBehaviour
    {
        /// <summary>
        /// Guards Init so it runs at most once. The flag is set before the editor check, so outside
        /// the editor every later call also returns at once.
        /// </summary>
        private static bool _inited = false;
        
        
        /// <summary>
        /// view fills data through ViewData, and set writes data back through SetData.
        /// </summary>
        public bool view;
        public bool set;
        /// <summary>
        /// loadEq fills equips from the equipped slots, and setEq writes edited equips back through
        /// SetWeapon.
        /// </summary>
        public bool loadEq;
        public bool setEq;
        [Header("天赋")]
        [TextArea]
        [AccountInfo]
        public string perk;
        public bool loadPerk;
        public bool setPerk;
        [Header("幽灵部门")]
        [TextArea]
        [AccountInfo]
        public string s2Data;
        public bool loadS2Data;
        public bool setS2Data;
        [Header("增加装备")]
        [AccountInfo]
        public string itemStr;
        public eItemQuality addEqQuality;
        public int addEqlevel;
        public bool addEq;

        public bool loadBag;
        public bool setBag;

        public bool loadS1;
        public bool setS1;
        
        
        /// <summary>
        /// Inspector copy of the scalar save values. ViewData fills it and SetData reads it.
        /// </summary>
        [AccountInfo]
        public RtDataEntity data = new RtDataEntity();
        
        [Header("装备数据")]
        [AccountInfo]
        public List<EquipSaveData> equips = new List<EquipSaveData>();
        [Header("老背包数据")]
        public List<KVItemEntity> bagItems = new List<KVItemEntity>();
        [Header("新分组背包数据")]
        public BpGroupEntity[] groupItems = new BpGroupEntity[4];
        [Header("备用背包")]
        public List<KVItemEntity> tempItems2 = new List<KVItemEntity>();
        
        public List<KVItemEntity> tempItems = new List<KVItemEntity>();
        
        [Header("赛季1数据")]
        [AccountInfo]
        public List<KV_IntEntity> season1Data = new List<KV_IntEntity>();
        [Header("新存档转老存档")]
        public string pKey;
        public int slot;
        public string accountName;
        public string newSaveData;
        public string oldSaveData;


        /// <summary>
        /// Call once at startup. In a player build it only sets the guard flag and creates nothing.
        /// </summary>
        public static void Init()
        {
            if(_inited)
            {
                return;
            }
            _inited = true;
            if (!Application.isEditor)
            {
                return;
            }
            var go = new GameObject("RtDataViewHelp");
            go.AddComponent<RtDataViewHelp>();
            go.AddComponent<RtDataAddHelp>();
            // Keeps the helper alive across scene loads, so Inspector edits are not lost when
            // scenes change.
            DontDestroyOnLoad(go);
        }
        
        private SaveLoad GetSaveLoad()
        {
            return FindObjectOfType<SaveLoad>();
        }
        
        /// <summary>
        /// Deletes keys guideTalk_1 through guideTalk_500 under "guide". It needs a SaveLoad in the
        /// scene, because the lookup result is used without a null check.
        /// </summary>
        private void ClearGuids()
        {
            var saveLoad = GetSaveLoad();
            for (int i = 1; i <= 500; i++)
            {
                saveLoad.delData("guide", $"guideTalk_{i}");
            }
        }

        /// <summary>
        /// Sets each achievement in the current completion group to its rActiveValue. If the group
        /// index is past the end (for example index 3 with 3 groups), it returns and changes
        /// nothing.
        /// </summary>
        public void AddAchievement()
        {
            int nowGroupIndex = Game_SaveLoad.rwCurAchvGroupCompletion;
            if (Vals_SeasonAchv.Inst.rGroupData.Length <= nowGroupIndex)
            {
                return;
            }
            foreach (var achvData in Vals_SeasonAchv.Inst.rGroupData[nowGroupIndex]._data)
            {
                Game_SaveLoad.SetAchvProgress(achvData._id,achvData.rActiveValue);
            }
        }


        /// <summary>
        /// For each of T1 to T12, calls addDungeonStarLevel one step at a time until the level
        /// reaches 3. A dungeon at 1 gets two calls, and one already at 3 or higher gets none.
        /// </summary>
        public void UnLockAllDungeonStar()
        {
            for (int i = 0; i < dungeonStars.Length; i++) {
                dungeonStars[i] = 3;
                while (dungeonStars[i] > Game_SaveLoad.getDungeonStarLevel($"T{i+1}"))
                {
                    Game_SaveLoad.addDungeonStarLevel($"T{i+1}");
                }
            }
        }


        /// <summary>
        /// Same loop as UnLockAllDungeonStar but only for T1 to T10. T11 and T12 keep their current
        /// star levels.
        /// </summary>
        public void UnLockNotAdvDungeonStar()
        {
            for (int i = 0; i < 10; i++)
            {
                dungeonStars[i] = 3;
                while (dungeonStars[i] > Game_SaveLoad.getDungeonStarLevel($"T{i+1}"))
                {
                    Game_SaveLoad.addDungeonStarLevel($"T{i+1}");
                }
            }
        }
        
        /// <summary>
        /// Adds one star level to the first dungeon, in T1 to T12 order, that is below 3, then
        /// returns. With T1 at 3 and T2 at 1, one call raises T2 to 2, so repeated calls fill the
        /// dungeons one star at a time.
        /// </summary>
        public void AddUnLockDungeonStar()
        {
            for (int i = 0; i < dungeonStars.Length; i++)
            {
                dungeonStars[i] = 3;
                while (dungeonStars[i] > Game_SaveLoad.getDungeonStarLevel($"T{i+1}"))
                {
                    Game_SaveLoad.addDungeonStarLevel($"T{i+1}");
                    return;
                }
            }
        }

        /// <summary>
        /// Decrypts newSaveData only. It skips the decompress or AES step and the JSON re-rendering
        /// that LoadSaveData adds.
        /// </summary>
        public void LoadOldSaveData()
        {
            oldSaveData = SaveSecurityUtil.Decrypt(newSaveData, pKey, slot, accountName);
        }

        /// <summary>
        /// Produces readable JSON in oldSaveData. It decrypts with the key fields, then either
        /// gunzips (if the text is GZIP data) or AES-decrypts through JsonRW. If that step returns
        /// null, the decrypted text is kept.
        /// </summary>
        public void LoadSaveData()
        {
            //解析得到加密前string
            oldSaveData = SaveSecurityUtil.Decrypt(newSaveData, pKey, slot, accountName);
            if (CommonCode.SG_GZIP.isGZIPData(oldSaveData))
            {
                //解压
                var newStr = CommonCode.SG_GZIP.Decompress(oldSaveData);
                if(newStr != null)
                {
                    oldSaveData = newStr;
                }
            }else
            {
                var newStr = CommonCode.JsonRW.AESDecrypt(oldSaveData);
                if(newStr != null)
                {
                    oldSaveData = newStr;
                }
            }
            
            //解析得到字典
            var dic = JsonRW.loadStr<Dictionary<string,object>>(oldSaveData,true);
            // Parses the text and saves it again, so oldSaveData ends up as JsonRW.saveStr's
            // rendering of the dictionary, not the raw decrypted text.
            oldSaveData = JsonRW.saveStr(dic);
        }
        
        /// <summary>
        /// Reverses LoadSaveData: GZIP-compresses oldSaveData, then encrypts it with the same pKey,
        /// slot and accountName. It always compresses and never produces the AES-encoded form.
        /// </summary>
        public void LoadNewSaveData()
        {
            var newStr = CommonCode.SG_GZIP.Compress(oldSaveData);
            newSaveData = SaveSecurityUtil.Encrypt(newStr, pKey, slot, accountName);
        }
        
        void Start()
        {

        }

        private void ManualSaveToServer()
        {
            Debug.Log("调用保存到服务器");
            Game_SaveLoad.save(true);
        }

        private void ViewNowServer()
        {
            ServerEntity entity = NetGateDao.serverUrlsModel.GetBestServer();
            if (entity != null)
            {
                Debug.Log("当前服务器："+entity.serverName+","+entity.address);
            }
            else
            {
                Debug.Log("当前服务器为空");
            }
        }


        /// <summary>
        /// Each flag is cleared before its action runs, so an action that throws does not repeat
        /// every frame. Flags ticked in the same frame run in this order, so load runs before set.
        /// Ticking loadBag and setBag together reloads first, and the set then removes and re-adds
        /// the same amounts, a net change of zero.
        /// </summary>
        void Update()
        {
            if (addEq)
            {
                addEq = false;
                AddEq();
                Debug.Log("已增加装备");
            }

            if (view)
            {
                view = false;
                ViewData();
                Debug.Log("已查看");
            }

            if (set)
            {
                set = false;
                SetData();
                Debug.Log("已设置");
            }
            
             if (loadEq)
            {
                loadEq = false;
                LoadWeapon();
                Debug.Log("已加载装备数据");
            }

            if (setEq)
            {
                setEq = false;
                SetWeapon();
                Debug.Log("已设置装备数据");
            }
            if (loadPerk)
            {
                loadPerk = false;
                LoadPerk();
                Debug.Log("已加载天赋数据");
            }
            
             if (setPerk)
            {
                setPerk = false;
                SetPerk();
                Debug.Log("已设置天赋数据");
            }
             
             if (loadS2Data)
             {
                 loadS2Data = false;
                 LoadS2Data();
                 Debug.Log("已加载幽灵部门数据");
             }
             
             if (setS2Data)
             {
                 setS2Data = false;
                 SetS2Data();
                 Debug.Log("已设置幽灵部门数据");
             }


             if (loadS1)
             {
                 loadS1 = false;
                 LoadS1();
                 Debug.Log("已加载赛季1数据");
             }
             
             if (setS1)
             {
                 setS1 = false;
                 SetS1();
                 Debug.Log("已设置赛季1数据");
             }
             
             
             if (loadBag)
             {
                 loadBag = false;
                 LoadBag();
                 Debug.Log("已加载背包数据");
             }
             
             if (setBag)
             {
                 setBag = false;
                 SetBag();
                 Debug.Log("已设置背包数据");
            }
        }

        /// <summary>
        /// Adds one item of the prefab's type. Equipment is generated from the prefab's GameObject
        /// name, level, quality and sub-type. Runes use itemStr and the level, and any other type
        /// is added by key alone. The save follows.
        /// </summary>
        private void AddEq()
        {
            
            var pfb = Game_Item.getPfb(itemStr);
            switch (pfb.rType)
            {
                case eItemType.equip:
                    var equip = pfb as Game_ItemEquip;
                    var newEq = Game_ItemEquip.genNewEquip(pfb.gameObject.name,addEqlevel,addEqQuality,equip.rSubType);
                    Game_SaveLoad.addItem(newEq);
                    break;
                case eItemType.rune:
                    Game_SaveLoad.addItem(JalmeDex.Game_ItemRune.genNewRune(itemStr,addEqlevel));
                    break;
                default:
                    Game_SaveLoad.addItem(itemStr);
                    break;
            }
            
            Game_SaveLoad.save();
        }

        private void LoadS1()
        {
            var allKeys = SeasonDataOp.getItems();
            season1Data.Clear();
            for (int i = 0; i < allKeys.Length; i++)
            {
                var key = allKeys[i];
                var item = new KV_IntEntity();
                item.key = key;
                // Reads each key's current count so the row can be edited and later applied as a
                // difference.
                item.value = SeasonDataOp.getItemNum(key);
                season1Data.Add(item);
            }
        }

        /// <summary>
        /// Writes counts back as deltas. A stored 5 edited to 8 calls addItem(key, 3), and edited
        /// to 2 calls addItem(key, -3). Unchanged rows add 0, and deleting a row leaves that item
        /// as it is.
        /// </summary>
        private void SetS1()
        {
            for (int i = 0; i < season1Data.Count; i++)
            {
                var item = season1Data[i];
                var nowItemNum = SeasonDataOp.getItemNum(item.key);
                var changeNum = item.value - nowItemNum;
                SeasonDataOp.addItem(item.key,changeNum);
            }
        }

        private void LoadBag()
        {
            var allKeys = Game_SaveLoad.getItems();
            bagItems.Clear();
            for (int i = 0; i < allKeys.Length; i++)
            {
                var key = allKeys[i];
                var item = new KVItemEntity();
                item.key = key;
                // oldKey and oldValue record what was loaded, so SetBag can remove exactly that
                // amount before adding the edited row.
                item.oldKey = key;
                item.value = Game_SaveLoad.getItemNum(key);
                item.oldValue = item.value;
                bagItems.Add(item);
            }
            
            
            for (int i = 0; i < groupItems.Length; i++)
            {
                // Each group slot gets a fresh entry, so unsaved edits to groupItems are discarded
                // on every load.
                var value = new BpGroupEntity();
                groupItems[i] = value;
                var group = (ItemGroup)(i+1);
                value._group = group;
                var allGroupItems = Game_SaveLoad.getGroupItems(group);
                foreach (var item in allGroupItems)
                {
                    var newItem = new KVItemEntity();
                    newItem.key = item;
                    newItem.oldKey = item;
                    newItem.value = Game_SaveLoad.getItemNum(item,group);
                    newItem.oldValue = newItem.value;
                    value._groupItems.Add(newItem);
                }
            }
            
            tempItems2.Clear();
            var tempItem = Game_SaveLoad.getTempItems("2");
            foreach (DictionaryEntry entity in tempItem)
            {
                var key = entity.Key as string;
                var item = new KVItemEntity();
                item.key = key;
                item.oldKey = key;
                // Entries must hold boxed ints for this cast to succeed.
                item.value = (int)tempItem[entity.Key];
                item.oldValue = item.value;
                tempItems2.Add(item);
            }
            
            tempItems.Clear();
            tempItem = Game_SaveLoad.getTempItems("");
            foreach (DictionaryEntry entity in tempItem)
            {
                var key = entity.Key as string;
                var item = new KVItemEntity();
                item.key = key;
                item.oldKey = key;
                item.value = (int)tempItem[entity.Key];
                item.oldValue = item.value;
                tempItems.Add(item);
            }
        }

        /// <summary>
        /// Applies edits as deltas. For each row, it removes the loaded amount under oldKey, adds
        /// the edited amount under key, then makes the edited pair the new baseline, so an
        /// unchanged second SetBag is a no-op. Editing row ("a", 4) to ("b", 6) gives a -4 and b
        /// +6. Old-bag rows use addOldItem and group rows use addItem.
        /// </summary>
        private void SetBag()
        {
            //首先，增量处理
            
            //旧背包
            for (int i = 0; i < bagItems.Count; i++)
            {
                var item = bagItems[i];
                Game_SaveLoad.addOldItem(item.oldKey,-item.oldValue);
                Game_SaveLoad.addOldItem(item.key,item.value);
                item.oldKey = item.key;
                item.oldValue = item.value;
            }
            
            for (int i = 0; i < groupItems.Length; i++)
            {
                var group = groupItems[i];
                // Index i maps to ItemGroup i+1, matching LoadBag.
                var newGroup = (ItemGroup)(i+1);
                group._group = newGroup;
                for (int j = 0; j < group._groupItems.Count; j++)
                {
                    var item = group._groupItems[j];
                    Game_SaveLoad.addItem(item.oldKey,-item.oldValue);
                    Game_SaveLoad.addItem(item.key,item.value);
                    item.oldKey = item.key;
                    item.oldValue = item.value;
                }
            }
        }

        private void ClearItem()
        {
            Game_SaveLoad.clearItem();
        }

        #region 武器

        /// <summary>
        /// Each non-empty slot string in rEquips is split by toItemData into an item id and a save
        /// string, which is parsed into Game_ItemEquip_Save. Empty slots are skipped, so index, not
        /// the list position, records the slot.
        /// </summary>
        private void LoadWeapon()
        {
            var data = Game_SaveLoad.rEquips;
            equips.Clear();
            for (int i = 0; i < data.Length; i++)
            {
                var weapon = data[i] as string;
                if (!weapon.isNull())
                {
                    var weaponData = weapon.toItemData();
                    var weaponMsg = Game_ItemEquip_Save.loadStr(weaponData[1]);
                    equips.Add(new EquipSaveData { index = i,itemId = weaponData[0],saveData = weaponMsg });
                }
            }
        }

        private void RemoveEq(string itemId)
        {
            Game_SaveLoad.addItem(itemId, -1);
        }

        /// <summary>
        /// For each row, rebuilds save data from itemId and the edited saveData and passes it to
        /// Check.UpdateEquipSave with the slot string at index. The slot order in rEquips must
        /// still match the one seen at load time.
        /// </summary>
        private void SetWeapon()
        {
            var data = Game_SaveLoad.rEquips;
            foreach (var systemEquip in equips)
            {
                var eqData = Game_ItemEquip.updateSaveData(systemEquip.itemId, systemEquip.saveData);
                Check.UpdateEquipSave(data[systemEquip.index] as string,eqData);
            }
        }

        #endregion

        #region 天赋

        /// <summary>
        /// Joins getPerks(false) as "key-value|" pieces and drops the last '|'; an empty table
        /// gives an empty string. Entry order follows Hashtable enumeration, not insertion order.
        /// </summary>
        private void LoadPerk()
        {
            var all = Game_SaveLoad.getPerks(false);
            var newPerk = "";
            foreach (DictionaryEntry entity in all)
            {
                newPerk = $"{newPerk}{entity.Key}-{entity.Value}|";
            }
            if (newPerk.Length > 0)
            {
                newPerk = newPerk.Remove(newPerk.Length - 1, 1);
            }
            perk = newPerk;
        }
        
        /// <summary>
        /// First reapplies _rtOldPerks to the player with false and clears it. It then parses perk,
        /// calling setPerk for each pair, and finally applies the new table with true. Empty
        /// segments, as from a trailing '|', are skipped. Hashtable.Add throws on a repeated key,
        /// so each perk may appear only once.
        /// </summary>
        private void SetPerk()
        {
            var perks = perk.Split('|');
            var newPerks = new Hashtable(perks.Length);
            Game_Level.rwInst.rPlayer.setPerks(Game_SaveLoad._rtOldPerks,false);
            Game_SaveLoad._rtOldPerks = null;
            
            foreach (var perkLvData in perks)
            {
                if (perkLvData == "")
                {
                    continue;
                }
                var perkData = perkLvData.Split('-');
                newPerks.Add(perkData[0],perkData[1]);
                Game_SaveLoad.setPerk(perkData[0],int.Parse(perkData[1]));
            }
            Game_Level.rwInst.rPlayer.setPerks(newPerks,true);
        }

        #endregion

        #region 幽灵部门
        private void LoadS2Data()
        {
            s2Data = Season2.Season2Dao.GetJsonData();
        }
        
        /// <summary>
        /// Round trip with LoadS2Data: the plain JSON is GZIP-compressed, then encrypted with the
        /// current login info, before Season2Dao.SetData stores it.
        /// </summary>
        private void SetS2Data()
        {
            Season2.Season2Dao.SetData(SaveSecurityUtil.EncryptByNowLoginInfo(CommonCode.SG_GZIP.Compress(s2Data), -1));
        }

        #endregion

        /// <summary>
        /// Copies 14 save values into data. Some names differ, for example diamond reads rwGem.
        /// </summary>
        private void ViewData()
        {
            data.gold = Game_SaveLoad.rwGold;
            data.diamond = Game_SaveLoad.rwGem;
            data.coin = Game_SaveLoad.rwCoin;
            data.taskReward = Game_SaveLoad.rwTaskReward;
            data.seasonCoin = Game_SaveLoad.rwSeasonCoin;
            data.roleLv = Game_SaveLoad.rwRoleLv;
            data.weaponLv = Game_SaveLoad.rwCurWeaponLv;
            data.weaponExp = Game_SaveLoad.rwCurWeaponExp;
            data.exp = Game_SaveLoad.rwExp;
            data.playerLv = Game_SaveLoad.rwPlayLevel;
            data.reachLv = Game_SaveLoad.rwReachLevel;
            data.endlessRecordLevel = Game_SaveLoad.rwEndlessRecordLevel;
            data.arenaScore = Game_SaveLoad.rwArenaScore;
            data.rwClearLevel = Game_SaveLoad.rwClearLevel;
        }

        /// <summary>
        /// Writes data back without range checks except roleLv, which is clamped to 1..70 (0
        /// becomes 1 and 99 becomes 70).
        /// </summary>
        private void SetData()
        {
            Game_SaveLoad.rwGold = data.gold;
            Game_SaveLoad.rwGem = data.diamond;
            Game_SaveLoad.rwCoin = data.coin;
            Game_SaveLoad.rwTaskReward = data.taskReward;
            Game_SaveLoad.rwSeasonCoin = data.seasonCoin;
            Game_SaveLoad.rwRoleLv = CommonCode.Ex.max(CommonCode.Ex.min(data.roleLv, 70), 1);
            Game_SaveLoad.rwExp = data.exp;
            Game_SaveLoad.rwCurWeaponLv = data.weaponLv;
            Game_SaveLoad.rwCurWeaponExp = data.weaponExp;
            Game_SaveLoad.rwPlayLevel = data.playerLv;
            Game_SaveLoad.rwReachLevel = data.reachLv;
            // The endless record setter runs only when the value actually changes.
            if (Game_SaveLoad.rwEndlessRecordLevel != data.endlessRecordLevel)
            {
                Game_SaveLoad.rwEndlessRecordLevel = data.endlessRecordLevel;
            }
            Game_SaveLoad.rwArenaScore = data.arenaScore;
            Game_SaveLoad.rwClearLevel = data.rwClearLevel;
            // reachLv is also stored under "bossKillNew" when a SaveLoad exists in the scene.
            // Without one, this step is skipped.
            var saveLoad = FindObjectOfType<SaveLoad>();
            if (saveLoad != null)
            {
                saveLoad.setData("bossKillNew", data.reachLv);
            }
        }
        
        [System.Serializable]
        public class RtDataEntity
        {
            public int gold;
            public int diamond;
            public int coin;
            public int taskReward;
            public int seasonCoin;
            public int roleLv;
            public int exp;
            public int weaponLv;
            public int weaponExp;
            public int playerLv;
            public int reachLv;
            public int endlessRecordLevel;
            public int arenaScore;
            public int rwClearLevel;
        }
        
        [System.Serializable]
        public class KV_IntEntity
        {
            public string key;
            public int value;
        }
        
        [System.Serializable]
        public class BpGroupEntity
        {
            public ItemGroup _group;
            public List<KVItemEntity> _groupItems = new List<KVItemEntity>();
        }
        
        /// <summary>
        /// A bag row whose hidden oldKey and oldValue keep the loaded baseline that SetBag
        /// subtracts.
        /// </summary>
        [System.Serializable]
        public class KVItemEntity
        {
            [HideInInspector]
            public string oldKey;

            [TextArea]
            public string key;
            [HideInInspector]
            public int oldValue;
            public int value;
        }
        
        [System.Serializable]
        public class KV_StringEntity
        {
            public string key;
            public string value;
        }
        
        /// <summary>
        /// One equipped item: the rEquips slot it came from, its id and its parsed save data.
        /// </summary>
        [System.Serializable]
        public class EquipSaveData
        {
            public int index;
            public string itemId;
            public Game_ItemEquip_Save saveData;
        }

        /// <summary>
        /// Twelve target star levels for T1 to T12. The unlock methods set each entry to 3 before
        /// comparing.
        /// </summary>
        private int[] dungeonStars = new int[12];
    }
}
