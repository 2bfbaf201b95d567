/*
 * Displays one limited-time IAP gift card and fills it from one of several pack configs:
 * new-comer, key, rune or enchant. Each set method first binds the shared IAP fields through
 * setIapProps, then writes its own labels and picks an intro and loop animation. While the card is
 * enabled, a coroutine calls slowUpdate about once per second. slowUpdate shows the time left for
 * the pack named by _mark, and once that pack is no longer valid it hides the card and stops its
 * coroutines. The purchase button runs whatever callback was put in _btnClickFunc.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CommonCode;
using Spine.Unity;

namespace JalmeDex
{
    public class UI_Shop_LimitedGift : MonoBehaviour
    {
        #region inspector

        [SerializeField]
        Text _timeLeft;
        [SerializeField] Text _nameText;
        [SerializeField] Text _priceText;
        [SerializeField] Animation _animation;
        [SerializeField] IapBtnPrice _btnPrice;
        #endregion
        #region cache
        [HideInInspector]
        public IAP_Props _iapProps;
        
        #endregion
        [SerializeField] SkeletonAnimation _spineAni;
        #region newcommerPack

        
        [Header("---新手礼包的配置---")]
        [SerializeField] Text _newcommerPackSmeltName;
        [SerializeField] Text _newcommerPackSmeltNum;

        [SerializeField] Text _newcommerPackTaskReward;
        [SerializeField] Text _newcommerPackTaskRewardNum;

        [SerializeField] Text _newcommerPackCoin;
        [SerializeField] Text _newcommerPackCoinNum;
        #endregion
        #region keyPack
        [Header("---钥匙礼包的配置---")]
        [SerializeField] Text _keyPackDescText;
        #endregion

        #region runePack
        [Header("---词缀礼包的配置---")]
        [SerializeField] Text _runePackNumText;

        #endregion

        #region enchantPack
        [Header("---材料礼包的配置---")]
        [SerializeField] Text enchantPackTagText;
        [SerializeField] Text _goldNum;
        [SerializeField] Text _gemNum;
        [SerializeField] Text _coinNum;
        [SerializeField] Text _keyNum;
        [SerializeField] Image _itemImage;
        [SerializeField] Text _itemNum;
        #endregion

        #region accumulatedPayCost
        [SerializeField] ui_accumulatedPayCost _accumulatedPayCost;
        #endregion
        public System.Action _btnClickFunc;
        string _mark;


        /// <summary>
        /// Remembered by setAnimation so OnEnable can restart the loop without replaying the intro
        /// when the card is hidden and shown again.
        /// </summary>
        string _loopAnim;

        void OnEnable()
        {
            if (Ex.isNotNull(_loopAnim))
            {
                _animation.GetComponent<Ex_legacyAnimCtr>().Play(_loopAnim);
            }
            // The timer coroutine restarts on every enable; StopAllCoroutines in slowUpdate and
            // disabling the object both end it.
            StartCoroutine(coTimeUpdate());
        }

        public void setAnimation(string startAnim,string loopAnim)
        {
            // The loop animation is queued as the completion callback of the start animation.
            _animation.GetComponent<Ex_legacyAnimCtr>().Play(startAnim, () =>
            {
                _animation.GetComponent<Ex_legacyAnimCtr>().Play(loopAnim);
            });
            _loopAnim = loopAnim;

        }
        
        /// <summary>
        /// Binds the display name, the price button id and, when present, the accumulated pay cost
        /// view to the pack's IAP id.
        /// </summary>
        public void setIapProps(IAP_Props props)
        {
            Ex.textSetLocal(_nameText, props._name, LangPack.rFontL);
            _btnPrice.id = props._id;
            if (_accumulatedPayCost)
            {
                _accumulatedPayCost._iapId = props._id;
                _accumulatedPayCost.Refresh();
            }   
        }

        public void setRestTime(long secends)
        {
            //剩余时间
        }

        public void setMark(string mark)
        {
            _mark = mark;
        }

        public void setNewCommerPack(IAP_NewCommerPack packData)
        {
            setIapProps(packData._iapProps);

            for (int i = 0; i < packData._items.Length; i++)
            {

                // Each item type feeds a fixed pair of labels, so when two items share a type the
                // later one overwrites the earlier.
                if (packData._items[i].rwType == Game_CompositeItem.eCompositeItem.item)
                {
                    var item = Game_Item.getPfb(packData._items[i].itemID);
                    Ex.textSetLocal(_newcommerPackSmeltName, item.rGameName);
                    Ex.textSet(_newcommerPackSmeltNum, packData._items[i].num.ToString());
                }
                else if (packData._items[i].rwType == Game_CompositeItem.eCompositeItem.coin)
                {
                    Ex.textSetLocal(_newcommerPackCoin, "coin");
                    Ex.textSet(_newcommerPackCoinNum, packData._items[i].num.ToString());
                }
                else if (packData._items[i].rwType == Game_CompositeItem.eCompositeItem.roleLv)
                {
                    // Role level rewards only fill the title label, formatted from the localized
                    // template with the item count.
                    Ex.textSetLocal(_newcommerPackTaskReward, string.Format(Ex.local("ui_roleLv_awardTitle"), packData._items[i].num));
                }
            }
        }


        //配置的数值（钥匙礼包的东西）
        public void setKeyPack(IAP_KeyPack packData)
        {
            setIapProps(packData._iapProps);

            // All currency labels start hidden, and only those named in the pack are shown again.
            _goldNum.gameObject.SetActive(false);
            _gemNum.gameObject.SetActive(false);
            _coinNum.gameObject.SetActive(false);
            _keyNum.gameObject.SetActive(false);
            for (int i = 0; i < packData._itemStr.Length; i++)
            {
                // Entries are name-amount strings, so gem-50 shows 50 on the gem label. Every
                // entry needs a dash with an amount after it, or itemStr[1] is out of range.
                string[] itemStr = packData._itemStr[i].Split('-');
            
                if (itemStr[0] == "gold")
                {
                    Ex.textSet(_goldNum, itemStr[1]);
                    _goldNum.gameObject.SetActive(true);
                }

                else if (itemStr[0] == "gem")
                {
                    Ex.textSet(_gemNum, itemStr[1]);
                    _gemNum.gameObject.SetActive(true);
                }
                
                else if (itemStr[0] == "metal")
                {
                    Ex.textSet(_coinNum, itemStr[1]);
                    _coinNum.gameObject.SetActive(true);
                }
                else if (itemStr[0].IndexOf("voucher") >= 0)
                {
                    Ex.textSet(_keyNum, itemStr[1]);
                    _keyNum.gameObject.SetActive(true);
                }
                
                else
                {
                    var items = Game_Item.getPfb(itemStr[0]);
                    // Cards without the item image or count skip every entry that is not a
                    // currency.
                    if (_itemImage == null || _itemNum == null)
                        continue;
                    if (items == null)
                    {
                        // Unknown item names clear the count and hide the image instead of
                        // failing.
                        _itemImage.gameObject.SetActive(false);
                        _itemNum.text = "";
                    }
                        
                    else
                    {
                        _itemImage.gameObject.SetActive(true);
                        _itemImage.sprite = items.rIcon;
                        Ex.textSet(_itemNum, itemStr[1]);
                        _itemNum.gameObject.SetActive(true);
                    }
                }
            }

            // Key quality selects the intro and loop animation, which are the same clip here. It
            // also selects the Spine skin named quyu plus that quality, which loops the huxi
            // animation.
            setAnimation($"3ui_3_libao_{packData._keyQuality}xh", $"3ui_3_libao_{packData._keyQuality}xh");
            _spineAni.Initialize(true);
            _spineAni.Skeleton.SetSkin("quyu"+packData._keyQuality);
            _spineAni.state.SetAnimation(0, "huxi", true);
        }

        //配置数值显示（词缀礼包）
        public void setRunePack(IAP_RunePack packData)
        {
            setIapProps(packData._iapProps);

            // Rune packs always use the same intro and loop animations and show the rune count as
            // x followed by the number.
            setAnimation($"4ui_4_libao_rc", "4ui_4_libao_xh");

            Ex.textSet(_runePackNumText, "x" + packData._runeNum.ToString());
        }

        //附魔石礼包
        public void setEnchantPack(IAP_EnchantPack packData)
        {
            setIapProps(packData._iapProps);

            Ex.textSet(enchantPackTagText, string.Format(Ex.local("ui_shop_pack_enchant_tip1"),packData._ecnhantNum), LangPack.rFontL);

            // Enchant levels 1, 2 and 3 each select their own animation pair; any other level
            // reuses the level 1 pair.
            switch (packData._enchantLevel)
            {
                case 1:
                    setAnimation($"1ui_1_libao_PTrc", $"1ui_1_libao_PTxh");
                    break;
                case 2:
                    setAnimation($"1ui_1_libao_BYrc", $"1ui_1_libao_BYxh");
                    break;
                case 3:
                    setAnimation($"1ui_1_libao_HJrc", $"1ui_1_libao_HJxh");
                    break;
                default:
                    setAnimation($"1ui_1_libao_PTrc", $"1ui_1_libao_PTxh");
                    break;
            }
        }
        public virtual void onPurchaseBtnClick()
        {
            _btnClickFunc?.Invoke();
        }
        //购买物品
        public void purchaseItem()
        {
            Ui_Shop.Inst.ui_btnIapPurchase(_iapProps._id);
        }

        //显示礼包的说明
        public void showDesc()
        {

        }

        //一秒更新一次
        protected IEnumerator coTimeUpdate()
        {
            // With no mark set, the loop starts one frame later.
            if (_mark.isNull())
            {
                yield return null;
            }

            float timeStamp = 0;

            // Counts down with unscaled time, so the timer keeps running when the game's time
            // scale is paused. The first frame calls slowUpdate at once, then about every second.
            while (true)
            {
                if (timeStamp > 0)
                {
                    timeStamp -= Time.unscaledDeltaTime;
                }
                else
                {
                    timeStamp = 1;
                    slowUpdate();
                }
                yield return null;
            }
        }

        void slowUpdate()
        {
            // Does nothing until _iapProps is assigned.
            if (_iapProps != null)
            {
                //活动检查
                if (Game_SaveLoad.isLimitedPackValid(_mark))
                {
                    var restTime = Game_SaveLoad.getPackRestTime(_mark);
                    Ex.textSet(_timeLeft, CommonCode.Ex.getTimeStrFromSeconds(restTime));
                }
                else
                {
                    gameObject.to(false);
                    // Also stops this timer coroutine, so the card stays hidden until it is
                    // enabled again.
                    StopAllCoroutines();
                }
                

            }
        }
    }
}
