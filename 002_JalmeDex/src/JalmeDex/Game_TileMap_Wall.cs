/*
 * Stores a wall quad's four corner points, its facing and its group type, and maps normalized
 * coordinates to world positions on it.
 */
using System;
using UnityEngine;

namespace JalmeDex {
    [Serializable]
    public class Game_TileMap_Wall {
        private Vector3[] _pts;
        private eTileEdgeDir _dir;
        private eWallGrpType _type;

        public Game_TileMap_Wall(Vector3[] pts, eTileEdgeDir dir, eWallGrpType wallType) {
            _pts = pts;
            _dir = dir;
            _type = wallType;
        }

        /// <summary>
        /// x moves along the base from _pts[0] to _pts[3], and y lifts from there toward the top.
        /// Right-type walls use _pts[1] as the top and left-type walls use _pts[2]; other types
        /// lerp between the two. Lerp clamps both values to 0–1, and the result is pushed off the
        /// wall along +x for right-facing walls, otherwise along -z.
        /// </summary>
        public Vector3 getPosOnWall(float x, float y, float disToWall = 0.01f) {
            var rootPos = Vector3.Lerp(_pts[0], _pts[3], x);
            Vector3 topPos;
            if (_type == eWallGrpType.right) {
                topPos = _pts[1];
            }
            else if (_type == eWallGrpType.left) {
                topPos = _pts[2];
            }
            else {
                topPos = Vector3.Lerp(_pts[1], _pts[2], x);
            }

            var ptFinal = Vector3.Lerp(rootPos, topPos, y);
            if (_dir == eTileEdgeDir.right) {
                ptFinal.x += disToWall;
            }
            else {
                ptFinal.z -= disToWall;
            }

            return ptFinal;
        }
    }
}
