/*
 * Listens on the player's role rather than the owning role. The cell is added to
 * GameRolesManager.rwPlayer in Start when no start key is set, or when fire receives the start
 * key. It is removed on the end key or when the component is destroyed.
 */
using Rewired;
using CommonCode;
using TMPro;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_RecivePlayerMsg : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart;
        
        [SerializeField]
        private string _keyOnEnd;
        
        [SerializeField]
        private string    _keyOnFireEvts;

        
        [SerializeField]
        private eRoleMsgType                    _msgType;

        [SerializeField]
        private float                           _checkDis; //检测距离
        Game_Role                               _role;
        Game_RoleSkill                          _skill;

        private void Awake()
        {
            _onKey = string.Format("{0} {1}", _keyOnStart, _keyOnEnd);
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            if (Ex.isNull(_keyOnStart))
            {
                // Start and OnDestroy skip when there is no player, but the key branches in fire
                // call rwPlayer directly and need a player to exist.
                if(GameRolesManager.rwPlayer)
                    GameRolesManager.rwPlayer.addCell(this);
            }
        }

        void OnDestroy()
        {
            // Removal targets whichever player is current at destroy time.
            if(GameRolesManager.rwPlayer)
                GameRolesManager.rwPlayer.removeCell(this);
        }
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (_role == null)
            {
                return;
            }
            if (Ex.isNotNull(_keyOnStart))
            {
                if (key == _keyOnStart)
                {
                    GameRolesManager.rwPlayer.addCell(this);
                    return;
                }
            }

            if (Ex.isNotNull(_keyOnEnd))
            {
                if (key == _keyOnEnd)
                {
                    GameRolesManager.rwPlayer.removeCell(this);
                    return;
                }
            }
        }

    }
}
