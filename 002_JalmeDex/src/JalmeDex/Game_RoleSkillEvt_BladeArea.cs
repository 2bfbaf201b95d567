/*
 * Runs a blade area around the role between a start key and an end key. The start key launches a
 * coroutine that waits an optional delay, then pulses repeatedly. Each pulse shows the blade
 * effect at the role, sends a cast notification, and hits every role that checkArea reports within
 * the skill radius. The wait between pulses shrinks as the skill's mul value and animation speed
 * grow. The end key stops the coroutine and hides the effect. Awake builds _onKey from both keys,
 * so those fields must already be set by then.
 */
using System;
using System.Collections;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_BladeArea : Game_RoleSkillEvt
    {
        [SerializeField]
        string _keyOnStart;
        [SerializeField]
        string _keyOnEnd;

        [SerializeField]
        RefGameObject _fxBlades;

        [SerializeField]
        RefGameObject _fxHit;

        [SerializeField]
        float _checkInv = 1.3f;
        [SerializeField]
        float _checkInvMin = 0.2f;
        [SerializeField]
        float _checkInvPerBlade = 0.1f;
        [SerializeField]
        int _minBladeNum = 3;

        [SerializeField]
        float _delayTime;


        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndHit;



        Game_RoleSkill _skill;
        Game_Role _role;
        Game_RoleSkill_BladeAreaFx _fx;

        void Awake()
        {
            // The keys to listen for are the start and end keys joined by a space.
            _onKey = string.Format("{0} {1}", _keyOnStart, _keyOnEnd);
        }

        void Start()
        {
            // The skill is looked up on this object or a parent first, with a fallback to this
            // object.
            _skill = GetComponentInParent<Game_RoleSkill>();
            if (null == _skill)
            {
                _skill = GetComponent<Game_RoleSkill>();
            }

            _role = _skill.rRole;

            CommonCode.Ex.isNull(_keyOnStart);
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_keyOnStart == key)
            {
                if (null != _coRotBlades)
                {
                    // 避免重复释放技能时重复的播放攻击辅表现
                    return;
                }

                _coRotBlades = StartCoroutine(coRotBlades());
            }
            else if (_keyOnEnd == key)
            {
                End();
            }
        }

        Coroutine _coRotBlades;

        IEnumerator coRotBlades()
        {
            if (_delayTime > 0.0001f)
            {
                yield return new WaitForSeconds(_delayTime);
            }

            Vector3 _pos = _role.rTrans.position;
            eLayer _oppLayer = _role.getOppositeLayerE();

            float checkStamp = 0;
            int _msrank = _skill.rRunData.getPropInt(eRoleSkillPropType.mul);

            // Interval example: 1.3 minus 0.1 per mul, so mul 5 gives 0.8; divided by an animation
            // scale of 2 that is 0.4, and it never drops below _checkInvMin (0.2).
            float _newInv = _checkInv - _checkInvPerBlade * _msrank;
            _skill.calculateSkillSpd();
            _newInv /= _skill.getAniScale();
            _newInv = _newInv.max(_checkInvMin);

            while (true)
            {
                // Counts the interval down with game delta time, one frame at a time.
                if (0 < checkStamp)
                {
                    checkStamp -= Glb.rGameDTime;
                    yield return null;
                }
                else
                {
                    // 冷缩计算
                    bladesOn();

                    // The interval is recomputed on every pulse, so changes to mul or skill speed
                    // during the loop take effect at the next wait.
                    _msrank = _skill.rRunData.getPropInt(eRoleSkillPropType.mul);
                    _newInv = _checkInv - _checkInvPerBlade * _msrank;
                    _skill.calculateSkillSpd();
                    _newInv /= _skill.getAniScale();
                    _newInv = _newInv.max(_checkInvMin);
                    checkStamp = _newInv;

                    _role.notify("msg_on_castSkill", _role, _role.rAi == null ? null : _role.rAi.rwTarget, this,_role.rwDir);

                    Action<Game_Role, Game_Role[]> _doOne = (hitOne, hitList) =>
                    {
                        _sndHit.fmod_play(_role);

                        Vector3 _dir = hitOne.rTrans.position - _role.rTrans.position;
                        // The damage for each hit comes from getOverlapDamage, given how many
                        // roles this pulse hit.
                        float finalDamage = _skill.getOverlapDamage(hitList.Length);
                        Game_RoleSkill.onHit(_role, hitOne, _skill, finalDamage, _dir, _fxHit);
                    };
                    _skill.checkArea(_role, _skill.rRunData.getProp(eRoleSkillPropType.radius), _role.rTrans.position, null, _doOne);

                    yield return null;
                }
            }
        }

        void bladesOn()
        {
            int _msrank = _skill.rRunData.getPropInt(eRoleSkillPropType.mul);
            // At least _minBladeNum blades are shown, even when mul is lower.
            _msrank = _msrank.max(_minBladeNum);

            // The first call only creates the effect and leaves it hidden; it is positioned,
            // scaled and shown starting with the next pulse.
            if (null == _fx)
            {
                RefGameObject _pfb = _skill.getRepFx(_fxBlades);
                _fx = GameObject.Instantiate(_pfb.loaded).GetComponent<Game_RoleSkill_BladeAreaFx>();
                _fx.gameObject.to(false);
            }
            else
            {
                // The scale follows the skill radius, so a radius of 3 gives a uniform scale of 3.
                _fx.transform.localScale = Vector3.one * _skill.rRunData.getProp(eRoleSkillPropType.radius);
                _fx.gameObject.to(true);
                _fx.rTrans.position = _role.rTrans.position;
                _fx.setBladeNum(_msrank, _skill.getAniScale());
            }
        }

        void bladesOff()
        {
            if (null != _fx)
            {
                _fx.gameObject.to(false);
            }
        }

        void End()
        {
            // If no loop is running this does nothing, and the effect is hidden only when a loop
            // was actually stopped.
            if (null != _coRotBlades)
            {
                StopCoroutine(_coRotBlades);
                _coRotBlades = null;
                bladesOff();
            }
        }
    }
}
