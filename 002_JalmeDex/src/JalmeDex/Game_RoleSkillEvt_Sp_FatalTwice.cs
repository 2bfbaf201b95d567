/*
 * Registers itself as a cell on the skill's caster for its lifetime and holds a short-lived list
 * of directions, each kept for about one second. fire only sets a flag.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_Sp_FatalTwice : Game_RoleSkillEvt
	{
		[HideInInspector]
		public List<Vector3> _dirLists = new List<Vector3>();

		[SerializeField]
		private string _keyOnAOE;

		[SerializeField]
		private RefGameObject _pfbAOE;

		[SerializeField]
		private Game_RoleAudio _sndAOE;

		private bool _hasAtk;

		private Game_RoleSkill _skill;

		private Game_Role _caster;

		public void addDir(Vector3 newDir)
		{
			_dirLists.Add(newDir);
			// The delayed removal drops one matching entry, so a direction added twice is removed
			// by its own two callbacks.
			CommonCode.Ex.delayCallLite(1f, delegate
			{
				if (_dirLists.Contains(newDir))
				{
					_dirLists.Remove(newDir);
				}
			});
		}

		private void Start()
		{
			_skill = GetComponent<Game_RoleSkill>();
			_caster = _skill.rRole;
			// Paired with removeCell in OnDestroy; Start must run first, because it is where
			// _caster is set.
			_caster.addCell(this);
		}

		private void OnDestroy()
		{
			if (_caster != null)
			{
				_caster.removeCell(this);
			}
			_dirLists.Clear();
		}

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			_hasAtk = true;
		}
	}
}
