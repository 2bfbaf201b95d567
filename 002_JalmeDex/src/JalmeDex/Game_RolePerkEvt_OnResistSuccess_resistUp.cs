/*
 * Grants its role a resist-type buff whenever an opposing role resists something during one of the
 * role's skill casts. When a cast starts, it fetches the opposing team and subscribes to the
 * resist-success event of each living member. When the skill finishes, it unsubscribes from that
 * same stored set. _oppositeTeam holds the set from the latest cast so that finish detaches from
 * those roles.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RolePerkEvt_OnResistSuccess_resistUp : MonoBehaviour, IPerkEvt
    {
        [SerializeField] 
        private RefGameObject _resistFaintBuff;
        [SerializeField]
        private RefGameObject _resistForceBuff;
        [SerializeField]
        private RefGameObject _resistHitFlyBuff;
        [SerializeField]
        private RefGameObject _resistHitPushBuff;
        [SerializeField]
        private RefGameObject _resistFireBuff;
        [SerializeField]
        private RefGameObject _resistIceBuff;
        [SerializeField]
        private RefGameObject _resistThunderBuff;
        [SerializeField]
        private RefGameObject _resistPoisonBuff;

        private Game_Role _role;
        private Game_RoleSkill _skill;

        /// <summary>
        /// Replaced on every cast; finish reads whichever set the most recent cast stored.
        /// </summary>
        private HashSet<Game_Role> _oppositeTeam;
        public void IaddEvt(Game_Role role, Game_RoleSkill skill)
        {
            _role = role;
            _skill = skill;

            _role.rEvtManager._onCastSkill += castSkillEvt;
            _role.rEvtManager._onFinishSkill += finishSkillEvt;
        }

        public void IremoveEvt()
        {
            _role.rEvtManager._onCastSkill -= castSkillEvt;
            _role.rEvtManager._onFinishSkill -= finishSkillEvt;
        }
        private void castSkillEvt(Game_RoleSkill skill)
        {
            _oppositeTeam = Game_ExFunc.getOppositeTeam(_role);
            if (_oppositeTeam == null) return;
            foreach (Game_Role role in _oppositeTeam)
            {
                // Null or dead members are skipped and get no handler.
                if (role != null && role.rIsAlive)
                {
                    role.rEvtManager._onResistSuccess += evt;
                }
            }
        }
        private void finishSkillEvt(Game_RoleSkill skill)
        {
            if (_oppositeTeam == null) return;
            foreach (Game_Role role in _oppositeTeam)
            {
                // Applies the same living check as at cast time, evaluated at finish.
                if (role != null && role.rIsAlive)
                {
                    role.rEvtManager._onResistSuccess -= evt;
                }
            }
        }
        /// <summary>
        /// The role that resisted is not passed, so each resist by any watched role buffs this role
        /// once, with the buff chosen by getPfb.
        /// </summary>
        private void evt(eRolePropType type)
        {
            _role.addBuff(getPfb(type), _role, _skill, 0, 0, true, false, 0, false, null);
        }
        /// <summary>
        /// Maps each of the eight resist types to its serialized prefab; any other type gives null.
        /// </summary>
        private GameObject getPfb(eRolePropType type)
        {
            switch (type)
            {
                case eRolePropType.resistFaint: return _resistFaintBuff.loaded;
                case eRolePropType.resistForce: return _resistForceBuff.loaded;
                case eRolePropType.resistHitPush: return _resistHitPushBuff.loaded;
                case eRolePropType.resistHitFly: return _resistHitFlyBuff.loaded;
                case eRolePropType.resistFire: return _resistFireBuff.loaded;
                case eRolePropType.resistIce: return _resistIceBuff.loaded;
                case eRolePropType.resistThunder: return _resistThunderBuff.loaded;
                case eRolePropType.resistPoison: return _resistPoisonBuff.loaded;

                default: return null;
            }
        }
    }
}
