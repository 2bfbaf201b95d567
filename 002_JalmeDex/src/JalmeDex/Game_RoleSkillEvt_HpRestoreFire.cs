/*
 * Collects overflow-heal amounts reported to the role, or to its summoner, and after a short delay
 * turns them into one event. Start registers this component as a cell. onMsg adds each
 * msg_on_overflowHp amount and starts the delay on the first message of a batch. Update counts the
 * delay down, then fires _keyFire with the total times _toDamageRate.
 */
using CommonCode;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// 回血缓慢出手
    /// </summary>
    public class Game_RoleSkillEvt_HpRestoreFire : Game_RoleSkillEvt
    {
        [UnityEngine.SerializeField] float _timeInv = 1;
        [UnityEngine.SerializeField] float _toDamageRate = 1;
        [UnityEngine.SerializeField] bool _useSummoner;
        [UnityEngine.SerializeField] private string _keyFire;
        protected Game_Role _role;
        protected Game_RoleSkill _skill;

        protected bool _isUpdate;
        protected float _hpRestore;
        protected float _timeRemain;
        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            // With _useSummoner set and a summoner present, listens on the summoner instead of the
            // role; OnDestroy checks the same condition to unregister.
            if (_useSummoner && _role.rwSummoner)
            {
                _role.rwSummoner.addCell(this);
            }
            else 
            {
                _role.addCell(this);
            }
        }

        void OnDestroy()
        {
            if (_role == null)return;
            if (_useSummoner && _role.rwSummoner)
            {
                _role.rwSummoner.removeCell(this);
            }else
            {
                _role.removeCell(this);
            }
        }

        public override object onMsg(params object[] rawData)
        {
            var key = CommonCode.Ex.getVal(rawData, 0, "msg_generic");
            if (!key.Equals("msg_on_overflowHp")) return null;
            // The amount is the fourth argument, defaulting to 0. Later messages during a running
            // delay add to the total without resetting the timer.
            _hpRestore += CommonCode.Ex.getVal(rawData, 3, 0f);
            if (!_isUpdate)
            {
                _timeRemain = _timeInv;
            }

            _isUpdate = true;
            return null;
        }

        void Update()
        {
            if (!_isUpdate) return;
            if (_timeRemain > 0)
            {
                _timeRemain -= Glb.rGameDTime;
                return;
            }
            // For example, with _timeInv 1, messages of 30 and 20 within that second and
            // _toDamageRate 0.5, the event fires once with 25.
            _skill.fireEvts(_keyFire, _role, null, _skill, _hpRestore * _toDamageRate);
            _hpRestore = 0f;
            _isUpdate = false;
        }
    }
}
