/*
 * Routes in-app purchases between game code and a store wrapper chosen by configuration, then
 * grants the purchased goods. Purchaser is a scene singleton kept across scene loads; it builds
 * its IAPBase lazily and forwards price, buy, restore and receipt queries to it. BuyProduct stores
 * a callback per product id and, for self-chosen packs, the chosen items. tryProvideWithCallBack
 * later runs that callback for an id, or falls back to provideWithOutCallBack, which grants
 * rewards straight from the product configs. BypassCertificate is a certificate handler for
 * UnityWebRequest, and ReceiptContents_GP is a plain holder for receipt fields.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.Networking;
using BRIVERA;
using CommonCode;
using DataNet;
using JalmeDex;
using FENNERA;
public class Purchaser : MonoBehaviour
{
    /// <summary>
    /// Single live instance; set by the first Awake or by the Instance getter, and never cleared in
    /// this class.
    /// </summary>
    private static Purchaser Ins;
    /// <summary>
    /// Pending success callbacks keyed by product id; there is one entry per id, so a repeat
    /// purchase replaces the earlier callback.
    /// </summary>
    private Dictionary<string, System.Action> callBackLists = new Dictionary<string, System.Action>();
    /// <summary>
    /// Selected items for self-chosen packs, keyed by product id; provideWithOutCallBack reads them
    /// when such a pack is granted without a callback.
    /// </summary>
    private Dictionary<string, IapItemData[]> callBackItemLists = new Dictionary<string, IapItemData[]>();

    /// <summary>
    /// Cached store wrapper; once it is assigned, whether a real wrapper or noneIAP, curIAP never
    /// rebuilds it.
    /// </summary>
    private IAPBase _IAPInst;
    /// <summary>
    /// Lazily builds the store SDK wrapper by reflection from the configured IAPType name under
    /// BRIVERA; if that type is missing or construction throws, it falls back to noneIAP so
    /// callers never get null, and the failure is logged and reported.
    /// </summary>
    private IAPBase curIAP
    {
        get
        {
            if(_IAPInst==null)
            {
                IAPType _type = Vals_IAPCfg.Inst.rCurIAPType;
                try
                {
                    // Example: an IAPType value named X resolves to the type name "BRIVERA.X",
                    // which must be in this same assembly and have a public parameterless
                    // constructor.
                    string classStrName = "BRIVERA." + _type.ToString();
                    _IAPInst = System.Reflection.Assembly.GetExecutingAssembly().CreateInstance(classStrName) as IAPBase;

                    // Assembly.CreateInstance returns null when no type has that name, and the
                    // as-cast yields null when the type is not an IAPBase; both cases land here.
                    if (_IAPInst == null)
                    {
                        _IAPInst = new noneIAP();
                        CommonCode.Ex.logError(string.Format("初始化内购sdk失败：{0}", _type), default, "");
                        Game_ExFunc.sendGa("IAP", "InitFail", string.Format("{0}_{1}_{2}",Ex_DataNetOp.getServerName(),Game_SaveLoad.rwRoleId_real, _type.ToString()));
                    }
                }
                catch
                {
                    {
                        // Reached when type loading or the constructor throws; it uses the same
                        // noneIAP fallback and reporting as the null case.
                        _IAPInst = new noneIAP();
                        CommonCode.Ex.logError(string.Format("初始化内购sdk失败：{0}", _type), default, "");
                        Game_ExFunc.sendGa("IAP", "InitFail", string.Format("{0}_{1}_{2}", Ex_DataNetOp.getServerName(), Game_SaveLoad.rwRoleId_real, _type.ToString()));
                    }
                }
            }

            return _IAPInst;
        }
    }

    /// <summary>
    /// Set by BuyProduct before asking the store and exposed through rIsBuying; in this class it is
    /// only cleared 0.2 s after the app resumes.
    /// </summary>
    private bool _isBuying;
    void Awake()
    {
        // A second Purchaser destroys its own GameObject and returns before it can overwrite Ins
        // or schedule another Init.
        if (Ins != null)
        {
            Debug.LogWarning("Destroying duplicate Purchaser object - only one is allowed per scene!");
            GameObject.Destroy(this.gameObject);
            return;
        }
        Ins = this;
        GameObject.DontDestroyOnLoad(this.gameObject);
        // Init, and so the wrapper's initIAP, runs 0.2 s later rather than in Awake. A member that
        // touches curIAP earlier builds the wrapper sooner, but initIAP still waits for this call.
        CommonCode.Ex.delayCallLite (0.2f, Init);
    }
    public static Purchaser Instance
    {
        get
        {
            // Fallback when no Purchaser exists yet: it creates a hidden, persistent GameObject.
            // AddComponent runs Awake, which sets Ins and schedules Init, so the assignment here
            // stores that same component.
            if (Ins == null)
            {
                Debug.LogError("Ins 为空，可能没有添加purchaser.prefab到场景中!");
                GameObject gameObject = new GameObject("Purchaser");
                gameObject.hideFlags = HideFlags.HideInHierarchy;
                GameObject.DontDestroyOnLoad(gameObject);
                Ins = gameObject.AddComponent<Purchaser>();
            }
            return Ins;
        }
    }

    #region Init
    public void Init()
    {
        // Reading curIAP here builds the wrapper if nothing has done so yet.
        curIAP.initIAP();
    }

    public bool rIsBuying
    {
        get { return _isBuying; }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only the resume event (pauseStatus false) clears the flag, after 0.2 s; pausing leaves
        // it unchanged.
        if (!pauseStatus)
        {
            CommonCode.Ex.delayCallAbs(0.2f, () =>
            {
                _isBuying = false;
            });
        }
    }


    public string getPrice(string id)
    {
        return curIAP.getPriceStr(id);
    }

    public void BuyProduct(string id, System.Action callBack, IapItemData[] itemData = null)
    {
        // The attempt is logged before any state changes.
        Ex_DataNetOp.SendGameLog(LogTag.Action, "内购", "发起:" + id, LogScene.IAP);

        // For a given product id the last callback wins: only the one from the most recent
        // BuyProduct runs when that product is delivered.
        if (callBackLists.ContainsKey(id))
        {
            Debug.Log("重复购买：" + id);//不能用LogError,会关闭app，在北美设备上导致sdk错误
            callBackLists[id] = callBack;
        }
        else
        {
            callBackLists.Add(id, callBack);
        }

        // Chosen items are stored only when supplied; a call without itemData leaves any earlier
        // selection for the same id in place.
        if (itemData != null)//购买自选
        {
            IapItemData[] copys = Game_ExFunc.copyArray(itemData);
            if(callBackItemLists.ContainsKey(id))
            {
                Debug.Log("重复购买自选礼包：" + id);
                callBackItemLists[id] = copys;
            }
            else
            {
                callBackItemLists.Add(id, copys);
            }
        }

        { 
            // The flag is raised before BuyProductID, so rIsBuying already reads true while the
            // store flow runs.
            _isBuying = true;
            curIAP.BuyProductID(id);
            Game_ExFunc.sendYbEventStatistics("custom", "event_2");
        }
    }

    /// <summary>
    /// No callback is registered and _isBuying stays unchanged, so delivery of this id goes through
    /// provideWithOutCallBack.
    /// </summary>
    public void BuyConsumable(string id)
    {
        curIAP.BuyProductID(id);
}

    /// <summary>
    /// Grants a delivered product and reports how. It returns "valide" when the registered callback
    /// ran without throwing. It returns "valide_noCallBack" when there was no non-null callback, or
    /// when the callback threw and provideWithOutCallBack granted from config instead. Example:
    /// BuyProduct("p", cb) followed by tryProvideWithCallBack("p") runs cb, drops its entry and
    /// returns "valide".
    /// </summary>
    public string tryProvideWithCallBack(string id)
    {
        string purchaseType = "valide";
        if (callBackLists.ContainsKey(id) && callBackLists[id] != null)//正常发奖
        {
            bool callBackError = false;
            try
            {
                // The callback runs synchronously; the log entry is sent only if it returns.
                callBackLists[id]();
                Ex_DataNetOp.SendGameLog(LogTag.Action, "内购", "回调发奖:" + id, LogScene.IAP);
            }
            catch
            {
                // On a throw, both dictionary entries for this id stay in place, which lets
                // provideWithOutCallBack still find the self-chosen items.
                callBackError = true;
                provideWithOutCallBack(id);
                purchaseType = "valide_noCallBack";
            }
            if (!callBackError)
            {
                // On success both entries for this id are dropped, so a second call with the same
                // id takes the no-callback path.
                callBackLists.Remove(id);
                Game_SaveLoad.save(true, null, null);
                if (callBackItemLists.ContainsKey(id))
                {
                    callBackItemLists.Remove(id);
                    // Any exception while building or showing the tip is swallowed; the grant and
                    // save above have already happened.
                    try
                    {
                        string packName = Vals.Inst._IAPCfgs.getPackName(id);
                        if (CommonCode.Ex.isNotNull(packName))
                        {
                            JalmeDex.Ex.showTip(string.Format(CommonCode.Ex.local("ui_shop_pack_buy_tip1"), CommonCode.Ex.local(packName)), Color.green);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }
        else
        {
            // Also reached when an entry exists but holds a null callback.
            provideWithOutCallBack(id);
            purchaseType = "valide_noCallBack";
        }

        Game_ExFunc.sendYbEventStatistics("custom", "event_3");

        return purchaseType;
    }

    /// <summary>
    /// 无法通过购买/点击来发奖的处理
    /// </summary>
    /// <param name="id"></param>
    private void provideWithOutCallBack(string id)
    {
        // Grants from configuration alone. A chain of else-if checks matches the id against
        // product configs in order, and only the first match grants. The daily, weekly and
        // limited-activity pack checks below run afterwards for every id, whatever that chain did,
        // and a final save and log always follow.
        Vals_IAPCfg.IapCfg iapCfg = Vals_IAPCfg.Inst.getIapCfgByProductId(id);
        if (iapCfg != null)
        {
            // Read before any grant; it marks a product whose first purchase doubles gold and
            // gems.
            bool isDouble = Game_SaveLoad.rIapGemDouble(iapCfg.productID);

            Game_SaveLoad.rwGold += iapCfg._addGold;
            Game_SaveLoad.rwGem += iapCfg._addGem;
            // Example: _addGem 300 with the double flag and no monthly gift grants 300 + 300 = 600
            // and clears the flag, so the next purchase grants 300. With a monthly gift only 300
            // is granted and the flag stays.
            if (isDouble)
            {
                if (CommonCode.Ex.isNull(iapCfg._monthlyGift))
                {
                    //金币和宝石翻倍，只针对购买的第一次，第二次购买不会翻倍
                    //钻石翻倍，月卡和限时奖励不翻倍
                    Game_SaveLoad.rwGold += iapCfg._addGold;//额外发一份
                    Game_SaveLoad.rwGem += iapCfg._addGem;
                    Game_SaveLoad.wIapGemDouble(iapCfg.productID, false);
                    //再次刷新显示。
                    if (Ui_Shop.hasInst)
                    { Ui_Shop.Inst.refreshIap(); }
                }
            }

            // Equipment is generated with the configured level, quality and power config plus the
            // prefab's sub type. Runes are generated with the configured level. Anything else is
            // added by name with _addNum raised to at least 1, so 0 gives 1.
            foreach (ItemAdd add in iapCfg._addItemList)
            {
                Game_Item item = add._item.loaded.GetComponent<Game_Item>();
                switch (item.rType)
                {
                    case eItemType.equip:
                        Game_ItemEquip equip = item as Game_ItemEquip;
                        Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(item.name, add._lv, add._qua, equip.rSubType, add._equipPowerCfg, null), 1);
                        break;
                    case eItemType.rune:
                        Game_SaveLoad.addItem(Game_ItemRune.genNewRune(item.name, add._lv), 1);
                        break;
                    default:
                        Game_SaveLoad.addItem(item.name, CommonCode.Ex.max(add._addNum, 1));
                        break;
                }
            }

            if (CommonCode.Ex.isNotNull(iapCfg._monthlyGift))
            {
                Game_SaveLoad.activeMonthlyGift(iapCfg._monthlyGift);
                if (Ui_Shop.hasInst)
                { Ui_Shop.Inst.showDesc(iapCfg._monthlyGift); }
            }
            else
            {
                JalmeDex.Ex.showTip(string.Format(CommonCode.Ex.local("ui_shop_pack_buy_tip1"), CommonCode.Ex.local("gem")), Color.green);
            }
            Game_SaveLoad.setVal(this.name, true);
            Game_SaveLoad.save();
            if (Ui_Shop.hasInst)
            { Ui_Shop.Inst.refresh(); }

            // Reports _addGem times 2 when isDouble was read true above, else times 1; the product
            // id is sent with the "com.example." prefix removed.
            if (iapCfg._addGem > 0)
            {
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onShopPurchase"]);
                Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, iapCfg._addGem * (isDouble ? 2 : 1), GA_itemType.IAP, iapCfg.productID.Replace("com.example.", ""));
            }
        }
        else if (callBackItemLists.ContainsKey(id))//自选礼包
        {
            // Self-chosen pack: this branch needs items stored by BuyProduct, which is the only
            // code here that fills callBackItemLists. packLog collects entries, each ending in
            // '!', for the analytics event.
            System.Text.StringBuilder packLog = new System.Text.StringBuilder();
            string packName = Vals.Inst._IAPCfgs.getPackName(id);
            if (CommonCode.Ex.isNotNull(packName))
            {
                JalmeDex.Ex.showTip(string.Format(CommonCode.Ex.local("ui_shop_pack_buy_tip1"), CommonCode.Ex.local(packName)), Color.green);
            }
            // The pack's mark is recorded as purchased before any item is granted.
            Game_SaveLoad.setPackPurchased(Vals.Inst._IAPCfgs.getPackMark(id));
            foreach (IapItemData data in callBackItemLists[id])
            {
                // A composite _itemData is granted in addition to the name-based grant below, not
                // instead of it.
                if (data._itemData != null)
                {
                    Game_CompositeItem.AddItem(data._itemData);
                }
                // getPfb takes the first token of the item string; a null result means the name is
                // treated as a currency rather than a prefab item.
                Game_Item item = Game_Item.getPfb(data._itemName.toItemData()[0]);
                if (item == null)
                {
                    if (data._itemName == "gold")
                    {
                        Game_SaveLoad.rwGold += data._num;
                        packLog.Append(string.Format("gold_{0}!", data._num));
                    }
                    else if (data._itemName == "gem")
                    {
                        Game_SaveLoad.rwGem += data._num;                        
                        packLog.Append(string.Format("gem_{0}!", data._num));

                        if (data._num > 0)
                        {
                            JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onShopPurchase"]);
                            Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Source, data._num, GA_itemType.IAP, id.Replace("com.example.", ""));
                        }
                    }
                    else if (data._itemName == "metal" || data._itemName == "coin")//金属
                    {
                        // "metal" and "coin" both go to wNotEventCoin and are logged as metal; any
                        // other name without a prefab grants nothing here.
                        Game_SaveLoad.wNotEventCoin += data._num;
                        packLog.Append(string.Format("metal_{0}!", data._num));//log时不需要特殊分类
                    }
                }
                else
                {
                    if (item.rType == eItemType.equip)
                    {
                        string equip;
                        // A level of 0 or more generates a new equipment entry; a negative level
                        // adds the item string unchanged.
                        if (data._lv >= 0)
                        {
                            equip = Game_ItemEquip.genNewEquip(data._itemName, data._lv, data._quality);
                        }
                        else
                        {
                            equip = data._itemName;
                        }
                        packLog.Append(data._itemName + "!");
                        Game_SaveLoad.addItem(equip, 1);
                    }
                    else if (item.rType == eItemType.rune)
                    {
                        string rune;
                        if (data._lv >= 0)
                        {
                            rune = Game_ItemRune.genNewRune(data._itemName, data._lv);
                        }
                        else
                        {
                            // With a negative level, a rune string is regenerated from the level
                            // parsed by Game_ItemRune_Save. This rewrites _itemName inside the
                            // stored array, which is removed right after the loop.
                            string[] str = data._itemName.toItemData();
                            if (Game_Item.getPfb(str[0]).rType == eItemType.rune)
                            {
                                Game_ItemRune_Save save = new Game_ItemRune_Save(data._itemName);
                                data._itemName = Game_ItemRune.genNewRune(str[0], save._lv);
                            }
                            rune = data._itemName;
                        }
                        packLog.Append(data._itemName + "!");
                        Game_SaveLoad.addItem(rune, 1);
                    }
                    else
                    {
                        // Other items are added with _num as given, with no minimum applied.
                        Game_SaveLoad.addItem(data._itemName, data._num);
                        packLog.Append(string.Format("{0}_{1}!", data._itemName, data._num));
                    }
                }
            }
            if (Ui_Shop.hasInst)
            { Ui_Shop.Inst.refresh(); }

            Game_SaveLoad.save();
            // Both dictionary entries are cleared, so a later delivery of this id reaches this
            // branch only if BuyProduct stores items again.
            callBackItemLists.Remove(id);
            if (callBackLists.ContainsKey(id))
            { callBackLists.Remove(id); }            

            {
                // Example: "equip_sword!gem_50!" becomes "sword!gem_50!"; a result longer than 63
                // characters is cut to its first 63.
                string param = packLog.ToString();
                param = param.Replace("equip_", "");
                param = param.Replace("rune_", "");

                Game_ExFunc.sendGa("IAP", "OptionalPacks", id, param.Length > 63 ? param.Substring(0, 63) : param);
            }
        }
        else if (Vals.Inst._IAPCfgs._seasonCardCfg._iapProps._id == id)//赛季卡
        {
            // Records the "high" season card under the current season number, then clears any
            // pending callback for this id.
            Game_SaveLoad.SetSeasonCardVal("high", (int)Vals.Inst._exVals._seasonNumber, "0");
            Game_SaveLoad.save(false);

            if (Ui_Shop.hasInst)
            {
                Ui_Shop.Inst.SeasonCard.BuySucceededRefresh();
            }

            if (callBackLists.ContainsKey(id))
            { callBackLists.Remove(id); }
        }
        else if (Vals.Inst._IAPCfgs._novicesRewardCfg._iapProps._id == id)//新手礼包
        {
            Game_SaveLoad.rwIsPayNovicesReward = true;
            Game_SaveLoad.save(false);
            if (Glb<UI_NewNovicesReward>.hasInst)
            {
                Glb<UI_NewNovicesReward>.Inst.Init();
            }
        }
        else if (MineBoosterIapConfig.Data.rIapId == id)
        {
            MineBoosterIapConfig.instance.PurchaseSucceed();
        }
        else if (MonMineBoosterConfig.Data.rIapId == id)
        {
            MonMineBoosterConfig.instance.PurchaseSucceed();
        }
        else if (PrivilegePackageIapConfig.instance.IsIapId(id))
        {
            PrivilegePackageIapConfig.instance.RetroactiveIap(id);
        }
        else if (CapsuletoysPackageIapConfig.instance.IsIapId(id))
        {
            CapsuletoysPackageIapConfig.instance.RetroactiveIap(id);
        }
        else if (CookingWorkshopIapConfig.instance.IsIapId(id))
        {
            CookingWorkshopIapConfig.instance.RetroactiveIap(id);
        }
        else if (SeasonCardConfig.instance.rData.rIapId == id)
        {
            SeasonCardConfig.instance.PurchaseSucceed();
        }
        else if (WheelDiscContestIapConfig.instance.IsIapId(id))
        {
            WheelDiscContestIapConfig.instance.RetroactiveIap(id);
        }
        else if (Vals.Inst._IAPCfgs._newPackCfg[0]._iapProps._id == id) //新人豪华礼包
        {
            // Only the first _newPackCfg entry is compared and granted: its mark is set and each
            // of its items is added.
            Game_SaveLoad.setPackPurchased(Vals.Inst._IAPCfgs._newPackCfg[0]._mark);
            for (int i = 0; i < Vals.Inst._IAPCfgs._newPackCfg[0]._items.Length; i++)
            {
                Game_CompositeItem.AddItem(Vals.Inst._IAPCfgs._newPackCfg[0]._items[i]);
            }
            Game_SaveLoad.save(true);
        }
        else if (CommonCode.Ex.find<Data_Shop_SuitSkin.Data_Shop_SuitSkinIap>(Vals_Skins.Inst.mSuitSkinShopIap, val => val._highGift._iapId == id || val._normalGift._iapId == id) != null)//套装皮肤
        {
            // The same search runs again to fetch the match. The normal gift is used if its id
            // matches, otherwise the high gift.
            Data_Shop_SuitSkin.Data_Shop_SuitSkinIap suitSkinIap = CommonCode.Ex.find<Data_Shop_SuitSkin.Data_Shop_SuitSkinIap>(Vals_Skins.Inst.mSuitSkinShopIap, val => val._highGift._iapId == id || val._normalGift._iapId == id);
            Data_Shop_SuitSkin.Data_Shop_SuitSkinIapInfo info = suitSkinIap._normalGift._iapId == id ? suitSkinIap._normalGift : suitSkinIap._highGift;

            // Each skin whose reference has loaded and carries a Game_Item is added once, by its
            // GameObject name; other references are skipped.
            foreach (var variable in suitSkinIap._refSkins)
            {
                GameObject skin = variable.loaded;
                if (skin != null)
                {
                    Game_Item _item = skin.GetComponent<Game_Item>();
                    if (_item != null)
                    {
                        Game_SaveLoad.addItem(_item.gameObject.name, 1);
                    }
                }
            }
            foreach (var variable in info._exItem)
            {
                Game_CompositeItem.AddItem(variable);
            }

            Game_SaveLoad.save(true);
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_suitSkinBuySucceed"), Color.green, true);
        }

        //买了每日特惠礼包，但是没有弹出到界面，在这里处理
        bool isSucceed = false;
        // The rune and smelt loops keep scanning after a match, so every entry sharing this id is
        // counted; the enchant loop stops at its first match.
        for (int index = 0; index < Vals.Inst._IAPCfgs._dailyPackCfg._rune.Length; index++)
        {
            IAP_DailyPackData data = Vals.Inst._IAPCfgs._dailyPackCfg._rune[index];
            string packageId = data._iapProps._id;
            if (id == packageId)
            {
                Game_SaveLoad.checkDailyReset();
                Game_SaveLoad.SetDailyPackCount("rune", data._sharePurchaseId);
                Game_SaveLoad.save(true);
                isSucceed = true;
            }
        }
        if (!isSucceed)
        {
            for (int index = 0; index < Vals.Inst._IAPCfgs._dailyPackCfg._smelt.Length; index++)
            {
                IAP_DailyPackData data = Vals.Inst._IAPCfgs._dailyPackCfg._smelt[index];
                string packageId = data._iapProps._id;
                if (id == packageId)
                {
                    Game_SaveLoad.checkDailyReset();
                    Game_SaveLoad.SetDailyPackCount("smelt", data._sharePurchaseId);
                    Game_SaveLoad.save(true);
                    isSucceed = true;
                }
            }
        }
        if (!isSucceed)
        {
            for (int index = 0; index < Vals.Inst._IAPCfgs._dailyPackCfg._enchant.Length; index++)
            {
                IAP_DailyPackData data = Vals.Inst._IAPCfgs._dailyPackCfg._enchant[index];
                string packageId = data._iapProps._id;
                if (id == packageId)
                {
                    Game_SaveLoad.checkDailyReset();
                    Game_SaveLoad.SetDailyPackCount("enchant", data._sharePurchaseId);
                    Game_SaveLoad.save(true);
                    isSucceed = true;

                    if (Ui_Shop_dailyPack.hasInst)
                    {
                        Ui_Shop_dailyPack.Inst.Refresh();
                        Ui_Shop_dailyPack.Inst._uiPanel.ui_btnClose();
                    }
                    break;
                }
            }
        }
        if (!isSucceed)
        {
            // Week packs: the fixed gold, coin and smelt packs are checked first, then _items by
            // id, whose _weekType name becomes the counter key. Nothing is saved here; the final
            // save below persists the count.
            if (id == Vals.Inst._IAPCfgs._weekPackCfg._gold._iapProps._id)
            {
                Game_SaveLoad.CheckWeekReset();
                Game_SaveLoad.SetWeekPackCount("gold");
                isSucceed = true;
            }
            else if (id == Vals.Inst._IAPCfgs._weekPackCfg._coin._iapProps._id)
            {
                Game_SaveLoad.CheckWeekReset();
                Game_SaveLoad.SetWeekPackCount("coin");
                isSucceed = true;
            }
            else if (id == Vals.Inst._IAPCfgs._weekPackCfg._smelt._iapProps._id)
            {
                Game_SaveLoad.CheckWeekReset();
                Game_SaveLoad.SetWeekPackCount("smelt");
                isSucceed = true;
            }
            else
            {
                IAP_WeekPackDataItem itemData = CommonCode.Ex.find<IAP_WeekPackDataItem>(Vals.Inst._IAPCfgs._weekPackCfg._items, (IAP_WeekPackDataItem val) =>
                {
                    return val._iapProps._id == id;
                });
                
                if (itemData != null)
                {
                    Game_SaveLoad.CheckWeekReset();
                    Game_SaveLoad.SetWeekPackCount(itemData._weekType.ToString());
                    isSucceed = true;
                }

            }

            // The UI refreshes only when a week pack matched and the week panel is open.
            if (isSucceed && Ui_Shop_weekPack.hasInst)
            {
                Ui_Shop_weekPack.Inst.refresh();
                // Closes the daily-pack panel when it is also open.
                if (Ui_Shop_dailyPack.hasInst)
                { Ui_Shop_dailyPack.Inst._uiPanel.ui_btnClose(); }
            }
        }
        if (!isSucceed)
        {
            // Limited-activity packs grant _count of _itemStr as a composite item, and the loop
            // stops at the first match.
            for (int index = 0; index < Vals.Inst._IAPCfgs._limitActivityPack._pack.Length; index++)
            {
                string packageId = Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._iapProps._id;
                if (id == packageId)
                {
                    Game_CompositeItem.AddItem(new CompositeItemData() { rwType = Game_CompositeItem.eCompositeItem.item, itemID = Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._itemStr, num = Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._count });

                    string itemName;
                    Game_Item item = Game_Item.getPfb(Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._itemStr);
                    // Uses Unity object truthiness: without a prefab, the tip shows the raw item
                    // string in place of the game name.
                    if (item)
                    {
                        itemName = item.rGameName;
                    }
                    else
                    {
                        itemName = Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._itemStr;
                    }
                    Vals_GameActivity.Inst.rLimitIapCfg.SetLimitIapBuyStatus(Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._iapProps._id, false);
                    JalmeDex.Ex.showTip(string.Format(CommonCode.Ex.local("tip_limitActivityPack_purchaseSucceeds"), CommonCode.Ex.local(itemName), Vals.Inst._IAPCfgs._limitActivityPack._pack[index]._count), Color.green, true);
                    isSucceed = true;
                    break;
                }
            }
        }

        // Runs for every id, matched or not, so progress from any branch above is saved.
        Game_SaveLoad.save(false);

        Ex_DataNetOp.SendGameLog(LogTag.Action, "内购", "无回调发奖:" + id, LogScene.IAP);
    }
    #endregion

    #region mark : IOS

    // 必须用"Restore"按钮恢复购买按钮。未来，这将是有必要的，以恢复订阅和其他非消耗性项目（除非iOS游戏中心常规GetRecentAchievements是固定的），而在游戏中Apple向所有用户提供免费的帐户服务
    // 有关恢复购买过程的技术细节在下面描述的RestoreTransactions（）功能和本文档中给出：
    //http://developer.apple.com/library/ios/#releasenotes/StoreKit/2008_06_12/
    //为了保持一段连续的应用的iOS服务也提供，这是建议的做法，所有应用实现一个“恢复”按钮。
    //在用户从他们的帐户转账内购到新设备的情况下，他们必须使用这个按钮，而不是支付额外的费用重新购买任何商品。
    //SKReceiptRefreshRequest每次支付都会将此刷新调用一次，如果还参与交易，则可能会导致重复交易。

    public void restoreIOSIAP()
    {
        // Forwards to whichever wrapper curIAP built, which is noneIAP if construction failed.
        curIAP.restoreIAP();
    }

    #endregion

    /// <summary>
    /// 获取收据中的交易ID
    /// </summary>
    /// <param name="receipt">Receipt.</param>
    public string GetTransactionId(string receipt)
    {
        return curIAP.GetTransactionId(receipt);
    }


    public float getPriceOfUSD(string productId)
    { return curIAP.getPriceOfUSD(productId); }

    /// <summary>
    /// Forwards to the wrapper's getPriceLocalized.
    /// </summary>
    public float getPriceOfLocallied(string productId)
    { return curIAP.getPriceLocalized(productId); }

    public string getLocalizedCurrency(string productId)
    { return curIAP.getLocalizedCurrency(productId); }
}


/// <summary>
/// Accepts a server certificate only when its data is non-empty, parses as an X509 certificate and
/// X509Chain.Build succeeds under the default chain policy; an exception in either step rejects it.
/// </summary>
public class BypassCertificate : CertificateHandler
{
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        if (certificateData == null || certificateData.Length == 0)
        {
            return false;
        }
        try
        {
            X509Certificate2 certificate = new X509Certificate2(certificateData);
            X509Chain chain = new X509Chain();
            return chain.Build(certificate);
        }
        catch
        {
            return false;
        }
    }
}

/// <summary>
/// Plain receipt holder: every field except receipt starts with a fixed default, so a caller may
/// set only receipt.
/// </summary>
public class ReceiptContents_GP
{
    public string receipt;
    public string currency = "USD";
    public int amount = 299;
    public string itemType = "GemPack";
    public string itemId = "Gem300";
    public string cartType = "shop";
}
