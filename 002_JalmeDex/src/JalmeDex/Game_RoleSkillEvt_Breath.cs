/*
 * Sweeps a breath across the tile map the role stands on. A coroutine picks one map corner at
 * random and, over _breathTime, moves an aim point along the map diagonal to the opposite corner,
 * turning the breath effect to follow it. Each newly reached grid waits _delayCheck, then spawns a
 * cast object on itself and on the grids running diagonally away from it in both directions. Each
 * further grid along those lines is delayed by another random step from _delayCast. Only one sweep
 * runs at a time.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using Spine;
using System.Collections;

namespace JalmeDex
{
    /// <summary>
    /// 吐息
    /// </summary>
    public class Game_RoleSkillEvt_Breath : Game_RoleSkillEvt
    {
        [SerializeField]
        string _breathBone;
        [SerializeField]
        float _breathTime;
        [SerializeField]
        float _castBound;
        [SerializeField]
        float _delayCheck;
        [SerializeField]
        ValMinMax _delayCast;

        [SerializeField]
        RefGameObject _breathFxPfb;
        [SerializeField]
        RefGameObject _castFxPfb;

        List<Game_TileMap_Grid> _castGrids = new List<Game_TileMap_Grid>();

        Game_Fx _breathFx;
        IEnumerator _coBreath;
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (null == _coBreath)
            {
                // A fire call during a running sweep is ignored; _coBreath is cleared when the
                // sweep finishes.
                StartCoroutine(_coBreath = coBreath(role, target, skill));
            }

        }

        IEnumerator coBreath(Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            _castGrids.Clear();
            var _breathPos = role.getBonePos(_breathBone);
            var _rolPos = role.rTrans.position.fitOnTerrain();
            var _map = Game_TileMap.getStandGrid(_rolPos).rMap;

            var _stPos = _map.getGrid(0, 0).rCenterPos;
            var _edPos = _map.getGrid(_map.rData._wh.x - 1, _map.rData._wh.y - 1).rCenterPos;
            // Integer Random.Range excludes its max, so _dir is 0 or 1: 0 sweeps from grid (0,0)
            // to the far corner, and 1 sweeps back the other way.
            int _dir = UnityEngine.Random.Range(0, 2);
            var _tarPos = Vector3.Lerp(_stPos, _edPos, _dir);
            var _tarDir = (_tarPos - _breathPos).normalized;
            if (_breathFxPfb.loaded)
            {
                _breathFx = _breathFxPfb.loaded.instFx(_breathPos, 1f).GetComponent<Game_Fx>();
                _breathFx.setDir(_tarDir);
            }

            float _timeStamp = 0;
            while (_timeStamp < _breathTime)
            {
                // Abs(_dir - t) runs from 0 to 1 when _dir is 0 and from 1 to 0 when _dir is 1;
                // halfway through, both aim at the map centre.
                _tarPos = Vector3.Lerp(_stPos, _edPos, Mathf.Abs(_dir - _timeStamp / _breathTime));
                _tarDir = (_tarPos - _breathPos).normalized;
                if (_breathFx) _breathFx.setDir(_tarDir);

                Game_TileMap_Grid _curGrid = Game_TileMap.getStandGrid(_tarPos);
                // _castGrids stops a grid from being started twice in one sweep.
                if (!_castGrids.Contains(_curGrid))
                {
                    _castGrids.Add(_curGrid);
                    _delayCheck.delayCallLite(() =>
                    {
                        float _roleDelay = 0f;
                        castObj(_roleDelay, _curGrid, role, target, skill);
                        // Grid coordinates are made local to the map by subtracting the global
                        // grid position of the map origin.
                        Vector2I _pos = _map.rTrans.position.toGlbGridPos();

                        int xDis = _curGrid.getGlbPos().x - _pos.x;
                        int yDis = _curGrid.getGlbPos().y - _pos.y;

                        Game_TileMap_Grid _fGrid = _map.getGrid(xDis, yDis), _bGrid = _map.getGrid(xDis, yDis);
                        // The post-increment checks the current cell and then steps x up and y
                        // down, so the body casts on the next cell along; castObj skips the null
                        // grid one step past the edge.
                        while (null != _map.getGrid(xDis++, yDis--))
                        {
                            _fGrid = _map.getGrid(xDis, yDis);

                            _castGrids.Add(_fGrid);
                            // Delays accumulate, so with _delayCast around 0.1 the third cell out
                            // fires about 0.3 s after the first.
                            _roleDelay += _delayCast.RandVal;
                            castObj(_roleDelay, _fGrid, role, target, skill);
                        }

                        _roleDelay = 0f;
                        xDis = _curGrid.getGlbPos().x - _pos.x;
                        yDis = _curGrid.getGlbPos().y - _pos.y;
                        while (null != _map.getGrid(xDis--, yDis++))
                        {
                            _bGrid = _map.getGrid(xDis, yDis);

                            _castGrids.Add(_bGrid);
                            _roleDelay += _delayCast.RandVal;
                            castObj(_roleDelay, _bGrid, role, target, skill);
                        }
                    });
                }

                _timeStamp += Glb.rGameDTime;
                yield return null;
            }
            if (_breathFx) _breathFx.selfEnd();
            _breathFx = null;
            _coBreath = null;
        }

        void castObj(float delayCast, Game_TileMap_Grid grid, Game_Role role, Game_Role target, Game_RoleSkill skill)
        {
            if (grid == null)
            {
                return;
            }
            // Blocked grids get no cast object.
            if (grid.isBlocked())
            {
                return;
            }
            delayCast.delayCallLite(() =>
            {
                if (_castFxPfb.loaded)
                {
                    _castFxPfb.loaded.instFx(grid.rCenterPos, 1f).GetComponent<Game_CastObj>().init(role, target, skill);
                }
            });
        }


    }
}
