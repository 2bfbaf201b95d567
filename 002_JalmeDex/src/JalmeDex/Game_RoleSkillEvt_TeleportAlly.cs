/*
 * Gathers the caster's living summons and places them evenly around the caster at a fixed
 * distance, starting in the caster's facing direction. Each moved summon stops its action, drops
 * its AI target and has its grid refreshed. It can also receive a teleport effect and a buff.
 */
using CommonCode;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// 技能事件： 传送盟友
    /// </summary>
    public class Game_RoleSkillEvt_TeleportAlly : Game_RoleSkillEvt
    {
        #region Inspector
        /// <summary> 传送我方主体 表面上是一圈 实际上是一个圆弧:半径 </summary>
        [SerializeField]
        private float _summonDisToCaster = 4.5f;
        /// <summary> 召唤之后的 烟雾特效 </summary>
        [SerializeField]
        private CommonCode.RefGameObject _fxTeleport = default;
        /// <summary> 召唤之后的 特效Buff </summary>
        [SerializeField]
        private CommonCode.RefGameObject _buff = default;

        #endregion
        #region 属性
        #endregion
        #region Unity API

        #endregion
        #region 自定义API

        /// <summary>
        /// 处理buff的交互
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="role">buff的拥有者</param>
        /// <param name="skill">释放该buff的技能</param>
        /// <param name="target">技能的目标</param>
        /// <param name="exData">附加数据</param>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            HashSet<Game_Role> teamSelf = Game_ExFunc.getSelfTeam(role);
            List<Game_Role> roleTarget = new List<Game_Role>(16);
            foreach (var item in teamSelf)
            {
                // The caster itself and dead members are skipped, and only roles whose summoner is
                // the caster are moved.
                if (item == role || !item.rIsAlive)
                {
                    continue;
                }
                //是自己召唤过来的
                if(item.rwSummoner == role)
                {
                    roleTarget.Add(item);
                }
            }
            if (roleTarget.Count < 1)
            {
                return;
            }
            Vector3 pos = role.rTrans.position;
            Vector3 dir = role.rwDir;
            // Even spacing: four summons sit 90° apart, the first straight ahead and each next one
            // rotated by a further -90°, at _summonDisToCaster 4.5.
            float deltaAngle = 360f / roleTarget.Count;
            for (int i = 0; i < roleTarget.Count; i++)
            {
                Game_Role ally = roleTarget[i];
                if (i != 0)
                {
                    dir = dir.rotateY(-deltaAngle);
                }
                //施法者面向的方向 按 _summonDisToCaster 半径 依次排布位置
                Vector3 dest = pos + dir * _summonDisToCaster;
                //目标地点 处于不可选中的网格中
                if (Game_TileMap.getStandGrid(dest).isBlocked())
                {//投机取巧，全部召唤到一个位置 并 阻挡召唤后的移动 如果目标位置是不可移动的 则保留在原位置
                    // A blocked spot is replaced by findMovePos from the caster toward it, fitted
                    // onto the terrain; if that is still blocked the summon goes to the caster's
                    // own position, so several summons can share it.
                    dest = Game_ExFunc.findMovePos(pos, dest, 1f);
                    dest = Game_ExFunc.fitOnTerrain(dest, float.MinValue);
                    if (Game_TileMap.getStandGrid(dest).isBlocked())
                    {
                        dest = pos;//召唤后的目标位置还是不可行走，设置还原到原 位置
                    }
                }
                // Action and AI target are cleared so the summon does not carry on a move or
                // attack from its old spot.
                ally.actionStop();
                if (ally.rAi != null)
                {
                    ally.rAi.reTarget(null);
                }
                ally.rTrans.position = dest;
                // The grid record is refreshed because the position was set directly.
                ally.updateGrid();
                //释放视觉特效
                if (_fxTeleport.loaded != null)
                {
                    GameObject.Instantiate(_fxTeleport.loaded, dest, Quaternion.identity);
                }
                //释放buff
                if (_buff.loaded != null)
                {
                    // The buff is added with the caster and this skill as its source.
                    ally.addBuff(_buff.loaded, role, skill);
                }
            }
        }
        #endregion
        #region 逻辑
        #endregion
        #region 工具类 组件 子类 值/引用类型

        #endregion
    }
}
