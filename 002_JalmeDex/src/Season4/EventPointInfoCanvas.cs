/*
 * Drives the event point popup: Show binds the three option buttons to OnSelect and calls Refresh.
 * Refresh picks the panel for the point's area and sets the tips and buttons from the player's
 * trigger state. Choosing an option opens the reward canvas, whose completion callback redraws
 * this canvas and the map around the point. The static OnMarkModeChange lets mark-mode toggles
 * redraw the open instance.
 */
using JalmeDex;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    [Season2.Path("Canvas_S4/EventPointInfoCanvas", true, true)]
    public class EventPointInfoCanvas : APointInfoCanvas<EventPointInfoCanvas>
    {
        public GameObject topRoot;
        public AreaEventPInfo area0;
        public AreaEventPInfo area1;
        public AreaEventPInfo area2;
        public GameObject finishTip;
        public GameObject cantGetTip;
        public GameObject canGetTip;
        public GameObject bttsRoot;
        /// <summary>
        /// Three entries matched by position to the event's a, b and c options in Refresh; Show
        /// assigns each its index, which OnSelect passes on as the chosen option.
        /// </summary>
        public EventPointSelBtt[] btts = new EventPointSelBtt[3];

        /// <summary>
        /// Does nothing when no instance exists or it is hidden, so it can be called on every
        /// mark-mode switch.
        /// </summary>
        public static void OnMarkModeChange()
        {
            if (_instance != null && _instance.gameObject.activeSelf)
            {
                _instance.Refresh();
            }
        }

        public override void Show(MapAreaRenderer areaRender, int pIndex)
        {
            base.Show(areaRender, pIndex);
            gameObject.SetActive(true);
            // Paired with the call in OnHideCanvas, which reports false when the canvas closes.
            MapCanvas.instance.markBtts.OnPointInfoShow(true);
            for (int i = 0; i < btts.Length; i++)
            {
                btts[i].index = i;
                btts[i].onSelectEvent = OnSelect;
            }
            Refresh();
        }

        protected override void OnHideCanvas()
        {
            base.OnHideCanvas();
            MapCanvas.instance.markBtts.OnPointInfoShow(false);
            SelectNodeTip.HideTip();
        }

        private void OnSelect(EventPointSelBtt btt)
        {
            // The callback runs after the reward step: it redraws this canvas, marks the point's
            // node occupied and redraws the map, then refreshes each neighbor's edge and node,
            // skipping those the area renderer returns null for.
            EventRewardCanvas.instance.Show(gpIndex, btt.index, ()=>{
                Refresh();

                _areaRender.GetNode(_pIndex).ChangeToOcp();
                MapRenderer.instance.Refresh();

                MapPointData pd = Season4Data.Data.global.mapData.GetPos(gpIndex);
                foreach(int id in pd.neighbors)
                {
                    MapEdge meg = _areaRender.GetEdge(_pIndex, id);
                    if(meg != null)
                    {
                        meg.Refresh();
                    }
                    AMapNode node = _areaRender.GetNode(id);
                    if(node != null)
                    {
                        node.ChangeByNeighborOcp(pd.index);
                    }
                }
            });
        }

        private void Refresh()
        {
            // Mark mode hides the top section; Refresh reruns on each switch through
            // OnMarkModeChange.
            if(MapCanvas.instance.markBtts.isMarkMode())
            {
                topRoot.SetActive(false);
            }
            else
            {
                topRoot.SetActive(true);
            }
            // Areas 0 and 1 get their own panels; any other areaIndex falls to area2.
            if(areaIndex == 0)
            {
                area0.Show(gpIndex);
                area1.gameObject.SetActive(false);
                area2.gameObject.SetActive(false);
            }
            else if(areaIndex == 1)
            {
                area1.Show(gpIndex);
                area0.gameObject.SetActive(false);
                area2.gameObject.SetActive(false);
            }
            else
            {
                area2.Show(gpIndex);
                area1.gameObject.SetActive(false);
                area0.gameObject.SetActive(false);
            }
            MapPointData pd = Season4Data.Data.global.mapData.GetPos(gpIndex);
            // Three states: not triggered and attackable shows the three option buttons, not
            // triggered but not attackable shows the cannot-get tip, and triggered shows only the
            // finish tip.
            if(Season4Data.Data.self.HasTriggerEventPoint(gpIndex) == false)
            {
                if (Season4Data.Data.IsAttackable(gpIndex))
                {
                    finishTip.SetActive(false);
                    canGetTip.SetActive(true);
                    cantGetTip.SetActive(false);
                    bttsRoot.SetActive(true);
                    S4EventLangInfoDomain infoDomain = LangSingletonConfig<S4EventLangConfig>.instance.GetEvent(areaIndex, pd.eventIndex);
                    btts[0].Show(infoDomain.a, true);
                    btts[1].Show(infoDomain.b, true);
                    btts[2].Show(infoDomain.c, true);
                }
                else
                {
                    finishTip.SetActive(false);
                    canGetTip.SetActive(false);
                    cantGetTip.SetActive(true);
                    bttsRoot.SetActive(false);

                }
            }
            else
            {
                bttsRoot.SetActive(false);
                finishTip.SetActive(true);
                canGetTip.SetActive(false);
                cantGetTip.SetActive(false);
            }
        }
    }
}
