/*
 * On any incoming key, picks one random opposing role within the skill's attack distance of the
 * caller's position. Roles carrying any banned buff are skipped. It then fires the output key at
 * that role, passing the same extra data.
 */
using System;
using CommonCode;
using JalmeDex;
using System.Linq;
using UnityEngine;

public class Game_RoleSkillEvt_RndTarget : Game_RoleSkillEvt
{
    [SerializeField, Sirenix.OdinInspector.LabelText("输出binding key")]
    private string _fire;

    [SerializeField, Sirenix.OdinInspector.LabelText("忽略带有此BUFF的目标")]
    private string[] _banBuffs;

    public override void fire(string key, Game_Role role, Game_Role target,
                              Game_RoleSkill skill, params object[] exData)
    {
        // Exceptions are logged and do not reach the caller of fire.
        try
        {
            if (string.IsNullOrEmpty(this._fire))
            {
                return;
            }

            // ToList gives a list that the buff filter can shrink in place.
            var targets = skill.getTargetListByArea(role.getOppositeLayerE(), skill.getAtkDis(), role.rTrans.position)
                               .ToList();

            TargetFilterUtils.FilterTargetsWithBanBuffsAnyOf(targets, _banBuffs);

            if (targets.Count == 0)
            {
                return;
            }

            skill.fireEvts(key: this._fire, role: role, target: targets.randGet(), skill: skill, exData: exData);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
