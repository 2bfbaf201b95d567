/*
 * Lets the player pick one club member's proxy request for a map point and then accept or refuse
 * it. Show labels the point with its localized type and name, builds one item per proxy whose
 * sender is a known member, and clears any selection. OnClick keeps at most one item selected and
 * swaps the two OK buttons to match. OK and Refuse report only a bool; the chosen item is
 * available through nowSelectItem.
 */
using DataNet;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class ToProxyPanel : MonoBehaviour
    {
        public Text typeTxt;
        public Text nameTxt;
        public ProxyMemberItem itemPre;
        public GameObject selectOkBtt;
        public GameObject noSelectOkBtt;
        Action<bool> _onOtpCB;
        List<ProxyMemberItem> _nowItems = new List<ProxyMemberItem>();
        ProxyMemberItem _nowSelectItem;
        int _gpIndex;
        public ProxyMemberItem nowSelectItem { get { return _nowSelectItem; } }
        void Start()
        {
            itemPre.gameObject.SetActive(false);
        }
        public void Show(List<DataNet.S4ClubProxyEntity> list,int gpIndex,Action<bool> onOptCB)
        {
            _gpIndex = gpIndex;
            _onOtpCB = onOptCB;
            gameObject.SetActive(true);
            Clear();
            _nowSelectItem = null;
            selectOkBtt.SetActive(false);
            // selectOkBtt and noSelectOkBtt are always kept opposite, so the active OK button
            // shows only while an item is selected.
            noSelectOkBtt.SetActive(true);

            MapPointData pos = Season4Data.Data.global.mapData.GetPos(gpIndex);
            MapPointType pointType = pos.type;
            string typeStr = S4LanguageUtil.GetPointTypeLocal(pointType);
            typeTxt.text = typeStr + ":";

            // The name key comes from the point's index and type and is localized before display.
            string nameStr = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, pointType);
            nameTxt.text = CommonCode.Ex.local(nameStr);
            for (int i = 0; i < list.Count; i++)
            {
                DataNet.S4ClubProxyEntity p = list[i];
                // A proxy whose fromId matches no club member is skipped, so the list can be
                // shorter than the input.
                DataNet.S4ClubUserEntity entity = Season4Data.Data.GetMemberById(p.fromId);
                if(entity!=null)
                {
                    ProxyMemberItem item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                    item.gameObject.SetActive(true);
                    // Keeps the proxy entity on the item, so it can be read through nowSelectItem
                    // after a selection.
                    item.proxy = p;
                    item.Show(p.id, entity.userName,entity.onLine);
                    item.onClickEvent = OnClick;

                    _nowItems.Add(item);
                }
            }
        }
        void Clear()
        {
            foreach (ProxyMemberItem item in _nowItems)
            {
                GameObject.Destroy(item.gameObject);
            }
            _nowItems.Clear();
        }

        void OnClick(ProxyMemberItem item)
        {
            // Clicking the selected item again deselects it. Clicking a different item moves the
            // selection to it.
            if (_nowSelectItem == item)
            {
                _nowSelectItem.Select(false);
                _nowSelectItem = null;
                selectOkBtt.SetActive(false);
                noSelectOkBtt.SetActive(true);
            }
            else
            {
                if (_nowSelectItem != null)
                {
                    _nowSelectItem.Select(false);
                }
                _nowSelectItem = item;
                _nowSelectItem.Select(true);
                selectOkBtt.SetActive(true);
                noSelectOkBtt.SetActive(false);
            }
        }

        public void OK()
        {
            _onOtpCB?.Invoke(true);
        }

        public void Refuse()
        {
            _onOtpCB.Invoke(false);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
