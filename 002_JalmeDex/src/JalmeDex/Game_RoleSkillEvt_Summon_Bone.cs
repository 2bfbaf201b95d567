/*
 * Spawns summons one at a time at a named bone of the caster, removing the oldest once the summon
 * cap is reached. fire restarts the spawning coroutine. The coroutine waits one frame, works out
 * the count and a standable spot, refreshes the inherited _summonList, then loops. Each pass
 * removes the oldest summon if at the cap, creates a new one, and waits rEnterInv between spawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 召唤（骨骼位置,召唤到技能最大）
    public class Game_RoleSkillEvt_Summon_Bone : Game_RoleSkillEvt_Summon
    {
        [SerializeField] private string _boneName;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (null == _skill)
                _skill = GetComponent<Game_RoleSkill>();

            // A new fire cancels any spawn sequence still running, so its remaining summons are
            // never created.
            StopAllCoroutines();
            StartCoroutine(coSummon(key, role, target, skill));
        }

        IEnumerator coSummon(string key, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            // The cap is read before the one-frame wait; the per-cast count after it.
            int summonMax = skill.rRunData.getPropInt(eRoleSkillPropType.summon);

            // 逐个召唤
            yield return null;
            // With _summonPerCast 0 and summon_num 2, this gives max(0,1)+2 = 3 summons.
            int summonPerCast = CommonCode.Ex.max(_summonPerCast, 1) + skill.rRunData.getPropInt(eRoleSkillPropType.summon_num);
            _summonPerTotal = summonPerCast;

            // Fallback chain: bone position, then a move position from the caster toward it, then
            // the caster's own position.
            Vector3 summonPos = Game_ExFunc.fitOnTerrain(role.getBonePos(_boneName, 0f));
            if (Ex.isBlocked(Game_TileMap.getStandGrid(summonPos)))
            {
                summonPos = Game_ExFunc.findMovePos(role.rTrans.position, summonPos);
                summonPos = Game_ExFunc.fitOnTerrain(summonPos);

                if (Ex.isBlocked(Game_TileMap.getStandGrid(summonPos)))
                {
                    summonPos = Game_ExFunc.fitOnTerrain(role.rTrans.position);
                }
            }  

            reListSummons();

            for (int t = 0; t < summonPerCast; t++)
            {
                //召唤数量控制
                if (_summonList.First != null && _summonList.Count >= summonMax)
                {
                    // _summonList is ordered oldest first, so the cap evicts the earliest summon.
                    Game_Role delRole = _summonList.First.Value; _summonList.RemoveFirst();
                    if (null != delRole)
                    {
                        if (CommonCode.Ex.isNotNull(_summonEndClip))
                        {
                            // With an end clip, the AI is turned off and actions stopped so the
                            // clip can play, and deletion waits for it to complete.
                            if (delRole.rAi != null)
                                delRole.rAi.to(false);

                            delRole.actionStop();

                            delRole.changeAni(_summonEndClip, false).Complete += (e) =>
                             {
                                 if (delRole != null)
                                     delRole.del();
                             };
                        }
                        else
                        {
                            delRole.del();
                        }
                    }
                }

                // A caster dying mid-sequence stops spawning after any eviction in that pass.
                if (null == role || !role.rIsAlive) break;

                createNewSummon(summonPos, role, skill);

                if(rEnterInv > 0)
                    yield return new WaitForSeconds(rEnterInv);
            }
        }
    }
}
