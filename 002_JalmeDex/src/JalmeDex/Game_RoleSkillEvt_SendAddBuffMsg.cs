/*
 * Turns a skill event into buff messages. _useType chooses the targets. Each live target within
 * reach gets a msg_on_addBuffEx notification, sent through the casting role with _buffMsgKey and
 * _addOverLap, and then a hit effect is spawned on it. Reach is worked out again for every target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 发送加buff的消息，一般是技能发给自己
    public class Game_RoleSkillEvt_SendAddBuffMsg : Game_RoleSkillEvt
    {
        public enum eUseType
        {
            Self,               // 使自己加buff
            Target,             // 使指定目标附加buff
            Friend,             // 使友方目标添加buff
            Enemy,              // 使敌方目标添加buff
        }

        [SerializeField]
        eUseType _useType;

        [SerializeField]
        string _buffMsgKey;
        [SerializeField]
        int _addOverLap;
        [SerializeField]
        KeyRefGameObj[] _hitFx;

        [SerializeField]
        bool _fitScale;

        // eat_
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // 选择效果目标
            List<Game_Role> targets = new List<Game_Role>();
            if(_useType == eUseType.Self)
            {
                targets.Add(role);
            }
            else if (_useType == eUseType.Target)
            {
                // target may be null here; the loop below skips null and dead entries.
                targets.Add(target);
            }
            else if (_useType == eUseType.Friend)
            {
                // A role on the team_0 layer counts as team 0, and a role on any other layer
                // counts as team 1, so Friend takes rTeam_1 for such a role.
                targets.AddRange(role.gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1);
            }
            else
            {
                targets.AddRange(role.gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_1 : GameRolesManager.rTeam_0);
            }

            // 距离验证
            foreach(var t in targets)
            {
                if (t == null || !t.rIsAlive) continue;
                // Distance is measured on the ground plane only, with y zeroed, and compared
                // squared. Example: a skill atkDis of 0 falls back to the role's atkDis 3, and
                // collision sizes 0.5 and 0.5 raise it to 4. A target 4.5 away gives 20.25 > 16
                // and is skipped. Reach never drops below 1.
                Vector3 dis = t.rTrans.position - role.rTrans.position;
                dis.y = 0;
                float dis_sqr = dis.sqrMagnitude;
                float atkDis = skill.rRunData.getProp(eRoleSkillPropType.atkDis);
                atkDis = atkDis > 0.1f ? atkDis : role.getFData().getProp(eRolePropType.atkDis, role);
                atkDis += role.rMisc._colSize + t.rMisc._colSize;
                atkDis = Mathf.Max(1f, atkDis);
                if (dis_sqr > atkDis * atkDis)
                    continue;

                role.notify("msg_on_addBuffEx", role, t, skill, _buffMsgKey, _addOverLap);

                RefGameObject fx = null;
                // A random configured hit effect is used first, and the skill's own hit effect
                // otherwise; either one then goes through getRepFx.
                if (_hitFx.Length > 0)
                    fx = _hitFx.randGet((KeyRefGameObj)null)._val;
                else
                    fx = skill.getRepHitFx();
                fx = skill.getRepFx(fx);
                Vector3 hitPos = t.rHitPos;

                if (_fitScale)
                {
                    Game_ExFunc.instFxHit(fx, t, role, null);
                }
                else
                {
                    //instantiate hit fx
                    GameObject fo = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(fx, hitPos);
                    Game_Fx cFx = fo == null ? null : fo.GetComponent<Game_Fx>();
                    if(cFx != null)
                    {
                        cFx.setDir(role.rwDir);
                    }
                }
            }
        }
    }
}
