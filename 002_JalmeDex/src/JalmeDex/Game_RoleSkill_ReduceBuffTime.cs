using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Only its settings and the checks below are defined: always usable, and not an action skill.
    /// </summary>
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

        

        #endregion
        
    }
}
