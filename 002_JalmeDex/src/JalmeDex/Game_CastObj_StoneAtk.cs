/*
 * A stone that drops and lifts in three phases. It spawns a ready effect on the terrain below and
 * starts at height _backPos. It moves linearly to _firstPos while its first child shakes, pauses,
 * then removes the effect and drops to _secondPos along a curve, hitting enemies in radius when it
 * lands. After another pause it returns to _backPos and destroys itself. While it is down, a tile
 * holding a non-role object is set to Const._objTemp. On return the tile is cleared only if it
 * still holds that marker.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_StoneAtk : Game_CastObj
    {
        [SerializeField] private float _firstPos;

        [SerializeField] private float _moveFirstPosTime;
        [SerializeField] private float _pauseFirstPosTime;

        [SerializeField] private float _secondPos;

        [SerializeField] private float _moveSecondPosTime;
        [SerializeField] private float _pauseSecondPosTime;
        [SerializeField] private AnimationCurve _moveSecondPosCurve;

        [SerializeField] private float _backPos;
        [SerializeField] private float _moveBackPosTime;
        
        [SerializeField] private int _shake;

        [SerializeField] private RefGameObject _readyFxPfb;
        private Game_Fx _fx;
        private Game_TileMap_Grid _grid;

        public override void onInit()
        {
            var pos = transform.position;
            _fx = Instantiate(_readyFxPfb.loaded, Game_ExFunc.fitOnTerrain(pos), Quaternion.identity)
                .GetComponent<Game_Fx>();

            // All phase heights are absolute world y values.
            pos.y = _backPos;
            transform.position = pos;
            StartCoroutine(coStoneAtk());
        }

        private IEnumerator coStoneAtk()
        {
            var trans = transform.GetChild(0);
            var oldPos = transform.position;
            // Tweens a 0..1 factor that mixes _backPos toward _firstPos. Example: back 10 and
            // first 6 give y 8 at 0.5.
            var tween = DOTween.To(() => 0f,
                    val =>
                    {
                        var pos = transform.position;
                        pos.y = _backPos + val * (_firstPos - _backPos);
                        transform.position = pos;
                    },
                    1f,
                    _moveFirstPosTime)
                .SetEase(Ease.Linear);
            rLifeTweenList.Add(tween);
            // The shake runs on x and z only and lasts through both the move and the pause.
            trans.DOShakePosition(_moveFirstPosTime + _pauseFirstPosTime, new Vector3(1, 0, 1), _shake, 90);
            yield return new WaitForSeconds(_moveFirstPosTime + _pauseFirstPosTime);
            _fx.end();
            var hitPos = transform.position;
            hitPos.y = _secondPos;
           _grid = Game_TileMap.getStandGrid(Game_ExFunc.fitOnTerrain(hitPos));
           // Only a tile whose occupant exists and is not a Game_Role gets the temporary marker.
           if (_grid != null && _grid.rwTile != null && _grid.rwObj != null && !(_grid.rwObj is Game_Role))
           {
               _grid.rwObj = Const._objTemp;
           }
            transform.DOMove(hitPos, _moveSecondPosTime)
                .SetEase(_moveSecondPosCurve)
                .OnComplete(() =>
                {
                    if (_skill == null)
                    {
                        return;
                    }

                    float checkSize = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
                    var checkPos = hitPos;
                    // Example: radius 0.5 puts the check point 2 units above the landing point.
                    checkPos.y += checkSize * 4;//避免改变空间的过程中逃离
                    //判定攻击碰撞
                    Game_Role[] arr = _skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(_caster), checkSize, checkPos);
                    if (arr.Length == 0)
                    {
                        return;
                    }

                    foreach (Game_Role hitOne in arr)
                    {
                        if (hitOne != null && hitOne.rIsAlive)
                        {
                            onHit(this, hitOne.rHitPos, hitOne);
                        }
                    }
                });
            
            // DOMove does not block the coroutine, so the wait covers both the drop and the pause.
            yield return new WaitForSeconds(_moveSecondPosTime + _pauseSecondPosTime);
            hitPos.y = _backPos;
            transform.DOMove(hitPos, _moveBackPosTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                // If another object took the tile meanwhile, it is left as it is.
                if (_grid != null && _grid.rwObj != null && _grid.rwObj == Const._objTemp)
                {
                    _grid.rwObj = null;
                }
                if (this != null)
                {
                    Ex_GameObject.safeDestory(gameObject);
                }
            });
        }
    }
}
