/*
 * Raises a road of spikes along a direction, one every _spikeTimeInv seconds. Each spot is fitted
 * to terrain, the camera is shaken, a start effect is spawned, and a random spike prefab is
 * tweened from hitPos + _spikeFrom down to hitPos. When that tween finishes, enemies within the
 * skill radius take a hit. targetSet is shared by all spikes, so each role is hit at most once per
 * road. The object itself moves along to each spot and, after the last, calls onEnd and destroys
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;


namespace JalmeDex
{
    public class Game_CastObj_SpikeRoad : Game_CastObj
    {
        [SerializeField] private UnityEngine.Vector3 _spikeFrom;

        [SerializeField] private float _spikeTweenTime;

        [SerializeField] private float _spikeDis = 3;

        [SerializeField] private float _spikeTimeInv = 0.25f;

        [Header("--shake--")]
        [SerializeField] private float _shakeTime = 1f;
        [SerializeField] public float _shakePower = 1f;
        [SerializeField] public int _shakeRate = 18;
        
        [SerializeField] private RefGameObject _fxStartPfb;
        
        [SerializeField] private RefGameObject[] _spikePfb;

        
        public override void onInit()
        {
            Vector3 dir = _exData.getVal(0, Vector3.up);
            // Example: fly distance 10 and _spikeDis 3 give 3 spikes at 0, 3 and 6 from the start;
            // distance 2 gives 0, raised to 1.
            int spikeNum = (int) (_skill.getFlyDis() / _spikeDis);
            spikeNum = CommonCode.Ex.max(spikeNum, 1);
            StartCoroutine(coSpikes(dir, spikeNum));
        }

        private IEnumerator coSpikes(Vector3 dir, int spikeNum)
        {
            RefGameObject lastRef = null;
            List<RefGameObject> randlist = new List<RefGameObject>(_spikePfb.Length);
            HashSet<Game_Role> targetSet = new HashSet<Game_Role>();
            Vector3 startPos = Game_ExFunc.fitOnTerrain(_trans.position);
            for (int i = 0; i < spikeNum; i++)
            {
                Vector3 hitPos = startPos + dir * (_spikeDis * i);
                hitPos = Game_ExFunc.fitOnTerrain(hitPos);
                
                //不在导航范围内
                if (Game_TileMap.getStandGrid(hitPos) == null)
                {
                    // Off the navigation grid, the spike is placed at height 0.
                    hitPos.y = 0;
                }

                randlist.Clear();
                randlist.AddRange(_spikePfb);
                if (lastRef != null)
                {
                    randlist.Remove(lastRef);
                }

                // A _shakeTime of zero or less skips the camera shake.
                if (_shakeTime > 0)
                {
                    Glb<Game_CamMgr>.Inst.hitShake(_shakeTime, _shakePower, _shakeRate, null);
                }
                Instantiate(_fxStartPfb.loaded, hitPos, Quaternion.identity);
                var spikePos = hitPos + _spikeFrom;
                Instantiate(randlist.randGet().loaded, spikePos, Quaternion.identity).transform
                    .DOMove(hitPos, _spikeTweenTime)
                    .SetEase(Ease.Linear)
                    .OnComplete(() =>
                    {
                        // The tween finishes later than it was queued, so the skill may be gone by
                        // then; in that case nothing is hit.
                        if (_skill == null)
                        {
                            return;
                        }
                        float checkSize = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);
                        //判定攻击碰撞
                        Game_Role[] arr = _skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(_caster), checkSize, hitPos);
                        if (arr.Length == 0)
                        {
                            return;
                        }
                        foreach (Game_Role hitOne in arr)
                        {
                            if (hitOne != null && hitOne.rIsAlive && !targetSet.Contains(hitOne))
                            {
                                onHit(this, hitOne.rHitPos, hitOne);
                                targetSet.Add(hitOne); //避免生成的攻击物多次攻击同一目标
                            }
                        }
                    });
                // The object follows the spikes and sits at the last spot when onEnd runs.
                _trans.DOMove(hitPos, _spikeTimeInv);
                yield return new WaitForSeconds(_spikeTimeInv);
            }

            onEnd(this, _trans.position);
            // The Unity null check skips the destroy if the object was already destroyed during
            // the waits.
            if (this != null)
            {
                Ex_GameObject.safeDestory(gameObject);
            }
        }

        /// <summary>
        /// Stops tweens on this transform; the spike tweens run on their own objects.
        /// </summary>
        private void OnDestroy()
        {
            _trans.DOKill();
        }
    }
}
