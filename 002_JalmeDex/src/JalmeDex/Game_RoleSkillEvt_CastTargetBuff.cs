/*
 * Buffs living roles within the skill's radius around the role, sends a projectile effect flying
 * from each of them back to the role, and then buffs the role itself. fire gathers targets from
 * the opposing layer, plus the same layer when _allowedFriend is set, and gives each every target
 * buff and an fxShow flight. Shortly before the flights end, a delayed call gives the role every
 * caster buff and shows a hit effect that follows the role for 0.3 seconds.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 对一定范围内的敌人添加buff,自己可以加特定buff
    /// </summary>
    public class Game_RoleSkillEvt_CastTargetBuff : Game_RoleSkillEvt
    {
        [SerializeField]
        RefGameObject[] _casterBuffCfg;
        [SerializeField]
        RefGameObject[] _targetBuffCfg;
        [SerializeField]
        RefGameObject _fxPfb;
        [SerializeField]
        RefGameObject _hitfxPfb;
        [SerializeField]
        private AnimationCurve _flySpeedCurve;
        [SerializeField]
        private float _flyHeight;//飞行最高高度
        [SerializeField]
        private AnimationCurve _flyHeightCurve;
        [SerializeField]
        private float _flyTime;
        [SerializeField]
        private bool _allowedFriend;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Target buffs name castRole, which falls back to the skill's role, as their source,
            // while the search center, the flights and the caster buffs use role directly.
            Game_Role castRole = role ?? skill.rRole;
            // Radius, bonus buff time and power are read once, so every target and the caster get
            // the same values.
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            float exBuffTime = skill.rRunData.getProp(eRoleSkillPropType.buff_time, true);
            int power = skill.rRunData.getPropInt(eRoleSkillPropType.power, true);
            List<Game_Role> targetList = new List<Game_Role>(8);
            Vector3 center = role.rTrans.position;
            var rolelist = new List<Game_Role>();
            if (_allowedFriend)
            {
                rolelist.AddRange(skill.getTargetListByArea(Game_ExFunc.getSelfLayerE(castRole), radius, center));
            }
            rolelist.AddRange(skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(castRole), radius, center));
            if (rolelist.Count > 0)
            {
                foreach (var one in rolelist)
                {
                    // Only when same-layer roles are searched can the role find itself, so it is
                    // skipped only in that case.
                    if (_allowedFriend && one == role)
                    {
                        continue;
                    }
                    if (one == null || !one.rIsAlive)
                    {
                        continue;
                    }
                    targetList.Add(one);
                }
            }
            if (targetList.Count > 0)
            {
                targetList.ForEach(one =>
                {
                    foreach (var item in _targetBuffCfg)
                    {
                        one.addBuff(item.loaded, castRole, skill, power, exBuffTime);
                    }
                    fxShow(skill, role, one);
                });
                // The caster buffs land 0.1 seconds before the flights finish; with _flyTime 0.5
                // they are applied after 0.4 seconds.
                CommonCode.Ex.delayCall(this, _flyTime - 0.1f, () =>
                {
                    foreach (var item in _casterBuffCfg)
                    {
                        // Each caster buff receives the full targetList as exData.
                        role.addBuff(item.loaded, role, skill, power, exBuffTime, exData: targetList);
                    }
                    if (_hitfxPfb.loaded != null)
                    {
                        var pfb = skill.getRepFx(_hitfxPfb);
                        var fx = GameObject.Instantiate(pfb.loaded, role.rCenterPos, Quaternion.identity).GetComponent<Game_Fx>();
                        // The 0-to-1 tween only serves as a per-frame driver for 0.3 seconds: its
                        // setter ignores the value and keeps the effect on the role's center, and
                        // completion ends the effect.
                        DOTween.To(() =>
                        {
                            return 0;
                        }, (val) =>
                        {
                            fx.transform.position = role.rCenterPos;
                        }, 1, 0.3f).OnComplete(() =>
                        {
                            fx.end();
                        });
                    }
                });
            }
        }

        private void fxShow(Game_RoleSkill skill, Game_Role role, Game_Role target)
        {
            // Each flight starts at the target's hit position and heads back to the role.
            Vector3 startPos = target.rHitPos;
            var pfb = skill.getRepFx(_fxPfb);
            var fx = GameObject.Instantiate(pfb.loaded, startPos, Quaternion.identity).GetComponent<Game_Fx>();
            Vector3 backPos = role.rCenterPos;
            DOTween.To(() =>
            {
                return 0;
            }, (val) =>
            {
                // The end point is re-read from the role every frame, so the flight follows a
                // moving role.
                if (role != null)
                {
                    backPos = role.rCenterPos;
                }
                // The speed curve sets how far along the straight line the effect is at each
                // moment; the next line then replaces only y using the height curve.
                Vector3 pos = startPos + (backPos - startPos) * _flySpeedCurve.Evaluate(val);
                // Example: start y 0, role center y 1 and a height curve value of 1.5 at
                // mid-flight put the effect at y 1.5, above the end point.
                pos.y = startPos.y + (backPos.y - startPos.y) * _flyHeightCurve.Evaluate(val);
                fx.transform.position = pos;
            }, 1, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
                {
                    // The flight effect is destroyed outright rather than ended, and only if it
                    // still exists.
                    if (fx != null)
                    {
                        GameObject.Destroy(fx.gameObject);
                    }
                });
        }
    }
}
