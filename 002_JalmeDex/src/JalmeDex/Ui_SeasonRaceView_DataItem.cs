/*
 * One clickable reward cell in the season race view: a click opens the item description for
 * _itemData and passes the returned cell to _onClick, and does nothing while _itemData.isNull()
 * holds.
 */
namespace JalmeDex
{
    using System;
    using CommonCode;
    using UnityEngine;
    using UnityEngine.UI;
    public class Ui_SeasonRaceView_DataItem:MonoBehaviour
    {
        public Image _bg;
        public Image _item;
        public Text _num;
        public Text _title;
        [HideInInspector]
        public Sprite[] _itemSprites;
        [HideInInspector]
        public string _itemData;
        public Action<Game_Cell> _onClick;
        void Awake()
        {
            _itemSprites=Vals.Inst._equipFrameSquare;
        }
        public void ui_btnClick(){
             if(_itemData.isNull())
                return;
            var item=Game_ExFunc.popItemDesc(_itemData,"forge");
            _onClick?.Invoke(item);
        }
    }
}
