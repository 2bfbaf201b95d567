/*
 * One tab of the group bar. Init labels it with its group index and sets the selected or
 * unselected look, refresh swaps the two visual objects, and a click on an unselected tab is
 * passed to the owning Ui_PageGroup.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{
    public class Ui_PageGroupItem : MonoBehaviour
    {
        [SerializeField]
        private Ui_PageGroup _root = null;
        [SerializeField]
        private GameObject _selObj = null;
        [SerializeField]
        private GameObject _notSelObj = null;
        [SerializeField]
        private Text _selText = null;
        [SerializeField]
        private Text _notSelText = null;


        private int _groupID = 0;
        private bool _isSelect = false;


        public void Init(int groupID, bool isSelect = false)
        {
            _groupID = groupID;

            refresh(isSelect);
            // Labels are one-based, so group 0 shows "1".
            Ex.textSet(_selText, (groupID + 1).ToString());
            Ex.textSet(_notSelText, (groupID + 1).ToString());
        }
        public void refresh(bool isSelect)
        {
            _isSelect = isSelect;
            _selObj.SetActive(isSelect);
            _notSelObj.SetActive(!isSelect);
        }
        public void ui_btnSelect()
        {
            // Clicks on the already selected tab stop here and never reach the root.
            if (_isSelect)
            {
                return;
            }
            _root.ui_btnSelect(this);
        }
    }

}
