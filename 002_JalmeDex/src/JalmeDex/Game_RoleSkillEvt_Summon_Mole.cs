/*
 * Spawns summons out of mole holes. Each fire cancels the previous spawning coroutine and starts a
 * new one. That coroutine waits one frame, then makes the configured number of summons, removing
 * the oldest when at the cap. Each summon is placed at a fresh hole's position and linked to that
 * hole.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Summon_Mole : Game_RoleSkillEvt_Summon
    {
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_skill == null)
            {
                // The skill component is looked up lazily on the first fire.
                _skill = GetComponent<Game_RoleSkill>();
            }
            StopAllCoroutines();
            StartCoroutine(coSummon(key, role, target, skill));
        }

        IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // Unlike the other summon types, the cap is not passed through max(1) and does not
            // limit the per-cast count.
            var summonMax = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon);
            var summonPerCast = _summonPerCast.max(1) + Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon_num);
            _summonPerTotal = summonPerCast;
            yield return null;
            reListSummons();
            for (int i = 0; i < summonPerCast; i++)
            {
                if (this._summonList.First != null && this._summonList.Count >= summonMax)
                {
                    var summon = this._summonList.First.Value;
                    this._summonList.RemoveFirst();
                    if (summon != null)
                    {
                        summon.del();
                    }
                }
                if (role == null || !role.rIsAlive)
                {
                    break;
                }
                var portal = Game_RoleSkill_MoleBossHole.getNewHole();
                // The new summon and the hole are passed to updateHole together, with the summon
                // placed at the hole's position.
                Game_RoleSkill_MoleBossHole.updateHole(createNewSummon(portal.transform.position, role, skill), portal);
                if (this.rEnterInv > 0)
                {
                    yield return new WaitForSeconds(this.rEnterInv);
                }
            }
        }
    }
}
