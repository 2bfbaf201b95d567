/*
 * Rewrites a role's animation names when the event fires. For each entry in _changeList, it
 * replaces the first name in the matching dead, attack, move or stand list on the role's animation
 * component. Other types are ignored. Nothing here restores the earlier names, so the change
 * outlasts the event.
 */
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Pairs an animation type with the name that takes the first slot for that type.
    /// </summary>
    [System.Serializable]
    public class AniTypeChange
    {
        public eAniType _type;
        public string _newAni;
    }
    public class Game_RoleSkillEvt_ChangeAni : Game_RoleSkillEvt
    {
        [SerializeField]
        private AniTypeChange[] _changeList;

        public override void fire(string key,
                                  Game_Role role, Game_Role target, 
                                  Game_RoleSkill skill, 
                                  params object[] exData)
        {
            if(role == null)
            {
                return;
            }
            var lRoleAni = role.rAniComp;
            foreach (var item in _changeList)
            {
                switch (item._type)
                {
                    case eAniType.dead:
                        lRoleAni._dead[0] = item._newAni;
                        break;
                    case eAniType.attack:
                        lRoleAni._attack[0] = item._newAni;
                        break;
                    case eAniType.move:
                        lRoleAni._move[0] = item._newAni;
                        break;
                    case eAniType.stand:
                        lRoleAni._stand[0] = item._newAni;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
