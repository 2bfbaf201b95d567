/*
 * Charges for _chargeTime of game time and then fires a beam at the closest live enemy. fire
 * starts a charge only when none is running: it spawns the charge effects at the caster's atk bone
 * and forwards _chargeFireEvt. Update advances the timer each frame. When the charge completes,
 * Update ends the charge effects, spawns the start effect and looks for the nearest enemy within
 * the skill's atkDis. If a live enemy is found, the beam is aimed at it and every role found along
 * that direction, within the skill radius and beam length, is hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;
using Rewired;


namespace JalmeDex
{
    public class Game_RoleSkillEvt_ChargeBeam : Game_RoleSkillEvt
    {

        [UnityEngine.SerializeField] string _chargeFireEvt;
        [UnityEngine.SerializeField] string _beamFireEvt;
        [UnityEngine.SerializeField] string _hitFireEvt;
        [UnityEngine.SerializeField] RefGameObject[] _chargeFxPfb;
        [UnityEngine.SerializeField] RefGameObject _startFxPfb;
        [UnityEngine.SerializeField] RefGameObject _beamFxPfb;
        [UnityEngine.SerializeField] RefGameObject _beamHitFxPfb;
        [UnityEngine.SerializeField] float _chargeTime;

        Game_Role _role;
        Game_RoleSkill _skill;
        List<Game_Fx> _chargeFx;
        Game_Fx _beamFx;

        bool _isCharge;
        bool _isPause;
        float _chargeStamp;

        void Start()
        {
            // Caster and skill come from the sibling Game_RoleSkill, not from fire's arguments, so
            // Update can use them without a fire call.
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            _chargeFx = new List<Game_Fx>();
        }
        void OnDestroy()
        {
            endFx();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // A fire during a running charge is ignored, so effects do not stack and the timer is
            // not restarted.
            if( !_isCharge )
            {
                _isCharge = true;
                _isPause = false;
                _chargeStamp = 0;

                foreach( RefGameObject pfb in _chargeFxPfb )
                {
                    // Prefab slots that did not load are skipped rather than instantiated.
                    if( pfb.loaded != null )
                    {
                        _chargeFx.Add( Instantiate( pfb.loaded, _role.getBonePos("atk"), Quaternion.identity ).GetComponent<Game_Fx>() );
                    }
                }

                if( CommonCode.Ex.isNotNull(_chargeFireEvt) )
                    skill.fireEvts( _chargeFireEvt, role, target, skill, exData );
            }
        }

        void endFx()
        {
            if( _chargeFx.Count == 0 ) return;

            foreach( Game_Fx fx in _chargeFx )
            {
                // Effects that Unity has already destroyed test false and are skipped; clearing
                // the list lets the next charge start empty.
                if( fx ) fx.end();
            }
            _chargeFx.Clear();
        }

        void Update()
        {
            if( _role == null ) return;
            // A dead caster has its charge effects ended every frame, and the timer does not
            // advance.
            if( !_role.rIsAlive )
            {
                endFx();
                return;
            }

            if( !_isCharge ) return;
            if( _isPause ) return;

            _chargeStamp += Glb.rGameDTime;
            // Example: with _chargeTime 2 and a delta of 0.5 per frame, the stamp reaches 2.0 on
            // the fourth frame. The stamp and the flag are reset first, so a later fire can start
            // a new charge.
            if( _chargeStamp >= _chargeTime )
            {
                endFx();
                _chargeStamp = 0;
                _isCharge = false;

                Vector3 beamPos = _role.getBonePos("atk");
                Instantiate( _startFxPfb.loaded, beamPos, Quaternion.identity );

                float beamLength = Ex.getProp( _skill.rRunData, eRoleSkillPropType.atkDis, true );
                eLayer enemyLayer = _role.getOppositeLayerE();
                Game_Role enemy = _skill.getRole_closest( _role.rTrans.position, enemyLayer, beamLength );
                // With no live enemy in range the charge is spent, and only the start effect
                // appears.
                if( enemy == null || !enemy.rIsAlive ) return;

                float atkRadius = Ex.getProp( _skill.rRunData, eRoleSkillPropType.radius, true );
                Vector3 curDir = enemy.rTrans.position - _role.rTrans.position;
                // Height is removed so the beam aims along the ground plane, and the vector is
                // normalized to unit length for the forward search.
                curDir.y = 0;
                curDir.Normalize();

                if( _beamFx == null )
                    makeFxBeam( beamPos, beamLength, curDir );

                Game_Role[] hitList = _skill.getTargetListByForward( enemyLayer, beamPos, atkRadius, curDir, beamLength );
                if( hitList.Length > 0 )
                    makeHitOnTarget( hitList );
            }
        }

        void makeFxBeam( Vector3 pos, float len, Vector3 dir )
        {
            // The AOE helper gets the beam length as its size; the effect is then placed at the
            // bone and turned along the aim direction.
            _beamFx = Game_ExFunc.instFxAOE( _beamFxPfb.loaded, len, pos );
            _beamFx.transform.position = pos;
            _beamFx.setDir( dir );

            if( CommonCode.Ex.isNotNull(_beamFireEvt) )
                _skill.fireEvts( _beamFireEvt, _role, null, _skill );
        }

        void makeHitOnTarget( Game_Role[] hitList )
        {
            foreach( Game_Role one in hitList )
            {
                if( one == null ) continue;
                if( !one.rIsAlive ) continue;

                // Each hit uses a zero direction and the beam hit effect. The hit event is
                // forwarded only when a key is set and onHit reports success.
                bool succ = Game_RoleSkill.onHit( _role, one, _skill, 0, new Vector3(), _beamHitFxPfb );
                if( CommonCode.Ex.isNotNull(_hitFireEvt) & succ )
                    _skill.fireEvts( _hitFireEvt, _role, one, _skill );
            }
        }
    }
}
