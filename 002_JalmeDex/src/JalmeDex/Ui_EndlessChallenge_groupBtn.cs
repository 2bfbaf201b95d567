/*
 * Tab button that picks a group of endless levels. Init sets its label, selected look and lock
 * overlay, and BtnSelect switches state and reports the group index to the parent panel when the
 * button becomes selected.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{
    /// <summary>
    /// 无尽挑战- 子按钮
    /// </summary>
    ///
    public class Ui_EndlessChallenge_groupBtn : MonoBehaviour
    {
        [SerializeField]Ui_EndlessChallenge _root;
        //选中
        public GameObject _select;
        //未选中
        public GameObject notSelect;
        //选择后的文字
        public Text _selectTextLevel;
        //未选中的文字
        public Text _notSelectTextLevel;
        //未解锁的按钮
        public GameObject _lock;
        bool _isSelect = false;
        bool _isLock = false;
        /// <summary>
        /// Index passed back to the parent through BtnGroup.
        /// </summary>
        int _groupIndex;//父物体的编号

      public void Init(string strLevel, int groupIndex, bool isSelect,bool isLock)
        {
            _isSelect = isSelect;
            _isLock = isLock;
            Ex.textSet(_selectTextLevel, strLevel);
            Ex.textSet(_notSelectTextLevel, strLevel);
            this._select.SetActive(isSelect);
            this.notSelect.SetActive(!isSelect);
            this._lock.SetActive(isLock);
            _groupIndex = groupIndex;
        }

        public void BtnSelect(bool isSelect)
        {
            // The lock is checked before the same-state test, so a locked button always shows the
            // tip.
            if (_isLock)
            {
                Ex.showTip(Ex.local("ui_tip_endlessLevelLocked"), Color.yellow);
                return;
            }
            if (isSelect == _isSelect)
                return;

            _select.SetActive(isSelect);
            notSelect.SetActive(!isSelect);
            _isSelect = isSelect;
            if (isSelect)
            {
                _root.BtnGroup(_groupIndex,this);
            }
        }
    } 
}
