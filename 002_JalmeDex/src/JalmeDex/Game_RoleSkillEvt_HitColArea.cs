/*
 * Runs a brief trigger-collider sweep along the caster's facing. fire enables the collider,
 * records the start time and clears the per-cast hit set. OnTriggerStay then hits each overlapping
 * live role once until _checkDuration seconds of real time have passed. The caster, its check
 * layer and the skill are bound on the first fire only.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 狙击，排穿直线碰撞检测
    /// </summary>
    public class Game_RoleSkillEvt_HitColArea : Game_RoleSkillEvt
    {
        [SerializeField] private float _checkDuration = 0.1f;//检测允许的持续时间
        [SerializeField] private Collider _col;
        [SerializeField] private KeyRefGameObj[] _hitFx;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        private float _startCheckTime;

        private Game_Role _role;
        private Game_RoleSkill _skill;

        /// <summary>
        /// Holds the instance IDs of colliders already handled in the current cast. It is cleared
        /// at every fire.
        /// </summary>
        private HashSet<int> _hitList = new HashSet<int>();

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;

            Ex.fmod_play(_sndShout, role);
            _col.enabled = true;
            _startCheckTime = Time.realtimeSinceStartup;
            _hitList.Clear();

            // Turns this object's local X axis to the caster's facing before the sweep starts.
            transform.right = role.rwDir;
            // The role and skill are latched once, so later fires keep the first caster. A caster
            // on team_0 puts this object on check_0, and a caster on any other layer puts it on
            // check_1.
            if (_role == null)
            {
                _role = role;
                if (_role.gameObject.layer == Ex.toInt(eLayer.team_0))
                {
                    this.gameObject.layer = Ex.toInt(eLayer.check_0);
                }
                else
                {
                    this.gameObject.layer = Ex.toInt(eLayer.check_1);
                }
            }

            if (_skill == null)
                _skill = skill;

            Ex.fmod_play(_sndHit, _role);
        }

        private void OnTriggerStay(Collider other)
        {
            // Uses real time, so game time scaling does not stretch the window. The collider is
            // switched off only when a contact arrives after the window has closed.
            if (Time.realtimeSinceStartup - _startCheckTime > _checkDuration)
            {
                _col.enabled = false;
                return;
            }

            // The ID is recorded before the role check, so colliders without a live role are also
            // ignored for the rest of the cast.
            var iid = other.GetInstanceID();
            if (_hitList.Contains(iid))
                return;
            _hitList.Add(iid);

            var target = other.GetComponent<Game_Role>();
            if (target == null || !target.rIsAlive)
                return;

            Game_RoleSkill.onHit(_role, target, _skill, 0f, default(Vector3), null);
        }
    }
}
