/*
 * Drives a treasure monster that wanders near its grid while idle. When it notifies itself, it
 * plays an awake animation and runs toward random maps other than the player's. onNotify refreshes
 * _timeStamp on every self-notification but starts coAction only while _isInIdle is set. Repeated
 * notifications during the run therefore extend it instead of restarting it. The run ends after a
 * completed path once more than _restoreTime real seconds have passed since the last notification.
 * coIdle removes the run buff and coAction adds it. Both movement loops step along a path by move
 * speed times game delta each frame.
 */
using UnityEngine;
using CommonCode;
using System.Collections;

namespace JalmeDex
{
    public class Game_RoleAi_TreasureMon : IGame_RoleAi
    {
        /// <summary>
        /// Seconds of unscaled time without a new notification after which the run ends.
        /// </summary>
        [SerializeField]
        private float _restoreTime = 30;
        [SerializeField]
        private RefGameObject _buffOnRun;
        [SerializeField]
        private string _awakeAni;
        [SerializeField]
        private string _runAni;

        [FMODUnity.EventRef]
        public string _sndAwake;

        private bool _isInIdle = true;// the mark for change to run ai is not in idle ai to avoid lost change.
        private float _timeStamp = 0;

        private static IProduct create( object[] msg )
        {
            var go = Ex.getVal<GameObject>( msg, 0, null );
            if( go == null )
                return null;
            return go.AddComponent<Game_RoleAi_TreasureMon>();
        }

        override protected void onInit()
        {
            base.onInit();
            changeAi( coIdle() );
        }

        override public void to( bool bActive )
        {
            enabled = bActive;

            if( bActive )
                changeAi( coIdle() );
            else
                changeAi( null );
        }

        override public void onNotify( Game_Role target, Game_Role sender )
        {
            // Only notifications where the target and the sender are the same role count.
            if( target != sender )
                return;

            // realtimeSinceStartup ignores time scale, so the restore timer keeps running when
            // game time is scaled.
            _timeStamp = Time.realtimeSinceStartup;

            if( !_isInIdle )
                return;
            changeAi( coAction() );
        }

        IEnumerator coIdle()
        {
            _isInIdle = true;

            _role.delBuff( _buffOnRun.rResName );

            // A random offset of up to ±1 on x and z, fixed for this coroutine, so the monster
            // stops beside grid centres rather than on them.
            var randPosOff = new Vector3( Random.Range( -1f, 1f ), 0, Random.Range( -1f, 1f ) );
            while( true )
            {
                if( !_role.canAction() )
                {
                    yield return null;
                    continue;
                }

                // -----------------------------
                var myGrid = Game_TileMap.getStandGrid( _role.rTrans.position );

                var targetGridPos = myGrid.getGlbPos();
                // Random.Range with ints excludes the upper bound, so each axis offset is -2 to +2
                // grids: a 5×5 area around the monster.
                targetGridPos.x += Random.Range( -2, +3 );
                targetGridPos.y += Random.Range( -2, +3 );
                var targetGrid = Game_TileMap.getStandGrid( targetGridPos.x, targetGridPos.y );
                // Retries until a free grid is found; if every nearby grid is blocked it keeps
                // retrying once per frame.
                while( targetGrid == null || Ex.isBlocked( targetGrid ) )
                {
                    yield return null;
                    targetGridPos = myGrid.getGlbPos();
                    targetGridPos.x += Random.Range( -2, +3 );
                    targetGridPos.y += Random.Range( -2, +3 );
                    targetGrid = Game_TileMap.getStandGrid( targetGridPos.x, targetGridPos.y );
                }
                var path = Ai_Generic.findPath( myGrid, targetGrid, Game_TileMap_Grid.isBlocked, 496, true );
                // If no path is found, it stops, waits 0.5 s and breaks out, which ends coIdle.
                // The monster then stays put until changeAi is called again.
                if( path == null || path.Count == 0 )
                {
                    _role.changeAni( "", true, true );
                    yield return new WaitForSeconds( 0.5f );
                    break;
                }
                // -----------------------------

                while( path.Count > 0 )
                {
                    if( !_role.canAction() )
                    {
                        yield return null;
                        continue;
                    }

                    if( _role.rCanStep )
                    {
                        var nextGrid = path.First.Value as Game_TileMap_Grid;
                        float moveStepDist = _role.getMoveSpd() * Glb.rGameDTime;
                        Vector3 moveToPos;
                        var targetPos = nextGrid.rCenterPos + randPosOff;
                        Vector3 delta = targetPos - _role.rTrans.position;
                        delta.y = 0;
                        _role.rwDir = delta.normalized;

                        var targetSqrDist = delta.sqrMagnitude;
                        // If the waypoint is farther than one step, it moves a step. Otherwise it
                        // drops the waypoint and goes on to the next one in the same frame.
                        // Example: speed 4 and delta 0.05 give a 0.2 step, so a waypoint 0.15 away
                        // is dropped.
                        if( targetSqrDist > moveStepDist * moveStepDist )
                        {
                            moveToPos = _role.rTrans.position + _role.rwDir * moveStepDist;
                            moveToPos = moveToPos.fitOnTerrain();
                        }
                        else // == or <
                        {
                            moveToPos = targetPos;
                            moveToPos = moveToPos.fitOnTerrain();
                            path.RemoveFirst();
                            continue;// no need to update the position data
                        }
                        _role.rTrans.position = moveToPos;
                        _role.updateGrid();
                    }

                    _role.changeAni( _role.getBaseAni( eAniTypeBase.move ), true, true );
                    yield return null;
                }

                // After each finished path it pauses 2 s before choosing another spot.
                _role.changeAni( "", true, true );
                yield return new WaitForSeconds( 2f );
            }
        }

