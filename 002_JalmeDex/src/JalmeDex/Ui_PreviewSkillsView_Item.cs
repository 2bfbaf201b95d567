/*
 * Fills one skill row, choosing the cast or passive layout state, and sets the localized name and
 * a fitted description.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_PreviewSkillsView_Item : MonoBehaviour
	{
        [SerializeField] Image _icon;
		[SerializeField] Text _textName;
		[SerializeField] Text _textDesc;
        [SerializeField] CustomUiState _state;

        public void Init(Game_RoleSkill skill)
        {
            // Any skill type other than cast gets the passive layout.
            _state.Change(skill.rSkillType == eRoleSkillType.cast ? "castSkill" : "passSkill");
            Ex.textSetLocal(_textName, skill.rGameName);
            Ex.textSetLocal(_textDesc, skill.rDesc);
            _textDesc.MyBestFit();
            
        }
	}

}
