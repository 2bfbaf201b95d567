/*
 * Singleton asset describing two tracks of purchasable privilege packages, season level and
 * dungeon. It is loaded lazily from resources, after which a hot-read JSON file may replace both
 * data tables. The owned level for each track lives in Game_SaveLoad, and level N uses table entry
 * N-1. A purchase runs from Purchase to the track-specific purchase method, then to
 * Purchaser.BuyProduct with the next level's product id. On success the handler raises the level,
 * applies side effects, saves and reports the product id. RetroactiveIap grants a level from a
 * product id without going through the purchase flow.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "PrivilegePackageIapConfig", menuName = "Iap/PrivilegePackageIapConfig")]
    public class PrivilegePackageIapConfig : ScriptableObject
    {
        private static PrivilegePackageIapConfig _instance;
        public static PrivilegePackageIapConfig instance
        {
            get
            {
                // First access loads the asset and runs Init, which applies hot data over the
                // serialized arrays. If the hot read throws, the serialized arrays stay in use.
                if (_instance == null)
                {
                    _instance = ResLoader.Load<PrivilegePackageIapConfig>("Config/Iap/PrivilegePackageIapConfig");
                    _instance.Init();
                }
                return _instance;
            }
        }


        [Serializable]
        public class PrivilegePackageData
        {
            public string _productId;
            public string rIapId
            {
                get
                {
                    // For the Internation_CN version type, a fixed prefix in the product id is
                    // replaced with a regional prefix. Other versions return _productId unchanged.
                    if (Vals.Inst._versionType._curVersion == versionType.Internation_CN)
                    {
                        var iapId = _productId.Replace("com.examplestudio.", "com.examplestudio.cn.");
                        return iapId;
                    }
                    else
                    {
                        return _productId;
                    }
                }
            }
            public float _value;
            public string _langDesc;
        }

        [SerializeField]
        private PrivilegePackageData[] _seasonLevelData;

        [SerializeField]
        private PrivilegePackageData[] _dungeonData;




        public enum ePrivilegePackageType
        {
            seasonLevel, // 赛季等级
            dungeon, // 副本

        }



        /// <summary>
        /// Mirrors the two serialized arrays so the hot-read text can replace both tables together.
        /// </summary>
        private class PrivilegePackageDataJson
        {
            public PrivilegePackageData[] _seasonLevelData;
            public PrivilegePackageData[] _dungeonData;
        }




        



        

        private void Init()
        {
            try
            {
                HotReadData();
            }
            catch (Exception e)
            {
            }
        }


        private void HotReadData()
        {
            SG_HotFix hotfixInst = SingletonUnity<SG_HotFix>.Instance;
            string env = hotfixInst.SynRead("privilegePackageIap.txt");
            // Nothing is applied when the read fails isNotNull or the parse yields null. Otherwise
            // both arrays are replaced, even if one of them is null in the JSON.
            if (CommonCode.Ex.isNotNull(env))
            {
                var config = JsonRW.loadStr<PrivilegePackageDataJson>(env, false);
                if (config == null)
                {
                    return;
                }
                _seasonLevelData = config._seasonLevelData;
                _dungeonData = config._dungeonData;
            }
        }




        private int _maxLv = 3;
        public int rMaxLv { get { return _maxLv; } }




        /// <summary>
        /// Returns the saved level for the track, or 0 for any other enum value.
        /// </summary>
        public int GetPrivilegeLv(ePrivilegePackageType type)
        {
            switch (type)
            {
                case ePrivilegePackageType.seasonLevel:
                    {
                        return Game_SaveLoad.rwPrivilegePackageSeasonLevelLv;
                    }
                case ePrivilegePackageType.dungeon:
                    {
                        return Game_SaveLoad.rwPrivilegePackageDungeonLv;
                    }
            }

            return 0;
        }
        public PrivilegePackageData GetPackageData(ePrivilegePackageType type, int lv)
        {
            switch (type)
            {
                case ePrivilegePackageType.seasonLevel:
                    {
                        return GetSeasonLevelPackageData(lv);
                    }
                case ePrivilegePackageType.dungeon:
                    {
                        return GetDungeonPackageData(lv);
                    }
            }

            return null;
        }

        public bool IsIapId(string iapId)
        {
            // Searches the season-level table first, then the dungeon table. Matching uses rIapId,
            // so the regional id form applies.
            var packageData = _seasonLevelData.find(val => val.rIapId == iapId);
            if (packageData == null)
            {
                packageData = _dungeonData.find(val => val.rIapId == iapId);
            }
            return packageData != null;
        }
        /// <summary>
        /// If an id appears in both tables, the season-level track wins. An unknown id changes
        /// nothing. A known id adds one level, shows the success tip and saves.
        /// </summary>
        public void RetroactiveIap(string iapId)
        {
            var packageData = _seasonLevelData.find(val => val.rIapId == iapId);
            ePrivilegePackageType type = ePrivilegePackageType.seasonLevel;
            if (packageData == null)
            {
                packageData = _dungeonData.find(val => val.rIapId == iapId);
                type = ePrivilegePackageType.dungeon;
            }
            if (packageData == null)
            {
                return;
            }
            
            
            AddPrivilegeLv(type, 1);
           

            Ex.showTip(CommonCode.Ex.local("hint_privilegePackage_purchaseSucceed"), Color.green);
            Game_SaveLoad.save(true);
        }


        /// <summary>
        /// 购买
        /// </summary>
        /// <param name="type"></param>
        /// <param name="onSucceed"></param>
        public void Purchase(ePrivilegePackageType type, Action<string> onSucceed = null)
        {
            // The reporting method is appended to the caller's callback, so it runs after that
            // callback on success, and it still runs when no callback was passed.
            onSucceed += PurchaseSucceedGaSend;
            switch (type)
            {
                case ePrivilegePackageType.seasonLevel:
                    {
                        SeasonLevelPurchase(onSucceed);
                        break;
                    }
                case ePrivilegePackageType.dungeon:
                    {
                        DungeonPurchase(onSucceed);
                        break;
                    }
            }
        }

        /// <summary>
        /// 增加特权等级
        /// </summary>
        /// <param name="type"></param>
        public void AddPrivilegeLv(ePrivilegePackageType type, int addLv = 1)
        {
            // The new level is clamped to the track's table length; for example, at level 2 of 3,
            // adding 5 gives 3. For the season track, any resulting level of 3 or more adds the
            // integer part of entry 3's _value to rwEndlessMultipCount. The dungeon track instead
            // resubmits the total dungeon star count to the all-server racing activity.
            var addLvTemp = addLv;
            switch (type)
            {
                case ePrivilegePackageType.seasonLevel:
                    {
                        addLvTemp += Game_SaveLoad.rwPrivilegePackageSeasonLevelLv;
                        addLvTemp = CommonCode.Ex.min(addLvTemp, _seasonLevelData.Length);
                        Game_SaveLoad.rwPrivilegePackageSeasonLevelLv = addLvTemp;
                        if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 3)
                        {
                            Game_SaveLoad.rwEndlessMultipCount += (int)instance.GetSeasonLevelPackageData(3)._value;
                        }
                        
                        break;
                    }
                case ePrivilegePackageType.dungeon:
                    {
                        addLvTemp += Game_SaveLoad.rwPrivilegePackageDungeonLv;
                        addLvTemp = CommonCode.Ex.min(addLvTemp, _dungeonData.Length);
                        Game_SaveLoad.rwPrivilegePackageDungeonLv = addLvTemp;

                        Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.DungeonsStar, Game_ActivityAllServerRacing.eAllServerRacingType.dungeonsStar.ToString(), Vals.Inst.getTotalDunegonStars(), true);
                        break;
                        
                    }
            }
        }


        public void SeasonLevelPurchase(Action<string> onSucceed = null)
        {
            // Does nothing once the level reaches the table length. Otherwise it buys the product
            // for the next level, current plus one, and defers the level change to the success
            // callback.
            if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= _seasonLevelData.Length)
            {
                return;
            }
            Purchaser.Instance.BuyProduct(GetSeasonLevelPackageData(Game_SaveLoad.rwPrivilegePackageSeasonLevelLv + 1).rIapId, () =>
            {
                SeasonLevelPurchaseSucceed(onSucceed);
            });
        }
        public void SeasonLevelPurchaseSucceed(Action<string> onSucceed = null)
        {
            Ex.showTip(CommonCode.Ex.local("hint_privilegePackage_purchaseSucceed"), Color.green);
            // Package data is read before the increment, so the callback receives the id of the
            // level just bought. For example, at level 1 it reads entry 2, the level becomes 2,
            // and entry 2's id is reported.
            var packageData = GetSeasonLevelPackageData(Game_SaveLoad.rwPrivilegePackageSeasonLevelLv + 1);

            Game_SaveLoad.rwPrivilegePackageSeasonLevelLv += 1;
            if (Game_SaveLoad.rwPrivilegePackageSeasonLevelLv >= 3)
            {
                Game_SaveLoad.rwEndlessMultipCount += (int)instance.GetSeasonLevelPackageData(3)._value;
            }

            Game_SaveLoad.save(true);

            onSucceed?.Invoke(packageData.rIapId);
        }
        /// <summary>
        /// (从1开始提供数据)
        /// </summary>
        /// <param name="lv"></param>
        /// <returns></returns>
        public PrivilegePackageData GetSeasonLevelPackageData(int lv)
        {
            // Converts a 1-based level to an array index, so 1 gives index 0 and 3 gives index 2.
            // Zero also maps to index 0, and values beyond the table length are not checked.
            if (lv > 0)
                lv--;
            return _seasonLevelData[lv];
        }

        public void DungeonPurchase(Action<string> onSucceed = null)
        {
            // Same flow as SeasonLevelPurchase, applied to the dungeon track and its table length.
            if (Game_SaveLoad.rwPrivilegePackageDungeonLv >= _dungeonData.Length)
            {
                return;
            }
            Purchaser.Instance.BuyProduct(GetDungeonPackageData(Game_SaveLoad.rwPrivilegePackageDungeonLv + 1).rIapId, () =>
            {
                DungeonPurchaseSucceed(onSucceed);
            });
        }
        public void DungeonPurchaseSucceed(Action<string> onSucceed = null)
        {
            Ex.showTip(CommonCode.Ex.local("hint_privilegePackage_purchaseSucceed"), Color.green);
            // Read before the increment so the reported id matches the purchased level. After
            // raising the level, the dungeon star total is resubmitted, then the game saves.
            var packageData = GetDungeonPackageData(Game_SaveLoad.rwPrivilegePackageDungeonLv + 1);
           
            Game_SaveLoad.rwPrivilegePackageDungeonLv += 1;

            Vals_GameActivity.Inst.rAllServerRacing.SaveSeverData(Game_ActivityAllServerRacing.eAllServerRacingModel.DungeonsStar, Game_ActivityAllServerRacing.eAllServerRacingType.dungeonsStar.ToString(), Vals.Inst.getTotalDunegonStars(), true);
            Game_SaveLoad.save(true);

            onSucceed?.Invoke(packageData.rIapId);
        }
        /// <summary>
        /// (从1开始提供数据)
        /// </summary>
        /// <param name="lv"></param>
        /// <returns></returns>
        public PrivilegePackageData GetDungeonPackageData(int lv)
        {
            // Same 1-based conversion as GetSeasonLevelPackageData: 1 gives index 0, and 0 also
            // gives index 0.
            if (lv > 0)
                lv--;
            return _dungeonData[lv];
        }



        public void PurchaseSucceedGaSend(string iapId)
        {
            // Sends an "IAP" event with the action label, the product id, a server-name, role-id
            // and role-level string joined by underscores, and the endless record level.
            Game_ExFunc.sendGa("IAP", new string[] 
            { 
                "BuyVIPPack", 
                iapId, 
                $"{Ex_DataNetOp.getServerName()}_{Game_SaveLoad.rwRoleId}_{Game_SaveLoad.rwRoleLv}",
                Game_SaveLoad.rwEndlessRecordLevel.ToString()
            });
        }
    }
}
