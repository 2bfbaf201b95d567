/*
 * Implements a spike trap that cycles between extended and retracted positions. Start clamps the
 * damage, resets the spike to _startPos and launches coRun. After a random delay of up to
 * _waitTime, each cycle tweens the spike out over _goTime and hits valid roles within
 * _affectRadius once. It then holds for _stayTime, retracts over _backTime and waits _waitTime;
 * with the defaults, one cycle lasts 0.1 + 1 + 1 + 3 = 5.1 s.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using JalmeDex;
using DG.Tweening;

namespace JalmeDex {
    public class Game_ContentObj_TrapSpikes : Game_ContentObj_Base {
        [SerializeField]private Transform _spikeTrans;
        [SerializeField]private float _goTime = 0.1f;
        [SerializeField]private float _stayTime = 1f;
        [SerializeField]private float _backTime = 1f;
        [SerializeField]private float _waitTime = 3f;
        [SerializeField]private Vector3 _startPos;
        [SerializeField]private Vector3 _endPos;
        [SerializeField]private float _affectRadius = 2f;
        void OnDestroy() {
            Glb.gcRemove(gameObject);
            // Killing the spike's tweens keeps them from running on a destroyed transform.
            _spikeTrans.DOKill();
        }
        void Start(){
            _damage=CommonCode.Ex.max(_damage,0);
            _spikeTrans.localPosition=_startPos;
            StartCoroutine(coRun());
        }
        protected override IEnumerator coRun(){
            yield return new WaitForSeconds(Random.Range(0,_waitTime));
            Transform trans = transform;
            while (true){
                _spikeTrans.DOLocalMove(_endPos, _goTime).SetEase(Ease.OutQuad);
                yield return new WaitForSeconds(_goTime);

                //搜索目标
                Vector3 checkPos = trans.position;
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
                        // A new hit effect is instantiated only when the pool returns none.
                        if(SingletonUnity<fx_tool_pool>.Instance.getFx(_fxHit,target.rHitPos)==null){
                            Game_ExFunc.instFx(_fxHit?.loaded
                                ,target.rHitPos);
                        }
                        hitRole(target);
                    }
                    Ex.fmod_play("", _sndHit, Vector3.zero);
                }
                
                yield return new WaitForSeconds(_stayTime);
                _spikeTrans.DOLocalMove(_startPos, _backTime).SetEase(Ease.Linear);
                yield return new WaitForSeconds(_backTime);

                yield return new WaitForSeconds(_waitTime);
            }
        }
    }
}
