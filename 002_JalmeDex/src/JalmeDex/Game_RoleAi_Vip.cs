/*
 * Drives an escorted role that walks toward the level's rGogogoPos. It re-plans the path when that
 * position changes or a step is blocked. It also adds _buffOnNoEnemy to itself every frame while
 * GameRolesManager.rTeam_1_Count is 0 and "merchantBuffInv" is not locked. onInit registers this
 * component with role through addCell and starts coMove. onMsg plays an on-hit sound for
 * "msg_on_hit".
 */
using UnityEngine;
using CommonCode;
using System.Collections;

namespace JalmeDex
{
    public class Game_RoleAi_Vip : IGame_RoleAi
    {
        [SerializeField]
        private RefGameObject _buffOnNoEnemy;
        [SerializeField]
        private Game_Role role;
        private static IProduct create( object[] msg )
        {
            var go = Ex.getVal<GameObject>( msg, 0, null );
            if( go == null )
                return null;
            return go.AddComponent<Game_RoleAi_Vip>();
        }
        override protected void onInit()
        {
            base.onInit();
            // If no role is serialized, it falls back to the role this AI drives.
            if( role == null )
                role = _role;
            role.addCell( this );

            _role.changeAni( "", true, true );

            changeAi( coMove() );
        }


        override public void to( bool bActive )
        {
            enabled = bActive;

            if( bActive )
            {
                _role.changeAni( "", true, true );
                changeAi( coMove() );
            }
            else
                changeAi( null );
        }
        void Update()
        {
            // Update runs every frame, so addBuff is called on each frame while all three
            // conditions hold.
            if( _buffOnNoEnemy.loaded == null )
                return;

            if( GameRolesManager.rTeam_1_Count > 0 )
                return;

            if( Ex.isLocked( "merchantBuffInv" ) )
                return;

            _role.addBuff( _buffOnNoEnemy.loaded, _role, null, 0, 0, true, false, 0 );
        }

        IEnumerator coMove()
        {
            // The level and player are read once when coMove starts and are not fetched again
            // inside the loop.
            Game_Level level = Game_Level.rwInst;
            Game_Role player = level.rPlayer;
            while( true )
            {
                if( level == null || player == null )
                {
                    yield return null;
                    continue;
                }

                var targetPos = level.rGogogoPos;
                var myGrid = Game_TileMap.getStandGrid( _role.rTrans.position );
                var targetGrid = Game_TileMap.getStandGrid( targetPos );
                // Waits a frame when it is already on the target grid, or when the target grid is
                // missing or has no tile.
                if( myGrid == targetGrid || targetGrid == null || targetGrid.rwTile == null )
                {
                    yield return null;
                    continue;
                }
                var path = Ai_Generic.findPath( myGrid, targetGrid, Game_TileMap_Grid.isBlocked, 1024, true );
                if( path == null || path.Count == 0 )
                {
                    _role.changeAni( "", true, true );
                    yield return Ex.waitAbs( 0.5f );
                    continue;
                }

                var nextGrid = path.First.Value as Game_TileMap_Grid;
                while( nextGrid != null )
                {
                    if( !_role.canAction( true ) )
                    {
                        yield return null;
                        continue;
                    }
                    // Movement pauses while the player plays the "loading_xh" animation.
                    if( player != null && player.rCurAniName == "loading_xh" )
                    {
                        yield return null;
                        continue;
                    }

                    // If the destination has moved, it breaks out to plan a new path.
                    if( targetPos != level.rGogogoPos )
                    {
                        yield return null;
                        break;
                    }

                    var from = _role.rTrans.position;
                    // Draws the remaining path one unit up, for debugging in the editor.
                    foreach( Game_TileMap_Grid item in path )
                    {
                        Debug.DrawLine( from + Vector3.up, item.rCenterPos + Vector3.up, Color.yellow );
                        from = item.rCenterPos;
                    }

                    // It heads for grid centres, except on the final grid, where it heads for the
                    // exact target position.
                    Vector3 delta = nextGrid != targetGrid ? (nextGrid.rCenterPos - _role.rTrans.position) : (targetPos - _role.rTrans.position);
                    delta.y = 0;

                    var dir = delta.normalized;
                    _role.rwDir = dir;

                    var moveSpeed = _role.getMoveSpd() * Glb.rGameDTime;
                    if( delta.sqrMagnitude > moveSpeed * moveSpeed )
                    {
                        Vector3 targetPos2 = _role.rTrans.position + dir * moveSpeed;
                        var tarGrid = Game_TileMap.getStandGrid( targetPos2 );
                        var role = tarGrid != null ? tarGrid.rwObj as Game_Role : null;
                        // A step into a missing grid, or one whose object is _objEmpty or
                        // _objTemp, is abandoned: it waits 0.5 s and plans again.
                        if( tarGrid == null || tarGrid.rwObj == Const._objEmpty || tarGrid.rwObj == Const._objTemp )
                        {
                            yield return Ex.waitAbs( 0.5f );
                            break;
                        }
                        // A role of another layer on the next grid blocks the step unless this
                        // role has passObjBlock; a block causes a 0.5 s wait and a new plan.
                        if( !Ex.getPropBool( _role.getFData(), eRolePropType.passObjBlock )
                            && role != null && role != _role && role.gameObject.layer != _role.gameObject.layer )
                        {
                            yield return Ex.waitAbs( 0.5f );
                            break;
                        }
                        targetPos2 = targetPos2.fitOnTerrain();
                        _role.rTrans.position = targetPos2;

                        _role.changeAni( _role.getBaseAni( eAniTypeBase.move ), true, true );
                    }
                    else
                    {
                        // Within one step of the waypoint, it drops the waypoint and continues in
                        // the same frame without snapping to it. An empty path ends the inner
                        // loop.
                        path.RemoveFirst();
                        nextGrid = path.Count > 0 ? path.First.Value as Game_TileMap_Grid : null;
                        continue;
                    }
                    yield return null;
                }

                _role.changeAni( "", true, true );
                yield return null;
            }
        }


        override public object onMsg( params object[] rawData )
        {
            // Any other head is ignored; the method always returns null.
            var head = Ex.getVal( rawData, 0, "" );
            if( head.Equals( "msg_on_hit" ) )
                Ex.fmod_play( role, "onhit" );
            return null;
        }
    }
}
