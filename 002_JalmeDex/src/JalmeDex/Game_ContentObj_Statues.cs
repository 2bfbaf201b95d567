/*
 * Implements a statue that buffs roles when the level's player comes close. coRun polls every
 * _triggerInv seconds. When the player is within _triggerRadius on the horizontal plane, it adds
 * each _addBuffs entry to every living role in _affectRadius that passes defCheckCondition. It
 * also lights _eventKey in the battle event UI, plays a sound and spawns the touch effect. With
 * _affectOnce set, the first trigger ends the start effect, hides its sprite, leaves the loop and
 * spawns the end effect; otherwise the statue triggers again every interval while the player stays
 * near.
 */
using UnityEngine;
using System.Collections;
using CommonCode;
using JalmeDex;
using DG.Tweening;

namespace JalmeDex {
    public class Game_ContentObj_Statues : Game_ContentObj_Base {
        [SerializeField]private float _triggerInv = 1;
        [SerializeField]private float _triggerRadius =6;
        [SerializeField]private float _affectRadius =12;
        [SerializeField]private bool _affectOnce;
        [SerializeField]private Game_Fx _fxStart;
        [SerializeField]private Transform _fxTriggerPos;
        [SerializeField]private RefGameObject _fxTouch;
        [SerializeField]private RefGameObject _fxEnd;
        [SerializeField]private string _eventKey;
        [SerializeField]private bool m_onlyPlayer;
	    [FMODUnity.EventRef]
	    public string _sndTouch;
        protected override IEnumerator coRun(){
            // Comparing squared distances avoids a square root; for example, a radius of 6 gives
            // 36, so a player 5 units away (25) triggers the statue.
            float sqrTriggerDis = _triggerRadius*_triggerRadius;
            Transform trans = transform;
            WaitForSeconds wait = new WaitForSeconds(_triggerInv);
            yield return wait;
            while(true){
                Game_Role role = Game_Level.rwInst.rPlayer;
                if(role == null){
                    yield return wait;
                    continue;
                }
                Vector3 rolePos = role.rTrans.position-trans.position;
                // Height is ignored, so only the horizontal offset counts toward the trigger
                // radius.
                rolePos.y = 0;
                if(rolePos.sqrMagnitude>sqrTriggerDis){
                    yield return wait;
                    continue;
                }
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
                        // The player-only filter applies only while GameRolesManager has a player;
                        // when it is null, every filtered role receives the buffs.
                        if (m_onlyPlayer && null != GameRolesManager.rwPlayer && target != GameRolesManager.rwPlayer)
                        {
                            continue;
                        }
                        foreach (var buff in _addBuffs){
                            target.addBuff(buff.loaded,target,null);
                        }
                    }
                }
                //点亮对应的标识
                if(Glb<Ui_Battle_evtState>.hasInst){
                    Glb<Ui_Battle_evtState>.Inst.SetEventStatus(_eventKey,true);
                    Glb<Ui_Battle_evtState>.Inst.refreshState();
                }
                Ex.fmod_play("", _sndTouch, Vector3.zero);
                GameObject.Instantiate(_fxTouch.loaded
                    ,_fxTriggerPos.position,Quaternion.identity);

                //是否只执行一次
                if(_affectOnce){
                    if (_fxStart != null){
                        _fxStart.end();
                        tk2dSprite sprite = _fxStart.GetComponentInChildren<tk2dSprite>();
                        if (sprite != null){
                            Ex_GameObject.to(sprite.gameObject, false);
                        }
                    }
                    break;
                }
                yield return wait;
            }
            //执行消失点
            if (_fxEnd.loaded!= null){
                var obj = GameObject.Instantiate(_fxEnd.loaded, _fxTriggerPos.position, Quaternion.identity);
                obj.transform.parent = trans;
            }
        }
    }
}
