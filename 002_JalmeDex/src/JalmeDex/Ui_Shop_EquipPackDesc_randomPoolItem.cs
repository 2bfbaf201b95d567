/*
 * Displays one row of the drop list: the item's icon, localized name, quality background and drop
 * chance, plus exclusive and recommendation badges. A click opens a detail popup for a freshly
 * generated item of the row's quality and level, registers it with the owning panel, and destroys
 * it when the row is disabled.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex {
    public class Ui_Shop_EquipPackDesc_randomPoolItem : MonoBehaviour {
        [SerializeField]
        Ui_Shop_EquipPackDesc _root;
        [SerializeField]
        Image _bg;
        [SerializeField]
        Image _icon;
        [SerializeField]
        Text _name;
        [SerializeField]
        Text _weight;
        [SerializeField]
        GameObject _exclusive;
        [SerializeField]
        GameObject _bdRecommend;
        [SerializeField]
        Sprite[] _bgQuality;

        Game_Item _item;
        int _quality;
        public int _lv;
        Game_Cell _descView;
        /// <summary>
        /// quality indexes both _bgQuality and the dark quality colours. weight is a 0–1 chance
        /// shown with two decimals, so 0.1 becomes "10.00%". The integer Random.Range(-2, 2) tilts
        /// the row by −2 to 1 degrees.
        /// </summary>
        public void Show(Game_Item item, int quality, int lv, float weight, bool isExclusive) {
            _item = item;
            _quality = quality;
            _lv = lv;

            _bg.sprite = _bgQuality[quality];
            _icon.sprite = item.rIcon;
            _icon.SetNativeSize();
            Ex.textSetLocal(_name, item.rGameName, LangPack.rFontS);
            _name.MyBestFit();
            _name.color = Vals.Inst._itemQuaColorDark[quality];
            Ex.textSet(_weight, (weight * 100).ToString("f2") + "%");
            _weight.MyBestFit();
            _exclusive.SetActive(isExclusive);
            _bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(item.name)); // 关卡推荐
            gameObject.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-2, 2));
        }

        /// <summary>
        /// Closes the popup whenever the row is hidden, such as when the drop list is rebuilt.
        /// </summary>
        public void OnDisable() {
            if (_descView) _descView.gameObject.safeDestory();
        }
        public void ui_btnClick() {
            // Generates a preview item, clears its set and random properties, then re-encodes it
            // with updateSaveData before showing it.
            var itemStr = Game_ItemEquip.genNewEquip(_item.name, _lv, (eItemQuality)_quality);
            var itemData = Ex.toItemData(itemStr);
            Game_ItemEquip_Save equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
            equipData._suitName = ""; // 不显示套装信息
            equipData._randProps = new Dictionary<string, object[]>(); // 不显示额外属性
            equipData._randPropLegend = null;
            itemStr = Game_ItemEquip.updateSaveData(itemData[0], equipData);

            _descView = Game_ExFunc.popItemDesc(itemStr, "shop");
            _root.SetDescView(_descView);
        }
    }
}
