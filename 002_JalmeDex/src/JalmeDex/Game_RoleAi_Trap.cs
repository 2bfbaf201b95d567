/*
 * Drives a summoned trap. The trap triggers when the closest target comes inside its radius, then
 * plays its death animation and deletes its role. onInit spawns the enter and stay effects and
 * sizes the stay effect to the radius. If the summoner is alive, onInit also copies whitelisted
 * summoner properties and may roll one extra trigger. exInit supplies the skill whose "trap"
 * events are fired. coAction polls every 0.2 s and calls trap_active. _active blocks further
 * activations until the attack animation completes.
 */
using UnityEngine;
using CommonCode;
using System.Collections;

namespace JalmeDex
{
    public class Game_RoleAi_Trap : IGame_RoleAi
    {
        [SerializeField]
        private RefGameObject _fxActive;
        [SerializeField]
        private RefGameObject _fxEnter;
        [SerializeField]
        private RefGameObject _fxStay;
        [SerializeField]
        private float _triggerRange = 1f;
        [SerializeField]
        private eRolePropType[] _rolePropAllowedList;

        /// <summary>
        /// Set only through exInit; trap_active uses it to fire events.
        /// </summary>
        private Game_RoleSkill _castSkill;
        private bool _active = false;
        /// <summary>
        /// Number of extra triggers left, either 0 or 1 after onInit; it is used up in the attack
        /// animation's Complete handler.
        /// </summary>
        private int _trigAgainNum;

        public bool risActive => _active;

        private static IProduct create( object[] msg )
        {
            var go = Ex.getVal<GameObject>( msg, 0, null );
            if( go == null )
                return null;
            return go.AddComponent<Game_RoleAi_Trap>();
        }

        override protected void onInit()
        {
            base.onInit();

            var fxGo = GameObject.Instantiate( _fxEnter.loaded, _role.rTrans.position, Quaternion.identity );
            fxGo.transform.parent = _role.rTrans;

            fxGo = GameObject.Instantiate( _fxStay.loaded, _role.rTrans.position, Quaternion.identity );
            fxGo.transform.parent = _role.rTrans;

            var summoner = _role.rwSummoner;
            if( summoner == null || !summoner.rIsAlive )
                return;


            // The stay effect's scale matches the trigger radius. Example: _triggerRange 1 and a
            // "trapTriggerRadius" of 0.5 give a scale of 1.5.
            fxGo.transform.localScale = Vector3.one * _triggerRange * (1 + Game_GlbRtData.rGlbRoleConditionData( summoner, "trapTriggerRadius" ));

            var summonerFData = summoner.getFData();
            foreach( var rolePropType in _rolePropAllowedList )
                Ex.setProp( _role.rLvData, rolePropType, Ex.getProp( summonerFData, rolePropType, summoner ) );
            _role.reCalRoleData();

            // Example: with a rate of 0.3, a roll below 0.3 grants one extra trigger.
            var trigAgainRate = _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData( _role.rwSummoner, "trapTrigAgainRate" ) : 0f;
            if( trigAgainRate > 0f && UnityEngine.Random.Range( 0f, 1f ) < trigAgainRate )
                _trigAgainNum = 1;
        }

        // The summoning skill hands itself over here (createSpSummon's exInit(this)); the trap
        // fires its events with it.
        override public void exInit( params object[] data )
        {
            _castSkill = Ex.getVal<Game_RoleSkill>( data, 0, null );
        }

        override public void to( bool bActive )
        {
            enabled = bActive;

            if( bActive )
                changeAi( coAction() );
            else
                changeAi( null );
        }

        private bool isTargetOutAtkRange( Game_Role target )
        {
            Vector3 delta;
            float sqrMag;
            delta = target.rTrans.position - _role.rTrans.position;
            delta.y = 0;
            sqrMag = delta.sqrMagnitude;

            // The radius uses the same formula as the effect scale, plus the target's collision
            // size, and is never less than 1. Example: 1 × (1 + 0.5) + 0.3 = 1.8, so a target 2
            // away is out of range.
            var appendRange = _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData( _role.rwSummoner, "trapTriggerRadius" ) : 0f;
            var maxAtkRange = (_triggerRange * (1 + appendRange));
            maxAtkRange += target.rMisc._colSize;
            maxAtkRange = Mathf.Max( 1, maxAtkRange );
            if( sqrMag > maxAtkRange * maxAtkRange )
                return true;

            return false;
        }

        override public void onNotify( Game_Role target, Game_Role sender )
        {
            if( _target != null )
                return;

            _target = target;
        }

        override protected void onLockTarget( Game_Role target )
        {
            _target = target;
            changeAi( coAction() );
        }

        IEnumerator coAction()
        {
            Ex.setProp( _role.rRunData, eRolePropType.aiDis, 1000 );

            _role.changeAni( "", true, true );

            while( true )
            {
                yield return new WaitForSeconds( 0.2f );
                searchTarget_closest();

                // Without a live target it keeps polling.
                if( _target == null || !_target.rIsAlive )
                    continue;

                if( !isTargetOutAtkRange( _target ) )
                {
                    trap_active( _target );

                    // After the last trigger, the break ends coAction. While an extra trigger
                    // remains it keeps polling, and trap_active returns early until the previous
                    // attack completes.
                    if( _trigAgainNum == 0 )
                        break;
                }

                yield return null;
            }
        }

        public void trap_active( Game_Role target )
        {
            // _active stops overlapping activations; the Complete handler clears it only when an
            // extra trigger is spent.
            if( _active )
                return;
            _active = true;

            // The attack position is read before the attack animation starts and passed with the
            // "trap" event.
            Vector3 oldAtkPos = _role.rAtkPos;
            var fxGo = GameObject.Instantiate( _fxActive.loaded, _role.rTrans.position, Quaternion.identity );
            _castSkill.fireEvts( "trap", _role, target, _castSkill, oldAtkPos );

            var trackEntry = _role.changeAni( _role.getBaseAni( eAniTypeBase.attack ), false, false );
            trackEntry.Complete += ( Spine.TrackEntry e ) =>
            {
                // Spending an extra trigger re-arms the trap instead of killing it.
                if( _trigAgainNum > 0 )
                {
                    _trigAgainNum--;
                    _active = false;
                    return;
                }

                // The death animation name is taken from _dead[0], with "si" as the fallback. The
                // role is deleted when that animation completes.
                var deadAni = Ex.getVal<string>( _role.rAniComp._dead, 0, "si" );
                var deadTrackEntry = _role.changeAni( deadAni, false, false );
                deadTrackEntry.Complete += ( Spine.TrackEntry deadEvt ) =>
                {
                    _role.del();
                };
            };
        }
    }
}
