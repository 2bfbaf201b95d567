/*
 * Restarts the duration of chosen buffs on the role. A buff is chosen when its name matches a
 * _buffList prefab or its tag matches _tagList via containWords. _reverseChoose inverts this, so
 * every buff that matches neither is chosen.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace JalmeDex {
	
	
	/// <summary>
/// 重新叠加持续BUFF时间.
/// </summary>
    public class Game_RoleSkillEvt_RestartBuff : Game_RoleSkillEvt {
        [SerializeField] RefGameObject[] _buffList;
        [SerializeField] string _tagList = "";
        
		[SerializeField] bool 	_reverseChoose;
		
		/// <summary>
		/// Reused across fires and cleared at the start of each, so restartBuff only runs once the
		/// loop over role.getBuffs() is done.
		/// </summary>
		List<Game_RoleBuff> 	_tempBuffList = new List<Game_RoleBuff>(3);
		
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
			_tempBuffList.Clear();
			
            foreach (System.Collections.DictionaryEntry entry in role.getBuffs()) {
                var buffName = entry.Key as string;
                var buff = entry.Value as Game_RoleBuff;
                
				if(_reverseChoose) {
					var inList = false;
					foreach (var buffEntry in _buffList) {
						if(buffEntry.rResName == buffName) {
							inList = true;
							break;
						}
					}
					
					if(inList) {
						continue;
					}
					
					if(CommonCode.Ex.containWords(_tagList, buff.rBuffTag)) {
						continue;
					}
					
					_tempBuffList.Add(buff);
				}
				else {
					var inList = false;
					foreach (var buffEntry in _buffList) {
						if(buffEntry.rResName == buffName) {
							// A name match adds the buff and skips the tag test, so one buff is
							// never added twice.
							_tempBuffList.Add(buff);
							inList = true;
							break;
						}
					}
					
					if(inList) {
						continue;
					}
					
					if(!CommonCode.Ex.containWords(_tagList, buff.rBuffTag)) {
						continue;
					}
					
					_tempBuffList.Add(buff);
				}
            }
			
			if(_tempBuffList.Count > 0) {
				_tempBuffList.ForEach(buff => role.restartBuff(buff, 0, 0f, 0));
			}
        }
    }
}
