/*
 * Applies configured buffs in response to a message, with no channel, cooldown or mana. `use`
 * takes the caster from message entry 1 and the target from entry 2. For each config with a loaded
 * buff, it gathers the picked role and, when a radius is set, roles of the picked role's side
 * around a centre role, optionally adding this role's enemies. It then gives the buff to each
 * living role gathered.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    // 战技buff组操作
    public class Game_RoleSkill_BuffOp : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private Game_RoleSkill_BuffOpCfg[] _opCfg;
        [SerializeField] private eChooseTarget _areaPosBase;  // 搜索范围的中心点
        [SerializeField] private bool _banSelf;         // 禁止施加给自己
        [SerializeField] private bool _onlySelf;        // 仅施加给自己
        [SerializeField] private bool _casterIsSelf;    // caster是自己
        [SerializeField] private bool _affectEnemyInCludeSelf;    // 是否影响自己的敌人(范围内)

        //判断技能当前可使用
        public override bool canUse()
        {
            return true;
        }

        // 是否是持续施法技能
        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Called with the role's message (name, caster, target, ...). Each config adds its buff to
        /// the picked role; with a radius prop every role of that side around the _areaPosBase role
        /// gets it too (and, with _affectEnemyInCludeSelf, this role's enemies in range).
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            Game_Role msgCaster = CommonCode.Ex.getVal<Game_Role>(msgData, 1, null);
            Game_Role msgTarget = CommonCode.Ex.getVal<Game_Role>(msgData, 2, null);
            // The buff source is the owning role when `_casterIsSelf` is set or the message has no
            // caster.
            Game_Role caster = _casterIsSelf || msgCaster == null ? _role : msgCaster;
            int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
            float time = Ex.getProp(rRunData, eRoleSkillPropType.buff_time);
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            Game_Role center = _areaPosBase == eChooseTarget.pick_caster ? msgCaster : msgTarget;

            // The set means a role found both as the pick and in the area gets the buff once per
            // config. It is cleared for each config.
            var targets = new System.Collections.Generic.HashSet<Game_Role>();
            foreach (var cfg in _opCfg)
            {
                if (cfg._addBuff == null || cfg._addBuff.loaded == null)
                    continue;
                targets.Clear();
                // `_onlySelf` overrides the config's target choice and also turns off the area
                // search below.
                Game_Role pick = _onlySelf ? _role : (cfg._target == eChooseTarget.pick_caster ? msgCaster : msgTarget);
                if (pick != null)
                    targets.Add(pick);
                // The area search needs a radius above 0.01 and a centre role from the message.
                if (!_onlySelf && radius > 0.01f && center != null)
                {
                    if (pick != null)
                        targets.UnionWith(getTargetListByArea(pick.getSelfLayerE(), radius, center.rTrans.position));
                    if (_affectEnemyInCludeSelf)
                        targets.UnionWith(getTargetListByArea(_role.getOppositeLayerE(), radius, center.rTrans.position));
                }
                foreach (var one in targets)
                {
                    if (one == null || !one.rIsAlive)
                        continue;
                    if (_banSelf && one == _role)
                        continue;
                    one.addBuff(cfg._addBuff.loaded, caster, this, power, time);
                }
            }
            return true;
        }
    }
}
