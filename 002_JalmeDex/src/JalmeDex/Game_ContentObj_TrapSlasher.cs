/*
 * Implements a moving blade trap that slides along one horizontal axis and damages roles under it.
 * Each frame, coRun steps _slasherTrans toward _dir, fits the position to the terrain and lifts it
 * by _heightToGround. If the new spot has no valid grid tile, the trap stays put that frame and
 * turns, either to a random direction or back the way it came. Once every _affectInv seconds it
 * hits each valid role within _affectRadius, spawning a hit effect when the pool provides none and
 * playing the hit sound once per check that finds roles.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using JalmeDex;
using DG.Tweening;

namespace JalmeDex {
    public class Game_ContentObj_TrapSlasher : Game_ContentObj_Base {
        [SerializeField]private Transform _slasherTrans;
        [SerializeField]private float _moveSpd = 3;
        [SerializeField]private float _heightToGround = 1.5f;
        [SerializeField]private float _affectRadius = 2;
        [SerializeField]private float _affectInv = 0.2f;
        [SerializeField]private bool _randDirAtEdge;
        private int _lastDirI=-1;
        private Vector3 _dir;
        protected override IEnumerator coRun(){
            randDir();
            // Starting at zero makes the first hit check happen right after the first frame.
            float tWait = 0;
            while(true){
                // At a _moveSpd of 3 and 60 fps, each step moves about 0.05 units.
                Vector3 moveTarget = _slasherTrans.position+_dir*_moveSpd*Time.smoothDeltaTime;
                moveTarget = Game_ExFunc.fitOnTerrain(moveTarget);
                moveTarget.y += _heightToGround;
                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(moveTarget);
                // A missing grid, tile or map marks the edge of the walkable area.
                if(grid==null||grid.rwTile==null||grid.rMap==null){
                    if(_randDirAtEdge){
                        randDir();
                    }else{
                        _dir=-_dir;
                    }
                }else{
                    _slasherTrans.position=moveTarget;
                }

                // Advances one step per frame and only checks for hits once per _affectInv interval.
                yield return null;
                tWait-=Time.smoothDeltaTime;
                if(tWait>0){
                    continue;
                }
                tWait = _affectInv;
                //搜索目标
                Vector3 checkPos = _slasherTrans.position;
                checkPos.y += _affectRadius * 4;
                eLayer affectLayer = eLayer.scene;
                if(_affectTeam0){
                    affectLayer|=eLayer.team_0;
                }
                if(_affectTeam1){
                    affectLayer|=eLayer.team_1;
                }
                Game_Role[] roles = Game_ExFunc.CheckAreaDirY(checkPos, _affectRadius,4,affectLayer);
                if (roles.Length>0){
                    foreach (var target in roles){
                        if(target==null){
                            continue;
                        }
                        if(!target.rIsAlive){
                            continue;
                        }
                        if(!defCheckCondition(target)){
                            continue;
                        }
                        // The pool is tried first, and a new effect is created only when the pool
                        // returns nothing.
                        if(SingletonUnity<fx_tool_pool>.Instance.getFx(_fxHit,target.rHitPos)==null){
                            Game_ExFunc.instFx(_fxHit?.loaded
                                ,target.rHitPos);
                        }
                        hitRole(target);
                    }
                    Ex.fmod_play("", _sndHit, Vector3.zero);
                }
            }
        }
        void randDir(){
            // Picks one of four axis directions. If the same index as last time comes up, the
            // direction is reversed: picking 0 twice gives right, then left.
            int i = Random.Range(0,4);
            if(i==0){
                _dir=Vector3.right;
            }else if(i==1){
                _dir=Vector3.left;
            }else if(i==2){
                _dir=Vector3.forward;
            }else{
                _dir=Vector3.back;
            }
            if(i==_lastDirI){
                _dir=-_dir;
            }
            _lastDirI=i;
        }
    }
}
