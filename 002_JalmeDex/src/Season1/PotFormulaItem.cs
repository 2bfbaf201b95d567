/*
 * Runs one recipe entry in a pot's list. Init looks up the item a formula produces and hides the
 * entry when the formula or the item is missing. Otherwise it shows the item's icon, icon shadow
 * and name, then calls Refresh. Refresh marks the entry as ready only when every material it
 * checks is in stock, and colours it to match. The refine button passes the formula to the owning
 * Pot.
 */
using CommonCode;
using Season;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JalmeDex;
using Season1;

namespace Season1
{
    public class PotFormulaItem : MonoBehaviour
    {
        public Image _icon;
        public Image _bg;
        public Text _name;

        /// <summary>
        /// Index 0 is used when every material is in stock and index 1 when one is short, so each
        /// array needs at least two entries.
        /// </summary>
        public Color[] _bgColor;
        public Color[] _nameColor;


        public Pot _pot;
        [HideInInspector]
        public FormulaData _formulaData;
        [HideInInspector]
        public bool _isNumEnough;


        //初始化
        public void Init(FormulaData data = null)
        {
            ItemData itemData = null;
            if (data != null)
                itemData = Vals_Season.Inst.getS1ItemData(data.Result);

            if (itemData == null || data == null)
            {
                this.gameObject.SetActive(false);
                return;
            }
            gameObject.uiImage("_iconShadow").gameObject.to(true);
            gameObject.uiImage("_iconShadow").sprite = _icon.sprite = itemData.Icon;
            _formulaData = data;
            _icon.gameObject.to(true);
            _bg.gameObject.to(true);
            _icon.SetNativeSize();
            gameObject.uiImage("_iconShadow").SetNativeSize();

            _name.textSetLocal(itemData.Name, LangPack.rFontS);

            Refresh();
        }

        //更新
        public bool Refresh()
        {
            _isNumEnough = true;

            // _formulaData must have been set by a successful Init before this runs.
            for (int i = 0; i < _formulaData.Mats.Length; i++)
            {
                // Null material slots are skipped. One material with a count of zero or less marks
                // the whole formula as short, and the loop stops there.
                if (_formulaData.Mats[i].isNotNull() && SeasonDataOp.getItemNum(_formulaData.Mats[i]) <= 0)
                {
                    _isNumEnough = false;
                    break; ;
                }
            }

            if (_isNumEnough)
            {
                _bg.color = _bgColor[0];
                _name.color = _nameColor[0];
                _icon.color = Color.white;
            }
            else
            {
                _bg.color = _bgColor[1];
                _name.color = _nameColor[1];
                _icon.color = Color.gray;
            }

            return _isNumEnough;
        }

        public void ui_btn_refine()
        {
            // While the "btn" lock is held, the click is dropped and no refine request is sent.
            if (CommonCode.Ex.isLocked("btn"))
                return;
            _pot.OnBtnRefine(_formulaData);
        }
    }
}
