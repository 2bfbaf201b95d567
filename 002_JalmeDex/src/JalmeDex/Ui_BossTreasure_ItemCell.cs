/*
 * Holds the widgets of one boss-treasure item cell and shows or hides a row of suit hint slots,
 * each pairing a name label with an icon. showSpHint silently ignores an out-of-range slot index.
 * showSuit hides the label whenever it is given no sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex {
    public class Ui_BossTreasure_ItemCell : MonoBehaviour {
        public Image _itemImg;
        public Text _itemLv;

        public Text _itemName;
        public Image _itemNameFrame;

        public suitPairs[] _spHints;
        public GameObject _rebuildIcon;

        public Text _shardName;
        public object _userdata;

        public GameObject _bdRecommend;

        public GameObject _fxLegendQualiay;
        public GameObject _fxLegendQualiayEx;

        public void hideSpHint() {
            foreach (var suit in _spHints) {
                suit.hideSuit();
            }
        }

        /// <summary>
        /// Only ids from 0 to Length-1 reach a slot, so with three hint slots ids -1 and 3 do
        /// nothing.
        /// </summary>
        public void showSpHint(int id, string name, Sprite icon) {
            if(id < 0 || id >= _spHints.Length) {
                return;
            }

            _spHints[id].showSuit(name, icon);
        }
    }

    [System.Serializable]
    public class suitPairs {
        public Text _suitName;
        public Image _icon;

        public void hideSuit() {
            // Clearing the sprite and hiding the name leaves the slot blank.
            _icon.sprite = null;
            _suitName.gameObject.SetActive(false);
        }

        public void showSuit(string name, Sprite icon) {
            _icon.sprite = icon;
            // A null icon still overwrites the old sprite, so the slot ends up blank with its name
            // hidden, the same as hideSuit.
            if(icon == null) {
                _suitName.gameObject.SetActive(false);
                return;
            }

            _suitName.gameObject.SetActive(true);
            CommonCode.Ex.textSetLocal(_suitName, name, LangPack.rFontL );
            // Sizing runs only after a real sprite is set, so the image takes that sprite's pixel
            // size.
            _icon.SetNativeSize();
        }
    }
}
