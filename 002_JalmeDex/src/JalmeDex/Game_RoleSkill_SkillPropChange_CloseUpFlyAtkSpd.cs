/*
 * Scales the inherited property change by how close the nearest opposing role is. Each _nearPerDis
 * of distance inside _nearStartDis adds one stack, boosted by the skill's _power_x.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_SkillPropChange_CloseUpFlyAtkSpd : Game_RoleSkill_SkillPropChange
    {
        [SerializeField]
        private float _nearStartDis = 6;

        [SerializeField]
        private float _nearPerDis = 1;
        public override int getOverlap(params object[] data)
        {
            int resPower = 0;
            Game_Role closestRole = Game_ExFunc.getRole_closest(_role.rTrans.position, Game_ExFunc.getOppositeLayerE(_role));
            if(closestRole == null)
            {
                return resPower;
            }
            float distance = Vector3.Distance(_role.rTrans.position, closestRole.rTrans.position);

            if (distance < _nearStartDis)
            {
                // For example, start 6, per 1, distance 2.5 and _power_x 0 give 3.5, truncated to
                // 3. A distance at or beyond 6 gives 0.
                resPower = (int)((_nearStartDis - distance) / _nearPerDis * (1 + GetRtSkillBuffMod(null)._power_x ) );
            }
            return resPower;
        }
    }
}
