/*
 * Fills a reward popup from a list of gift entries, where each entry is a string array, and runs
 * follow-up work when the player confirms. init hides every slot and then reuses or clones a
 * template slot for each entry. The entry's first element picks the icon, label, quality frame
 * colour and optional count, and the frame is then sized from the number of entries. For gold, gem
 * and item entries, init also queues closures in _listToShow. ui_btnOk destroys the popup unless
 * _dontDestroy is set, invokes the stored callback, and then runs the queued closures.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// Popup component that init configures and that the OK button closes through ui_btnOk; it
    /// keeps its slot pool and pending effects between calls.
    /// </summary>
    public class Ui_GiftBox : MonoBehaviour
    {
        #region Serializable
        /// <summary>
        /// Upper bound for the frame width that init computes; above it the frame is clamped and
        /// _resFrame is pivoted to its left edge.
        /// </summary>
        [SerializeField]
        float _frameMaxWidth = 1185f;
        /// <summary>
        /// Lower bound for the computed frame width; below it the frame is widened to this value
        /// and the content stays centred.
        /// </summary>
        [SerializeField]
        float _frameMinWidth = 640f;
        [SerializeField]
        Text _title;
        [SerializeField]
        Text _btnText;
        [SerializeField]
        RectTransform _frame;
        /// <summary>
        /// Container whose pivot init switches between centre and left, depending on whether the
        /// computed width exceeds _frameMaxWidth.
        /// </summary>
        [SerializeField]
        RectTransform _resFrame;
        /// <summary>
        /// Template slot; init keeps it hidden and uses its parent and its width for the clones and
        /// the frame-size calculation.
        /// </summary>
        [SerializeField]
        Ui_GiftBox_Slot _slot;
        [SerializeField]
        Sprite _icGold;
        [SerializeField]
        Sprite _icGem;
        [SerializeField]
        Sprite _icCoin;
        [SerializeField]
        Sprite _icSeasonCoin;
        /// <summary>
        /// When true, ui_btnOk leaves the popup object alive so it can be shown again with another
        /// init call.
        /// </summary>
        [SerializeField]
        bool _dontDestroy = false;
        #endregion

        /// <summary>
        /// Pool of cloned slots indexed by gift position; init reuses entry i for gift i and only
        /// clones when the pool is shorter than the gift list.
        /// </summary>
        List<Ui_GiftBox_Slot> _listSlot = new List<Ui_GiftBox_Slot>();
        /// <summary>
        /// Callback stored by init and invoked by ui_btnOk after the optional destroy.
        /// </summary>
        Action _onOk = null;
        /// <summary>
        /// Deferred drop-effect closures added by init when showDropEffect is true; ui_btnOk runs
        /// them in insertion order after the callback.
        /// </summary>
        List<Action> _listToShow = new List<Action>();
        /// <summary>
        /// Each giftList entry is read by position: element 0 is the type key and later elements
        /// are type-specific (amount, id, quality, count or flags). With showDropEffect false,
        /// nothing is queued for gold, gem or item gifts.
        /// </summary>
        public void init(string title, string btnText, List<string[]> giftList, Action onOk = null, bool showDropEffect = true)
        {
            Ex.textSetLocal(_title, title, LangPack.rFontL);
            // The button label is replaced only when btnText passes Ex.isNotNull; otherwise the
            // label already set on the widget stays.
            if (Ex.isNotNull(btnText))
            {
                Ex.textSetLocal(_btnText, btnText, LangPack.rFontL);
            }
            // The template itself is never shown; only its clones display gifts.
            _slot.gameObject.SetActive(false);
            // Hides every pooled slot first, so slots left over from a longer earlier list stay
            // hidden when this list is shorter.
            foreach (Ui_GiftBox_Slot itemSlot in _listSlot)
            {
                itemSlot.gameObject.SetActive(false);
            }
            for (int index = 0; index < giftList.Count; index++)
            {
                Ui_GiftBox_Slot mSlot;
                // Reuses an existing pooled slot when one exists at this index; for example, with
                // 3 pooled slots and 5 gifts, indices 3 and 4 are cloned under the template's
                // parent and appended.
                if (_listSlot.Count > index)
                {
                    mSlot = _listSlot[index];
                }
                else
                {
                    mSlot = UnityEngine.Object.Instantiate(_slot, _slot.transform.parent);
                    _listSlot.Add(mSlot);
                }
                Ex_GameObject.to(mSlot.gameObject, true);
                string[] gift = giftList[index];
                // The count label starts hidden for every slot; only the goods, potion and
                // s3Ticket branches turn it back on.
                Ex_GameObject.to(mSlot._goodsNumebr, false);
                // Dispatches on the gift's type key, with "" passed as the fallback to Ex.getVal;
                // most branches use frame colour index 0 from _itemQuaColorDark.
                switch (Ex.getVal(gift, 0, ""))
                {
                    case "gold":
                        // Amount is read from element 1 with 0 as the fallback and is shown as the
                        // slot label.
                        int goldVal = Ex.getVal(gift, 1, 0);
                        Ex.textSet(mSlot._itemName, goldVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = _icGold;
                        mSlot._itemShadow.sprite = _icGold;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        if (showDropEffect)
                        {
                            // The closure captures goldVal for this iteration, since the variable
                            // is declared inside the loop body; it runs only when ui_btnOk is
                            // pressed.
                            _listToShow.Add(delegate ()
                            {
                                // Level and player are checked when the button is pressed, not
                                // when init runs, so the effect is skipped if the player has left
                                // the level by then.
                                if (!Game_Level.rIsInLevel)
                                    return;
                                Game_Role role = Game_Level.rwInst.rPlayer;
                                if (role == null)
                                    return;
                                // Animates from the saved gold total minus this gift up to the
                                // saved total. If the save holds 500 and the gift is 120, the drop
                                // runs from 380 to 500, which treats the saved value as already
                                // including the gift.
                                int rInto = Game_SaveLoad.rwGold;
                                int rFrom = rInto - goldVal;
                                Game_Event.dropGoldGemCoin(role, 0, rFrom, rInto, 24, 0f, 0.1f, 2f, 16f);
                                if (role == null)
                                    return;
                                Vector3 pos = role.rTrans.position;
                                // After the drop, a light effect is spawned at the player's
                                // position.
                                Game_ExFunc.instFx(Vals.Inst._lightGiftItem.loaded, pos, 1f, null);
                            });
                        }
                        break;
                    case "gem":
                        int gemVal = Ex.getVal(gift, 1, 0);
                        Ex.textSet(mSlot._itemName, gemVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = _icGem;
                        mSlot._itemShadow.sprite = _icGem;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        if (showDropEffect)
                        {
                            // Same deferred flow as the gold branch, but it reads the saved gem
                            // total and captures gemVal.
                            _listToShow.Add(delegate ()
                            {
                                if (!Game_Level.rIsInLevel)
                                    return;
                                Game_Role role = Game_Level.rwInst.rPlayer;
                                if (role == null)
                                    return;
                                // The start value is the saved gem total minus gemVal, for example
                                // 50 - 10 = 40, ending at 50.
                                int rInto = Game_SaveLoad.rwGem;
                                int rFrom = rInto - gemVal;
                                Game_Event.dropGoldGemCoin(role, 1, rFrom, rInto, 16, 0f, 0.1f, 2f, 16f);
                                if (role == null)
                                    return;
                                Vector3 pos = role.rTrans.position;
                                Game_ExFunc.instFx(Vals.Inst._lightGiftItem.loaded, pos, 1f, null);
                            });
                        }
                        break;
                    // Coin and season-coin gifts only fill the slot; unlike gold and gem, they
                    // queue no drop effect.
                    case "coin":
                        int coinVal = Ex.getVal(gift, 1, 0);
                        Ex.textSet(mSlot._itemName, coinVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = _icCoin;
                        mSlot._itemShadow.sprite = _icCoin;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "seasonCoin":
                        int seasonCoinVal = Ex.getVal(gift, 1, 0);
                        Ex.textSet(mSlot._itemName, seasonCoinVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = _icSeasonCoin;
                        mSlot._itemShadow.sprite = _icSeasonCoin;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "capsuleToysTicket":
                        int capsuleToysTicketVal = Ex.getVal(gift, 1, 0);
                        // The icon comes from a CompositeItemData built with only the
                        // capsule-toys-ticket type name; the "High" variant below reuses this type
                        // and adds an itemID.
                        ItemInfo capsuleToysTicketItemInfo = (new CompositeItemData() { typeStr = Game_CompositeItem.eCompositeItem.capsuleToysTicket.ToString() }).GetItemInfo();
                        Ex.textSet(mSlot._itemName, capsuleToysTicketVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = capsuleToysTicketItemInfo._icon;
                        mSlot._itemShadow.sprite = capsuleToysTicketItemInfo._icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "capsuleToysHighTicket":
                        int capsuleToysHighTicketVal = Ex.getVal(gift, 1, 0);
                        // Same type name as the normal capsule ticket, told apart only by itemID
                        // "High".
                        ItemInfo capsuleToysHighTicketItemInfo = (new CompositeItemData() { typeStr = Game_CompositeItem.eCompositeItem.capsuleToysTicket.ToString(), itemID = "High" }).GetItemInfo();
                        Ex.textSet(mSlot._itemName, capsuleToysHighTicketVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = capsuleToysHighTicketItemInfo._icon;
                        mSlot._itemShadow.sprite = capsuleToysHighTicketItemInfo._icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "cookingWorkshopTicket":
                        int cookingWorkshopTicketVal = Ex.getVal(gift, 1, 0);
                        ItemInfo cookingWorkshopTicketItemInfo = (new CompositeItemData() { typeStr = Game_CompositeItem.eCompositeItem.cookingWorkshopTicket.ToString() }).GetItemInfo();
                        Ex.textSet(mSlot._itemName, cookingWorkshopTicketVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = cookingWorkshopTicketItemInfo._icon;
                        mSlot._itemShadow.sprite = cookingWorkshopTicketItemInfo._icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "cookingWorkshopHighTicket":
                        int cookingWorkshopHighTicketVal = Ex.getVal(gift, 1, 0);
                        // The high cooking-workshop ticket also shares its type string with the
                        // normal ticket and is selected through itemID "High".
                        ItemInfo cookingWorkshopHighTicketItemInfo = (new CompositeItemData() { typeStr = Game_CompositeItem.eCompositeItem.cookingWorkshopTicket.ToString(), itemID = "High" }).GetItemInfo();
                        Ex.textSet(mSlot._itemName, cookingWorkshopHighTicketVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = cookingWorkshopHighTicketItemInfo._icon;
                        mSlot._itemShadow.sprite = cookingWorkshopHighTicketItemInfo._icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "wheelDiscContestDice":
                        int wheelDiscContestDiceVal = Ex.getVal(gift, 1, 0);
                        ItemInfo wheelDiscContestDiceItemInfo = (new CompositeItemData() { typeStr = Game_CompositeItem.eCompositeItem.wheelDiscContestDice.ToString() }).GetItemInfo();
                        Ex.textSet(mSlot._itemName, wheelDiscContestDiceVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = wheelDiscContestDiceItemInfo._icon;
                        mSlot._itemShadow.sprite = wheelDiscContestDiceItemInfo._icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "wheelDiscContestDiceHigh":
                        int wheelDiscContestDiceHighVal = Ex.getVal(gift, 1, 0);
                        // The high dice variant uses the same wheelDiscContestDice type with
                        // itemID "High".
                        ItemInfo wheelDiscContestDiceHighItemInfo = (new CompositeItemData() { typeStr = Game_CompositeItem.eCompositeItem.wheelDiscContestDice.ToString(), itemID = "High" }).GetItemInfo();
                        Ex.textSet(mSlot._itemName, wheelDiscContestDiceHighVal.ToString());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = wheelDiscContestDiceHighItemInfo._icon;
                        mSlot._itemShadow.sprite = wheelDiscContestDiceHighItemInfo._icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "skin":
                        // Element 1 is the skin id; when no skin prefab is found, the slot keeps
                        // its state and nothing else is set.
                        Game_ItemSkin skin = Ui_SkinChange.getSkinPfb(Ex.getVal(gift, 1, ""));
                        if (skin == null)
                            break;

                        // Skins always use the normal-quality frame colour.
                        eItemQuality skinQua = eItemQuality.normal;
                        Ex.textSet(mSlot._itemName, skin.rGameName.local());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)skinQua, default(Color));
                        mSlot._itemIcon.sprite = skin.rIcon;
                        mSlot._itemShadow.sprite = skin.rIcon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "item":
                        // Element 1 is the item prefab id; a missing prefab or component ends this
                        // gift's setup early.
                        Game_Item item = Game_Item.getPfb(Ex.getVal(gift, 1, ""));
                        if (item == null)
                            break;

                        Game_Item itemCom = item.GetComponent<Game_Item>();
                        if (itemCom == null)
                            break;

                        // itemQua stays normal unless the item is equipment, and the queued drop
                        // effect captures it, so only equipment drops carry a parsed quality.
                        eItemQuality itemQua = eItemQuality.normal;
                        Ex.textSet(mSlot._itemName, itemCom.rGameName.local());
                        if (itemCom.rType == eItemType.equip)
                        {
                            // Equipment quality is parsed by enum name from element 2, and its
                            // integer value indexes the dark quality colour table.
                            eItemQuality qua = Ex.toEnum<eItemQuality>(Ex.getVal(gift, 2, ""));
                            itemQua = qua;
                            mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)qua, default(Color));
                            mSlot._itemIcon.sprite = itemCom.rIcon;
                            mSlot._itemShadow.sprite = itemCom.rIcon;
                            Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        }
                        else if (itemCom.rType == eItemType.rune)
                        {
                            mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                            mSlot._itemIcon.sprite = itemCom.rIcon;
                            mSlot._itemShadow.sprite = itemCom.rIcon;
                            Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        }
                        else if (itemCom.rType == eItemType.book)
                        {
                            mSlot._itemIcon.sprite = itemCom.rIcon;
                            mSlot._itemShadow.sprite = itemCom.rIcon;
                            Game_ItemBook itemBook = itemCom as Game_ItemBook;
                            Game_Item itemCover = Game_Item.getPfb(itemBook.rGenItem._itemId);
                            Ex_GameObject.to(mSlot._itemIconCover.gameObject, true);
                            mSlot._itemIconCover.sprite = itemCover.rIcon;
                            // SetNativeSize sizes the cover to its sprite before it is positioned,
                            // so the offsets below apply to the sprite's natural size.
                            mSlot._itemIconCover.SetNativeSize();
                            // The cover offset depends on the book icon's sprite name: one offset
                            // for "ic_book_reform", another for "ic_book_upg", and a third for
                            // every other book.
                            if (mSlot._itemIcon.sprite.name == "ic_book_reform")
                            {
                                mSlot._itemIconCover.rectTransform.anchoredPosition = new Vector2(2f, 6f);
                            }
                            else if (mSlot._itemIcon.sprite.name == "ic_book_upg")
                            {
                                mSlot._itemIconCover.rectTransform.anchoredPosition = new Vector2(0f, 12f);
                            }
                            else
                            {
                                mSlot._itemIconCover.rectTransform.anchoredPosition = new Vector2(2f, 10f);
                            }
                            mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)itemBook.rGenItem._quality, default(Color));
                        }
                        else
                        {
                            mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                            mSlot._itemIcon.sprite = itemCom.rIcon;
                            mSlot._itemShadow.sprite = itemCom.rIcon;
                            Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        }
                        if (showDropEffect)
                        {
                            // The item drop closure captures itemCom and itemQua and drops the
                            // icon 16 units above the player when the button is pressed.
                            _listToShow.Add(delegate ()
                            {
                                if (!Game_Level.rIsInLevel)
                                    return;
                                Game_Role role = Game_Level.rwInst.rPlayer;
                                if (role == null)
                                    return;
                                Game_Event.dropItemIcon(itemCom, role.rTrans.position + new Vector3(0f, 16f), itemQua, false, 3f, true);
                                if (role == null)
                                    return;
                                Vector3 pos = role.rTrans.position;
                                Game_ExFunc.instFx(Vals.Inst._lightGiftItem.loaded, pos, 1f, null);
                            });
                        }
                        break;
                    case "goods":
                        // Goods resolve their prefab the same way as items but never queue a drop
                        // effect.
                        Game_Item goods = Game_Item.getPfb(Ex.getVal(gift, 1, ""));
                        if (goods == null)
                            break;

                        Game_Item goodItem = goods.GetComponent<Game_Item>();
                        if (goodItem == null)
                            break;

                        Ex.textSet(mSlot._itemName, goodItem.rGameName.local());
                        // Element 2 is an optional count string; when it is non-empty the count
                        // label shows it with an "x" prefix, for example "3" becomes "x3".
                        string goodsNumber = Ex.getVal(gift, 2, "");
                        if (!string.IsNullOrEmpty(goodsNumber))
                        {
                            Ex_GameObject.to(mSlot._goodsNumebr, true);
                            Ex.textSet(mSlot._goodsNumebr, "x" + goodsNumber);
                        }
                        // Equipment and rune goods leave this branch right after the name and
                        // count are set, so the icon and frame are not assigned here.
                        if (goodItem.rType == eItemType.equip || goodItem.rType == eItemType.rune)
                        {
                            break;
                        }
                        else if (goodItem.rType == eItemType.book)
                        {
                            // Book goods get the same cover overlay, position offsets and
                            // generated-item quality colour as the book branch of the item case.
                            mSlot._itemIcon.sprite = goodItem.rIcon;
                            mSlot._itemShadow.sprite = goodItem.rIcon;
                            Game_ItemBook itemBook = goodItem as Game_ItemBook;
                            Game_Item itemCover = Game_Item.getPfb(itemBook.rGenItem._itemId);
                            Ex_GameObject.to(mSlot._itemIconCover.gameObject, true);
                            mSlot._itemIconCover.sprite = itemCover.rIcon;
                            mSlot._itemIconCover.SetNativeSize();
                            if (mSlot._itemIcon.sprite.name == "ic_book_reform")
                            {
                                mSlot._itemIconCover.rectTransform.anchoredPosition = new Vector2(2f, 6f);
                            }
                            else if (mSlot._itemIcon.sprite.name == "ic_book_upg")
                            {
                                mSlot._itemIconCover.rectTransform.anchoredPosition = new Vector2(0f, 12f);
                            }
                            else
                            {
                                mSlot._itemIconCover.rectTransform.anchoredPosition = new Vector2(2f, 10f);
                            }
                            mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)itemBook.rGenItem._quality, default(Color));
                        }
                        else
                        {
                            mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                            mSlot._itemIcon.sprite = goodItem.rIcon;
                            mSlot._itemShadow.sprite = goodItem.rIcon;
                            Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        }
                        break;
                    case "headPortrait":
                        string headPortraitStr = Ex.getVal(gift, 1, "");
                        // The head portrait is looked up by the id in element 1; without data the
                        // slot keeps its state.
                        var headPortrait = Vals_HeadPortrait.Inst.GetData(headPortraitStr);
                        if (headPortrait == null)
                            break;

                        // Every head portrait uses the same localised label rather than a
                        // per-portrait name.
                        Ex.textSet(mSlot._itemName, "ui_headPortrait".local());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        // The icon is resized to 166 by 166 with unit scale, and the shadow is
                        // hidden for portraits.
                        mSlot._itemIcon.rectTransform.sizeDelta = new Vector2(166, 166);
                        mSlot._itemIcon.sprite = headPortrait._spriteIcon;
                        mSlot._itemIcon.transform.localScale = Vector3.one;
                        mSlot._itemShadow.gameObject.SetActive(false);
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "medal":
                        // Element 1 is the resource path of the medal sprite, and element 2 is an
                        // optional localisation key for its name.
                        string medalStr = Ex.getVal(gift, 1, "");
                        string medalLang = Ex.getVal(gift, 2, "");
                        var medalSprite = ResLoader.Load<Sprite>(medalStr);
                        if (medalSprite == null)
                            break;

                        // The medal label is the localised key when one is given, and empty
                        // otherwise.
                        Ex.textSet(mSlot._itemName, Ex.isNotNull(medalLang) ? medalLang.local() : "");
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = medalSprite;
                        mSlot._itemShadow.sprite = medalSprite;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "potion":
                        string itemId = Ex.getVal(gift, 1, "");
                        // Element 1 is the season item id resolved through Vals_Season.
                        var itemData = Vals_Season.Inst.getS1ItemData(itemId);
                        if (itemData == null)
                            break;

                        Ex.textSet(mSlot._itemName, itemData.Name.local());
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = itemData.Icon;
                        mSlot._itemShadow.sprite = itemData.Icon;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        // Element 2 is the potion count, shown only when above 1; a count of 1, or
                        // the 0 fallback, leaves the label hidden.
                        int potionCount = Ex.getVal(gift, 2, 0);
                        if(potionCount > 1)//显示数量
                        {
                            Ex_GameObject.to(mSlot._goodsNumebr, true);
                            Ex.textSet(mSlot._goodsNumebr, "x"+ potionCount.ToString());
                        }
                        break;
                    case "offline":
                        // Element 1 is a duration, and integer division by 60 fills the localised
                        // format string; for example, 150 gives 2 and 59 gives 0.
                        var time = Ex.getVal(gift, 1, 0);
                        Ex.textSet(mSlot._itemName, string.Format(Ex.local("ui_task_offline"), (time / 60)));
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        // The icon is looked up under "offline", and the null-conditional yields a
                        // null sprite if no icon info is found; the shadow copies whatever the
                        // icon holds.
                        mSlot._itemIcon.sprite = Game_CompositeItem.Inst.GetIconInfo("offline")?._icon;
                        mSlot._itemShadow.sprite = mSlot._itemIcon.sprite;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        break;
                    case "s3Ticket":
                        // Element 1 selects the ticket, element 2 the count and element 3 the
                        // hide-boss flag, falling back to "s3_ticket", 0 and false.
                        string s3ticketStr = Ex.getVal(gift, 1, "s3_ticket");
                        int ticketCount = Ex.getVal(gift, 2, 0);
                        bool isHideBOSS = Ex.getVal(gift, 3, false);
                        Sprite spr = null;
                        string ticketKey = "";
                        // The default id uses the normal ticket sprite and label key; any other id
                        // is treated as a boss-level key.
                        if (s3ticketStr == "s3_ticket")
                        {
                            spr = SingletonConfig<Season3.Season3Config>.instance.ticketSet.normal;
                            ticketKey = "ticket_s3_normal";
                        }
                        else
                        {
                            S3BossDataLevel s3BossDataLevel = SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevel(s3ticketStr);
                            if (s3BossDataLevel != null)
                            {
                                // The hide-boss ticket is chosen only when the gift flag is set,
                                // the level is marked as a hidden boss, and its layer is below 3;
                                // for example, layer 2 qualifies and layer 3 falls through to the
                                // level's own ticket.
                                if (isHideBOSS && s3BossDataLevel._isHideBoss && s3BossDataLevel._layer < 3)
                                {
                                    spr = SingletonConfig<Season3.Season3Config>.instance.ticketSet.hideBossNeed;
                                    ticketKey = "ticket_s3_hide";
                                }
                                else
                                {
                                    ticketKey = s3BossDataLevel._ticketItem;
                                    spr = s3BossDataLevel.GetIcon();
                                }
                            }
                        }
                        Ex.textSetLocal(mSlot._itemName, ticketKey, null);
                        mSlot._frame.color = Ex.getVal(Vals.Inst._itemQuaColorDark, 0, default(Color));
                        mSlot._itemIcon.sprite = spr;
                        mSlot._itemShadow.sprite = mSlot._itemIcon.sprite;
                        Ex_GameObject.to(mSlot._itemIconCover.gameObject, false);
                        // Unlike potions, the ticket count is always shown, even when it is 0 or
                        // 1.
                        Ex_GameObject.to(mSlot._goodsNumebr, true);
                        Ex.textSet(mSlot._goodsNumebr, "x" + ticketCount.ToString());
                        break;
                }
            }
            // Asks any component on the frame's GameObject that has an UpdateGeometry method to
            // refresh; DontRequireReceiver prevents an error when none exists.
            _frame.SendMessage("UpdateGeometry", SendMessageOptions.DontRequireReceiver);
            _onOk = onOk;
            // The width is the template slot width times the gift count plus 100. With a 200-wide
            // template: 2 gifts give 500, clamped up to 640; 5 gifts give 1100, used as is; 6
            // gifts give 1300, clamped to 1185.
            float width = (_slot.transform as RectTransform).sizeDelta.x * giftList.Count + 100;
            if (width < _frameMinWidth)
            {
                _frame.sizeDelta = new Vector2(_frameMinWidth, _frame.sizeDelta.y);
                _resFrame.pivot = new Vector2(.5f, .5f);
                _resFrame.anchoredPosition = Vector2.zero;
            }
            else if (width > _frameMaxWidth)
            {
                _frame.sizeDelta = new Vector2(_frameMaxWidth, _frame.sizeDelta.y);
                // When content overflows, a left pivot with zero anchored position places the
                // content's left edge at the anchor instead of centring it.
                _resFrame.pivot = new Vector2(0f, .5f);
                _resFrame.anchoredPosition = Vector2.zero;
            }
            else
            {
                _frame.sizeDelta = new Vector2(width, _frame.sizeDelta.y);
                _resFrame.pivot = new Vector2(.5f, .5f);
                _resFrame.anchoredPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Handler for the OK button; the order is optional destroy, then the stored callback, then
        /// the queued effects.
        /// </summary>
        public void ui_btnOk()
        {
            if (!_dontDestroy)
                Ex_GameObject.safeDestory(gameObject);
            if (_onOk != null)
            {
                _onOk();
            }
            // The queued effects run even when the popup is destroyed first, because they touch
            // only game state and the player, not this popup's widgets.
            if (_listToShow.Count > 0)
            {
                foreach (var action in _listToShow)
                {
                    action();
                }
            }
        }
    }

    /// <summary>
    /// Holds the widget references that Ui_GiftBox.init writes for one gift; clones of the template
    /// copy these references from the template's own children.
    /// </summary>
    public class Ui_GiftBox_Slot : MonoBehaviour
    {
        public Text _itemName;
        public Image _frame;
        public Image _itemIcon;
        public Image _itemShadow;
        /// <summary>
        /// Overlay image shown only for book icons; every other case hides it.
        /// </summary>
        public Image _itemIconCover;
        /// <summary>
        /// Count label ("x" plus the amount), shown only by the goods, potion and s3Ticket cases.
        /// </summary>
        public Text _goodsNumebr;
    }
}
