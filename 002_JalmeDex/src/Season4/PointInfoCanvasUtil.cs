/*
 * Routes point-info requests to either the common or the event point canvas, hiding the other
 * first so only one is open. It also forwards mark-mode changes and hide requests to both
 * canvases. IsShowingPos is true when either canvas shows the given global index.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using JalmeDex;
using Season2;

namespace Season4
{
    public class PointInfoCanvasUtil
    {
        public static void OnMarkModeChange()
        {
            ComPointInfoCanvas.OnMarkModeChange();
            EventPointInfoCanvas.OnMarkModeChange();
        }

        public static void Hide()
        {
            ComPointInfoCanvas.HideIfNotNull();
            EventPointInfoCanvas.HideIfNotNull();
        }

        public static bool IsShowingPos(int gpIndex)
        {
            if (ComPointInfoCanvas.IsShowingPos(gpIndex))
            {
                return true;
            }
            if (EventPointInfoCanvas.IsShowingPos(gpIndex))
            {
                return true;
            }
            return false;
        }

        public static void Show(MapAreaRenderer areaRender, int posIndex)
        {
            MapPointData pData = areaRender.areaData.points[posIndex];
            // Only event points that this player has not finished open the event canvas; every
            // other point uses the common canvas.
            if(pData.eventIndex >= 0)
            {
                // posIndex is local to the area, so it is converted with the renderer's area index
                // before checking the player's triggered points.
                if (!Season4Data.Data.self.HasTriggerEventPoint(MapData.GetGlobalPosIndex(posIndex, areaRender.index)))
                {
                    ComPointInfoCanvas.HideIfNotNull();
                    EventPointInfoCanvas.instance.Show(areaRender, posIndex);
                    return;
                }
            }
            EventPointInfoCanvas.HideIfNotNull();
            ComPointInfoCanvas.instance.Show(areaRender, posIndex);
        }
    }
}
