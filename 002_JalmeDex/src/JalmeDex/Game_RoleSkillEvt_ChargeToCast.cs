/*
 * Builds a ring of bobbing charge effects around the role that grows by one on each fire and is
 * hidden after a quiet period. Start pre-builds _chargeTotal hidden holders, each with an effect
 * child and a paused looping tween. Each fire reveals the next holder, plays its tween and
 * re-spaces all visible holders evenly on a circle. It also restarts waitChargeEnd, so the charges
 * stay visible until _chargeDuration of game time passes with no fire. Update turns the ring with
 * the body's facing and, inside a level, restores missing effect children.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using DG.Tweening;
using CommonCode;
using Spine;
using Spine.Unity;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ChargeToCast : Game_RoleSkillEvt
    {
        [UnityEngine.SerializeField] int _chargeNumMax = 20;
        [UnityEngine.SerializeField] float _chargeDuration = 10;
        [UnityEngine.SerializeField] float _fxDisOffset = 3;
        [UnityEngine.SerializeField] float _fxHeightOffset = 1;
        [UnityEngine.SerializeField] RefGameObject _chargeFx;
        [UnityEngine.SerializeField] string _fireCastEvt;
        int _chargeNum;

        List<UnityEngine.GameObject> _chargeFxList;
        List<Tweener> _tweeners;
        Game_RoleSkill _skill;
        Game_Role _role;
        UnityEngine.Transform _bodyTrans;
        int _chargeTotal;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            // Registers this component with the role; OnDisable removes it again.
            _role.addCell( this );

            _chargeFxList = new List<UnityEngine.GameObject>();
            _tweeners = new List<Tweener>();
            _bodyTrans = _role.transform.Find( "body" );
            int chargeNum = Ex.getPropInt( _skill.rRunData, eRoleSkillPropType.mul, true );
            float fRate = Ex.getProp( _skill.rRunData, eRoleSkillPropType.mul_x, true );
            // Example: mul 8 and mul_x 0.5 give (int)(8 * 1.5) = 12 charges, then capped at
            // _chargeNumMax (20 by default); the cast truncates toward zero.
            chargeNum = (int)(chargeNum * (1 + fRate));
            _chargeTotal = CommonCode.Ex.min( _chargeNumMax, chargeNum );

            for( int i = 0; i < _chargeTotal; i++ )
            {
                // Holders are parented to this object so they follow it, and effects sit under
                // them so refreshChargeFx can detect a missing child.
                var emptyObj = new UnityEngine.GameObject();
                emptyObj.transform.SetParent( transform );
                if( _chargeFx.loaded != null )
                    UnityEngine.Object.Instantiate( _skill.getRepFx(_chargeFx).loaded, emptyObj.transform );
                _chargeFxList.Add( emptyObj );

                // Each tween loops forever as a yoyo and starts paused. A fire plays it and endFx
                // pauses it; only OnDisable kills it.
                Tweener t = emptyObj.transform.DOMoveY( 0.5f, 0.2f ).SetLoops( -1, LoopType.Yoyo ).Pause();
                _tweeners.Add( t );

                Ex_GameObject.to( emptyObj, false );
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if( role == null || !role.rIsAlive ) return;

            // Once every holder is visible, further fires only extend the timer.
            if( _chargeNum < _chargeTotal )
            {
                Ex_GameObject.to( _chargeFxList[_chargeNum], true );
                _tweeners[_chargeNum].Play();
                _chargeNum++;

                calculateChargePos();
            }

            // The coroutine is started by name so StopCoroutine can find it. Stopping it first
            // makes each fire restart the countdown from zero.
            StopCoroutine("waitChargeEnd");
            StartCoroutine("waitChargeEnd");
        }

        IEnumerator waitChargeEnd()
        {
            float timeStep = 0;
            // Example: with a duration of 10 and a delta of 0.5, the stamp equals 10 after 20
            // frames and still passes the test, so endFx runs after the 21st frame.
            while( timeStep <= _chargeDuration )
            {
                timeStep += Glb.rGameDTime;
                yield return null;
            }

            endFx();
        }

        void calculateChargePos()
        {
            // Example: 3 visible charges sit at 0, 120 and 240 degrees from transform.right,
            // _fxDisOffset away and _fxHeightOffset above this object.
            float per = 0;
            if( _chargeNum > 0 )
                per = 360f / _chargeNum;

            for( int i = 0; i < _chargeNum; i++ )
            {
                UnityEngine.Vector3 dirPos = CommonCode.Ex.rotateY( transform.right, per * i ) * _fxDisOffset;
                dirPos.y += _fxHeightOffset;

                _chargeFxList[i].transform.position = transform.position + dirPos;
            }
        }

        void refreshChargeFx()
        {
            for( int i = 0; i < _chargeNum; i++ )
            {
                // A visible holder whose Game_Fx child is gone gets a fresh effect, and is then
                // forced visible.
                if( _chargeFxList[i].GetComponentInChildren<Game_Fx>() == null && _chargeFx.loaded != null )
                    UnityEngine.Object.Instantiate( _skill.getRepFx(_chargeFx).loaded, _chargeFxList[i].transform );

                Ex_GameObject.to( _chargeFxList[i], true );
            }
        }

        void endFx()
        {
            // Only the visible holders are hidden and paused. Resetting _chargeNum makes the next
            // fire start the ring again from one.
            for( int i = 0; i < _chargeNum; i++ )
            {
                Ex_GameObject.to( _chargeFxList[i], false );
                _tweeners[i].Pause();
            }

            _chargeNum = 0;
        }

        void Update()
        {
            if( _role == null ) return;

            if( !_role.rIsAlive )
                endFx();

            // The ring's right axis follows the body's right axis, or its opposite, depending on
            // the Spine skeleton's FlipX.
            transform.right = _role.rAni.Skeleton.FlipX ? _bodyTrans.right : -_bodyTrans.right;

            if( Check.isInLevel() )
                refreshChargeFx();
        }

        void OnDisable()
        {
            StopCoroutine( "waitChargeEnd" );

            // Tweens are killed and holders destroyed for the whole pre-built total, not only the
            // visible ones.
            for( int i = 0; i < _chargeTotal; i++ )
            {
                if( _tweeners[i] != null )
                    _tweeners[i].Kill( false );

                if( _chargeFxList[i] != null )
                    Ex_GameObject.safeDestory( _chargeFxList[i] );
            }

            if( _role )
                _role.removeCell( this );
        }
    }
}
