/*
 * Repeatedly fires _keyOnFireEvts on targets held in the forceEx freeze state. The _keyOnforce key
 * registers a target, _keyOnStart starts a per-frame timer coroutine, and _keyOnEnd stops it. Each
 * target accumulates game time, fires whenever its count reaches _trigInv, and then resets.
 */
using CommonCode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace JalmeDex
{
    /// <summary>
    /// 令特定技能列表内角色持续地被cast
    /// </summary>
    public class Game_RoleSkillEvt_ForceFlyObj : Game_RoleSkillEvt
    {
        [SerializeField] private string _keyOnStart;
        [SerializeField] private string _keyOnEnd;
        [SerializeField] private string _keyOnforce;
        [SerializeField] private string _keyOnFireEvts;
        [SerializeField] private float _trigInv;

        /// <summary>
        /// Per-target seconds since the last trigger; an entry drops out once its target dies, is
        /// fake-killed or leaves forceEx.
        /// </summary>
        private Dictionary<Game_Role, float> _forceTargets;
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _forceTargets = new Dictionary<Game_Role, float>();
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key.Equals(_keyOnStart))
            {
                StartCoroutine(coForceTimer());
            }
            else if (key.Equals(_keyOnEnd))
            {
                StopAllCoroutines();
            }
            else if (key.Equals(_keyOnforce))
            {
                if(!_forceTargets.ContainsKey(target))
                    _forceTargets.Add(target, 0);
            }
        }

        private System.Collections.IEnumerator coForceTimer()
        {
            while (true)
            {
                yield return null;
                // Iterating over a ToList copy allows entries to be removed and updated inside the
                // loop.
                foreach (var one in _forceTargets.ToList())
                {
                    if (one.Key == null || !one.Key.rIsAlive || one.Key.rwFakeKill || one.Key.rFreezeStatus != eRoleFreezeType.forceEx)
                    {
                        _forceTargets.Remove(one.Key);
                        continue;
                    }
                    else
                    {
                        _forceTargets[one.Key] += Glb.rGameDTime;
                        // one.Value is the value before this frame's increment, so with _trigInv
                        // 0.5 and steps of 0.2 the copied values run 0, 0.2, 0.4, 0.6 and the
                        // trigger comes on the fourth frame.
                        if (one.Value >= _trigInv)
                        {
                            _forceTargets[one.Key] = 0;
                            _skill.fireEvts(_keyOnFireEvts, _role, one.Key, _skill);
                        }
                    }
                }
            }
        }
    }
}
