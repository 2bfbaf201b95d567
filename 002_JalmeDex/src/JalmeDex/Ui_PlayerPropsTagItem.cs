/*
 * Each tag button shows a role-type icon and a localized name, and recolors itself when selected.
 * It forwards clicks to its owning Ui_PlayerProps. Init must run first, because onClick relies on
 * the values Init stores. The isOnly flag decides which root handler gets the click and whether
 * the arrow object is shown.
 */
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{
	[System.Serializable]
	public class Ui_PlayerPropsTagItem_Type
	{
		public eRoleType type;
		public Sprite icon;
	}
	public class Ui_PlayerPropsTagItem : MonoBehaviour
	{
		[SerializeField] Ui_PlayerProps _root;
        [SerializeField] Image _buttonBg;
		[SerializeField] Image _icon;
		[SerializeField] Ui_PlayerPropsTagItem_Type[] _type;
		[SerializeField] GameObject _jiantou;
		[SerializeField] Text _name;
		[SerializeField] Color _bgColor;
        [SerializeField] Color _bgSelColor;
        [SerializeField] Color _iconColor;
        [SerializeField] Color _iconSelColor;
        [SerializeField] Color _nameColor;
        [SerializeField] Color _nameSelColor;
        
        string _strNmae;
        bool _isOnly;
        eRoleType _roleType;
        bool _isTagBtn;
        public void Init( eRoleType type, string name,bool isOnly,bool isTagBtn)
        {
            _strNmae = name;
            _isOnly = isOnly;
            _roleType = type;
            _isTagBtn = isTagBtn;
            // The icon is looked up by role type in the inspector table; when no entry matches,
            // the current sprite is left in place.
            Ui_PlayerPropsTagItem_Type itemType = Ex.find(_type, (val) => val.type == type);
            if (itemType != null)
            {
                _icon.sprite = itemType.icon;
                _icon.SetNativeSize();
            }
            if (_jiantou)
            {
                // The arrow is shown only for buttons that are not isOnly.
                _jiantou.SetActive(!isOnly);
            }
            
            Ex.textSetLocal(_name, name);
        }
        public void SetName(string name)
        {
            Ex.textSetLocal(_name, name);
        }
        public void onClick()
        {
            // isOnly buttons send the stored name and tag flag; other buttons pass only the role
            // type and themselves.
            if(_isOnly)
            {
                _root.onBtnTagItem(_roleType, _strNmae,this, _isTagBtn);
            }
            else
            {
                _root.OnBtnTagItemNotOnly(_roleType, this);
            }
            
        }
        /// <summary>
        /// Swaps between the inspector-set normal and selected colors for the background, icon and
        /// name.
        /// </summary>
        public void SetStatus(bool IsSelect)
        {
            if(IsSelect)
            {
                _buttonBg.color = _bgSelColor;
                _icon.color = _iconSelColor;
                _name.color = _nameSelColor;
            }
            else
            {
                _buttonBg.color = _bgColor;
                _icon.color = _iconColor;
                _name.color = _nameColor;
            }
        }
    }
}
