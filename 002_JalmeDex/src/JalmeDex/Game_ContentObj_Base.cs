/*
 * Base for placed scene objects that damage and buff roles. Start launches the virtual coRun
 * coroutine, and derived types override it to find targets, pass them through defCheckCondition
 * and then hitRole. Awake and OnDestroy register and remove the object with Glb. hitRole applies
 * damage either as a flat amount or as a fraction of max hp. It then handles death, or adds the
 * configured buffs to a role that survives.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class Game_ContentObj_Base : MonoBehaviour
    {
        [SerializeField] protected string _gameName;
        [SerializeField, Multiline] protected string _desc;
        [SerializeField] protected bool _affectTeam0 = true;
        [SerializeField] protected bool _affectTeam1 = false;
        [SerializeField] protected float _damage = 0.1f;
        [SerializeField] protected RefGameObject _fxHit;
        [SerializeField] protected RefGameObject _trigFxPfb = null;
        [SerializeField] protected RefGameObject[] _addBuffs;
        [FMODUnity.EventRef, SerializeField] protected string _sndHit;
        [SerializeField] protected bool m_isCheckIgnoreDamage = true;
        public Action<Game_ContentObj_Base> _onTrigger;
        /// <summary>
        /// These are the role types that defCheckCondition rejects; the list is public and
        /// writable, so other code can change which types are excluded.
        /// </summary>
        public List<eRoleType> rwBanRoleTypes = new List<eRoleType>() { eRoleType.trap, eRoleType.portal, eRoleType.spellDust };
        protected bool _hitTarget;
        /// <summary>
        /// Returns false for a banned role type, and for a role flagged to ignore damage when
        /// m_isCheckIgnoreDamage is set; otherwise returns true.
        /// </summary>
        public bool defCheckCondition(Game_Role checkRole)
        {
            foreach (var eRoleType in rwBanRoleTypes)
                if (checkRole.rMisc._roleType == eRoleType)
                    return false;

            if (m_isCheckIgnoreDamage) if (checkRole.rwIgnoreDamage) return false;

            return true;
        }
        void Awake()
        {
            Glb.gcReg(gameObject);
        }
        private void OnDestroy()
        {
            Glb.gcRemove(gameObject);
        }

        private void Start()
        {
            StartCoroutine(coRun());
        }
        protected virtual IEnumerator coRun()
        {
            yield return null;
        }

        public virtual void forceTrigger(Game_Role target)
        {
        }

        protected virtual void hitRole(Game_Role hitOne)
        {
            // The global flag stops everything here, before the trigger callback runs.
            if (Game_GlbRtData._gStopCalDamage) return;
            if (_onTrigger != null) _onTrigger.Invoke(this);
            float hpBefore = hitOne.getFData().getProp(eRolePropType.rtHp, hitOne);
            float hpAfter = 0;
            float dmg = _damage;
            if (_damage > 0 && !hitOne.rFinalSpStatus[(int)eRoleSpStatusPropType.ignoreTrapDamage]._val.Equals("1"))
            {
                // A damage value below 1 is read as a fraction of the role's hp property, so 0.1
                // on a role with 500 hp deals 50; values of 1 or more are flat.
                if (_damage < 1)
                {
                    dmg = hitOne.getFData().getProp(eRolePropType.hp, hitOne) * _damage;
                }
                Game_ExFunc.popHitMsg((-dmg).ToString("+#0;-#0"), hitOne.rHitPos, Vals.Inst._damageColor.getVal<Color>(0, Color.white), -hitOne.rwDir, hitOne);
                // The popup shows damage before shields, while the hp actually removed is what
                // remains after calHpShieldAffect.
                dmg = Game_Event.calHpShieldAffect(dmg, hitOne.getFData(), hitOne);
                hpAfter = hpBefore - dmg;
                hitOne.getFData().setProp(eRolePropType.rtHp, hpAfter);
            }
            // Dead roles receive no buffs, and when checkDeadSkillTrigger returns true the kill
            // and the kill event are skipped.
            if (!hitOne.rIsAlive)
            {
                if (!hitOne.checkDeadSkillTrigger(true, Vector3.up * 20))
                {
                    hitOne.kill(Vector3.up * 20, eKillType.pierce);
                    Game_Event.onRoleKilled(null, hitOne, 0, eDamageType.anyType, null);
                }
                return;
            }
            foreach (RefGameObject pfb in _addBuffs)
            {
                hitOne.addBuff(pfb.loaded, hitOne);
            }
        }
    }
}
