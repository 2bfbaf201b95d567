/*
 * Removes buffs from the caster or the target, chosen by _roleCheck, first by tag and then by buff
 * resource name; a null or dead role is left as is.
 */
using System;
using DG.Tweening;
using UnityEngine;

using Sirenix.OdinInspector;

using JalmeDex;
using LitJson;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using JsonFx.Json;
using CommonCode;

namespace JalmeDex
{
	/// <summary>
/// 移除BUFF技能组件.
/// </summary>
	public class Game_RoleSkillEvt_RemoveBuff : Game_RoleSkillEvt {
		
		[SerializeField] private eRoleCheck	 _roleCheck;
		[SerializeField] private RefGameObject[]	 _buffList;
		[SerializeField] private string		 _tagList = "";
		[SerializeField] private bool		 _mustOverLapBuff;
		
		public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			// Any _roleCheck other than caster_is_self acts on the target.
			var role = _roleCheck == eRoleCheck.caster_is_self ? caster : target;
			
			// safe check.
			if (null == role || role.rIsAlive == false)
				return;
			
			// _tagList holds space-separated tags, and _mustOverLapBuff sends each one through
			// delOverLapBuffByTag instead of delBuffByTag.
			if (!_tagList.Equals("")) {
				foreach (var tag in _tagList.Split(' ')) {
					if (_mustOverLapBuff) {
						role.delOverLapBuffByTag(tag);
					}
					else {
						role.delBuffByTag(tag);
					}
				}
			}
			
			// Each referenced prefab's rResName is the buff name removed.
			if (_buffList != null && _buffList.Length != 0) {
				foreach (var buff in _buffList)
					role.delBuff(buff.rResName);
			}
			
		}	// public override void fire(string key, Game_Role caster, Game_Role target)
		
	}	// public class Game_RoleSkillEvt_RemoveBuff : Game_RoleSkillEvt
	
}	// namespace JalmeDex
