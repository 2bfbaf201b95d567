/*
 * Shows one effect at the role's position only on frames that follow a start key. Each _keyStart
 * fire sets _hasMsg, and the first one creates the instance. Update consumes the flag to place and
 * turn the effect; otherwise it parks the effect at _outOfScreen. The end key or OnDestroy ends
 * the instance.
 */
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    // 在Update时起效的特效控制器
    public class Game_RoleSkillEvt_FxCtrlByUpdate : Game_RoleSkillEvt
    {
        [SerializeField]
        RefGameObject _fxPfb = null;
        [SerializeField]
        string _keyStart = null;

        Game_Role _role;
        Game_Fx _fx;
        bool _hasMsg;

        static readonly private Vector3 _outOfScreen = new Vector3(0, 1000, 0);


        void Awake()
        {
            // Appends the start key and "end" to the existing _onKey, separated by spaces.
            _onKey = _onKey + " "+ _keyStart +" end";
        }

        void Update()
        {
            if (_fx == null)
            {
                return;
            }

            if (_hasMsg && _role != null)
            {
                _hasMsg = false;

                _fx.transform.position = _role.rTrans.position;
                _fx.setDir(_role.rwDir);
            }
            else
            {
                // Parked far above the scene instead of destroyed, so the same instance is reused
                // on the next start key.
                _fx.transform.position = _outOfScreen;
            }
        }

        void OnDestroy()
        {
            if(_fx!=null)
            {
                _fx.end();
            }
            _fx = null;
        }

        public override void fire(string key, Game_Role role, Game_Role target
            , Game_RoleSkill skill, params System.Object[] exData)
        {
            if (key.Equals(_keyStart))
            {
                if(_fx==null)
                {
                    _fx = Game_ExFunc.instFx(skill.getRepFx(_fxPfb).loaded, Vector3.zero, 1f)
                                .GetComponent<Game_Fx>();
                    // The role is captured only when the instance is created; later start keys
                    // keep it.
                    _role = role;
                }

                _hasMsg = true;
            }
            else if (key.Equals(_key_end))
            {
                if (_fx != null)
                    _fx.end();
                _fx = null;
            }
        }

    }

}
