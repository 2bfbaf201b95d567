/*
 * Runs a dialog for picking exactly _num units among a set of reward items, where each item can be
 * picked more than once. Item rows report plus or minus changes through OnAdd, which keeps per-row
 * counts in _dicItems and refuses a change that would go below zero or exceed what is left. On
 * confirm, picks of rows with the same type and item id are merged into one entry and passed to
 * onOk; closing calls onCancel. Both hide the dialog.
 */
namespace JalmeDex
{
    using System;
    using System.Collections.Generic;
    using CommonCode;
    using UnityEngine;
    using UnityEngine.UI;
    public class Ui_SeasonCard_OptionalView:MonoBehaviour
    {
        [SerializeField] Ui_SeasonCard_OptionalView_Item _item;
        [SerializeField] Text _textTitle;
        [SerializeField] Text _textMsg;
        [SerializeField] GameObject _btnOk;
        List<Ui_SeasonCard_OptionalView_Item> _items=new List<Ui_SeasonCard_OptionalView_Item>();
        /// <summary>
        /// Picked count per row; RefreshItems rebuilds it with zeros.
        /// </summary>
        Dictionary<Ui_SeasonCard_OptionalView_Item,int> _dicItems=new Dictionary<Ui_SeasonCard_OptionalView_Item,int>();
        Action<List<CompositeItemData>> _onOk;
        Action _onCancel;
        int _num;
        CompositeItemData[] _itemData;

        void Start()
        {
            _item.gameObject.SetActive(false);
        }
        void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }
        public void Init(CompositeItemData[] itemData,int num, Action<List<CompositeItemData>> onOk,Action onCancel,int index=-1,int indeTtotal=-1){
            _onOk=onOk;
            _onCancel=onCancel;
            _num=num;
            _itemData=itemData;
            string title=Ex.local("ui_bonusOfChoice");
            // Title suffix such as (2/5) appears only when both index and total are positive.
            if(index>0&&indeTtotal>0){
                title+=$"({index}/{indeTtotal})";
            }
            Ex.textSet(_textTitle,title);
             _textTitle.MyBestFit();
            Ex.textSet(_textMsg,string.Format(Ex.local("ui_seasonCard_optionalView_msg"),_num));
             _textMsg.MyBestFit();

            RefreshItems();
            gameObject.SetActive(true);
            // Confirm stays hidden until the picks add up to _num.
            _btnOk.gameObject.SetActive(false);
        }
        public void RefreshItems(){
            foreach(Ui_SeasonCard_OptionalView_Item item in _items){
                item.gameObject.SetActive(false);
            }
            _dicItems.Clear();
            for (int i = 0; i < _itemData.Length; i++)
            {
                if(_items.Count<=i){
                    var item=Instantiate(_item,_item.transform.parent);
                    _items.Add(item);
                }
                _dicItems.Add(_items[i],0);
                _items[i].Init(_itemData[i],_num,OnAdd);
                _items[i].gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Example: _num 3 with counts A 1 and B 1 leaves 1; adding 1 to A passes, shows confirm,
        /// and every row is told its count with 0 left. A removal passes the leftover check because
        /// a negative addNum never exceeds it.
        /// </summary>
        public bool OnAdd(Ui_SeasonCard_OptionalView_Item item,int addNum){
            
            if(_dicItems[item]+addNum<0){
                return false;
            }
            int leftNum=_num;
            foreach (KeyValuePair<Ui_SeasonCard_OptionalView_Item,int> kv in _dicItems)
            {
                leftNum-=kv.Value;
            }
            if(addNum>leftNum){
                return false;
            }
            // Uses the leftover after this change, so the button matches the updated counts.
            _btnOk.gameObject.SetActive(leftNum-addNum==0);
            _dicItems[item]+=addNum;
            leftNum-=addNum;
            foreach (KeyValuePair<Ui_SeasonCard_OptionalView_Item,int> kv in _dicItems)
            {
                kv.Key.RefreshCount(kv.Value,leftNum);
            }
            return true;
        }
        public void BtnOk(){
            int totalSelectNum=0;
            foreach (KeyValuePair<Ui_SeasonCard_OptionalView_Item,int> kv in _dicItems)
            {
                totalSelectNum+=kv.Value;
            }
            if(_num!=totalSelectNum){
                Ex.showTip(string.Format(Ex.local("hint_seasonCard_optionalView_ok"),_num),Color.red,true);
                return;
            }
            List<CompositeItemData> itemDatas=new List<CompositeItemData>();
            foreach (KeyValuePair<Ui_SeasonCard_OptionalView_Item,int> kv in _dicItems)
            {
                if(kv.Value>0){
                // Merges picks of rows sharing type and item id; the amount is the row's unit num
                // times its pick count, e.g. 5 per pick picked twice gives 10.
                CompositeItemData data= itemDatas.Find(val=>val.rwType==kv.Key._itemData.rwType&&val.itemID==kv.Key._itemData.itemID);
                if(data==null){
                    // Sums go onto the object returned by deepClone, reset to 0, rather than onto
                    // the row's own _itemData.
                    data=kv.Key._itemData.deepClone();
                    data.num=0;
                    itemDatas.Add(data);
                }
                data.num+=kv.Key._itemData.num*kv.Value;
                }
            }
            _onOk?.Invoke(itemDatas);
            gameObject.SetActive(false);
        }
        public void BtnClose(){
            _onCancel?.Invoke();
            gameObject.SetActive(false);
        }
    }
}
