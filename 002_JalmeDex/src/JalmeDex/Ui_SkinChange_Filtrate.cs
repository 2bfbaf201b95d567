/*
 * A single-choice filter bar. Awake wires each serialized item to ClickItem once. A click on a new
 * item deselects the previous one, selects the new one and reports its eSkinFiltrateType through
 * onChangeType. ShowType selects by type by triggering the matching item's own click.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_SkinChange_Filtrate : MonoBehaviour
    {
        [SerializeField] private Ui_SkinChange_FiltrateItem[] _items = null;
        private Ui_SkinChange_FiltrateItem _curSelectItem;
        public System.Action<Ui_SkinChange.eSkinFiltrateType> onChangeType;
        
        private bool isInit = false;

        private void Awake()
        {
            if (isInit) return;
            foreach (var VARIABLE in _items)
            {
                VARIABLE.Init(ClickItem);
            }

            isInit = true;
        }

        private void ClickItem(Ui_SkinChange_FiltrateItem item)
        {
            // Clicking the already selected item does nothing, so onChangeType fires only when the
            // selection changes.
            if (_curSelectItem == item) return;
            if (_curSelectItem != null)
                _curSelectItem.ChangeState(false);
            _curSelectItem = item;
            _curSelectItem.ChangeState(true);
            onChangeType?.Invoke(_curSelectItem.rType);
        }

        public void ShowType(Ui_SkinChange.eSkinFiltrateType type)
        {
            CommonCode.Ex.find(_items, val => val.rType == type).OnClick();
        }
    }
}
