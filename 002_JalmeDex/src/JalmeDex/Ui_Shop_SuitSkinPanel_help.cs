/*
 * Shows every skin a suit sale can drop, each with its drop chance, in a scrolling grid. Show
 * clones the hidden _proto slot once per skin entry and sizes the scroll content to the row count.
 * Clicking a slot marks it selected and opens the explain box for it. Frame sprites come from the
 * owning panel's _skinbackSprites, so that panel's array must cover every quality.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using CommonCode;

namespace JalmeDex
{
    public class Ui_Shop_SuitSkinPanel_Help : MonoBehaviour
    {
        /// <summary>
        /// 帮助的头型
        /// </summary>
        [SerializeField]
        Ui_Shop_SaleSuitSkinSlot _proto;

        [SerializeField]
        Ui_Shop_SuitSkinPanel _SuitSkinPanel;
        /// <summary>
        /// 解释的root
        /// </summary>
        [SerializeField]
        GameObject mExplainRoot;

        /// <summary>
        /// 皮肤清单的显示UI
        /// </summary>
        [SerializeField]
        Ui_Shop_Skinexplainbox _ObtainOneExplainbox;

        /// <summary>
        /// ScrollRect
        /// </summary>
        [SerializeField]
        ScrollRect _scrollRect;
        /// <summary>
        /// 需要扩大的右侧的
        /// </summary>
        [SerializeField]
        GameObject _rightexplainRoot;
        [SerializeField]
        GridLayoutGroup _gridLayoutGroup;
        void Start()
        {
            Ex_GameObject.to(this._proto.gameObject, false);
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        public void Hide()
        {
            Ex_GameObject.to(this.gameObject, false);
        }

        /// <summary>
        /// 清理
        /// </summary>
        void ClearAll()
        {
            foreach (var pslot in this.mPackSlots)
            {
                Ex_GameObject.safeDestory(pslot.gameObject);
            }

            mPackSlots.Clear();
        }

        /// <summary>
        /// 初始化模板
        /// </summary>
        /// <returns></returns>
        Ui_Shop_SaleSuitSkinSlot CreateOneSkinPack()
        {
            var inst = GameObject.Instantiate(this._proto, this._proto.transform.parent);
            Ex_GameObject.to(inst.gameObject, true);
            inst.transform.localEulerAngles = Vector3.zero;
            inst.transform.localScale = _proto.transform.localScale;
            return inst;
        }

        List<Ui_Shop_SaleSuitSkinSlot> mPackSlots = new List<Ui_Shop_SaleSuitSkinSlot>();
        /// <summary>
        /// The currently selected slot. Show resets it, so a stale selection from an earlier list
        /// is never deselected after being destroyed.
        /// </summary>
        Ui_Shop_SaleSuitSkinSlot mLastClick;
        public void Show(Data_ShopSuitSkinSale _single)
        {
            Ex_GameObject.to(this.gameObject, true);

            mLastClick = null;

            //清除之前的皮肤
            ClearAll();
            Ex_GameObject.to(this._proto.gameObject, false);
            Ex_GameObject.to(mExplainRoot.gameObject, false);


            // The total includes entries that are not skins, so those take a share of the total
            // without getting a slot.
            int _SkinWight = 0;
            for (int idc = 0; idc < _single._skinlist.Length; idc++)
            {
                _SkinWight += _single._skinlist[idc]._weight;
            }

            for (int i = 0; i < _single._skinlist.Length; i++)
            {
                Game_Item inst_item = _single._skinlist[i]._pfb.loaded.GetComponent<Game_Item>();
                if (inst_item.rType == eItemType.skin)
                {
                    Ui_Shop_SaleSuitSkinSlot slot = CreateOneSkinPack();
                    Game_ItemSkin gameitemSkin = inst_item as Game_ItemSkin;
                    //概率这个应该是在本次的总量上来计算 而不是固定参数
                    SetSkinSlots(gameitemSkin,slot,(float)(_single._skinlist[i]._weight) / _SkinWight);
                    mPackSlots.Add(slot);
                }
            }
            // Three cells per row, plus one row, so 7 skins give 3 rows and 6 skins also give 3.
            // The content height is the right explain root's height plus rows × (cell height +
            // vertical spacing).
            int _row = _single._skinlist.Length / 3 + 1;
            float _height = _rightexplainRoot.GetComponent<RectTransform>().sizeDelta.y + _row * (_gridLayoutGroup.cellSize.y + _gridLayoutGroup.spacing.y);
            var _deltaRect = _scrollRect.content.sizeDelta;
            _scrollRect.content.sizeDelta = new Vector2(_deltaRect.x, _height);
        }



        /// <summary>
        /// Matches the panel's slot filling but keeps the default name colour. It also writes the
        /// chance into the child named "probabilityText", using one decimal place.
        /// </summary>
        void SetSkinSlots(Game_ItemSkin _gameitemSkin,Ui_Shop_SaleSuitSkinSlot _skinSlot, float _pp)
        {
            Ex_GameObject.to(_skinSlot._itemIconCover,false);
            _skinSlot._itemName.textSetLocal(_gameitemSkin.rGameName, LangPack.rFontL);
            _skinSlot._frame.sprite = _SuitSkinPanel._skinbackSprites[(int)_gameitemSkin.Quality];
            _skinSlot._frame.color = Color.white;
            _skinSlot._itemIcon.sprite = _gameitemSkin.rIcon;
            _skinSlot._itemShadow.sprite = _gameitemSkin.rIcon;
            _skinSlot._resName = _gameitemSkin.name;
            _skinSlot.mItemSkinData = _gameitemSkin;

            string suitname = _gameitemSkin.SuitName;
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
            var _prob = FindScriptInChild<Text>(_skinSlot.gameObject, "probabilityText");
            float _wight = _pp * 100;
            _prob.textSet(_wight.ToString("N1") + "%");
            _prob.MyBestFit();
        }

        /// <summary>
        /// Searches inactive children too, and returns the first component of type T whose
        /// GameObject has the given name. It returns null for a null root or when nothing matches.
        /// </summary>
        public static T FindScriptInChild<T>(GameObject _go, string elementName) where T : Component
        {
            if (_go == null)
            {
                return null;
            }
            var _list = _go.GetComponentsInChildren<T>(true);
            foreach (var _t in _list)
            {
                if (_t.gameObject.name == elementName)
                {
                    return _t;
                }

            }
            return null;
        }
        /// <summary>
        /// Keeps exactly one slot selected by clearing the previous one first. It then shows the
        /// explain box and sets the clicked icon's glow by whether the skin is masterwork.
        /// </summary>
        public void btn_HelpSlotsClick(Ui_Shop_SaleSuitSkinSlot _slots)
        {
            if (mLastClick != null)
            {
                mLastClick.SetSelect(false);
            }
            mLastClick = _slots;
            mLastClick.SetSelect(true);
            this.mExplainRoot.SetActive(true);
            _ObtainOneExplainbox.Show(_slots.mItemSkinData);
            mLastClick._itemIcon.material.SetColor("_TintColor", Ui_Shop_Skin.GetSkinQualityColorGlow(mLastClick.mItemSkinData.Quality == eSkinQuality.masterwork));

        }
    }
}
