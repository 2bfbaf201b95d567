/*
 * Buff icon button. Init stores the buff, icon, target object and offsets. BtnClick opens a UITips
 * popup showing the buff's description at the stored object's position, then runs the optional
 * extra action.
 */
using System;
using JalmeDex;
using UnityEngine;

public class UIBattleBuffItem : MonoBehaviour
{
    private GameObject       _go;
    private Game_RoleBuff    _buff;
    private Sprite           _icon;
    private Action           _action;
    private float            _xFix, _yFix;
    
    public void Init(GameObject go, Game_RoleBuff buff, Sprite icon, Action action,float xFix,float yFix)
    {
        _go = go;
        _buff = buff;
        _icon = icon;
        _action = action;
        _xFix = xFix;
        _yFix = yFix;
    }

    public void BtnClick()
    {
        // Does nothing until Init has supplied a GameObject.
        if (_go == null) return;
        string content = _buff.GetBuffDes(_icon);
        Shimmer.Singleton<Shimmer.UIManager>.I.Open<UITips>(content,_go.transform.position,_xFix,_yFix);
        _action?.Invoke();
    }
}
