/*
 * Drives a summoned totem that copies some of its summoner's stats and then casts one skill at
 * nearby targets. onInit spawns the enter and stay effects under the role. If the summoner is
 * alive, onInit also copies the summoner's attack and cast speeds and a whitelist of properties,
 * then recalculates stats. Behaviour runs as coroutines swapped through changeAi. coIdle waits for
 * a valid target inside _castSkill's range and for the skill to be usable, turns to face the
 * target, and hands off to a cast routine picked by the skill's icon type. Each cast routine
 * switches back to coIdle when it finishes. checkTarget and isTargetInAtkRange decide every
 * targeting step.
 */
using UnityEngine;
using CommonCode;
using System.Collections;

namespace JalmeDex
{
    public class Game_RoleAi_Totem : IGame_RoleAi
    {
        [SerializeField]
        private RefGameObject _fxEnter;
        [SerializeField]
        private RefGameObject _fxStay;
        [SerializeField]
        private eRolePropType[] _rolePropAllowedList;
        [SerializeField]
        private Game_RoleSkill _castSkill;

        /// <summary>
        /// Factory: adds this component to the GameObject that Ex.getVal takes from msg[0], and
        /// returns null when no GameObject is found there.
        /// </summary>
        private static IProduct create( object[] msg )
        {
            var go = Ex.getVal<GameObject>( msg, 0, null );
            if( go == null )
                return null;
            return go.AddComponent<Game_RoleAi_Totem>();
        }

        override protected void onInit()
        {
            base.onInit();

            if( _fxEnter.loaded != null )
            {
                var fxGo = GameObject.Instantiate( _fxEnter.loaded, _role.rTrans.position, Quaternion.identity );
                fxGo.transform.parent = _role.rTrans;
            }

            if( _fxStay.loaded != null )
            {
                // The stay effect sits 0.65 units above the role. Both effects are parented to the
                // role's transform, so they move with it.
                var fxGo = GameObject.Instantiate( _fxStay.loaded, _role.rTrans.position + new Vector3( 0, 0.65f ), Quaternion.identity );
                fxGo.transform.parent = _role.rTrans;
            }

            var summoner = _role.rwSummoner;
            // Without a living summoner the totem keeps its own stats; by this point the effects
            // are already spawned.
            if( summoner == null || !summoner.rIsAlive )
                return;

            var summonerFData = summoner.getFData();
            _role.rwOriginalAtkSpd = summoner.rwOriginalAtkSpd;
            _role.rwOirginalCastSpd = summoner.rwOirginalCastSpd;

            // Only properties listed in _rolePropAllowedList are copied from the summoner's FData
            // into this role's level data. reCalRoleData then rebuilds the role's stats from those
            // values.
            foreach( var rolePropType in _rolePropAllowedList )
                Ex.setProp( _role.rLvData, rolePropType, Ex.getProp( summonerFData, rolePropType, summoner ) );
            _role.reCalRoleData();
        }

        void initCastSkill( string skillName, Game_RoleSkill parentSkill )
        {
            // Builds a cast skill from a prefab name: instantiates it, parents it to the role with
            // unit scale at local origin, and links it to parentSkill. If no prefab is found, it
            // logs an error and leaves _castSkill unchanged.
            var skillPfb = Game_RoleSkill.getPfb( skillName );
            if( skillPfb == null )
            {
                Ex.logError( skillName, Color.red, "没找到技能：" );
                return;
            }

            var skill = GameObject.Instantiate( skillPfb );
            skill.name = skillName;
            skill.init( _role );

            var skillTrans = skill.transform;
            skillTrans.parent = _role.rTrans;
            skillTrans.localScale = Vector3.one;
            skillTrans.localPosition = Vector3.zero;

            skill.rwParentSkill = parentSkill;
            skill.setRuneData( parentSkill.getRuneData() );

            // The parent's runtime values become this skill's base values, so the totem casts with
            // the parent skill's current numbers; zFormType is then reset to 0.
            parentSkill.rRunData.CopyTo( skill.rBaseData, 0 );
            skill.rBaseData.setProp( eRoleSkillPropType.zFormType, 0 );

            // atkDis is modified with eOp.mul by the summoner's "totemAtkDis" condition value.
            // When there is no summoner, that value is 0.
            var delatAikDis = _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData( _role.rwSummoner, "totemAtkDis" ) : 0f;
            skill.rBaseData.mod( skill.rBaseData, eOp.mul, eRoleSkillPropType.atkDis, delatAikDis );

            _castSkill = skill;

            // A summoner condition value of 1 or more for "totemNoManaCost" makes the cast skill
            // free.
            if( _role.rwSummoner ? Game_GlbRtData.rGlbRoleConditionData( _role.rwSummoner, "totemNoManaCost" ) >= 1 : false )
                _castSkill._skillNoCost = true;
        }

        override public void to( bool bActive )
        {
            enabled = bActive;

            // Activating always restarts from coIdle; deactivating passes null to changeAi.
            if( bActive )
                changeAi( coIdle() );
            else
                changeAi( null );
        }

