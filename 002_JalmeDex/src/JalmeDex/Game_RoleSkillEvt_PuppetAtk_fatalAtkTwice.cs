/*
 * Puppet attack that, after the base direction update, also records each new puppet direction in a
 * Game_RoleSkillEvt_Sp_FatalTwice on the same object, when one is present.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_PuppetAtk_fatalAtkTwice: Game_RoleSkillEvt_PuppetAtk
    {
        protected override void reCalDir(Vector3 puppetPos, Vector3 targetPos)
        {
            base.reCalDir(puppetPos, targetPos);
            
            var skillEvt = transform.GetComponent<Game_RoleSkillEvt_Sp_FatalTwice>();
            if (skillEvt != null)
            {
                skillEvt._dirLists.Add(_puppetDir);
            }
        }
    }
}
