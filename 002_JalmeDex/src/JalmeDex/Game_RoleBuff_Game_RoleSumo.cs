/*
 * Sumo buff: on first activation it gives the role the "sumo" skill-immune tag, subscribes to the
 * role's hit-fly finish events and records the role's fly height x. A normal landing with no stand
 * grid under the role kills it. A slip landing puts the recorded fly height x back. OnDestroy
 * undoes the registration only if it was made.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class SumoBuffFlyDis
    {
        public float damage = 100;
        public float mul = 1;
    }
    public class GAme_RoleSumoBuff : Game_RoleBuff_Sp
    {
        private const string TAG = "sumo";

        [Tooltip("是否忽略玩家，用于测试")] public bool ignorePlayer;
        public SumoBuffFlyDis[] flyDisSet = new SumoBuffFlyDis[0];
        [Header("与vals的DefHitPower意思一致")]
        public Vector4 hitPower;

        private Game_Role _role;
        private bool _hasAdd;
        private float _oldFlyX;

        /// <summary>
        /// Scans flyDisSet in array order and returns the mul of the first entry whose threshold is
        /// at least the damage, so thresholds need ascending order. Past every threshold the last
        /// entry's mul applies, and an empty set gives 1. With {100,1},{300,2}: damage 50 gives 1,
        /// 150 gives 2 and 500 gives 2.
        /// </summary>
        private float GetFlyDisMul(float damage)
        {
            for(int i=0;i<flyDisSet.Length;i++)
            {
                var val = flyDisSet[i];
                if (damage <= val.damage)
                {
                    return val.mul;
                }
            }

            if (flyDisSet.Length > 0)
            {
                return flyDisSet[flyDisSet.Length - 1].mul;
            }
            return 1;
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
            _role = baseBuff.rRole;
             if(_role != null)
             {
                // _hasAdd stops repeated activations from adding the cell, tag and handlers twice;
                // only OnDestroy clears it.
                if (bActive && !_hasAdd)
                {
                    _role.addCell(this);

                    _role.addTagInSkillImmuneDic(TAG);
                    _role.onFinishHitFly += OnHitGround;
                    _role.onFinishHitFlySlip += OnHitSlipGround;
                    _oldFlyX = _role.rMisc._flyHeight.x;
                    _hasAdd = true;
                }
            }
        }

        private void OnHitGround(Game_RoleSkill skill)
        {
            if(_role == null || !_role.rIsAlive)
            {
                return;
            }

            // With no stand grid under the landing position, HP is forced to 0 and death is
            // processed. The skill's role is credited as killer, or none when the skill is null.
            if(Game_TileMap.getStandGrid(_role.transform.position) == null)
            {
                Ex.setProp(_role.getFData(false), eRolePropType.rtHp, 0);
                Game_Role killer = null;
                if(skill != null)
                {
                    killer = skill.rRole;
                }

                Game_Event.processDead(killer, _role, skill);
            }
        }

        private void OnHitSlipGround(Game_RoleSkill skill)
        {
            if (_role == null || !_role.rIsAlive)
            {
                return;
            }

            _role.rMisc._flyHeight.x = _oldFlyX;
        }

        private void OnDestroy()
        {
            if (_hasAdd)
            {
                if (_role != null)
                {
                    _role.removeCell(this);
                    _role.removeTagInSkillImmuneDic(TAG);
                    _role.onFinishHitFly -= OnHitGround;
                    _role.onFinishHitFlySlip -= OnHitSlipGround;
                }
                _hasAdd = false;
            }
        }
    }
}
