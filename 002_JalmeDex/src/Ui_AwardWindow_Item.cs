/*
 * Holds the parts of one reward row. BtnClick forwards the click to _onClick, which Ui_AwardWindow
 * resets and sets on every refresh.
 */
using System;
using System.Runtime.CompilerServices;
using JalmeDex; 
using UnityEngine;
using UnityEngine.UI;

public class Ui_AwardWindow_Item : MonoBehaviour
{
    public Image _bg;
    public Image _icon;
    public Image _bookItemIcon;
    public Text _textName;
    public Text _textNum;
    public Animator _ani;

    public float _iconMaxWh = 128f;

    [HideInInspector]
    public CompositeItemData _data;
    public Action<Ui_AwardWindow_Item> _onClick;


    public void BtnClick() {
        if (_onClick != null)
            _onClick(this);
    }
}
