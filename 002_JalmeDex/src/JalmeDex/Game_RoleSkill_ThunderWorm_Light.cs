/*
 * Keeps a passive lightning field around the role. Start spawns an area effect, and Update moves
 * that effect with the role, scales it to _currentRadius and, every _checkInv seconds, plays a
 * pulse effect and hits every living role inside the radius with a damage value of 0. An angry
 * state swaps the field effect for one at _maxRadius, changes the Spine skin and re-applies a buff
 * every _buffInv seconds. While _isToSmall is set, the radius shrinks back to _originalRadius, and
 * reaching it ends the angry state. When the role dies or is missing, the field effect is ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using Spine.Unity;
using FLOAT = System.Single;
using BOOL = System.Boolean;
using INT = System.Int32;
using UnityEngine;

namespace JalmeDex
{
    //--------------------------------------------
    //雷虫-天之秩序
    public class Game_RoleSkill_ThunderWorm_Light : Game_RoleSkill
    {
        //------
        [Header("------")]
        [SerializeField]
        private RefGameObject _fxPfbAOE = null;
        [SerializeField]
        private RefGameObject _fxPfbAOEAngry = null;
        [SerializeField]
        private RefGameObject _fxPfbChangeScale = null;
        [SerializeField]
        private RefGameObject _fxPfbMax = null;
        [SerializeField]
        private RefGameObject _fxPfbDot = null;
        [SerializeField]
        private RefGameObject _fxPfbDotAngry = null;
        [SerializeField]
        private RefGameObject _fxPfbHit = null;
        /// <summary>
        /// Resting radius; shrinking stops here.
        /// </summary>
        [SerializeField]
        private Single _originalRadius = 0f;
        /// <summary>
        /// Radius used for the angry field effect.
        /// </summary>
        [SerializeField]
        private FLOAT _maxRadius = 15f;
        
        [SerializeField]
        private float _toSmallDelay = 5f;
        /// <summary>
        /// Radius lost per Update call, scaled by the fixed timestep.
        /// </summary>
        [SerializeField]
        private float _toSmallSpeed = 0.8f;
        [SerializeField]
        private float _addRadiusInv;
        [SerializeField]
        private float _checkInv;
        /// <summary>
        /// Countdown to the next pulse. Start sets it to -1, so the first Update pulses at once.
        /// </summary>
        private float _checkInvStamp;
        [SerializeField] 
        private float _buffInv = 1f;
        [SerializeField] 
        private RefGameObject _buffPfb = null;
        
        IEnumerator _coProcess;
        //-audio-
        [SerializeField]
        private Game_RoleAudio _sndHit = null;
        
        [SerializeField]
        private Game_RoleAudio _sndAngry = null;
        
        //--------
        private Game_Fx _fxAOE = null;
        /// <summary>
        /// Current field radius, used for the effect's scale, the pulse effects and the hit check.
        /// </summary>
        private FLOAT _currentRadius;
        private Boolean _angryState = false;
        private Boolean _isToSmall;
        private int _lastUpdateFrame = -1;

        //--------------------------------------------
        public override Boolean isActionSkill()
        {
            return false;
        }

        //--------------------------------------------
        public override Boolean canUse()
        {
            //
            return true;
        }

        //--------------------------------------------
        public override Boolean use(Boolean isKeyDown = true, params System.Object[] msgData)
        {
            return true;
        }

        /// <summary>
        /// Reports active only while _coProcess holds a coroutine.
        /// </summary>
        public override bool isActived()
        {
            return _coProcess != null;
        }

        private void Start()
        { 
            _fxAOE = Instantiate(_fxPfbAOE.loaded, _role.rTrans.position, Quaternion.identity)
                .GetComponent<Game_Fx>();

            _currentRadius = _originalRadius;
            
            _checkInvStamp = -1;
        }
        
        private void Update()
        {
            // After death the field effect is ended once and nulled. Pulses stop as well because
            // Update returns early.
            if (_role == null || _role.rIsAlive == false)
            {
                //隐式释放fx
                if (_fxAOE != null)
                {
                    _fxAOE.end();
                    _fxAOE = null;
                }
                return;
            }
            //
            if (_fxAOE != null)
            {
                _fxAOE.transform.position = _role.rTrans.position;
                if (_isToSmall && _currentRadius > _originalRadius)
                {
                    // Shrinks by speed times Time.fixedDeltaTime on every frame, not by real frame
                    // time. With speed 0.8 and a 0.02 fixed step, each frame removes 0.016, so
                    // going from 15 to 0 takes about 938 frames.
                    _currentRadius -= _toSmallSpeed * Time.fixedDeltaTime;
                    // Clamps at the resting radius. Reaching it also ends the angry state and
                    // turns shrinking off.
                    if (_currentRadius <= _originalRadius)
                    {
                        _currentRadius = _originalRadius;
                        if (_angryState == true)
                        {
                            endAngry();
                        }

                        _isToSmall = false;
                    }
                }
                _fxAOE.transform.localScale = Vector3.one * _currentRadius;
            }

            // Counts down by game time. At zero or below it resets to _checkInv and pulses.
            if (_checkInvStamp > 0f)
            {
                _checkInvStamp -= Glb.rGameDTime;
                return;
            }
            else
            {
                _checkInvStamp = _checkInv;
                //
                releaseFxDot();
                makeHit();
            }
        }

        /// <summary>
        /// Turns shrinking on after _toSmallDelay seconds; OnDisable stops it if the object is
        /// disabled first.
        /// </summary>
        private IEnumerator waitToSmall()
        {
            yield return new WaitForSeconds(_toSmallDelay);
            _isToSmall = true;
        }

        //--------------------------------------------
        private void OnDisable()
        {
            StopAllCoroutines();
        }

        //--------------------------------------------
        private void OnDestroy()
        {
            //
            if (_fxAOE)
            {
                _fxAOE.gameObject.safeDestory();
            }
        }

        //--------------------------------------------
        private void releaseFxChangeScale(Boolean max)
        {
            // Plays a one-off effect at the current radius: the max version when max is true,
            // otherwise the change-scale version.
            RefGameObject rPfb = max ? _fxPfbMax : _fxPfbChangeScale;
            if (rPfb.loaded == null)
            {
                return;
            }
            //
            Game_ExFunc.instFxAOE(rPfb.loaded, _currentRadius, _role.rTrans.position);
        }

        //--------------------------------------------
        private void releaseFxDot()
        {
            RefGameObject rPfb = _angryState ? _fxPfbDotAngry : _fxPfbDot;
            if (rPfb.loaded == null)
            {
                return;
            }
            //
            Game_ExFunc.instFxAOE(rPfb.loaded, _currentRadius, _role.rTrans.position);
        }

        //--------------------------------------------
        private void startAngry()
        {
            // Entering the angry state plays an event, an effect and a sound, swaps the skin, then
            // rebuilds the field effect at _maxRadius.
            _angryState = true;
            fireEvts("angry", _role, null, this);
            //
            releaseFxChangeScale(true);
            _sndAngry.fmod_play(_role);
            changeSkin(true);
            //
            if (_fxAOE != null)
            {
                _fxAOE.gameObject.safeDestory();
            }
            _fxAOE = Game_ExFunc.instFxAOE(_fxPfbAOEAngry.loaded, _maxRadius, _role.rTrans.position);
            // Stopping and starting by name keeps a single buff loop running; Unity's string form
            // of StopCoroutine only stops coroutines that were started by string.
            StopCoroutine("addAngryBuff");
            StartCoroutine("addAngryBuff");
        }

        //--------------------------------------------
        private IEnumerator addAngryBuff()
        {
            // When endAngry clears the flag, the loop ends at its next check, after the current
            // wait.
            while (_angryState == true)
            {
                _role.addBuff(_buffPfb.loaded, _role, this);
                yield return new WaitForSeconds(_buffInv);
            }
        }

        //--------------------------------------------
        private void endAngry()
        {
            _angryState = false;
            changeSkin(false);
            if (_fxAOE != null)
            {
                _fxAOE.gameObject.safeDestory();
            }
            // Rebuilds the field effect at the resting radius.
            _fxAOE = Game_ExFunc.instFxAOE(_fxPfbAOE.loaded, _originalRadius, _role.rTrans.position);
        }

        //--------------------------------------------
        private void makeHit()
        {
            System.Func<Game_Role, bool> checkFunc = (hitOne) =>
            {
                if (hitOne == null || hitOne.rIsAlive == false)
                {
                    return false;
                }

                return true;
            };

            //ground的位置，用于计算方向，目标的pos会被骨骼动画动到
            var hitGoundPos = _role.rTrans.position;
            // The role's position is captured for the whole pulse and serves both as the area
            // centre and as the origin of hit directions.
            System.Action<Game_Role, Game_Role[]> hitFunc = (hitOne, hitList) =>
            {
                Vector3 hitDir = hitOne.rTrans.position - hitGoundPos;
                // A victim standing exactly at the centre gets the role's facing instead of a zero
                // vector.
                if (hitDir == Vector3.zero)
                {
                    hitDir = _role.rwDir;
                }
                
                if (_fxPfbHit.loaded != null)
                {
                    Game_ExFunc.instFxHit(_fxPfbHit.loaded, hitOne, _role);
                }   
                (_sndHit).fmod_play(hitOne);
                // The damage value passed here is 0.
                Game_RoleSkill.onHit(_role, hitOne, this, 0f, hitDir);
            };

            checkArea(_role, _currentRadius, hitGoundPos, checkFunc, hitFunc);
        }

        //--------------------------------------------
        private void changeSkin(Boolean change)
        {
            SkeletonRenderer spRenderer = _role.rAni;
            // Chooses between two named Spine skins depending on the angry flag.
            spRenderer.Skeleton.SetSkin(change ? "kb" : "pt");
        }
    }
}
