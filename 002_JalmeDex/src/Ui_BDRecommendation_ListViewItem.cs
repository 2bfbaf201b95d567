/*
 * Fills one build-recommendation list entry. Init stores the data and sets the title. It picks
 * state use or unused by comparing the data id with Game_SaveLoad.rwCurBDRecommendation, then
 * rebuilds the tag and equipment rows. Both rebuilds hide all pooled clones and then reuse or
 * clone the hidden template per index, so the pools only grow. An equipment row gets its gou check
 * mark when the id is found among the saved Equip group items or, failing that, in rEquips.
 * BtnShow opens the recommendation window for this entry's id.
 */
using System.Collections.Generic;
using JalmeDex; 
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;

public class Ui_BDRecommendation_ListViewItem : MonoBehaviour
{
    [SerializeField]
    Text _textTitle;
    [SerializeField]
    GameObject _tagItem;
    [SerializeField]
    GameObject _item;
    [SerializeField]
    private float _titleWidth = 118f;
    [SerializeField]
    RectTransform _titleRect;
    [SerializeField]
    CustomUiState _state;
    public Transform _btnShow;


    /// <summary>
    /// Tag clones, indexed like _data._tagLang.
    /// </summary>
    List<GameObject> _tagItemList = new List<GameObject>();
    /// <summary>
    /// Equipment clones, indexed like _data._equipData.
    /// </summary>
    List<GameObject> _itemList= new List<GameObject>();
    
    JalmeDex.Vals_BDRecommendation.BDRecommendationData _data;
    void Start()
    {
        // The templates stay hidden; only their clones are shown.
        _item.SetActive(false);
        _tagItem.SetActive(false);
    }

    public void Init(JalmeDex.Vals_BDRecommendation.BDRecommendationData data)
    {
        _data = data;
        
        _textTitle.textSetLocal(data._nameLangId);
        
        _state.Change(data._id== Game_SaveLoad.rwCurBDRecommendation ? "use" : "unused");

        RefreshTag();

        RefreshItem();

        gameObject.SetActive(true);
    }

    public void RefreshTag()
    {
        foreach (var item in _tagItemList)
        {
            item.SetActive(false);
        }
        var tagRect = _tagItem.transform as RectTransform;
        // The title area widens by one tag width per tag. For example, 118 plus 2 tags of width 40
        // gives 198. Tags with no icon entry still count toward the width.
        _titleRect.sizeDelta = new Vector2(_titleWidth + _data._tagLang.Length * tagRect.sizeDelta.x, _titleRect.sizeDelta.y);

        for (int i = 0; i < _data._tagLang.Length; ++i)
        {
            if (_tagItemList.Count <= i)
            {
                GameObject newGO = Instantiate(_tagItem, _tagItem.transform.parent);
                _tagItemList.Add(newGO);
            }
            var tagICon = _tagItemList[i].uiImage("");
            var tagIConText = _tagItemList[i].uiText("Text");
            // A tag with no matching icon entry leaves its slot hidden.
            var tagData = JalmeDex.Vals_BDRecommendation.Inst._tagIcon.find(val => val._tagLang == _data._tagLang[i]);
            if(tagData != null)
            {
                tagICon.sprite = tagData._icon;
                tagICon.SetNativeSize();
                tagIConText.textSetLocal(_data._tagLang[i]);
                tagIConText.MyBestFit();
                _tagItemList[i].gameObject.SetActive(true);
            }
        }
    }
    public void RefreshItem()
    {
        foreach (var item in _itemList)
        {
            item.SetActive(false);
        }

        for(int i = 0;i < _data._equipData.Length; ++i)
        {
            if (_itemList.Count <= i)
            {
                GameObject newGO = Instantiate(_item, _item.transform.parent);
                _itemList.Add(newGO);
            }

            var data = _data._equipData[i];
            // An id that is not an equipment prefab leaves its row hidden.
            var item = JalmeDex.Game_Item.getPfb(data._equipId) as JalmeDex.Game_ItemEquip;
            if (item != null)
            {
                Image icon = _itemList[i].uiImage("icon");
                GameObject gou= _itemList[i].transform.Find("gou").gameObject;
                icon.sprite = item.rIcon;
                // The note 已装备 means "equipped": b becomes true when the equipment is found in
                // saved data.
                bool b = false;//已装备

                // First search: each saved Equip group string is decoded with toItemData, and its
                // first element is compared with the equipment id.
                var tempItemStr = JalmeDex.Game_SaveLoad.getGroupItems(ItemGroup.Equip);
                foreach (var str in tempItemStr)
                {
                    if (!str.isNull())
                    {
                        string[] val = str.toItemData();
                        var rw = Game_Item.getPfb(val[0]);
                        if (rw == null)
                            continue;
                        var equip = rw as JalmeDex.Game_ItemEquip;
                        if (equip != null && val[0] == data._equipId)
                        {
                            b = true;
                            break;
                        }
                    }
                }
                // rEquips is searched only when the first search found nothing.
                if (!b)
                {
                    if (JalmeDex.Game_SaveLoad.rEquips == null)
                        continue;
                    foreach (var temp in JalmeDex.Game_SaveLoad.rEquips)
                    {
                        string str = temp as string;
                        if (!str.isNull())
                        {
                            string[] val = str.toItemData();
                            var rw = Game_Item.getPfb(val[0]);
                            if (rw == null)
                                continue;
                            var equip = rw as JalmeDex.Game_ItemEquip;
                            if (equip != null && val[0] == data._equipId)
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                }
                gou.SetActive(b);

                _itemList[i].gameObject.SetActive(true);
            }
        }

        // More than five entries shrink the shared row container to 85%; five or fewer keep full
        // scale.
        if(_data._equipData.Length <= 5)
        {
            _item.transform.parent.localScale = Vector3.one;
        }
        else
        {
            _item.transform.parent.localScale = Vector3.one * 0.85f;
        }
    }
    public void BtnShow() {
        // Opens the recommendation window on this entry's id.
        CommonCode.Glb<JalmeDex.Ui_BDRecommendation>.Inst.Show(_data._id);
    }
}
