/*
 * Shows the uncle's reward group and flies each reward into the player's stock. initGifts stores
 * the group id and end callback, then clones the hidden prototype once per gift, choosing the
 * gold, gem or item-table icon and attaching a looping effect. OnClickBtnObtain runs once. It
 * starts each gift's TempItem flight 0.35 seconds apart, credits gold, gems or the item when the
 * flight adds it, and fades out the button and mask. The window destroys itself when the last
 * gift's flight finishes, or when the finished-flight count reaches the number of cells.
 */
using CommonCode;
using DG.Tweening;
using System; using global::System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using FENNERA;
using SeasonActivity;
/// <summary>
/// 叔叔获得道具显示框
/// </summary>
namespace Season1
{
    public class Ui_S1_Uncle_Gifts : Ui_Generic
    {
        #region msg
        //小图标的伸缩
        [SerializeField] float _iconScale = 1.5f;

        [SerializeField] Image _mask;

        [SerializeField] GameObject _btn;

        [SerializeField] Ui_S1_Uncle_GiftProto _giftProto;

        /// <summary>
        /// _items and _fxList stay index-aligned with the gift array, and OnClickBtnObtain relies
        /// on this by reading entry j from all three.
        /// </summary>
        private List<Ui_S1_Uncle_GiftProto> _items = new List<Ui_S1_Uncle_GiftProto>();

        List<GameObject> _fxList = new List<GameObject>();

        private Action _onEnd;

        [SerializeField] GameObject _fxItemLoop;

        [SerializeField] Sprite _spGem;

        [SerializeField] Sprite _spGold;

        [SerializeField] Transform _goldPos;

        [SerializeField] Transform _gemPos;
        #endregion

        /// <summary>
        /// The group id is read again at click time, so both lookups must return the same gifts in
        /// the same order.
        /// </summary>
        int giftsGroupId = 1;
        void Start()
        {
            GetComponent<Canvas>().planeDistance = 5;

        }
        /// <summary>
        /// Each call appends new clones to _items and _fxList, and Start does not call it, so
        /// nothing is shown until initGifts runs.
        /// </summary>
        void InitGift()
        {
            uncleGift[] gifts = Vals_Season.Inst.getS1Data().getUncleGifts(giftsGroupId);
            foreach (var item in gifts)
            {
                // Clones go under the prototype's parent, so the layout places them beside it; the
                // prototype itself is hidden after the loop.
                var obj = GameObject.Instantiate(_giftProto.gameObject, _giftProto.transform.parent);
                var script = obj.GetComponent<Ui_S1_Uncle_GiftProto>();
                if (item._itemId == "gold")
                {
                    script._icon.sprite = _spGold;
                }
                else if (item._itemId == "gem")
                {
                    script._icon.sprite = _spGem;
                }
                else
                {
                    script._icon.sprite = Vals_Season.Inst.getS1ItemData(item._itemId).Icon;
                }
                script._icon.SetNativeSize();
                // This runs after SetNativeSize, so the scale applies to the sprite's native pixel
                // size.
                script._rect.sizeDelta = script._icon.GetComponent<RectTransform>().sizeDelta * _iconScale;
                script._textCount.textSet(item._count.ToString());
                _items.Add(script);
                _fxList.Add(GameObject.Instantiate(_fxItemLoop, obj.transform));
            }
            _giftProto.gameObject.to(false);
        }
        /// <summary>
        /// 初始化道具  物品id， 物品数量
        /// </summary>
        /// <param name="groupId"></param>
        public void initGifts(int groupId, Action onEnd = null)
        {
            giftsGroupId = groupId;
            _onEnd = onEnd;
            InitGift();
        }

        /// <summary>
        /// Set on the first accepted click, so later clicks cannot start the flights again or
        /// credit the rewards twice.
        /// </summary>
        bool clicked = false;
        public void OnClickBtnObtain()
        {
            if (clicked) return;

            uncleGift[] gifts = Vals_Season.Inst.getS1Data().getUncleGifts(giftsGroupId);
            if (gifts.Length != _items.Count)
            {
                // A mismatch is only logged, and the payout continues.
                CommonCode.Ex.log($"奖励数量不对 {gifts.Length} / {_items.Count}", Color.red);
            }
            clicked = true;

            for (int i = 0; i < gifts.Length; i++)
            {
                // Copying i gives each delayed closure its own index. The delay is 0.35 * j, so
                // the third gift (j = 2) starts after 0.7 seconds.
                int j = i;
                CommonCode.Ex.delayCallAbsLite(0.35f * j, () =>
                {
                    TempItem temp = _items[j].GetComponent<TempItem>();
                    temp.ItemIcon = _items[j]._icon;
                    if (gifts[j]._itemId == "gold")
                    {
                        temp.Show(_spGold, true, _goldPos.position, gifts[j]._count, true, true);
                        // Gold is credited only when the TempItem reports the add. The top bar is
                        // refreshed if it exists, and the game saves only when needSave is true.
                        temp.OnAddItem += (string strId, int count, bool isNew, bool needSave) =>
                        {
                            Game_SaveLoad.rwGold += count;
                            if (Glb<Ui_TopNavBar>.hasInst)
                            {
                                Glb<Ui_TopNavBar>.Inst.showGemGold();
                            }
                            if (needSave)
                            {
                                Game_SaveLoad.save();
                            }
                        };
                    }
                    else if (gifts[j]._itemId == "gem")
                    {
                        temp.Show(_spGem, true, _gemPos.position, gifts[j]._count, true, true);
                        temp.OnAddItem += (string strId, int count, bool isNew, bool needSave) =>
                        {
                            Game_SaveLoad.rwGem += count;
                            if (Glb<Ui_TopNavBar>.hasInst)
                            {
                                Glb<Ui_TopNavBar>.Inst.showGemGold();
                            }
                            if (needSave)
                            {
                                Game_SaveLoad.save();
                            }
                            // Besides the credit, gems also send an analytics source event with
                            // the amount.
                            Game_ExFunc.sendGaSourceEvt(GA_source.gems ,GAResourceFlowType.Source, count,GA_itemType.Season,"UncleGifts");
                        };
                    }
                    else
                    {
                        temp.Show(gifts[j]._itemId, 1, true, gifts[j]._count, true, true);
                        // Items other than gold and gems are handed straight to ItemMgr.AddItem
                        // with the id and count the TempItem reports.
                        temp.OnAddItem += SingletonUnity<ItemMgr>.Instance.AddItem;
                    }
                    // Two finish handlers run: onFlyEnd counts flights, and the lambda destroys
                    // the flying item, destroying the window too when this is the last gift index.
                    temp.OnFinish += onFlyEnd;
                    temp.OnFinish += () =>
                    {
                        Ex_GameObject.safeDestory(temp.gameObject);
                        if (j == gifts.Length - 1) Ex_GameObject.safeDestory(gameObject);
                    };
                    // Each gift's loop effect is removed when its own flight starts, not all at
                    // once.
                    Ex_GameObject.safeDestory(_fxList[j]);
                });
            }

            _btn.transform.DOScale(0f, 0.5f).SetUpdate(true);
            _mask.DOFade(0f, 0.5f).SetUpdate(true);
            // _onEnd is invoked right away on click, before any delayed flight has started.
            _onEnd?.Invoke();
        }

        /// <summary>
        /// The window is destroyed once this reaches _items.Count, in addition to the last-index
        /// check.
        /// </summary>
        int flyCount = 0;
        void onFlyEnd()
        {
            flyCount++;
            if (flyCount == _items.Count)
            {
                Ex_GameObject.safeDestory(gameObject);
            }
        }
    }
}
