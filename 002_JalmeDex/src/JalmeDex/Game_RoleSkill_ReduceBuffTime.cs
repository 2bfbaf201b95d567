/*
 * A non-action skill that is always usable. Each use call shortens the remaining time of the
 * picked role's buffs whose tag matches _affectBuffTag, and does nothing for a missing or dead
 * role.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_ReduceBuffTime : Game_RoleSkill
    {
        #region define

        [SerializeField, Header("------")]
        eChooseTarget _pickRole;

        [SerializeField]
        string _affectBuffTag;

        [SerializeField]
        float _reduceTime;
        
        [SerializeField]
        private bool _useDTime = true;
        #endregion

        #region interface
        public override bool canUse()
        {
            return true;
        }


        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Shortens the time left of every buff whose tag matches _affectBuffTag on the picked role
        /// of the message (caster or target); with _useDTime the reduction is per second.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // Message slot 1 holds the caster and slot 2 the target; every choice other than
            // pick_caster reads slot 2.
            Game_Role role = CommonCode.Ex.getVal<Game_Role>(msgData, _pickRole == eChooseTarget.pick_caster ? 1 : 2, null);
            if (role == null || !role.rIsAlive)
                return false;
            // Example: _reduceTime 2 with a 0.05 s frame removes 0.1 s per call, so calling it
            // every frame removes 2 s per second.
            float reduce = _useDTime ? _reduceTime * Glb.rGameDTime : _reduceTime;
            foreach (System.Collections.DictionaryEntry one in role.getBuffs())
            {
                var buff = one.Value as Game_RoleBuff;
                if (buff == null || !buff.rBuffTag.hasMatchWords(_affectBuffTag))
                    continue;
                // Remaining time is clamped at zero and never goes negative.
                buff.wTimeLeft = Mathf.Max(0f, buff.rTimeLeft - reduce);
            }
            return true;
        }

        

        #endregion
        
    }
}
