/*
 * Hits a number of enemies chosen at random inside the skill's radius around the caster. It
 * gathers every enemy in range, keeps at most _hitNum of them, and gives each one the hit sound at
 * its position plus an onHit carrying the configured effect.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Solo忍者ult_w-18  影-分身
    /// 随机范围内指定数量角色
    /// </summary>
    public class Game_RoleSkillEvt_HitRandomTarget : Game_RoleSkillEvt
    {
        [SerializeField] private int _hitNum = 1;
        [SerializeField] private RefGameObject _hitFx;
        [SerializeField] private bool _fitOnTerrain;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;
            Ex.fmod_play(_sndShout, role);

            var enemyLayer = Game_ExFunc.getOppositeLayerE(role);
            var centerPos = role.rTrans.position;
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            var targets = skill.getTargetListByArea(enemyLayer, radius, centerPos);

            if (targets == null || targets.Length == 0)
                return;

            // If there are no more targets than _hitNum, all of them are used as found. Otherwise
            // a random subset is taken, so 5 enemies with a _hitNum of 2 yields 2 random ones.
            var needTargets = targets.Length <= _hitNum ? targets : Game_ExFunc.getRandItems(targets, _hitNum);

            foreach (var item in needTargets)
            {
                // Stealthed or null picks are skipped and not replaced, so fewer than _hitNum may
                // actually be hit.
                if (item == null || item.rwStealth)
                    continue;
                Ex.fmod_play(_sndHit, role, item.rHitPos);
                Game_RoleSkill.onHit(role, item, skill, default, role.rwDir, _hitFx);
            }
        }
    }
}
