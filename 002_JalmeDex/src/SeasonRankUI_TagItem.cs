/*
 * Toggle item for a season rank tag. Init sets its sprite, percentage label, index and callback.
 * Each click flips the open state, plays the matching animation and passes the index and new state
 * to the callback. InitState closes the item without calling the callback.
 */
using System;
using CommonCode;
using JalmeDex;

using UnityEngine.UI;

using UnityEngine;

public class SeasonRankUI_TagItem : MonoBehaviour
{
    public Text text_rotio;
    public Image image_tag;
    public Action<int,bool> _onClick;

    [SerializeField] private Animator _ani;

    [HideInInspector]
    public int _index;
    private bool _isClick; //是否已经点击
    private float _rotio;

    public void Init(int index,Action<int,bool> onClick,Sprite tagSp = null,float rotio = 0)
    {

        // A null sprite, the default, is accepted.
        image_tag.sprite = tagSp;
        image_tag.SetNativeSize();
        _onClick = onClick;
        _index = index;
        _rotio = rotio;

        // F0 rounds to a whole number; a rotio of 12.6 shows as 13%.
        text_rotio.textSet(rotio.ToString("F0") + "%");

    }

    public void ui_btnClick()
    {
        if (!_isClick)
        {
            _isClick = true;
            _ani.Play("ani_seasonRankTagItem_open");
        }
        else
        {
            _isClick = false;
            _ani.Play("ani_seasonRankTagItem_close");
        }
        // The callback receives the state after the flip: true means the item just opened.
        _onClick?.Invoke(_index, _isClick);
    }

    public void InitState()//所有点击的item都恢复到初始状态
    {
        _isClick = false;
        _ani.Play("ani_seasonRankTagItem_close");
    }
}
