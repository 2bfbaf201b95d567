/*
 * Shows one reward row and lets the player claim it. Refresh stores the item, set index, tier and
 * side, then picks one of three looks: locked, claimed when the item's _id is in the saved
 * received list for its tier, or claimable. ui_btnOk records the claim and the selected set in
 * Game_SaveLoad, adds the item, saves and calls Refresh again to show the claimed look. ui_btnDesc
 * opens an item tooltip, keeping at most one per row and destroying it when the row is disabled.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DataNet;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NovicesRewardItem : MonoBehaviour
    {
        public Image _icon;

        public Image _bg;

        public Image _btnOk;

        public Text _name;

        public Text _unlockLevel;

        public Text _btnText;

        public GameObject _receive;

        /// <summary>
        /// Icon colors use index 0 for claimable and 1 for both claimed and locked; background and
        /// name colors use 0 claimable, 1 claimed, 2 locked; button colors use 1 for an unbought
        /// paid tier.
        /// </summary>
        public Color[] _iconColor;

        public Color[] _bgColor;

        public Color[] _nameColor;

        public Color[] _btnOkColor;

        public Color[] _btnTextColor;

        public ParticleSystem _effBtn;

        private Vals_NovicesReward.NovicesRewardItemCfg _item;

        private bool _isPay;

        private int _selIndex;

        private bool _isLeft;

        /// <summary>
        /// Tooltip opened by ui_btnDesc; it is replaced on each open and destroyed in OnDisable.
        /// </summary>
        private Game_Cell _descView;

        private void OnDisable()
        {
            if ((bool)_descView)
            {
                _descView.gameObject.safeDestory();
            }
        }

        public void Awake()
        {
            // The claim effect stays hidden until ui_btnOk turns it on.
            _effBtn.gameObject.SetActive(value: false);
        }

        public void Refresh(Vals_NovicesReward.NovicesRewardItemCfg item, int selIndex, bool isPay, bool isLeft)
        {
            _item = item;
            _isPay = isPay;
            _selIndex = selIndex;
            _isLeft = isLeft;
            Game_Item pfb = Game_Item.getPfb(item._item.itemID);
            _icon.sprite = pfb.rIcon;
            Ex.textSetLocal(_name, pfb.rGameName);
            _name.MyBestFit();
            int[] receivedIds = (isPay ? Game_SaveLoad.GetPayNovicesReceivedID() : Game_SaveLoad.GetNovicesReceivedID());
            // Unlock test: with _unlockLevel 5, a reached level of 4 or more unlocks the row,
            // while 3 keeps it locked.
            if (Game_SaveLoad.rwReachLevel >= item._unlockLevel - 1)
            {
                _unlockLevel.text = "";
                bool received = Ex.findIndex(receivedIds, (int val) => val == item._id) >= 0;
                _receive.gameObject.SetActive(received);
                _btnOk.gameObject.SetActive(!received);
                _bg.color = (received ? _bgColor[1] : _bgColor[0]);
                _name.color = (received ? _nameColor[1] : _nameColor[0]);
                _icon.color = (received ? _iconColor[1] : _iconColor[0]);
                // Outline alpha is 1 only for claimable rows, so claimed names lose their outline.
                Color outlineColor = _name.GetComponent<OutlineWx>().OutlineColor;
                outlineColor.a = (received ? 0 : 1);
                _name.GetComponent<OutlineWx>().OutlineColor = outlineColor;
                // Unclaimed paid rows get the dim button tint until the paid tier is bought;
                // claimed rows keep their old button color since the button is hidden.
                if (!received & isPay)
                {
                    _btnOk.color = (Game_SaveLoad.rwIsPayNovicesReward ? _btnOkColor[0] : _btnOkColor[1]);
                    _btnText.color = (Game_SaveLoad.rwIsPayNovicesReward ? _btnTextColor[0] : _btnTextColor[1]);
                }
                else if (!received)
                {
                    _btnOk.color = _btnOkColor[0];
                    _btnText.color = _btnTextColor[0];
                }
            }
            else
            {
                Ex.textSet(_unlockLevel, string.Format(Ex.local("ui_levelUnlock"), item._unlockLevel));
                _unlockLevel.MyBestFit();
                _btnOk.gameObject.SetActive(value: false);
                _receive.gameObject.SetActive(value: false);
                _bg.color = _bgColor[2];
                _name.color = _nameColor[2];
                _icon.color = _iconColor[1];
                Color lockedOutlineColor = _name.GetComponent<OutlineWx>().OutlineColor;
                lockedOutlineColor.a = 0f;
                _name.GetComponent<OutlineWx>().OutlineColor = lockedOutlineColor;
            }
        }

        /// <summary>
        /// Does nothing before the first Refresh, and on an unbought paid row only shows a warning.
        /// </summary>
        public void ui_btnOk()
        {
            if (_item == null)
            {
                return;
            }
            if (_isPay && !Game_SaveLoad.rwIsPayNovicesReward)
            {
                Ex.showTip(Ex.local("hint_lockPayNovicesReward"), Color.red);
                return;
            }
            if (_isPay)
            {
                Game_SaveLoad.SetPayNovicesReceivedID(_item._id);
                // Saving the set index makes Init reopen this column on the set last claimed from.
                Game_SaveLoad.rwNovicesRewardPaySelect = _selIndex;
            }
            else
            {
                Game_SaveLoad.SetNovicesReceivedID(_item._id);
                Game_SaveLoad.rwNovicesRewardSelect = _selIndex;
            }
            _effBtn.gameObject.SetActive(value: true);
            _effBtn.Play();
            Game_CompositeItem.AddItem(_item._item);
            Game_SaveLoad.save();
            // Refresh rereads the received list, so the row switches to its claimed look.
            Refresh(_item, _selIndex, _isPay, _isLeft);
            Ex.showTip(Ex.local("ui_IssueToBackpack"), Color.green);
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.receiveGuideMan);
            // Logs the claimed item's ID, count and level.
            Ex_DataNetOp.SendGameLog(LogTag.Process, "领取叔叔馈赠", string.Format("道具ID：{0},数量：{1}，等级：{2}", _item._item.itemID, _item._item.num, _item._item.lv));
        }

        /// <summary>
        /// Hides any open equipment tooltip, then continues only for plain item rewards. Equipment
        /// is generated at the reward's level and quality with suit name and random properties
        /// cleared, runes at their level, and other items go by ID. The tooltip side is 0 for left
        /// and 1 for right, and this row's previous tooltip is destroyed.
        /// </summary>
        public void ui_btnDesc()
        {
            CompositeItemData item = _item._item;
            if (Glb<Ui_Desc_ItemEquip>.hasInst)
            {
                Glb<Ui_Desc_ItemEquip>.Inst.gameObject.SetActive(value: false);
            }
            if (item.rwType != Game_CompositeItem.eCompositeItem.item)
            {
                return;
            }
            Game_Item pfb = Game_Item.getPfb(item.itemID);
            if (pfb.rType == eItemType.equip)
            {
                string[] array = Game_ItemEquip.genNewEquip(item.itemID, item.lv, (eItemQuality)item.quality).toItemData();
                Game_ItemEquip_Save game_ItemEquip_Save = Game_ItemEquip_Save.loadStr(array[1]);
                game_ItemEquip_Save._suitName = "";
                game_ItemEquip_Save._randProps = new Dictionary<string, object[]>();
                string equipData = Game_ItemEquip.updateSaveData(array[0], game_ItemEquip_Save);
                bool isLeft = _isLeft;
                Game_Cell descView = _descView;
                _descView = Game_ExFunc.popItemDesc(equipData, "shop", null, true, isLeft ? 0 : 1);
                if (descView != _descView && descView != null)
                {
                    descView.gameObject.safeDestory();
                }
            }
            else if (pfb.rType == eItemType.rune)
            {
                string runeData = Game_ItemRune.genNewRune(item.itemID, item.lv);
                Game_Cell runeDescView = _descView;
                bool runeIsLeft = _isLeft;
                _descView = Game_ExFunc.popItemDesc(runeData, "shop", null, true, runeIsLeft ? 0 : 1);
                if (runeDescView != _descView && runeDescView != null)
                {
                    runeDescView.gameObject.safeDestory();
                }
            }
            else
            {
                Game_Cell itemDescView = _descView;
                bool itemIsLeft = _isLeft;
                _descView = Game_ExFunc.popItemDesc(item.itemID, "shop", null, true, itemIsLeft ? 0 : 1);
                if (itemDescView != _descView && itemDescView != null)
                {
                    itemDescView.gameObject.safeDestory();
                }
            }
        }
    }
}
