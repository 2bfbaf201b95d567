/*
 * Fires _fireKey after a countdown that can be reset. The start key switches the timer on and the
 * refresh key restarts the countdown at _delayTime. While the role lives, Update counts down by
 * game delta time and fires with the role as both caster and target.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_RefreshDelayedFire : Game_RoleSkillEvt
    {
        [SerializeField] 
        private string _startKey;

        [SerializeField] 
        private string _refreshTimeKey;

        [SerializeField] 
        private string _fireKey;

        [SerializeField]
        private float _delayTime = 1;

        [SerializeField]
        private bool _isLoop = true;

        private bool _isRun = false;

        Game_Role _role;
        Game_RoleSkill _skill;

        private float _time = 0;

        private void Awake()
        {
            _onKey = string.Format("{0} {1}", _startKey, _refreshTimeKey);
        }
        
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _time = _delayTime;
        }
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The refresh key is checked first, so a key equal to both only resets the timer.
            if (_refreshTimeKey == key)
            {
                _time = _delayTime;
                return;
            }
            
            if (_startKey == key)
            {
                _isRun = true;
            }
        }

        void Update()
        {
            if (!_isRun)
                return;
            
            if (_role == null || !_role.rIsAlive)
            {
                return;
            }
            
            _time -= Glb.rGameDTime;

            if (_time > 0)
                return;
            
            _skill.fireEvts(_fireKey,_role,_role,_skill);
            
            // Example: with _delayTime 1, the key fires after one second of live time with no
            // refresh. With _isLoop off, the timer resets and stops after one fire.
            _time = _delayTime;

            if (!_isLoop)
            {
                _isRun = false;
            }
        }
    }
}
