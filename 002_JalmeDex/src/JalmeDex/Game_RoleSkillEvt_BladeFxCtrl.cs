/*
 * Spawns an effect at a bone when the _from key fires, and ends it after the _to key while keeping
 * it on the bone every frame. Update counts down _minLife and ends the effect only once that time
 * has run out and _to has arrived, so it ends at whichever comes later. It listens to every key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 刀光特效, 包围炩飞特效类
    /// </summary>
    public class Game_RoleSkillEvt_BladeFxCtrl : Game_RoleSkillEvt
    {
        public string _from = "hui_zhu";
        public string _to = "hui_zhu_ting";
        public string _bonePt;
        public RefGameObject _fx;
        /// <summary>
        /// 最低生命周期
        /// </summary>
        public float _minLife;

        public bool _fitScale = true;

        static IEnumerable _boneList = Const._boneList;

        Game_Fx _rtFx = null;
        Game_Role _role = null;
        float _liftStep = 0f;
        bool _endFx = false;

        void Awake()
        {
            _onKey = _key_all;
        }

        void OnDestroy()
        {
            if (_rtFx)
            {
                _rtFx.end();
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (null != role)
            {
                // A null role keeps the role from the previous call, which Update uses to follow
                // the bone.
                _role = role;
            }
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius);

            if (key.Equals(_from))
            {
                Vector3 _pos = role.getBonePos(_bonePt);
                var _fx = skill.getRepFx(this._fx);
                if (null != _fx.loaded.GetComponent<Game_Fx_Light>() && role.isFakePlayer())
                {
                    // 光效特效不放给假人
                    return;
                }
                Game_Fx _newFx = null;

                // With _fitScale on, the effect is scaled by the value derived from the role's
                // mass; otherwise it is instantiated at its prefab size.
                if (_fitScale)
                {
                    _newFx = _fx.loaded.instFx(_pos, role.rMisc._mass.getFxScale()).GetComponent<Game_Fx>();
                }
                else
                {
                    _newFx = GameObject.Instantiate(_fx.loaded, _pos, Quaternion.identity).GetComponent<Game_Fx>();
                }
                _newFx.setDir(role.rwDir);
                _newFx.setScale(role, target, radius);
                // A new start resets the countdown and the end flag; any earlier effect is
                // replaced in _rtFx without being ended.
                _liftStep = _minLife;
                _endFx = false;

                _rtFx = _newFx;
            }
            else if (key.Equals(_to))
            {
                _endFx = true;
            }
        }

        void endUnfinishedFx()
        {
            if (null != _rtFx && _endFx)
            {
                _rtFx.end();
                _rtFx = null;
            }
        }

        void Update()
        {
            if (_rtFx)
            {
                Vector3 _pos = _role.getBonePos(_bonePt);
                _rtFx.setPosWithOffset(_pos);
                // Example: with _minLife 0.5 and _to arriving at 0.2 s, the effect ends near 0.5
                // s; if _to arrives at 0.8 s, it ends then.
                if (_liftStep > 0)
                    _liftStep -= Glb.rGameDTime;
                else
                    endUnfinishedFx();
            }
        }
    }
}
