/*
 * Places trap objects on each fire and keeps no more than the summon prop's count alive,
 * destroying the oldest first. With a bone set, every trap goes on that bone's terrain point. If
 * that point is blocked, it falls back to a move position toward it, then to the caster. Without a
 * bone, a point one unit ahead is found the same way, shifted, and the traps are laid in a row.
 * OnDestroy removes every trap still tracked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_MakeTrap : Game_RoleSkillEvt
    {
        protected LinkedList<GameObject> _trapList = new LinkedList<GameObject>();

        [SerializeField] RefGameObject _trapPfb;
        [SerializeField] int _trapPerCast;
        [SerializeField] float _trapDisToCaster;
        [SerializeField]string _boneName;
        //布置陷阱
        [SerializeField, FMODUnity.EventRef]
        protected string _sndTrap;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            int maxTrapCount = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon, true);

            // At least one trap per cast, plus summon_num. For example, _trapPerCast 0 and
            // summon_num 2 give 3 traps.
            int onceSum = (_trapPerCast<=1?1: _trapPerCast) + Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon_num, true);
            Vector3 v = Vector3.one;
            Vector3 normalDir = Vector3.one;
            if (_boneName != "")
            {
                v = role.getBonePos(_boneName).fitOnTerrain();
                if (Game_TileMap_Grid.isBlocked(Game_TileMap.getStandGrid(v)))
                {
                    v = Game_ExFunc.findMovePos(role.rTrans.position, v);
                    v = v.fitOnTerrain();
                    if (Game_TileMap_Grid.isBlocked(Game_TileMap.getStandGrid(v)))
                    {
                        v = role.rTrans.position.fitOnTerrain();
                    }
                }
            }
            else
            {
                Vector3 pos = role.rTrans.position;
                Vector3 dir = role.rwDir;
                v = pos + dir * 1f;
                v = v.fitOnTerrain();
                if (Game_TileMap_Grid.isBlocked(Game_TileMap.getStandGrid(v)))
                {
                    v = Game_ExFunc.findMovePos(pos, v);
                    v = v.fitOnTerrain();
                    if (Game_TileMap_Grid.isBlocked(Game_TileMap.getStandGrid(v)))
                    {
                        v = pos;
                    }
                }

                normalDir = dir;
                normalDir.y = 0;
                normalDir.Normalize();
                // normalDir is the flattened facing turned 90 degrees, a sideways axis for the
                // row.
                normalDir = normalDir.rotateY(90);

                // The base point moves 3 facings forward and 1.5 units along the side axis.
                v += dir * 3 + normalDir * 1.5f;
            }

            for (int i = 0; i < onceSum; i++)
            {
                // The oldest trap is removed when one more would pass the cap. Because the check
                // needs a non-empty list, a cap of 0 still leaves one trap.
                if (_trapList.First != null && (_trapList.Count + 1) > maxTrapCount)
                {
                    var one = _trapList.First.Value;
                    _trapList.RemoveFirst();
                    if (one)
                    {
                        Ex_GameObject.safeDestory(one);
                    }
                }
                // Without a bone, trap i sits i units back along the side axis, so 3 traps span 2
                // units.
                Vector3 pos = _boneName != "" ? v : v +(-normalDir * i * 1f);
                GameObject trap = GameObject.Instantiate(_trapPfb.loaded, pos, Quaternion.identity);
                _trapList.AddLast(trap);
            }
        }

        void OnDestroy()
        {
            if ( _trapList.Count <= 0 ) return;

            var node = _trapList.First;
            while(node != null) {
                var one = node.Value;
                // Next is read before the destroy call, so the walk does not rely on the removed
                // object.
                node = node.Next;
                if (one)
                    Ex_GameObject.safeDestory(one);
            }
        }
    }
}