        private bool isTargetInAtkRange( Game_Role target, Game_RoleSkill currSkill )
        {
            if( target == null )
                return false;

            if( currSkill == null )
                return false;

            Vector3 delta;
            float sqrMag, atkDis;
            delta = target.rTrans.position - _role.rTrans.position;
            delta.y = 0;
            sqrMag = delta.sqrMagnitude;

            // The reach is the skill's totem attack distance plus both collision sizes, never less
            // than 1. Example: 0.5 + 0.2 + 0.2 = 0.9 is raised to 1, so a target 0.95 away on the
            // flat still counts as in range. Squared distances are compared to avoid a square
            // root.
            atkDis = currSkill.getTotemAtkDis() + _role.rMisc._colSize + target.rMisc._colSize;
            atkDis = Mathf.Max( 1, atkDis );
            if( sqrMag > atkDis * atkDis )
                return false;

            return true;
        }

        override public void onNotify( Game_Role target, Game_Role sender )
        {
            // A notification is ignored while a target is already held; only onLockTarget replaces
            // a held target.
            if( _target != null )
                return;

            _target = target;
        }

        override protected void onLockTarget( Game_Role target )
        {
            _target = target;
            // A locked target replaces any current one, and the AI restarts from coIdle.
            changeAi( coIdle() );
        }

        IEnumerator coIdle()
        {
            // With no cast skill, coIdle ends at once and nothing runs until changeAi is called
            // again.
            if( _castSkill == null )
                yield break;

            _role.changeAni( "", true, true );
            _role.updateGrid();

            while( true )
            {
                // Without a valid target it waits 0.2 s and then searches for the closest one.
                // With a target but an unusable skill, it also polls every 0.2 s.
                if( !checkTarget( _target, _castSkill ) )
                {
                    yield return new WaitForSeconds( 0.2f );
                    searchTarget_closest();
                    continue;
                }

                if( _castSkill.canUse() )
                    break;

                yield return new WaitForSeconds( 0.2f );
            }

            yield return null;

            var delta = _target.rTrans.position - _role.rTrans.position;
            delta.y = 0;
            _role.rwDir = delta.normalized;

            // Any icon type not listed here ends coIdle without starting another routine.
            switch( _castSkill.rSkillIconType )
            {
                case eSkillIconType.normal:
                    changeAi( coNormal() );
                    break;
                case eSkillIconType.active:
                    changeAi( coActive() );
                    break;
                case eSkillIconType.press:
                    changeAi( coPress() );
                    break;
                case eSkillIconType.hold:
                    changeAi( coHold() );
                    break;
            }
        }

        IEnumerator coNormal()
        {
            // Casts once, waits until the role can act again, then waits out the skill's cd before
            // idling. The cd wait is skipped when cd is 0.001 or less.
            _castSkill.use( true, "AIMode" );

            while( !_role.canAction() )
                yield return null;

            var cd = Ex.getProp( _castSkill.rRunData, eRoleSkillPropType.cd );
            if( cd > 0.001f )
                yield return new WaitForSeconds( cd );
            changeAi( coIdle() );
        }

        IEnumerator coActive()
        {
            _castSkill.use( true, "AIMode" );

            // While the active skill stays usable, the totem keeps attacking with the role's base
            // skill at targets in that base skill's range. When it has no target, it re-searches
            // every 0.2 s.
            while( _role != null && _role.rIsAlive && _castSkill.canUse() )
            {
                if( checkTarget( _target, _role.rBaseSkill ) )
                {
                    _role.rBaseSkill.use( true, "AIMode" );
                    while( !_role.canAction() )
                        yield return null;

                    // Waits one more frame after each base attack before checking again.
                    yield return null;
                    continue;
                }

                yield return new WaitForSeconds( 0.2f );
                searchTarget_closest();
            }
            changeAi( coIdle() );
        }
        IEnumerator coPress()
        {
            _castSkill.use( true, "AIMode" );

            // Holds the press for the skill's totem press time, then releases it with use(false).
            var pressSec = _castSkill.getTotemPressTime();
            yield return new WaitForSeconds( pressSec );

            _castSkill.use( false );

            while( !_role.canAction() )
                yield return null;

            var cd = Ex.getProp( _castSkill.rRunData, eRoleSkillPropType.cd );
            // Unlike coNormal, this always yields the cd wait, even when cd is zero.
            yield return new WaitForSeconds( cd );
            changeAi( coIdle() );
        }
        IEnumerator coHold()
        {
            _castSkill.use( true, "AIMode" );
            // Keeps the skill held while the target is valid. When the target drops out, it
            // searches for a new closest target and keeps holding if that target is valid. The
            // skill is released 0.5 s after no valid target is left.
            while( checkTarget( _target, _castSkill ) )
            {
                while( checkTarget( _target, _castSkill ) )
                    yield return null;
                searchTarget_closest();
            }

            yield return new WaitForSeconds( 0.5f );
            _castSkill.use( false );
            changeAi( coIdle() );
        }

        private bool checkTarget( Game_Role target, Game_RoleSkill skill )
        {
            // A target is valid only when it is non-null, alive, not stealthed, not fake-killed
            // and inside the given skill's range.
            if( target == null )
                return false;

            if( !target.rIsAlive )
                return false;

            if( target.rwStealth )
                return false;

            if( target.rwFakeKill )
                return false;

            if( !isTargetInAtkRange( target, skill ) )
                return false;

            return true;
        }
    }
}
