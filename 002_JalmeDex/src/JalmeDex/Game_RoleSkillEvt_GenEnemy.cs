/*
 * Spawns one monster, chosen at random from the pack, at the target's position and registers it
 * with GameRolesManager; it does nothing without a target or when Game_Level.rwInst is null.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_GenEnemy : Game_RoleSkillEvt
    {
        [SerializeField]
        private CommonCode.RandRefPack _monPack;
        [SerializeField]
        private MonType _monType;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (target == null)
            {
                return;
            }
            if (Game_Level.rwInst == null)
            {
                return;
            }
            var one = _monPack.randChoose();
            Vector3 pos = target.rTrans.position;
            GameRolesManager.reg(Game_Level.rwInst.genOneMon(pos, one, _monType));
        }
    }
}
