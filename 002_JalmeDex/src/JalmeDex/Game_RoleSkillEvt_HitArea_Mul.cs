/*
 * Fires a series of widening area hits centred on the caster's ground position. fire reads the hit
 * count and the full radius from the skill's run data and queues one delayed callback per hit,
 * spaced _timeInv seconds apart. Each callback plays the hit sound, spawns the area effect and
 * damages everything inside the current radius. It then grows that radius by one step. All the
 * callbacks capture the same radius variable, so each one uses the value left by the one before
 * it.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// ult_w-14
    /// 控制多次伤害间隔
    /// </summary>
    public class Game_RoleSkillEvt_HitArea_Mul : Game_RoleSkillEvt
    {
        /// <summary>
        /// Seconds between successive hits: hit i is scheduled at i * _timeInv.
        /// </summary>
        [SerializeField] private float _timeInv;   // 每次事件调用的间隔
        [SerializeField] private CommonCode.RefGameObject _skillFx;
        [SerializeField] private CommonCode.RefGameObject _hitFx;

        [SerializeField] private Game_RoleAudio _sndHit;

        private float _fxWide = 3f;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null)
                return;

            var num = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul, true);
            var radis = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            // This is the radius step per hit. With a radius of 6 and 3 hits the step is 2, so the
            // hits reach 2, 4 and 6.
            var disInv = radis / num;

            // The ground position and the enemy layer are captured once, at fire time, so later
            // hits stay centred where the caster stood.
            Vector3 hitGroundPos = Game_ExFunc.fitOnTerrain(role.rTrans.position);
            int checkLayer = Game_ExFunc.getOppositeLayer(role);

            var stamp = 0f;
            // Start at the first step. The lambdas share this variable rather than copying it,
            // which is what makes each ring larger than the last.
            radis = disInv;
            for (int i = 0; i < num; i++)
            {
                CommonCode.Ex.delayCall(this, stamp, () =>
                {
                    Ex.fmod_play(_sndHit, role);
                    showSkillFx(radis, hitGroundPos, skill);
                    checkArea(hitGroundPos, radis, checkLayer, role, skill);
                    radis += disInv;

                });

                stamp = stamp + _timeInv;
            }
        }

        private void showSkillFx(float radius, Vector3 pos, Game_RoleSkill skill)
        {
            var skillFx = skill.getRepFx(_skillFx);
            if (skillFx.loaded != null)
            {
                Game_ExFunc.instFxAOE(skillFx.loaded, radius, pos);
            }
        }

        private void checkArea(Vector3 pos, float radius, int checkLayer, Game_Role caster, Game_RoleSkill skill)
        {
            if (caster == null || !caster.rIsAlive)
                return;

            if (skill == null)
                return;

            // Use this event's own hit effect when its prefab is loaded; otherwise fall back to
            // the skill's replaceable hit effect.
            var pfbFx = _hitFx.loaded != null ? _hitFx : skill.getRepHitFx();
            Action<Game_Role, Game_Role[]> doHit = (target, hitList) =>
            {
                var damage = skill.getOverlapDamage(hitList.Length);
                var dir = target.rTrans.position - pos;
                // A target standing exactly on the centre has no direction from it, so the
                // caster's facing is used instead.
                if (dir == Vector3.zero)
                    dir = caster.rwDir;
                Game_RoleSkill.onHit(caster, target, skill, damage, dir, pfbFx);
            };
            skill.checkArea(caster, radius, pos, null, doHit);
        }
    }
}
