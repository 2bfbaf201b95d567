/*
 * Fires _keyFire each time the role has kept moving for _readyTime seconds. The start key restarts
 * a per-frame coroutine that adds game time only while the role is moving and resets it to zero
 * when the role stops. Either end key stops the coroutine.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 匕首隐身事件
    /// </summary>
    public class Game_RoleSkillEvt_DaggerInvisible : Game_RoleSkillEvt
    {
        [SerializeField] float _readyTime = 1f;
        [SerializeField] string _keyOnStart;
        [SerializeField] string _keyOnEnd;
        [SerializeField] string _keyFire;

        Game_RoleSkill _skill;

        Game_Role _role;

        float _readyLift;

        IEnumerator _coTime;

        void Awake()
        {
            // _onKey lists the keys this component listens for, separated by spaces.
            _onKey = string.Format("{0} {1} {2} {3}", _keyOnStart, _keyOnEnd, _key_end, "msg_setSkillData");
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        private void OnDestroy()
        {
            if(_coTime != null)
            {
                StopCoroutine(_coTime);
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if(key == _keyOnStart)
            {
                // The timer restarts on every start key. A second start without an end key stops
                // the earlier coroutine first.
                _readyLift = 0;
                if(_coTime != null)
                {
                    StopCoroutine(_coTime);
                }
                StartCoroutine(_coTime = coTime());
            }
            else if(key == _keyOnEnd || key == _key_end)
            {
                StopCoroutine(_coTime);
            }
        }

        IEnumerator coTime()
        {
            while(true)
            {
                yield return null;
                // Any frame spent standing still resets the count, so only unbroken movement
                // counts.
                if(_role.condition_isMoving())
                {
                    _readyLift += Glb.rGameDTime;
                    if (_readyLift >= _readyTime)
                    {
                        // With _readyTime 1 and steps of 0.02 s, about 50 moving frames fire the
                        // event once, and then counting starts over while the role keeps moving.
                        _readyLift = 0;
                        _skill.fireEvts(_keyFire, _role, null, _skill);
                    }
                }
                else
                {
                    _readyLift = 0;
                }
            }
        }
    }
}
