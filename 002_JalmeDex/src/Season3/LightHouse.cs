/*
 * Watches the player's horizontal distance to this lighthouse and switches an entered state with
 * hysteresis. Entering lights the fire, shows the footprints and raises enterAreaEvent with true.
 * Leaving stops the fire, hides the footprints and raises the event with false. Init binds the
 * tile map and aims the arrow at the map's exit bridge. OnEnable resets the state and starts the
 * polling coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;

namespace Season3
{
    public class LightHouse : MonoBehaviour
    {
        public Action<LightHouse, bool> enterAreaEvent;
        public ParticleSystem fire;
        public Transform arrow; 
        public List<FootPrint> footPrints = new List<FootPrint>();
        public float minDis = 3;
        public float maxDis = 5;

        JalmeDex.Game_TileMap _map;
        bool _hasEnter = false;

        public void Init(Game_TileMap map)
        {
            _map = map;
            _hasEnter = false;
            fire.gameObject.SetActive(false);

            Game_TileMap_Bridge bridge = map.rwExitBridge;
            if (bridge != null)
            {
                Vector3 dstPos = bridge.rSrc.rCenterPos;
                Vector3 myPos = transform.position;
                Vector3 d = dstPos - myPos;
                d.y = 0;
                // Rotates local forward (0,0,1) onto the flattened direction to the bridge's
                // source grid, so the arrow points across the ground toward it.
                arrow.localRotation = Quaternion.FromToRotation(new Vector3(0,0,1), d);
            }

            foreach (var fot in footPrints)
            {
                fot.Hide();
            }
        }

        void OnEnable()
        {
            _hasEnter = false;
            fire.gameObject.SetActive(false);
            foreach (var fot in footPrints)
            {
                fot.Hide();
            }

            // Stopping first avoids a second polling loop after re-enabling.
            StopAllCoroutines();
            StartCoroutine(ListenPlayer());
        }

        private IEnumerator ListenPlayer()
        {
            // Waits one frame, then polls every half second.
            yield return null;
            WaitForSeconds wt = new WaitForSeconds(0.5f);
            while(true)
            {
                Game_Role player = Game_Level.rwInst.rPlayer;
                if (player != null)
                {
                    Vector3 pPos = player.transform.position;
                    Vector3 d = (transform.position - pPos);
                    d.y = 0;
                    // Entering needs a distance below minDis and leaving needs one above maxDis.
                    // With 3 and 5, a player at 4 units keeps whatever state they had. Squared
                    // values avoid a square root.
                    if (_hasEnter)
                    {
                        if (d.sqrMagnitude > maxDis*maxDis)
                        {
                            _hasEnter = false;
                            fire.Stop();
                            enterAreaEvent?.Invoke(this, false);
                            foreach (var fot in footPrints)
                            {
                                fot.Hide();
                            }
                        }
                    }
                    else if (d.sqrMagnitude < minDis*minDis)
                    {
                        var gGrid = Game_TileMap.getStandGrid(player.transform.position);
                        // Entering also requires the player to stand on a grid of the bound map.
                        if (gGrid != null && gGrid.rMap == _map)
                        {
                            _hasEnter = true;
                            fire.gameObject.SetActive(true);
                            fire.Play();
                            enterAreaEvent?.Invoke(this, true);
                            foreach (var fot in footPrints)
                            {
                                fot.Show();
                            }
                        }
                    }
                }
                yield return wt;
            }
        }
    }
}