        IEnumerator coAction()
        {
            _isInIdle = false;

            Ex.fmod_play( "", _sndAwake );

            var trackEntry = _role.changeAni( _awakeAni, false, false );
            // The run starts only after the whole awake animation has played.
            yield return new WaitForSeconds( trackEntry.Animation.Duration );

            _role.addBuff( _buffOnRun.loaded, _role, null, 0, 0, true, false, 0 );

            var randPosOff = new Vector3( Random.Range( -1f, 1f ), 0, Random.Range( -1f, 1f ) );
            while( true )
            {
                if( !_role.canAction() )
                {
                    yield return null;
                    continue;
                }

                var player = Game_Level.rwInst.rPlayer;
                // With no player it retries after one frame plus 0.5 s.
                if( player == null )
                {
                    yield return null;
                    yield return new WaitForSeconds( 0.5f );
                    continue;
                }

                // -----------------------------
                var playerGrid = Game_TileMap.getStandGrid( player.rTrans.position );
                // The player's grid must exist and be unblocked, because its map is the one to
                // avoid.
                if( playerGrid == null || Ex.isBlocked( playerGrid ) )
                {
                    yield return null;
                    yield return new WaitForSeconds( 0.5f );
                    continue;
                }

                var myGrid = Game_TileMap.getStandGrid( _role.rTrans.position );

                // -- find another map
                var maps = Game_Level.rwInst.rLoadedMap;
                // maxNum becomes the index of the last unloaded map, and Range's exclusive upper
                // bound excludes that map; with none unloaded every map can be picked.
                var maxNum = maps.Count;
                for( var k = 0; k < maps.Count; k++ )
                {
                    if( !maps[k].rIsLoaded )
                        maxNum = k;
                }
                // Example: loaded flags T, T, F, T give maxNum 2, so only map 0 or 1 can be
                // picked.
                int randMapIndex = Random.Range( 0, maxNum );
                var targetMap = maps[randMapIndex];
                // Loops until the chosen map differs from the player's; if the only candidate is
                // the player's map it waits and tries again later.
                if( maxNum <= 1 && targetMap == playerGrid.rMap )
                {
                    yield return new WaitForSeconds( 0.5f );
                    continue;
                }
                // Reached only when maxNum is above 1 or the first pick already differs. Rerolls
                // happen within the frame until the map is not the player's.
                while( targetMap == playerGrid.rMap )
                {
                    randMapIndex = Random.Range( 0, maxNum );
                    targetMap = maps[randMapIndex];
                }
                var targetGrid = targetMap.randGetGroundGrid();
                // Rerolls random ground grids on that map within the frame until one is unblocked.
                while( targetGrid == null || Ex.isBlocked( targetGrid ) )
                {
                    targetGrid = targetMap.randGetGroundGrid();
                }
                var path = Ai_Generic.findPath( myGrid, targetGrid, Game_TileMap_Grid.isBlocked, 512, true );
                // If pathfinding fails, it tries again next frame with fresh picks.
                if( path == null || path.Count == 0 )
                {
                    yield return null;
                    continue;
                }
                // -----------------------------

                while( path.Count > 0 )
                {
                    if( !_role.canAction() )
                    {
                        yield return null;
                        continue;
                    }

                    if( _role.rCanStep )
                    {
                        var nextGrid = path.First.Value as Game_TileMap_Grid;
                        float moveStepDist = _role.getMoveSpd() * Glb.rGameDTime;
                        Vector3 moveToPos;
                        var targetPos = nextGrid.rCenterPos + randPosOff;
                        Vector3 delta = targetPos - _role.rTrans.position;
                        delta.y = 0;
                        _role.rwDir = delta.normalized;

                        var targetSqrDist = delta.sqrMagnitude;
                        if( targetSqrDist > moveStepDist * moveStepDist )
                        {
                            moveToPos = _role.rTrans.position + _role.rwDir * moveStepDist;
                            moveToPos = moveToPos.fitOnTerrain();
                        }
                        else // == or <
                        {
                            moveToPos = targetPos;
                            moveToPos = moveToPos.fitOnTerrain();
                            path.RemoveFirst();
                            continue;// no need to update the position data
                        }
                        _role.rTrans.position = moveToPos;
                        _role.updateGrid();
                    }

                    _role.changeAni( _runAni, true, true );
                    yield return null;
                }

                // Checked only after a whole path is walked. If the timeout has passed, it returns
                // to idle; otherwise it picks a new map next frame.
                var timeSpan = Time.realtimeSinceStartup - _timeStamp;
                if( timeSpan > _restoreTime )
                {
                    _role.changeAni( "", true, true );
                    changeAi( coIdle() );
                    yield break;
                }

                yield return null;
            }
        }
    }
}
