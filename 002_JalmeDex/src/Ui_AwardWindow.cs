/*
 * Shows a popup that lists reward items. Show stores the layer and the end callback, sets the
 * title, and hides every pooled row. It then reuses or clones the template row once per item and
 * fills each row through RefreshItem. RefreshItem sets the name, icon, count and quality frame,
 * shrinks the row to zero scale, and 0.1 seconds later plays the show clip named after the layer.
 * While the window is enabled, Hide is passed to Game_SaveLoad.addUIItem along with the window.
 * Hide runs the end callback and then calls Release.
 */
using Spine.Unity;
using System;
using System.Linq;
using UnityAnimator = UnityEngine.Animator;
using System.Collections.Generic;
using CSText = System.Text;
using UnityObject = UnityEngine.Object;
using UILayer = UnityEngine.LayerMask;
using UnityEngine;
using CommonCode;
using JalmeDex;
using Ex = CommonCode.Ex;


[Season2.Path("ui/Ui_AwardWindow", true, true)]
public class Ui_AwardWindow : Season2.AComCanvas<Ui_AwardWindow> {
    [SerializeField]
    ValMinMax _itemRot = new ValMinMax(-5, 5);
    [SerializeField]
    float _showDelayTime = 0.5f;
    [SerializeField]
    private LangPack_Comp _textTitle;
    [SerializeField]
    private CustomUiState _uiState;
    [SerializeField]
    private Ui_AwardWindow_Item _item;

    /// <summary>
    /// Pool of cloned rows: index i holds the row for itemsData[i]. Rows beyond the current list
    /// stay hidden.
    /// </summary>
    private List<Ui_AwardWindow_Item> _itemList = new List<Ui_AwardWindow_Item>();
    /// <summary>
    /// Set by Show. Its name selects both the UI state and the row clip, show_low or show_high.
    /// </summary>
    private eAwardLayer _layer;
    /// <summary>
    /// Replaced on every Show and invoked by Hide.
    /// </summary>
    private Action _onEnd = null;

    /// <summary>
    /// The member names are used as strings, so renaming one changes the state and clip names that
    /// are looked up.
    /// </summary>
    public enum eAwardLayer
    {
        low,
        high,
    }
    void OnEnable()
    {
        // Registers Hide for this window while it is open. OnDisable removes the entry again.
        JalmeDex.Game_SaveLoad.addUIItem(base.gameObject, Hide);
        JalmeDex.Game_ExFunc.closeAllDesc();
    }
    void OnDisable() {
        JalmeDex.Game_SaveLoad.removeUIItem(base.gameObject);
        JalmeDex.Game_ExFunc.closeAllDesc();
    }
    void Start()
    {
        // Only clones are ever filled and shown; the template itself stays hidden.
        _item.gameObject.SetActive(false);
    }
    public void Show(JalmeDex.CompositeItemData[] itemsData, eAwardLayer layer, Action onEnd = null, string titleLangId = "ui_congratulationsOnGetting")
    {
        _layer = layer;
        _onEnd = onEnd;
        if (_textTitle != null)
            _textTitle.reSetText(titleLangId);

        _uiState.Change(_layer.ToString());
             
        // Hides every pooled row first. For example, with 5 pooled rows and 2 items, rows 2 to 4
        // stay hidden.
        foreach (var item in _itemList) {
            item.gameObject.SetActive(false);
        }
        if (this == null)
            return;

        for (int i = 0; i < itemsData.Length; ++i) {
            // Clones the template into the same parent only when the pool has no row at this index
            // yet.
            if (_itemList.Count <= i) {
                Ui_AwardWindow_Item itemNode = UnityEngine.Object.Instantiate(_item, _item.transform.parent);
                _itemList.Add(itemNode);
            }

            RefreshItem(_itemList[i], itemsData[i]);
        }
        gameObject.SetActive(true);
    }
    public void RefreshItem(Ui_AwardWindow_Item item, JalmeDex.CompositeItemData data) {
        item._data = data;
        // Clears the delegate before adding ClickItem so a reused row does not call it twice.
        item._onClick = null;
        item._onClick += ClickItem;
        var itemInfo = data.GetItemInfo();

        var rotZ = _itemRot.RandVal;

        RefreshItemName(item, itemInfo);
        RefreshIcon(item, itemInfo, data);
        RefreshNum(item, data);
        RefreshQuaColor(item, data);

        item.gameObject.SetActive(true);
        // Zero scale keeps the row invisible until the delayed clip plays from its first frame.
        item.gameObject.transform.localScale = Vector3.zero;

        // The window may be destroyed during the 0.1-second delay, hence the checks inside the
        // callback.
        Ex.delayCallAbs(0.1f, () =>
        {
            if (this == null || gameObject == null)
                return;
            item._ani.Play("show_" + _layer.ToString(), 0, 0);
        });
    }
    public void RefreshItemName(Ui_AwardWindow_Item item, JalmeDex.ItemInfo itemInfo) {
        Ex.textSetLocal(item._textName, itemInfo._name);
        item._textName.MyBestFit();
    }
    public void RefreshIcon(Ui_AwardWindow_Item item, JalmeDex.ItemInfo itemInfo, JalmeDex.CompositeItemData data) {

        // Hidden first so that a reused row which showed a book overlay does not keep it.
        item._bookItemIcon.gameObject.SetActive(false);
        if (itemInfo._isItemBook) {
            item._bookItemIcon.sprite = itemInfo._bookItemIcon;
            item._bookItemIcon.SetNativeSize();
            item._bookItemIcon.gameObject.SetActive(true);
        }
        data.SetIcon(item._icon, 128f);

    }
    public void RefreshNum(Ui_AwardWindow_Item item, JalmeDex.CompositeItemData data) {
        Ex.textSet(item._textNum, data.num.ToString());
        item._textNum.MyBestFit();
    }
    public void RefreshQuaColor(Ui_AwardWindow_Item item, JalmeDex.CompositeItemData data) {

        // Non-item rewards always get the quality-0 colour and frame.
        if (data.rwType != JalmeDex.Game_CompositeItem.eCompositeItem.item)
        {
            item._textName.color = Ex.getVal(Vals.Inst._itemQuaColorBright, 0, Color.white);
            item._bg.sprite = Vals.Inst._equipFrameSquare[0];
            return;
        }
            
        var rw = JalmeDex.Game_Item.getPfb(data.itemID);
        // Only equipment shows its quality. Other items and unknown IDs fall back to index 0.
        // data.quality indexes _equipFrameSquare directly.
        bool bItem = rw != null && rw.rType == JalmeDex.eItemType.equip;
        if (bItem) {
            item._textName.color = Ex.getVal(Vals.Inst._itemQuaColorBright, data.quality, Color.white);
            item._bg.sprite = Vals.Inst._equipFrameSquare[data.quality];
        } else {
            item._textName.color = Ex.getVal(Vals.Inst._itemQuaColorBright, 0, Color.white);
            item._bg.sprite = Vals.Inst._equipFrameSquare[0];

        }
    }
    public void ClickItem(Ui_AwardWindow_Item item) {
        if (item != null) {
            if (item._data != null) {
                item._data.ShowItemDesc("shop", null, true);
            }
        }
    }
    public void Hide()
    {
        // The callback runs before Release.
        if (_onEnd != null)
            _onEnd();
        Release();
        return;
    }
}
