/*
 * A guide figure walks from the player's position toward the next map's exit and leaves a trail of
 * footprint objects behind it. Init places the figure and sets the trail's starting point, and
 * Begin plays an intro animation before starting the DoNavigate coroutine. Each pass of DoNavigate
 * picks a target grid: ticketNode on the end map, or else the destination of the current map's
 * exit bridge. It then runs DoMove, which follows a grid path, drops a footprint per path grid and
 * pauses while the player is dead. Reaching ticketNode on the end map ends navigation and fires
 * the arrival callback. HideAllFootPrints and Stop wind the trail and the figure down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using Spine.Unity;
using UnityEngine;

namespace Season3
{
    public class NavigateFootPrint:MonoBehaviour
    {
        /// <summary>
        /// Set from outside. When the last loaded map is endMap, ticketNode becomes the target, and
        /// reaching it is the only way DoNavigate's loop ends.
        /// </summary>
        [NonSerialized]
        public Game_TileMap endMap;
        [NonSerialized]
        public Game_TileMap_Grid ticketNode;
        
        /// <summary>
        /// Spine skeleton whose FlipX and looping animations follow the movement state.
        /// </summary>
        public SkeletonAnimation navMan;
        public Ex_Dir2View navManBodyDir;
        /// <summary>
        /// Template that Start hides; visible footprints are clones of it placed under
        /// S3SpaceManager.
        /// </summary>
        public FootPrint footPrintPre;

        /// <summary>
        /// World units per second, scaled by Glb.rGameDTime each frame; for example, 10 at a 0.02
        /// frame time moves 0.2 units.
        /// </summary>
        public float speed = 10;
        /// <summary>
        /// Footprint cap: with 10, adding the 11th footprint fades out the oldest.
        /// </summary>
        public float maxCount = 10;

        /// <summary>
        /// Grids that already carry a footprint, so that no grid gets two; an entry leaves when its
        /// footprint's fade callback runs.
        /// </summary>
        private List<Game_TileMap_Grid> _footNodes = new List<Game_TileMap_Grid>();
        private List<FootPrint> _footPrints = new List<FootPrint>();
        /// <summary>
        /// Last non-zero horizontal facing direction; zero vectors never overwrite it.
        /// </summary>
        private Vector3 _dir = Vector3.right;
        private Vector3 targetPos;
        /// <summary>
        /// Position of the previous footprint (or the Init position), used to orient the next
        /// footprint.
        /// </summary>
        private Vector3 fromPos;
        private bool _needHide = false; //延迟隐藏所有脚印
        private bool _navigateOver = false; //定位结束
        private bool _isRunnig;
        /// <summary>
        /// Vector3.Angle returns 0 to 180 degrees; multiplying by this maps 45° to 0.5, 90° to
        /// about 1 and 180° to about 2 before the curve is evaluated.
        /// </summary>
        private const float _rotDivFactor = 0.011111111f;
        /// <summary>
        /// Screen-space x of the last facing that cleared the ±0.1 dead zone; a sign change resets
        /// navManBodyDir.rwExYRot to 0.
        /// </summary>
        private float _oldScreenDirX;
        private float _targetBodyAngle;
        
        
        void Start()
        {
            footPrintPre.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Dropping y keeps the facing horizontal; a target straight above or below gives a zero
        /// vector, which SetNavManDir ignores.
        /// </summary>
        private void navManFaceTo(Vector3 targetPos)
        {
            var to = targetPos - navMan.transform.position;
            to.y = 0;
            to = to.normalized;

            SetNavManDir(to);
        }

        private void SetNavManDir(Vector3 value)
        {
            if (value == Vector3.zero)
            {
                return;
            }
            _dir = value;

            // Without a camera manager, only _dir is updated, and flip and body angle stay as they
            // are.
            if (!Glb<Game_CamMgr>.hasInst)
            {
                return;
            }

            float rotAngleMax = Vals.Inst._roleRotAngleMax;
            AnimationCurve rotCurve = Vals.Inst._curves._roleRotCurve;
            // Moves the world direction into the camera rig's local space, so x tells screen left
            // or right and z tells depth. Between -0.1 and 0.1 neither branch runs, so the current
            // flip is kept; for example, x = 0.05 changes nothing.
            Vector4 screenDir = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * (Vector4)_dir;
            if (screenDir.x > 0.1f)
            {
                if(_oldScreenDirX < 0)
                {
                    navManBodyDir.rwExYRot = 0;
                }
                navMan.skeleton.FlipX = false;
                Vector3 camW = Glb<Game_CamMgr>.Inst.rTrans.right;
                // Example: a direction 45° from camera right gives 0.5, the curve value at 0.5
                // scales it, and the sign then depends on screenDir.z.
                float angle = Vector3.Angle(_dir,camW) * _rotDivFactor;
                float percent = rotCurve.Evaluate(angle);
                if (screenDir.z > 0)
                {
                    _targetBodyAngle = -angle * percent * rotAngleMax;
                }
                else  
                {
                    _targetBodyAngle = angle * percent * rotAngleMax;
                }
                _oldScreenDirX = screenDir.x;
            }
            else if (screenDir.x < -0.1f)
            {
                if(_oldScreenDirX > 0)
                {
                    navManBodyDir.rwExYRot = 0;
                }
                navMan.skeleton.FlipX = true;
                Vector3 camW = -Glb<Game_CamMgr>.Inst.rTrans.right;
                float angle = Vector3.Angle(_dir,camW) * _rotDivFactor;
                float percent = rotCurve.Evaluate(angle);
                // The signs are the reverse of the right-facing branch because the skeleton is
                // flipped here.
                if (screenDir.z > 0)
                {
                    _targetBodyAngle = angle * percent * rotAngleMax;
                }
                else
                {
                    _targetBodyAngle = -angle * percent * rotAngleMax;
                }
                _oldScreenDirX = screenDir.x;
            }
        }
        
        /// <summary>
        /// Must run before Begin so that the first footprint is oriented from the player's
        /// position.
        /// </summary>
        public void Init(Game_Role player)
        {
            transform.position = player.transform.position;
            fromPos = transform.position;
        }

        /// <summary>
        /// Resets the completion flags, plays "rc" once, then loops "huxi" and starts navigation.
        /// onArriveEnd fires only when the end-map ticket grid is reached.
        /// </summary>
        public void Begin(Action onArriveEnd = null)
        {
            _needHide = false;
            _navigateOver = false;
            navMan.gameObject.SetActive(true);
            _isRunnig = false;
            navMan.PlayAnimation("rc",false, () =>
            {
                navMan.PlayAnimation("huxi",true);
                StartCoroutine(DoNavigate(onArriveEnd));
            });
        }

        private IEnumerator DoNavigate(Action onArriveEnd = null)
        {
            while (true)
            {
                var curGrid = Game_TileMap.getStandGrid(this.transform.position);
                // Off any walkable grid, the figure snaps to the player and retries next frame; it
                // stops for good only if no level exists.
                if (curGrid == null || curGrid.rwIsWall)
                {
                    
                    if (Game_Level.rwInst == null)
                    {
                        yield break;
                    }

                    var role = Game_Level.rwInst.rPlayer;
                    if (role != null)
                    {
                        transform.position = role.transform.position;
                    }
                    yield return null;
                    continue;
                }

                bool isEndMap = false;
                Game_TileMap_Grid targetNode;
                if (Game_TileMap.rLastLoad == endMap && endMap != null)
                {
                    targetNode = ticketNode;
                    isEndMap = true;
                }
                else if (curGrid != null &&  curGrid.rMap.rwExitBridge != null)
                {
                    targetNode = curGrid.rMap.rwExitBridge.rDest;
                }
                else
                {
                    targetNode = null;
                }

                // No target on this map: switch to idle once and keep polling each frame.
                if (targetNode == null)
                {
                    if (_isRunnig)
                    {
                        _isRunnig = false;
                        navMan.PlayAnimation("huxi",true);
                    }
                    yield return null;
                    continue;
                }
               
                if (curGrid != targetNode)
                {
                    targetPos = targetNode.rCenterPos;
                    if (!_isRunnig)
                    {
                        _isRunnig = true;
                        navMan.PlayAnimation("zou",true);
                    }
                    // Yielding the nested iterator runs DoMove to completion before this loop
                    // continues.
                    yield return DoMove();
                }
                // On maps other than the end map the loop never breaks; it keeps retargeting as
                // the player moves on.
                if (isEndMap && Game_TileMap.getStandGrid(this.transform.position) == targetNode)
                {
                    break;
                }
                yield return null;
            }

            // Set before the deferred fade starts, so a HideAllFootPrints call made after this
            // point fades immediately.
            _navigateOver = true;
            if(_needHide)
            {
                StartCoroutine(DoFadeHideAllFoots());
            }
            
            onArriveEnd?.Invoke();
            yield break;
        }

        public bool IsOver()
        {
            return _navigateOver;
        }
        
        //延时隐藏所有
        public void HideAllFootPrints()
        {
            // A request made before navigation ends is only recorded, and DoNavigate starts the
            // fade when it finishes. A request made later stops all coroutines, including a fade
            // already running, and restarts the fade from the first footprint.
            if (!_navigateOver)
            {
                _needHide = true;
                return;
            }
            
            StopAllCoroutines();
            StartCoroutine(DoFadeHideAllFoots());
        }
        
        /// <summary>
        /// Plays "tc" once, then fades footprints one at a time 0.5 s apart; null entries are
        /// skipped without a wait. For example, three footprints finish starting their fades about
        /// 1 s after the first.
        /// </summary>
        private IEnumerator DoFadeHideAllFoots()
        {
            navMan.PlayAnimation("tc",false);
            
            for (int i = 0; i < _footPrints.Count; i++)
            {
                if (_footPrints[i] != null)
                {
                   _footPrints[i].FadeHide();
                   yield return new WaitForSeconds(0.5f);
                }
            }
            _footPrints.Clear();
        }
        
        private void CreateFoot(Game_TileMap_Grid node)
        {
            // Null grids and grids that already have a footprint are skipped, so retracing a path
            // adds nothing.
            if (node == null)
            {
                return;
            }

            if (_footNodes.Contains(node))
            {
                return;
            }
            _footNodes.Add(node);

            var foot = GameObject.Instantiate(footPrintPre,S3SpaceManager.instance.transform);
            foot.gameObject.SetActive(true);
            Vector3 pos = node.rCenterPos.fitOnTerrain();
            foot.transform.position = pos;
            foot.node = node;
            var forward = pos - fromPos;
            // Yaw from the previous footprint to this one, so each print points along the walked
            // route.
            Quaternion qua = Quaternion.FromToRotation(Vector3.forward, forward);
            float angle = qua.eulerAngles.y;
            foot.InitByAngle(angle);
            foot.gameObject.SetActive(true);
            foot.Show();
            
            _footPrints.Add(foot);
            
            // The oldest entry leaves the list at once. Its grid leaves _footNodes only when
            // OnFootHide runs after its fade, so that grid can later get a new footprint.
            if (_footPrints.Count > maxCount)
            {
                _footPrints[0].FadeHide(OnFootHide);
                _footPrints.RemoveAt(0);
            }

            // Advances the orientation origin for the next footprint.
            fromPos = pos;
        }

        private void OnFootHide(FootPrint foot)
        {
            _footNodes.Remove(foot.node);
            _footPrints.Remove(foot);
        }

        private IEnumerator DoMove()
        {
            var curGrid = Game_TileMap.getStandGrid(transform.position);
            var targetGrid = Game_TileMap.getStandGrid(targetPos);
            // Path from the current grid to the target grid. An empty result waits 0.1 s, so
            // DoNavigate retries after a short pause instead of on every frame.
            var path = Ai_Generic.findPath(curGrid, targetGrid, Game_TileMap_Grid.isBlocked, 496, true);
            if (path == null || path.Count == 0)
            {
                yield return new WaitForSeconds(0.1f);
                yield break;
            }

            var nextGrid = path.First.Value as Game_TileMap_Grid;
            // The first path grid gets its footprint immediately; each later grid gets one when
            // the previous grid is reached.
            CreateFoot(nextGrid);
            // The player is read once per DoMove. While the player is null or dead, the figure
            // idles in place and resumes "zou" once the player is alive again.
            var player = Game_Level.rwInst.rPlayer;
            bool waitPlayerRelive = false;
            while (nextGrid != null)
            {
                
                if (player == null || !player.rIsAlive)
                {
                    yield return null;
                    if (!waitPlayerRelive)
                    {
                        waitPlayerRelive = true;
                        navMan.PlayAnimation("huxi",true);
                    }
                    continue;
                }
                else
                {
                    if (waitPlayerRelive)
                    {
                        waitPlayerRelive = false;
                        navMan.PlayAnimation("zou",true);
                    }
                }
                
                Vector3 dir;
                // Intermediate grids are aimed at their centres, and the last grid is aimed at
                // targetPos.
                if(nextGrid != targetGrid)
                {
                    dir = (nextGrid.rCenterPos - transform.position);
                }
                else
                {
                    dir = (targetPos - transform.position);
                }
                dir.y = 0;
                Vector3 normalizedDir = dir.normalized;
                float step = speed * Glb.rGameDTime;
                // Squared lengths are compared, so no square root is needed. Example: step 0.2 and
                // a remaining distance of 0.5 moves the figure; a remaining distance of 0.15 pops
                // the grid instead, without moving this frame.
                if (dir.sqrMagnitude > step * step)
                {
                    Vector3 newPos = transform.position + normalizedDir * step;
                    var newGrid = Game_TileMap.getStandGrid(newPos);

                    // A step that would leave the grid map ends DoMove, and DoNavigate reassesses
                    // on the next frame.
                    if (newGrid == null)
                    {
                        break;
                    }

                    newPos = newPos.fitOnTerrain();
                    navManFaceTo(newPos);
                    transform.position = newPos;
                }
                else
                {
                    path.RemoveFirst();
                    nextGrid = path.Count > 0 ? path.First.Value as Game_TileMap_Grid : null;
                    if (nextGrid == null)
                    {
                        break;
                    }
                    CreateFoot(nextGrid);
                    continue;
                }
                yield return null;
            }
            
        }

        /// <summary>
        /// Starts fading any footprints that remain; exceptions thrown during this cleanup are
        /// caught and ignored.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                foreach (var foot in _footPrints)
                {
                    if (foot != null)
                    {
                        foot.FadeHide();
                    }
                }

                _footPrints.Clear();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Halts navigation and any fade, plays "tc" once, and destroys the GameObject when that
        /// animation completes.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();
            navMan.PlayAnimation("tc",false,() =>
            {
                Destroy(this.gameObject);
            });
        }

        public void HideAndDestroy()
        {
            Stop();
        }
    }
}
