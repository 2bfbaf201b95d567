/*
 * Displays one suit-skin in-app purchase offer. Show looks up the offer by id and then its suit
 * config, and a failed lookup logs an error and destroys the panel. Refresh fills in the currency
 * labels, the left view (tier buttons, skin icons, extra items, tier art and descriptions), the
 * buy button, the 3D scene and the suit preview. The choice between the normal and high tier is
 * held in _isHighGift, which RefreshSelectBtn may force when only one tier exists, so that step
 * runs before the ones that read the flag. BtnBuy grants the chosen tier's contents once Purchaser
 * reports success, and closing the panel refreshes the owning Ui_Shop_Skin.
 */
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_SuitSkinIapPanel : Ui_Generic_ex
    {
        [Header("——UI部分——")] [SerializeField] Text _costGold = default;
        [SerializeField] Text _costGem = default;
        [SerializeField] GameObject _selectBtnRoot = default;
        [SerializeField] Image _normalBtn = default;
        [SerializeField] Image _highBtn = default;
        /// <summary>
        /// Index 0 is the unselected colour and index 1 the selected one, so each array needs at
        /// least two entries.
        /// </summary>
        [SerializeField] Color[] _selectBtnColor = default;
        [SerializeField] Color[] _selectBtnTextColor = default;
        [SerializeField] GameObject _exItemsRoot = default;
        [SerializeField] Ui_Shop_SuitSkinIapPanel_Item _exItem = default;
        [SerializeField] Ui_Shop_SuitSkinIapPanel_Item _skinItem = default;
        [SerializeField] Transform _highGiftShow = default;
        [SerializeField] Text _suiSkinName = default;
        [SerializeField] Text _normalDesc = default;
        [SerializeField] Text _highDesc = default;
        [SerializeField] SuitSkinLangData[] _suitSkinDescLang = default;
        [SerializeField] Text _textBuyDesc = default;
        [SerializeField] IapBtnPrice _buyCostPrice = default;
        [SerializeField] ui_accumulatedPayCost _accumulatedPayCost = default;
        [SerializeField] Ui_Shop_SuitSkinIapPanel_AwardView _awardView = default;
        /// <summary>
        /// Pools of cloned rows. Entries are only deactivated and reused, never destroyed, so each
        /// pool grows to the largest count shown so far.
        /// </summary>
        private List<Ui_Shop_SuitSkinIapPanel_Item> _skinItemList = new List<Ui_Shop_SuitSkinIapPanel_Item>();
        private List<Ui_Shop_SuitSkinIapPanel_Item> _exItemList = new List<Ui_Shop_SuitSkinIapPanel_Item>();
        
        [Header("——场景——")] [SerializeField] Transform _sceneRoot = default;

        [Header("——皮肤——")] [SerializeField] Ui_Shop_Skin3DEnvironment _uiSkin3dEnvironment = default;

        /// <summary>
        /// False selects the normal gift and true the high gift. Every tier-dependent refresh reads
        /// this flag.
        /// </summary>
        bool _isHighGift = default;
        Data_Shop_SuitSkin.Data_Shop_SuitSkinIap _suitSkinIapData = default;
        SkinSuitsCfg _skinSuitscfg = default;
        Ui_Shop_Skin _uiShopSkin = default;
        internal object textDesc1;

        protected override void onInit()
        {
            base.onInit();
            _exItem.gameObject.SetActive(false);
            _skinItem.gameObject.SetActive(false);
            _sceneRoot.gameObject.SetActive(false);
            _highGiftShow.gameObject.SetActive(false);
            _awardView.gameObject.SetActive(false);
        }

        public Data_Shop_SuitSkin.Data_Shop_SuitSkinIap rSuitSkinIapData => _suitSkinIapData;
        public void Show(string skinId, Ui_Shop_Skin uiShopSkin)
        {
            // This is assigned before the lookups because the failure paths call ui_destroy, which
            // refreshes this reference.
            _uiShopSkin = uiShopSkin;
            // The offer is matched by exact _id. The suit is then found by the offer's _suitname,
            // and each miss ends Show without activating the panel.
            var cfg = Vals_Skins.Inst.mSuitSkinShopIap.find(val => { return val._id == skinId; });
            if (cfg == null)
            {
                Debug.LogError("皮肤ID：" + skinId + "异常！");
                ui_destroy();
                return;
            }

            _suitSkinIapData = cfg;
            var skinCfg = Vals_Skins.Inst.GetSuit(_suitSkinIapData._suitname);
            if (skinCfg == null)
            {
                Debug.LogError("皮肤ID：" + skinId + "异常！");
                ui_destroy();
                return;
            }

            _skinSuitscfg = skinCfg;
            gameObject.SetActive(true);
            Refresh();
        }

        public void Refresh()
        {
            RefreshUi();
            RefreshScene();
            RefreshSuitSkin();
        }

        public void RefreshSuitSkin()
        {
            // A null animation is passed for the offer with id iap1001. Every other offer uses the
            // named shop animation.
            string anim = null;
            if (_suitSkinIapData._id != "iap1001")
            {
                anim = "sp_shangdian";
            }
            

            _uiSkin3dEnvironment.Init(_skinSuitscfg, anim);
        }
        
        /// <summary>
        /// Each child of the scene root is named after an offer id, and only the child matching the
        /// current offer stays active. If no name matches, the root is shown empty.
        /// </summary>
        public void RefreshScene()
        {
            _sceneRoot.gameObject.SetActive(true);
            for (int i = 0; i < _sceneRoot.childCount; i++)
            {
                var t = _sceneRoot.GetChild(i);
                t.gameObject.SetActive(t.name == _suitSkinIapData._id);
            }
        }
        
        public void RefreshUi()
        {
            // RefreshLeftView runs before RefreshBuyBtn because it may fix _isHighGift for
            // single-tier offers.
            RefreshCost();
            RefreshLeftView();
            RefreshBuyBtn();
        }

        /// <summary>
        /// These labels show the player's current gold and gem totals, not a price, which is why
        /// the purchase callback calls this again.
        /// </summary>
        public void RefreshCost()
        {
            _costGold.textSet(Game_SaveLoad.rwGold.toKMBStr());
            _costGem.textSet(Game_SaveLoad.rwGem.toKMBStr());

            _costGold.MyBestFit();
            _costGem.MyBestFit();
        }
        
        public void RefreshLeftView()
        {
            RefreshSelectBtn();
            
            RefreshSkins();
            RefreshExItems();
            RefreshHighGiftShow();
            RefreshTextDesc();
        }
        
        /// <summary>
        /// Each skin uses the slot at its own index i. A skin whose reference fails to load, or has
        /// no Game_Item, leaves that slot hidden, but later skins still use their own slots.
        /// </summary>
        public void RefreshSkins()
        {
            foreach (var item in _skinItemList)
            {
                item.gameObject.SetActive(false);
            }
            
            for (int i = 0; i < _suitSkinIapData._refSkins.Length; i++)
            {
                if (_skinItemList.Count <= i)
                {
                    var item = Instantiate(_skinItem, _skinItem.transform.parent);
                    _skinItemList.Add(item);
                }

                var cfg = _suitSkinIapData._refSkins[i].loaded;
                if (cfg == null)
                    continue;
                if (cfg.GetComponent<Game_Item>() == null)
                    continue;
                var it = cfg.GetComponent<Game_Item>();
                

                _skinItemList[i].ShowSkin(it.rIcon);
                _skinItemList[i].gameObject.SetActive(true);
            }
        }

        public void RefreshExItems()
        {
            // The extra-item list depends on the tier, so this method is rerun by BtnChangeGift.
            var exItems = _isHighGift ? _suitSkinIapData._highGift._exItem : _suitSkinIapData._normalGift._exItem;
            _exItemsRoot.gameObject.SetActive(exItems.Length != 0);
            foreach (var item in _exItemList)
            {
                item.gameObject.SetActive(false);
            }
            
            if (exItems.Length != 0)
            {
                int nVaildIndex = 0;
                for (int i = 0; i <exItems.Length; i++)
                {
                    // Gold and gem rewards are left out of this row, so nVaildIndex counts only
                    // the shown entries. With exItems of gold, A and B, A lands in slot 0 and B in
                    // slot 1.
                    if (exItems[i].rwType == Game_CompositeItem.eCompositeItem.gold ||
                        exItems[i].rwType == Game_CompositeItem.eCompositeItem.gem)
                    {
                        continue;
                    }
                    if (_exItemList.Count <= nVaildIndex)
                    {
                        var item = Instantiate(_exItem, _exItem.transform.parent);
                        _exItemList.Add(item);
                    }

                    _exItemList[nVaildIndex].ShowExItem(exItems[i]);
                    _exItemList[nVaildIndex].gameObject.SetActive(true);
                    (_exItemList[nVaildIndex].transform as RectTransform).anchoredPosition = new Vector2(62 + nVaildIndex * 133, -58);
                    ++nVaildIndex;
                }
            }
        }

        public void RefreshSelectBtn()
        {
            // An offer with neither tier cannot be shown, so the panel closes.
            if (_suitSkinIapData._normalGift == null && _suitSkinIapData._highGift == null)
            {
                Debug.LogError("皮肤ID：" + _suitSkinIapData._id + "异常！");
                ui_destroy();
                return;
            }
            // With exactly one tier, the switch buttons are hidden and the flag is forced to the
            // tier that exists.
            if (_suitSkinIapData._normalGift == null || _suitSkinIapData._highGift == null)
            {
                _selectBtnRoot.gameObject.SetActive(false);
                _isHighGift = _suitSkinIapData._highGift != null;
                return;
            }

            // The selected button takes colour [1] and the other button colour [0]. The button
            // labels follow the same rule, using the child found under the name "Text".
            _normalBtn.color = _isHighGift ? _selectBtnColor[0] : _selectBtnColor[1];
            _highBtn.color = _isHighGift ? _selectBtnColor[1] : _selectBtnColor[0];
            _normalBtn.uiText("Text").color = _isHighGift ? _selectBtnTextColor[0] : _selectBtnTextColor[1];
            _highBtn.uiText("Text").color = _isHighGift ? _selectBtnTextColor[1] : _selectBtnTextColor[0];
        }

        public void RefreshHighGiftShow()
        {
            // Like the scene, only the child named after the offer id is activated, and only while
            // the high tier is selected.
            _highGiftShow.gameObject.SetActive(_isHighGift);
            if (_isHighGift)
            {
                for (int i = 0; i < _highGiftShow.childCount; i++)
                {
                    var t = _highGiftShow.GetChild(i);
                    t.gameObject.SetActive(t.name == _suitSkinIapData._id);
                }
            }
        }

        public void RefreshTextDesc()
        {
            _suiSkinName.textSetLocal("suitSkinName_" + _suitSkinIapData._suitname);
            _suiSkinName.MyBestFit();

            // Description keys are first looked up in the serialized overrides for this offer id.
            // Without an override, the keys are built from the offer id.
            var suitSkinLangData = _suitSkinDescLang.find(val => { return val._suitSkinID == _suitSkinIapData._id; });
            if (suitSkinLangData == null)
            {
                _normalDesc.textSetLocal("ui_shop_suitSkinIapPanel_normalGiftDesc_" + _suitSkinIapData._id, LangPack.rFontS);
                _highDesc.textSetLocal("ui_shop_suitSkinIapPanel_highGiftDesc_" + _suitSkinIapData._id, LangPack.rFontS);

            }
            else
            {
                _normalDesc.textSetLocal(suitSkinLangData._normalLangID,LangPack.rFontS);
                _highDesc.textSetLocal(suitSkinLangData._highLangID, LangPack.rFontS);
            }
            
            // Only the description panel of the selected tier is shown. Both texts are still set.
            _normalDesc.transform.parent.gameObject.SetActive(!_isHighGift);
            _highDesc.transform.parent.gameObject.SetActive(_isHighGift);

            _normalDesc.MyBestFit();
            _highDesc.MyBestFit();
        }

        public void RefreshBuyBtn()
        {
            var giftsData = _isHighGift ? _suitSkinIapData._highGift : _suitSkinIapData._normalGift;
            _textBuyDesc.textSetLocal(_isHighGift ? "ui_shop_suitSkinIapPanel_highGift" : "ui_shop_suitSkinIapPanel_normalGift");
            _textBuyDesc.MyBestFit();
            
            // The product id is swapped and then OnEnable is called directly, because setting
            // enabled to true on a component that is already enabled does not make Unity run
            // OnEnable again.
            _buyCostPrice._productID = giftsData._iapId;
            _buyCostPrice.enabled = true;
            _buyCostPrice.OnEnable();
            
            // The accumulated-pay widget is optional. The Unity object check skips it when it is
            // not assigned.
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = giftsData._iapId;
                _accumulatedPayCost.Refresh();
            }
        }
        
        //———————————————————————————————————UI———————————————————————————————————
        public void BtnChangeGift(bool isHigh)
        {
            // Reselecting the current tier does nothing. Scene and suit preview do not depend on
            // the tier, so only the left view and the buy button are redrawn.
            if (_isHighGift == isHigh) return;

            _isHighGift = isHigh;
            RefreshLeftView();
            RefreshBuyBtn();
        }

        public void BtnBuy() 
        { 
            // The buy returns early while Ex.isLocked reports the "suitSkinBuy" key as locked.
            if (Ex.isLocked("suitSkinBuy", 1f, false))
                return;
            // The tier is captured before the asynchronous purchase so that the award view shows
            // the tier that was bought, even if the player switches tiers before the callback
            // fires.
            var isHigh = _isHighGift;
            var giftsData = _isHighGift ? _suitSkinIapData._highGift : _suitSkinIapData._normalGift;
            Purchaser.Instance.BuyProduct(giftsData._iapId, () =>
            {
                // Each loadable skin is added to the save by its prefab's GameObject name, with
                // quantity 1.
                foreach (var skin in _suitSkinIapData._refSkins)
                {
                    var cfg = skin.loaded;
                    if (cfg == null)
                        continue;
                    if (cfg.GetComponent<Game_Item>() == null)
                        continue;
                    var it = cfg.GetComponent<Game_Item>();
                    Game_SaveLoad.addItem(it.gameObject.name, 1, true, false, ItemGroup.None);
                }
                
                // Every extra item is granted, including the gold and gem entries that
                // RefreshExItems leaves out of the list.
                foreach (var item in giftsData._exItem)
                {
                    Game_CompositeItem.AddItem(item);
                }

                // The save is written before the award view and the currency labels refresh, so
                // the labels read the new totals.
                Game_SaveLoad.save();
                
                _awardView.Show(isHigh, _suitSkinIapData);
                RefreshCost();
                Glb<Ui_Shop>.Inst.refreshGoldAndGem();
                
            });
        }

        /// <summary>
        /// Closing the panel also refreshes the parent skin shop, which picks up newly owned skins.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            _uiShopSkin.refresh();
        }
    }
}
