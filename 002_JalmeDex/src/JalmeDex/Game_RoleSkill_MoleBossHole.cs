/*
 * Keeps one static list of hole objects, each paired with the role inside it or with none. Holes
 * are added free, roles take and leave them through updateHole or moveNewHole, and getNewHole only
 * picks from the free ones. clearHoleList destroys every hole object and empties the list. The
 * list is shared by all callers and stays until clearHoleList runs.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Pairs one hole object with the role in it; a null role marks the hole as free.
    /// </summary>
    public class HoleInf
    {
        public GameObject hold;
        public Game_Role role;

        public HoleInf(GameObject h, Game_Role r)
        {
            hold = h;
            role = r;
        }
    }

    internal static class Game_RoleSkill_MoleBossHole
    {
        private static List<HoleInf> _holeList = new List<HoleInf>(3);

        public static void addHoleInfo(GameObject hole)
        {
            if (_holeList == null) _holeList = new List<HoleInf>(3);
            _holeList.Add(new HoleInf(hole, null));
        }

        /// <summary>
        /// Frees whatever hole the role holds, then puts the role in the given hole if there is
        /// one; passing no hole only frees the role's hole.
        /// </summary>
        public static void updateHole(Game_Role role, GameObject hole = null)
        {
            if (_holeList == null || _holeList.Count == 0) return;
            foreach (var holeInf in _holeList)
            {
                if (holeInf.role == role) holeInf.role = null;
                if (hole != null && holeInf.hold == hole) holeInf.role = role;
            }
        }

        public static void clearHoleList()
        {
            if (_holeList == null || _holeList.Count == 0) return;
            foreach (var holeInf in _holeList)
            {
                if (holeInf.hold == null) continue;
                Ex_GameObject.safeDestory(holeInf.hold.gameObject);
            }

            _holeList.Clear();
        }

        public static GameObject getNewHole()
        {
            var holes = new List<GameObject>(5);
            foreach (var holeInf in _holeList)
                if (holeInf.hold != null && holeInf.role == null)
                    holes.Add(holeInf.hold);
            return holes.randGet();
        }

        public static GameObject moveNewHole(Game_Role role)
        {
            var holes = new List<GameObject>(5);
            // Free holes are collected before the role's old hole is released, so the role never
            // draws the hole it is leaving.
            foreach (var holeInf in _holeList)
                if (holeInf.hold != null && holeInf.role == null)
                    holes.Add(holeInf.hold);
            var newHole = holes.randGet();
            foreach (var holeInf in _holeList)
            {
                if (holeInf.role == role) holeInf.role = null;
                if (holeInf.hold == newHole) holeInf.role = role;
            }

            return newHole;
        }
    }
}
