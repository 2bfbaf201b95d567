using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 根据成数相同的buff加buff
    ///监听被召唤技能的key获得等级ex
    /// </summary>
    public partial class Game_RoleSkillEvt_AddBuffWithData : Game_RoleSkillEvt
    {
        [SerializeField]
        eChooseTarget _withRole;

        [SerializeField]
        eAddBuffWithDateType _eAddBuffWithDateType;

        [SerializeField]
        RefGameObject _buffPfb;

        [SerializeField]
        RefGameObject _hitFxPfb;

        [SerializeField]
        string _withBuffTag;

        [SerializeField]
        bool _allTeam;

        [SerializeField]
        bool _overLapSetTargetNum;

        Game_Role _role;
        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }


        /// <summary>
        /// Counts buffs whose tag contains _withBuffTag as a whole word; the count becomes the
        /// stack level.
        /// </summary>
        void addBuffWithBuffTagList(Game_Role role)
        {
            int overlapLv = 0;

            foreach (DictionaryEntry dr in role.getBuffs())
            {
                Game_RoleBuff buff = dr.Value as Game_RoleBuff;

                if (buff && buff.rBuffTag.hasMatchWords(_withBuffTag, ' '))
                {
                    overlapLv += 1;
                }
            }

            // A count of 0 neither adds nor removes the buff, so an existing one keeps its old
            // level.
            if (overlapLv > 0)
            {
                //如果有本buff则刷新这个buff
                Game_RoleBuff buff = role.hasBuff(_buffPfb.rResName);
                if (buff)
                {
                    // An existing buff is refreshed and its level set to the count, not added to
                    // it.
                    buff.refreshTime();
                    buff.wOverlapLv = overlapLv;
                    return;
                }

                role.addBuff(_buffPfb.loaded, role, _skill, exOverLap: overlapLv);
            }
        }
    }
}
