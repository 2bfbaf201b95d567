/*
 * Builds a list of mention rows from the gang's member list and keeps at most one row selected.
 * Show destroys the old rows, clones the hidden template once for each member and sends each
 * clone's click to OnClickItem. After that, a click, SelectByUGID or CancelSelect moves the single
 * selection held in _nowItem. Only a click reports the chosen id and name through
 * onSelectMemberEvent.
 */
namespace Season7
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class S7ChatAtPanel : MonoBehaviour
    {
        public Action<string, string> onSelectMemberEvent;
        public S7ChatAtItem itemPre;
        
        private S7ChatAtItem _nowItem;
        private List<S7ChatAtItem> _nowItems = new List<S7ChatAtItem>();

        private void Start()
        {
            // The template stays in the hierarchy as the source for clones under the same parent,
            // so it is hidden instead of destroyed.
            itemPre.gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            
            foreach (S7ChatAtItem S7ChatAtItem in _nowItems)
            {
                GameObject.Destroy(S7ChatAtItem.gameObject);
            }
            _nowItems.Clear();
            
            for (int i = 0; i < S7Data.Data.gangInfo.gangMembers.Count; i++)
            {
                var membersInfo = S7Data.Data.gangInfo.gangMembers[i];
                var item = GameObject.Instantiate(itemPre, itemPre.transform.parent);
                item.gameObject.SetActive(true);

                item.Show(membersInfo.globlId, membersInfo.gameUserName);
                item.onClickEvent = OnClickItem;
                this._nowItems.Add(item);
                item.Select(false);
            }

            // Rebuilt rows all start unselected, so the old reference is dropped; it would
            // otherwise point at a destroyed row.
            this._nowItem = null;
        }

        public void SelectByUGID(string userGID)
        {
            // The old selection is cleared first, so an id with no matching row leaves nothing
            // selected.
            if (this._nowItem != null)
            {
                this._nowItem.Select(false);
                this._nowItem = null;
            }
            
            foreach (S7ChatAtItem item in _nowItems)
            {
                if (item.userGID == userGID)
                {
                    this._nowItem = item;
                    this._nowItem.Select(true);
                }
            }
        }

        public void CancelSelect()
        {
            if (this._nowItem != null)
            {
                this._nowItem.Select(false);
                this._nowItem = null;
            }
        }

        private void OnClickItem(S7ChatAtItem item)
        {
            if (this._nowItem != null)
            {
                // No click handler clears _nowItem itself, so selecting a new row only needs the
                // old one turned off.
                this._nowItem.Select(false);
            }

            this._nowItem = item;
            item.Select(true);
            
            onSelectMemberEvent?.Invoke(item.userGID, item.userName);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
