/*
 * Pools speech bubbles and deactivates itself when the last one is released. Speek only runs
 * onFinish at once while the Season2 canvas is hidden; otherwise it reuses a pooled bubble or
 * clones the template. Finished bubbles return through ReleaseInfoPanel. Disabling the panel,
 * including when the Season2 canvas hides, destroys bubbles still speaking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season2
{
    /// <summary>
    /// 幽灵说说
    /// </summary>
    [Path("Canvas_S2/GhostSpeekPanel", true, true)]
    public class GhostSpeekPanel : AComCanvas<GhostSpeekPanel>
    {
        public GhostSpeekInfoPanel infoPanelPre;

        private List<GhostSpeekInfoPanel> _pool = new System.Collections.Generic.List<GhostSpeekInfoPanel>();
        private List<GhostSpeekInfoPanel> _nowSpeeks = new List<GhostSpeekInfoPanel>();

        private GhostSpeekInfoPanel GetFromPool()
        {
            GhostSpeekInfoPanel e = null;
            if (_pool.Count > 0)
            {
                e = _pool[0];
                _pool.RemoveAt(0);
            }
            else
            {
                // Clones sit beside the template, which Start hides.
                e = Instantiate(infoPanelPre, infoPanelPre.transform.parent);
            }

            // Set on every fetch so both clones and reused bubbles report back here.
            e.releaseEvent = ReleaseInfoPanel;
            e.gameObject.SetActive(true);
            _nowSpeeks.Add(e);
            return e;
        }

        private void Start()
        {
            infoPanelPre.gameObject.SetActive(false);
        }

        private void ReleaseInfoPanel(GhostSpeekInfoPanel infoPanel)
        {
            // The Contains check ignores a repeated release, so a bubble cannot sit in the pool
            // twice.
            if (!_pool.Contains(infoPanel))
            {
                infoPanel.gameObject.SetActive(false);
                _pool.Add(infoPanel);
                _nowSpeeks.Remove(infoPanel);
                if (_nowSpeeks.Count == 0)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        private void OnEnable()
        {
            Season2Canvas.OnHideEvent += OnSeason2CanvasHide;
        }

        private void OnDisable()
        {
            Season2Canvas.OnHideEvent -= OnSeason2CanvasHide;
            // After the last bubble releases itself this list is already empty, so only bubbles
            // cut off mid-speech are destroyed, and they are never pooled.
            foreach (var speek in _nowSpeeks)
            {
                GameObject.Destroy(speek.gameObject);
            }

            _nowSpeeks.Clear();
        }

        private void OnSeason2CanvasHide()
        {
            // 清理说话内容
            gameObject.SetActive(false);
        }

        protected override void onInit()
        {
            base.onInit();
            GetComponent<Canvas>().planeDistance = 20;
        }

        public void Speek(Transform speeker, bool leader, string word, float showTime = 2, Action onFinish = null)
        {
            if (!Season2Canvas.IsInstanceShow())
            {
                onFinish?.Invoke();
                return;
            }
            gameObject.SetActive(true);
            GetFromPool().Speek(speeker, leader, word, showTime, onFinish);
        }
    }
}
