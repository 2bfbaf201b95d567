/*
 * Drives one season forge property row. Init stores the property ID, the slot index being edited
 * and a selection callback, then Refresh derives the row's state from SeasonProperty config and
 * save data. Refresh resets its public flags and sets the state to lock, or to unlock/inUse, then
 * to curUse or beenUse depending on whether the property is equipped in the current slot or
 * another. Selecting runs Refresh and then forces the select or notSelect state, so that highlight
 * overrides the state Refresh chose until the next Refresh.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

//赛季锻造属性 item
[SerializeField]
public class Ui_SeasonProperty_Forge_Item : MonoBehaviour
{
    [SerializeField]
    private CustomUiState _uiState = null;

    [SerializeField]
    private Text _textName = null;

    [SerializeField]
    private Text _textDesc = null;
    //满的
    [SerializeField]
    private GameObject _max = null;


    [HideInInspector]
    public string _spId;

    //是否当前在使用
    [HideInInspector]
    public bool _isCurUseSP;

    //使用的属性是否已解锁
    [HideInInspector]
    public bool _isUnlock;

    //是否正在用
    [HideInInspector]
    public bool _isUse;


    private Action<string, Ui_SeasonProperty_Forge_Item> _onSelect;

    private bool _isSelect;

    private int _curUseIndex;


    public void Init(string spId, int curUseIndex, bool isSelect, Action<string, Ui_SeasonProperty_Forge_Item> onSelect)
    {
        _isSelect = isSelect;
        _uiState.Change(isSelect ? "select" : "notSelect");
        _spId = spId;
        _curUseIndex = curUseIndex;
        _onSelect = onSelect;
        gameObject.SetActive(true);
        Refresh();
    }

    //刷新状态和文本
    public void Refresh()
    {
        // Flags are cleared first, so a row that lost its unlock or use reports false.
        _isCurUseSP = false;
        _isUnlock = false;
        _isUse = false;
        var spData = SeasonProperty.SPConfig.instance.GetData(_spId);
        var dataSave = SeasonProperty.SPSave.Data._unlockPropertyId.Find(val => val._id == _spId);
        _textName.textSetLocal(spData._name);
        _textName.MyBestFit();
        float curVal = 0;
        // Without a save entry, the description is built with a value of 0.
        if (dataSave != null)
        {
            curVal = dataSave._val;
        }
        var pfb = JalmeDex.Game_RoleSkill.getPfb(spData._modType);
        _textDesc.textSet(spData.GetDesc(curVal,"",""));
        _textDesc.MyBestFit();
        //未解锁
        if (dataSave == null)
        {
            _uiState.Change("lock");
            _max.SetActive(false);
        }
        else
        {
            _isUnlock = true;
            // A selected unlocked row shows inUse unless the checks below find it equipped.
            _uiState.Change(_isSelect ? "inUse": "unlock");
            _max.SetActive(spData.isMax(curVal));
            var useId = SeasonProperty.SPSave.Data._useProperty.find(val => val == _spId);
            // The lookup returns the ID itself when it is equipped in any slot; an empty ID does
            // not count.
            if(useId != null && useId.isNotNull())
            {
                _isUse = true;
                // Compares against the slot being edited: a match means this slot holds the
                // property (curUse), otherwise another slot does (beenUse).
                if(useId == SeasonProperty.SPSave.Data._useProperty[_curUseIndex])
                {
                    _isCurUseSP = true;
                    _uiState.Change("curUse");
                }
                else{
                    _uiState.Change("beenUse");
                }
            }
        }
        
    }

    public void BtnSelect()
    {
        ChangeSelectState(true);
        // _onSelect must have been set by Init before this button is used.
        _onSelect(_spId, this);
    }

    public void ChangeSelectState(bool isSelect)
    {
        _isSelect = isSelect;
        Refresh();
        // Applied after Refresh so the select highlight wins over the state Refresh set.
        _uiState.Change(isSelect ? "select" : "notSelect");
    }
}
