/*
 * On Start, attaches itself as a cell to the role that owns the Game_RoleSkill on the same
 * GameObject, and detaches on destroy.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RolePerk_fatalHitWind : Game_Cell
    {
        [SerializeField]
        private string _skillRune;

        [SerializeField] private RefGameObject _fxPfb;

        [SerializeField] private Game_RoleAudio _sndHit;

        private Game_Role _role;
        private Game_RoleSkill _skill;
		private void Start()
		{
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }
		private void OnDestroy()
		{
			// _role is still null if Start never ran, so there is nothing to remove.
			if (_role == null)
			{
                return;
            }
            _role.removeCell(this);
		}
    }
}
