/*
 * Runs a reusable item description popup that can show add and subtract buttons. Show parses the
 * item id and fills in name, description and level: runes also get level and tags, other items
 * hide those rows. When buttons are shown, Show sets each one's starting state from the counts
 * passed in. The add and subtract handlers forward both buttons to the owner's callbacks, which
 * may disable them, then recolor the button images to match. Show returns ui_btn_close so the
 * caller can close the popup and fire its close callback.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System.Text;

namespace JalmeDex
{
    public class Ui_Shop_PanelItem : MonoBehaviour
    {
        [SerializeField] Image _icon;
        [SerializeField] Text _name;
        [SerializeField] Text _msg;
        [SerializeField] Text _level;
        [SerializeField] Button _btnAdd;
        [SerializeField] Button _btnSub;
        /// <summary>
        /// Index 0 tints an enabled button image and index 1 a disabled one, so the array needs at
        /// least two colors.
        /// </summary>
        [SerializeField] Color[] _color;
        [SerializeField] Image _ImageAdd;
        [SerializeField] Image _ImageSub;
        // 符文猎人
        [SerializeField] private Text _runeTypes;

        /// <summary>
        /// The callbacks receive both buttons so the owner can change whether each is interactable.
        /// </summary>
        System.Action<Button, Button> _onAdd;
        System.Action<Button, Button> _onSub;
        System.Action _onClose;
        public void ui_btn_Add()
        {
            _onAdd?.Invoke(_btnAdd, _btnSub);
            // Colors are read after the callback because the callback may have just enabled or
            // disabled either button.
            if (!_btnAdd.interactable)
            {
                _ImageAdd.color = _color[1];
            }
            else
            {
                _ImageAdd.color = _color[0];
            }

            if (!_btnSub.interactable)
            {
                _ImageSub.color = _color[1];
            }
            else
            {
                _ImageSub.color = _color[0];
            }
        }

        public void ui_btn_Sub()
        {
            _onSub?.Invoke(_btnAdd, _btnSub);
            if (!_btnSub.interactable)
            {
                _ImageSub.color = _color[1];
            }
            else
            {
                _ImageSub.color = _color[0];
            }

            if (!_btnAdd.interactable)
            {
                _ImageAdd.color = _color[1];
            }
            else
            {
                _ImageAdd.color = _color[0];
            }
        }

        public void ui_btn_close()
        {
            // The callback is cleared after it runs, so closing twice fires it only once.
            _onClose?.Invoke();
            _onClose = null;
            Ex_GameObject.to(gameObject, false);
        }

        public System.Action Show(string _itemId, bool isShowBtn = false, System.Action<Button, Button> onAdd = null, System.Action<Button, Button> onSub = null, System.Action onClose = null,
            int currentCount = 0, int allCount = 0, int currentSelectCount = 0)
        {
            Game_Item item = Game_Item.getPfb(Ex.toItemData(_itemId)[0]);
            _icon.sprite = item.rIcon;

            _onAdd = onAdd;
            _onSub = onSub;

            // A close callback still pending from an earlier Show runs before the new one replaces
            // it, so the previous owner is still told that its view closed.
            if (_onClose != null) _onClose?.Invoke();
            _onClose = onClose;

            // 符文猎人相关逻辑
            if (item.rType == eItemType.rune)
            {
                // A rune's level is read from the third '+'-separated field of the id; an id with
                // fewer fields gets level 1.
                object[] sps = _itemId.Split('+');
                int lv = sps.getVal(2, 1);
                Ex_GameObject.to(_level.gameObject, true);

                _name.textSetLocal(item.rGameName, LangPack.rFontL);
                _level.textSet($"Lv{lv}", LangPack.rFontL);
                Game_ItemRune rune = item as Game_ItemRune;
                // The description for that level is shown (index lv-1, never below 0), falling
                // back to the general description.
                string desc = rune.rLvDesc.getVal(lv.max(1) - 1, rune.rDesc);
                _msg.textSetLocal(desc, LangPack.rFontS);
                TextBestFitExtention.MyBestFit(_msg);

                Ex_GameObject.to(_runeTypes.transform.parent.gameObject, true);
                StringBuilder sb = new StringBuilder();
                string[] types = rune.rRuneType.Split(' ');
                if (types.Length < 1 || types[0].isNull())
                {
                    string runeTagDesc = $"{Vals.Inst.getRuneTagName("all")}";
                    sb.Append(CommonCode.Ex.local(runeTagDesc));
                }
                else
                {
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (sb.Length > 0) sb.Append(' ');
                        string tagName = types[i];
                        string runeTagDesc = $"{Vals.Inst.getRuneTagName(tagName)}";
                        sb.Append(CommonCode.Ex.local(runeTagDesc));
                    }
                }

                _runeTypes.textSet(sb.ToString(), LangPack.rFontS);
            }
            else
            {
                _name.textSetLocal(item.rGameName, LangPack.rFontL);
                _msg.textSetLocal(item.rDesc, LangPack.rFontS);
                TextBestFitExtention.MyBestFit(_msg);
                Ex_GameObject.to(_level.gameObject, false);

                Ex_GameObject.to(_runeTypes.transform.parent.gameObject, false);
            }

            if (isShowBtn)
            {
                Ex_GameObject.to(_ImageAdd.gameObject, true);
                Ex_GameObject.to(_ImageSub.gameObject, true);

                Ex_GameObject.to(_btnAdd, true);
                Ex_GameObject.to(_btnSub, true);

                // Both buttons start enabled, then the counts disable them. With allCount 3:
                // currentCount 3 disables add. currentCount 0 with 3 already selected disables
                // both. currentCount 0 with fewer selected disables only subtract.
                _btnAdd.interactable = true;
                _btnSub.interactable = true;
                _ImageAdd.color = _color[0];
                _ImageSub.color = _color[0];

                if (currentCount == allCount)
                {
                    _btnAdd.interactable = false;
                    _ImageAdd.color = _color[1];
                }
                if (currentSelectCount == allCount && currentCount == 0)
                {
                    _btnSub.interactable = false;
                    _btnAdd.interactable = false;
                    _ImageAdd.color = _color[1];
                    _ImageSub.color = _color[1];
                }
                else if (currentCount == 0)
                {
                    _btnSub.interactable = false;
                    _ImageSub.color = _color[1];
                }
            }
            else
            {
                Ex_GameObject.to(_btnAdd, false);
                Ex_GameObject.to(_btnSub, false);
                Ex_GameObject.to(_ImageAdd.gameObject, false);
                Ex_GameObject.to(_ImageSub.gameObject, false);
            }

            // The panel is activated last, after its content and buttons are set up.
            Ex_GameObject.to(gameObject, true);

            return ui_btn_close;
        }
    }
}
