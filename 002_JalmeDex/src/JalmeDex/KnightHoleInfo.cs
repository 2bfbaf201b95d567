/*
 * Holds data for one hole: its position and radius, its hole and hint effects, a list of roles and
 * a force flag.
 */
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class KnightHoleInfo
    {
        public Vector3 position;
        public float radius;
        public Game_Fx fxHole;
        public Game_Fx fxHint;
        public List<Game_Role> targetList = new List<Game_Role>();
        public bool startForce;
    }
}
