/*
 * Runs the shop screen where a suit's skin chest is opened once or ten times. show loads the sale
 * and its suit config, and refresh fills the drop preview and cost buttons from them. A buy goes
 * onBtnBuy → doBuySkins → openPacks, which rolls the results, charges keys or gems, and saves the
 * new skins. When the avatar's open animation ends it reveals them, through showObtainOneSkin for
 * a single open or InitPackOpen10 and the showEquips coroutine for ten. The sale and suit fields
 * set by show must be filled before any other method runs.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using CommonCode;

using DataNet;

using DG.Tweening;
using Spine.Unity;
using CodeStage.AntiCheat.ObscuredTypes;

namespace JalmeDex
{
    public class Ui_Shop_SuitSkinPanel : Ui_Generic_ex
    {
        #region 组件
        [Header("——主体部分——")]
        /// <summary>
        /// 皮肤环境(UI)
        /// </summary>
        [SerializeField]
        Ui_Shop_Skin3DEnvironment _uiSkin3dEnvironment;
        /// <summary>
        /// 皮肤主体(spin动画)
        /// </summary>
        [SerializeField]
        SkeletonAnimation _SuitRoles;
        /// <summary>
        /// 宝箱开启光效
        /// </summary>
        [SerializeField]
        RefGameObject _boxOpenEffect;

        /// <summary>
        /// 单个掉落的皮肤内容
        /// </summary>
        [SerializeField]
        Ui_Shop_SaleSuitSkinSlot[] _suitSkinSlots;

        /// <summary>
        /// 三种颜色的背板
        /// </summary>
        [SerializeField]
        public Sprite[] _skinbackSprites;

        /// <summary>
        /// Shown whenever the ten-open button prices in gems, and hidden once the player holds ten
        /// or more keys.
        /// </summary>
        [Header("——按钮部分——")]
        [SerializeField]
        GameObject _discount;


        /// <summary>
        /// This root holds the buy buttons. openPacks hides it while a purchase animates, and
        /// refreshAfterBuy shows it again.
        /// </summary>
        [Header("——按钮部分——")]
        /// <summary>
        /// 解锁的根
        /// </summary>
        [SerializeField]
        GameObject _KeyRoot;

        /// <summary>
        /// 开单个时的宝石图片
        /// </summary>
        [SerializeField]
        GameObject _gemImgOnce;
        /// <summary>
        /// 开十个时的宝石图片
        /// </summary>
        [SerializeField]
        GameObject _gemImgTen;
        /// <summary>
        /// 开单个券图片
        /// </summary>
        [SerializeField]
        GameObject _voucherImgOnce;
        /// <summary>
        /// 开10个券图片
        /// </summary>
        [SerializeField]
        GameObject _voucherImgTen;
        /// <summary>
        /// 单个次数描述
        /// </summary>
        [SerializeField]
        Text _textCost;
        /// <summary>
        /// 十个次数描述
        /// </summary>
        [SerializeField]
        Text _textCostTen;
        /// <summary>
        /// 券的替代品
        /// </summary>
        [SerializeField]
        Image _voucherKeyImgs;
        [Header("——展示1个部分——")]
        [SerializeField]
        GameObject _showObtainOneRoot;
        [SerializeField]
        Ui_Shop_SaleSuitSkinSlot _ObtainOneskinSlot;
        [SerializeField]
        Ui_Shop_Skinexplainbox _ObtainOneExplainbox;
        [SerializeField]
        GameObject _CancelObj;
        [SerializeField]
        GameObject _getSureObj;
        /// <summary>
        /// The first of the two objects in _ObtainTenqualityEffects shows when none of the ten
        /// skins is masterwork, and the second when at least one is. _ScaleCurve eases the scale
        /// tween of masterwork cards in showEquips.
        /// </summary>
        [Header("——展示10个部分——")]
        [SerializeField]
        GameObject _showObtainTenRoot;
        [SerializeField]
        Ui_Shop_SaleSuitSkinSlot _ObtainTenProtoSlot;
        //两种颜色的光效
        [SerializeField]
        GameObject[] _ObtainTenqualityEffects;
        /// <summary>
        /// 摇晃物体的曲线
        /// </summary>
        [SerializeField]
        AnimationCurve _ScaleCurve;

        [Header("——展示所有的物品——")]
        /// <summary>
        /// 帮助的根(展示所有物品)
        /// </summary>
        [SerializeField]
        Ui_Shop_SuitSkinPanel_Help _SuitSkinPanelHelp;
        #endregion

        #region 数据
        /// <summary>
        /// 保存启动套装皮肤数据
        /// </summary>
        Data_ShopSuitSkinSale mShopSuitSkinSale;
        /// <summary>
        /// Both this field and mShopSuitSkinSale are set only by show, after both lookups succeed.
        /// </summary>
        SkinSuitsCfg mSkinSuitscfg;
        #endregion 
        
        void Start()
        {
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        public void Hide()
        {
            
        }

        #region new
        /// <summary>
        /// Destroys the whole panel object, then refreshes the shop screen if one exists, so its
        /// display reflects keys and gems spent here.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            CommonCode.Ex_GameObject.safeDestory(this.gameObject);
            if (Glb<Ui_Shop>.hasInst)
            {
                Glb<Ui_Shop>.Inst.refresh();
            }
        }
        /// <summary>
        /// Resets the panel to its idle state and shows one preview slot per sale entry. With 6
        /// slots and 4 entries, slots 0–3 are filled and slots 4–5 are hidden.
        /// </summary>
        void refresh()
        {
            Ex_GameObject.to(_showObtainOneRoot, false);
            Ex_GameObject.to(_KeyRoot, true);
            Ex_GameObject.to(this._ObtainTenProtoSlot, false);
            Ex_GameObject.to(this._showObtainTenRoot,false);
            Ex_GameObject.to(this._SuitSkinPanelHelp.gameObject,false);
            //选择的套装的数据
            this._uiSkin3dEnvironment.Init(mSkinSuitscfg, null);    //这里是套装的相关操作&&显示
            _SuitRoles.gameObject.SetActive(false);
            
            //掉落品相关 
            for(int i = 0; i<this._suitSkinSlots.Length; i++)
            {
                if(i > mShopSuitSkinSale._skinlist.Length - 1)
                {
                    Ex_GameObject.to(_suitSkinSlots[i].gameObject, false);
                }
                else
                {
                    Ex_GameObject.to(_suitSkinSlots[i].gameObject, true);
                    var _mitem = mShopSuitSkinSale._skinlist[i];
                    SetSkinSlots(_mitem, _suitSkinSlots[i]);
                }
            }
            refreshCosts();
        }
        /// <summary>
        /// Fills a slot from a skin prefab. The frame sprite comes from _skinbackSprites indexed by
        /// (int)Quality, so that array needs an entry for every quality value in use.
        /// </summary>
        void SetSkinSlots(Game_ItemSkin _gameitemSkin,Ui_Shop_SaleSuitSkinSlot _skinSlot)
        {
            Ex_GameObject.to(_skinSlot._itemIconCover, false);
            _skinSlot._itemName.textSetLocal(_gameitemSkin.rGameName, LangPack.rFontL);
            _skinSlot._itemName.color = Ui_Shop_Skin.GetSkinQualityColor(_gameitemSkin.Quality == eSkinQuality.masterwork);
            _skinSlot._frame.sprite = this._skinbackSprites[(int)_gameitemSkin.Quality];
            _skinSlot._frame.color = Color.white;
            _skinSlot._itemIcon.sprite = _gameitemSkin.rIcon;
            _skinSlot._itemShadow.sprite = _gameitemSkin.rIcon;
            _skinSlot._resName = _gameitemSkin.name;
            _skinSlot.mItemSkinData = _gameitemSkin;

            //大师作和传说有额外提示
            string suitname = _gameitemSkin.SuitName;
            // The hint stays visible with its previous sprite when the suit has no icon.
            if (CommonCode.Ex.isNotNull(suitname))
            {
                Ex_GameObject.to(_skinSlot._spHint.gameObject, true);
                Sprite suitIcon = Vals_Skins.Inst.GetSuitIcon(suitname);
                if (suitIcon != null)
                {
                    _skinSlot._spHint.sprite = suitIcon;
                    _skinSlot._spHint.SetNativeSize();
                }
            }
            else
            {
                Ex_GameObject.to(_skinSlot._spHint.gameObject, false);
            }
        }
       
        /// <summary>
        /// Entries whose prefab is not a skin leave the slot untouched, even though refresh has
        /// already activated it.
        /// </summary>
        void SetSkinSlots(Data_ShopSuitSkinSingle _skinSingke, Ui_Shop_SaleSuitSkinSlot _skinSlot)
        {
            var _gamepartItem = _skinSingke._pfb.loaded.GetComponent<Game_Item>();
            if (_gamepartItem.rType == eItemType.skin)
            {
                var gameitemSkin = (_gamepartItem as Game_ItemSkin);
                SetSkinSlots(gameitemSkin, _skinSlot);
            }
        }
        /// <summary>
        /// Picks how each buy button prices itself from the player's skin keys. At 10 or more keys,
        /// both buttons show keys as "keys/10" and "keys/1". At 1–9 keys, the ten-open button shows
        /// gems and the single button shows keys. At 0 keys, both show gems.
        /// </summary>
        void refreshCosts()
        {
            int openSkinKeys_suit = Game_SaveLoad.GetSkinRewardKeys();
            // The ten-open label shows the sale's _TenCostGem and the single label shows
            // _OneCostGem, whatever these local names say.
            ObscuredInt OneCostGem = mShopSuitSkinSale._TenCostGem;
            ObscuredInt TenCostGem = mShopSuitSkinSale._OneCostGem;
            //优惠情况
            if (openSkinKeys_suit >= 10)
            {
                Ex_GameObject.to(_gemImgTen, false);
                Ex_GameObject.to(_voucherImgTen, true);
                Ex_GameObject.to(_discount, false);
                Ex.textSet(_textCostTen, string.Format("{0}/10", openSkinKeys_suit));
                _textCostTen.color = Ex.strColor("#081020ff");
                Ex_GameObject.to(_gemImgOnce, false);
                Ex_GameObject.to(_voucherImgOnce, true);
                Ex.textSet(_textCost, string.Format("{0}/1", openSkinKeys_suit));
                _textCost.color = Ex.strColor("#081020ff");
            }
            else if (openSkinKeys_suit > 0)
            {
                Ex_GameObject.to(_gemImgTen, true);
                Ex_GameObject.to(_voucherImgTen, false);
                Ex_GameObject.to(_discount, true);
                Ex.textSet(_textCostTen, OneCostGem.ToString());
                // A gem price turns red when it exceeds the player's gems. For example, with 3
                // keys, a ten-open price of 900 and 500 gems, the ten-open label reads "900" in
                // red and the single label reads "3/1".
                _textCostTen.color = (int)OneCostGem > Game_SaveLoad.rwGem ? Ex.strColor("#c8253cff") : Ex.strColor("#081020ff");
                Ex_GameObject.to(_gemImgOnce, false);
                Ex_GameObject.to(_voucherImgOnce, true);
                Ex.textSet(_textCost, string.Format("{0}/1", openSkinKeys_suit));
                _textCost.color = Ex.strColor("#081020ff");
            }
            else
            {
                Ex_GameObject.to(_gemImgTen, true);
                Ex_GameObject.to(_voucherImgTen, false);
                Ex_GameObject.to(_discount, true);
                Ex.textSet(_textCostTen, OneCostGem.ToString());
                _textCostTen.color = (int)OneCostGem > Game_SaveLoad.rwGem ? Ex.strColor("#c8253cff") : Ex.strColor("#081020ff");
                Ex_GameObject.to(_gemImgOnce, true);
                Ex_GameObject.to(_voucherImgOnce, false);
                Ex.textSet(_textCost, TenCostGem.ToString());
                _textCost.color = (int)TenCostGem > Game_SaveLoad.rwGem ? Ex.strColor("#c8253cff") : Ex.strColor("#081020ff");
            }
        }

        /// <summary>
        /// 打开打开开皮肤界面
        /// </summary>
        public void show(string _id)
        {
            // The panel is activated before the lookups, so a failed lookup destroys a visible
            // panel rather than leaving it hidden.
            Ex_GameObject.to(this.gameObject, true);
            var _suitShop = Vals_Skins.Inst.mSuitSkinShop.GetSuitSkinSale(_id);
            if (_suitShop == null)
            {
                CommonCode.Ex.logError("商店购买套装皮肤出错:" + _id);
                this.ui_destroy();
                return;
            }
            mShopSuitSkinSale = _suitShop;

            // The suit config is found by the sale's _suitname, not by the id passed in.
            var _suitSCfg = Vals_Skins.Inst.GetSuit(_suitShop._suitname);
            if (_suitSCfg == null)
            {
                CommonCode.Ex.logError("商店购买套装皮肤出错:" + _id);
                this.ui_destroy();
                return;
            }
            mSkinSuitscfg = _suitSCfg;
            refresh();
        }

        /// <summary>
        /// Called when results are revealed, so the button labels reflect the spent keys or gems
        /// and the buttons return.
        /// </summary>
        void refreshAfterBuy()
        {
            refreshCosts();
            Ex_GameObject.to(_KeyRoot, true);
        }
        /// <summary>
        /// 买皮肤 且 弹窗获得
        /// </summary>
        /// <param name="count"></param>
        void doBuySkins(int count)
        {
            // Checks room for count more skins before any cost is looked at.
            if (Game_SaveLoad.rIsSkinpackFull(count))
            {
                Ex.showTip(CommonCode.Ex.local("skinpackFull"), Color.yellow);
                return;
            }

            DInt voucherNeed = (DInt)count;
            ObscuredInt TenCostGem = mShopSuitSkinSale._TenCostGem;
            ObscuredInt OneCostGem = mShopSuitSkinSale._OneCostGem;
            DInt gemNeed = (DInt)(int)(count == 10 ? TenCostGem : OneCostGem);

            //检测钥匙够不够  先检测钥匙
            if (Game_SaveLoad.GetSkinRewardKeys() >= voucherNeed)
            {
                openPacks(count, () =>
                {
                    Game_SaveLoad.AddSkinRewardKeys(-voucherNeed);
                });
                
            }
            else if (Game_SaveLoad.rwGem >= gemNeed)
            {
                openPacks(count, () =>
                {
                    // Before deducting gems, a price below 51 gems per pack is passed to
                    // Ex_DataNetOp.banAccount with the price and count.
                    if (gemNeed < 51 * count) Ex_DataNetOp.banAccount(string.Format("开皮肤宝箱:{0}/{1}", gemNeed, count));
                    Game_SaveLoad.rwGem -= gemNeed;
                });
                
            }
            else
            {
                Ex.showTip(Ex.local("ui_shop_equipPack_gemLack"), default(Color), false);
            }
        }
        /// <summary>
        /// Rolls count results for this sale and charges the cost only after rolling. It then
        /// writes each new skin into the save and saves once, before any animation. The reveal
        /// waits for the avatar's "ji_buff" animation to complete, so skins are owned even if the
        /// panel closes first.
        /// </summary>
        void openPacks(int count, System.Action onCost = null)
        {
            // Without a cost callback nothing is rolled or granted.
            if (onCost == null) return;

            List<Data_ShopSuitSkinSingle> mitemSuitSkins = Vals_Skins.Inst.mSuitSkinShop.randSales(mShopSuitSkinSale._id, count);
            onCost?.Invoke();
            Ex_GameObject.to(_KeyRoot, false);

            bool superItem = false;
            // Sized for a ten-open. A single open fills only index 0.
            string[] itemStrs = new string[10];
            for (int i = 0; i < mitemSuitSkins.Count; i++)
            {
                var _equipObj = mitemSuitSkins[i];
                eSkinQuality _q = (_equipObj._pfb.loaded.GetComponent<Game_Item>() as Game_ItemSkin).Quality;
                // superItem becomes true if any rolled skin is masterwork. It picks the quality
                // effect and the screen shake in the ten-open reveal.
                superItem |= _q== eSkinQuality.masterwork;
                var itemStr = Game_ItemSkin.genNewSkin(_equipObj._pfb.rResName);
                itemStrs[i] = itemStr;
                Game_SaveLoad.addSkinItem(itemStr);
            }
            Game_SaveLoad.save();

            Ex_DataNetOp.SendGameLog(LogTag.Action, "皮肤宝箱", string.Format("开{0}次", count), LogScene.Shop);
            Game_ExFunc.sendGa("game", "SkinPack", mShopSuitSkinSale._id + "_Open", "Count:" + count.ToString());

            //播放动画音效
            Vals_Skins_Audios.Inst.playRewardOpenBoxAudio(mSkinSuitscfg._SuitName);

             _uiSkin3dEnvironment.avatar._ani.AnimationState.SetAnimation(0, "ji_buff", false).Complete += (t) =>
            {
                // Counts other than 1 and 10 still roll, charge and save, but show no result view.
                Ex.delayCallAbsLite(0.15f, () => {
                    if (count == 1)
                    {
                        showObtainOneSkin(itemStrs[0]);
                    }
                    else if (count == 10)
                    {
                        InitPackOpen10(itemStrs, superItem);
                    }
                });
                //开箱光效
                Instantiate(_boxOpenEffect.loaded, this.transform);
                // Returns the avatar to its looping "huxi" animation after the open animation.
                _uiSkin3dEnvironment.avatar._ani.PlayAnimation("huxi", true);
            };
        }
        //10个的处理
        List<Ui_Shop_SaleSuitSkinSlot> _slots =new List<Ui_Shop_SaleSuitSkinSlot>();
        //10个的处理
        public void InitPackOpen10(string[] itemStrs, bool _isSuitQuipty)
        {
            if (this._showObtainTenRoot != null)
                this._showObtainTenRoot.SetActive(true);
            if (this._ObtainTenProtoSlot != null)
                this._ObtainTenProtoSlot.gameObject.SetActive(false);
            foreach (var _slot in _slots)
            {
                if (_slot != null)
                {
                    _slot.gameObject.SetActive(false);
                }
            }
            mTenCoroutine = StartCoroutine(showEquips(itemStrs,_isSuitQuipty));
            this._ObtainTenqualityEffects[0].SetActive(!_isSuitQuipty);
            this._ObtainTenqualityEffects[1].SetActive(_isSuitQuipty);
            refreshAfterBuy();
        }

        /// <summary>
        /// Kept so btn_ObtainTenSure can stop a reveal that is still running.
        /// </summary>
        Coroutine mTenCoroutine;
        /// <summary>
        /// Reveals one card per item string, waiting each card's duration in real time. Because it
        /// walks the full array, it expects all ten entries filled.
        /// </summary>
        IEnumerator showEquips(string[] itemStrs, bool _isSuitquality)
        {
            if (_isSuitquality)
            {
                DG.Tweening.DOTween.timeScale = 1;
                //整体UI抖动一下
                GetComponent<RectTransform>().DOShakeAnchorPos(1, 10, 10, 90, false, true).SetUpdate(true);
            }
            for (int i = 0; i < itemStrs.Length; i++)
            {
                string[] split = Ex.toItemData(itemStrs[i]);

                // Each item string splits into two parts. Part 1 goes to
                // Game_ItemSkin_Save.loadStr, and part 0 finds the skin prefab.
                Game_ItemSkin_Save.loadStr(split[1]);
                Game_ItemSkin skinPfb = Ui_SkinChange.getSkinPfb(split[0]);
                bool superItem = skinPfb.Quality == eSkinQuality.masterwork;

                if (i >= _slots.Count)
                {
                    var _protoSlot = Instantiate(this._ObtainTenProtoSlot, this._ObtainTenProtoSlot.transform.parent).GetComponent<Ui_Shop_SaleSuitSkinSlot>();
                    // Each clone gets its own material copy, so setting _TintColor on one card
                    // does not recolour the others or the prototype.
                    _protoSlot._itemIcon.material = new Material(this._ObtainTenProtoSlot._itemIcon.material);
                    _slots.Add(_protoSlot);
                }

                Ex_GameObject.to(_slots[i].gameObject, true);
                SetSkinSlots(skinPfb, _slots[i]);
                _slots[i]._itemIcon.material.SetColor("_TintColor", Ui_Shop_Skin.GetSkinQualityColorGlow(skinPfb.Quality == eSkinQuality.masterwork));

                Vector2 randPos = Vector2.zero;
                // A masterwork card takes 1 s and any other 0.2 s, so ten ordinary cards take
                // about 2 s in all.
                float time = superItem ? 1f : 0.2f;
                // Lays cards out in two rows of five, minus a random offset from Ex.rand(20f).
                // Without the offset, i=0 lands at (-600, 210), i=4 at (600, 210), and i=7 at (0,
                // -120).
                randPos.x = i % 5 * 300 - 600 + -Ex.rand(20f);
                randPos.y = (i > 4 ? -120 : 210) + -Ex.rand(20f);
                DG.Tweening.DOTween.timeScale = 1;  //时间为解除暂停状态
                RectTransform rect = _slots[i].GetComponent<RectTransform>();
                rect.anchoredPosition = Vector2.zero;
                // SetUpdate(true) runs these tweens independently of Time.timeScale, which keeps
                // them moving while the game is paused.
                rect.DOLocalRotate(new Vector3(0, 0, -Ex.rand(20f)), time).SetEase(Ease.OutQuad).OnComplete(() => { }).SetUpdate(true);
                if (superItem)
                {
                    //金装逻辑
                    Ex.fmod_play("", Vals_Audio.Inst["skin_chest_suit"]);
                    //震动屏幕幅度大点
                    rect.DOAnchorPos(randPos, time * 0.5f).SetEase(Ease.OutQuint).SetUpdate(true);
                    // The scale tween runs from the card's current scale to 0, with _ScaleCurve
                    // supplying the easing shape.
                    rect.DOScale(0, time).SetEase(_ScaleCurve).SetUpdate(true);
                    Ex.delayCallAbsLite(time * 0.5f, () => {
                        Camera.main.DOShakePosition(50, 3, 10, 90, true).SetUpdate(true);
                    });
                }
                else
                {
                    Ex.fmod_play("", Vals_Audio.Inst["skin_chest_normal"]);
                    //非金装逻辑
                    rect.DOAnchorPos(randPos, time).SetEase(Ease.OutQuad).SetUpdate(true);
                }
                yield return new WaitForSecondsRealtime(time);
            }
        }
        /// <summary>
        /// 展示一个的处理
        /// </summary>
        void showObtainOneSkin(string itemStr)
        {
            string[] split = Ex.toItemData(itemStr);
            Game_ItemSkin_Save.loadStr(split[1]);
            Game_ItemSkin skinPfb = Ui_SkinChange.getSkinPfb(split[0]);
            if (skinPfb.Quality == eSkinQuality.legend)
                Ex.fmod_play("", Vals_Audio.Inst["skin_chest_suit"]);
            else
            {
                Ex.fmod_play("", Vals_Audio.Inst["skin_chest_normal"]);
            }
            showexplainUI(skinPfb,false);
            refreshAfterBuy();
        }

        /// <summary>
        /// Shared by purchase results and slot clicks. _isShowcancel picks between the cancel and
        /// confirm buttons, and the icon glow follows whether the skin is masterwork.
        /// </summary>
        void showexplainUI(Game_ItemSkin _data,bool _isShowcancel)
        {
            Ex_GameObject.to(_CancelObj, _isShowcancel);
            Ex_GameObject.to(_getSureObj, !_isShowcancel);
            Ex_GameObject.to(_showObtainOneRoot, true);
            _ObtainOneskinSlot._itemIcon.sprite = _data.rIcon;
            _ObtainOneskinSlot._itemIcon.material.SetColor("_TintColor", Ui_Shop_Skin.GetSkinQualityColorGlow(_data.Quality == eSkinQuality.masterwork));
            _ObtainOneExplainbox.Show(_data);
        }

        #endregion


        #region new
        /// <summary>
        /// Ignored until show has loaded a sale, or while Ex.isLocked("btn") reports a lock. The
        /// purchase itself runs only inside the login-check callback.
        /// </summary>
        public void onBtnBuy(int count)
        {
            if (this.mShopSuitSkinSale == null)
            {
                return;
            }
            if (Ex.isLocked("btn"))
            {
                return;
            }

            Ex_DataNetOp.checkIsLogin(() =>
            {
                this.doBuySkins(count);
            });
        }

        public void btn_ObtainOneSure()
        {
            Ex_GameObject.to(_showObtainOneRoot, false);
        }
        /// <summary>
        /// Stopping the coroutine keeps the remaining cards from being revealed. Tweens already
        /// started are not stopped here.
        /// </summary>
        public void btn_ObtainTenSure()
        {
            if(mTenCoroutine != null)
                StopCoroutine(mTenCoroutine);

            Ex_GameObject.to(_showObtainTenRoot, false);
        }
        public void btn_BaseUISkinClick(Ui_Shop_SaleSuitSkinSlot _slots)
        {
            showexplainUI(_slots.mItemSkinData,true);
        }

        public void btn_TenGainUISkinClick(Ui_Shop_SaleSuitSkinSlot _slots)
        {
            showexplainUI(_slots.mItemSkinData, true);
        }

        /// <summary>
        /// Opens the list of every skin in this sale with its drop chance.
        /// </summary>
        public void btn_ClickShowHelp()
        {
            _SuitSkinPanelHelp.Show(this.mShopSuitSkinSale);
        }
        #endregion


    }
}
