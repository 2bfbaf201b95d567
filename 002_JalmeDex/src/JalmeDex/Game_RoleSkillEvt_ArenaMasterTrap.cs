/*
 * Summons _trapNum traps on random free ground grids of the current map, each on a different cell.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     竞技场boss随机召唤很多陷阱
    /// </summary>
    public class Game_RoleSkillEvt_ArenaMasterTrap : Game_RoleSkillEvt
    {
        [SerializeField]
        int _trapNum = 20;

        HashSet<string> _trapUsedPos = new HashSet<string>();

        List<Game_Role> _trapList = new List<Game_Role>();

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The used-position set is reset on each fire, so positions are not reused within
            // one fire.
            _trapUsedPos.Clear();
            for (int i = 0; i < _trapNum; i++)
            {
                Game_TileMap_Grid grid = Game_Level.rwInst.rLastMap.randGetGroundGrid();

                Vector2I vec = grid.getGlbPos();

                string posKey = string.Format("{0}_{1}", vec.x, vec.y);

                // Rerolls while the grid holds an object or the cell was already used in this
                // fire, keyed as "x_y". The loop has no retry limit, so the map needs at least
                // _trapNum free ground grids.
                while (grid.rwObj != null || _trapUsedPos.Contains(posKey))
                {
                    grid = Game_Level.rwInst.rLastMap.randGetGroundGrid();

                    vec = grid.getGlbPos();

                    posKey = string.Format("{0}_{1}", vec.x, vec.y);
                }

                _trapUsedPos.Add(posKey);

                skill.forceSummon(grid.rCenterPos, null, true, eRoleSkill_FormType.none, false, false);
            }
        }

        void OnDestroy()
        {
            // Roles in _trapList are deleted when this component is destroyed.
            foreach (var one in _trapList)
            {
                if (one)
                {
                    one.del();
                }
            }
        }

        void addTrap(Game_Role trap)
        {
            _trapList.Add(trap);
        }
    }
}
