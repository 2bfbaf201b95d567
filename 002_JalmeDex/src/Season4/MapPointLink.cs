/*
 * Debug marker for one map point. Gizmos draw a white line to each neighbor link and a colored
 * sphere whose size grows with point type, from 0.1 for Start and Village to 0.4 for Castle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    public class MapPointLink : MonoBehaviour
    {
        public MapPointType type;
        public List<MapPointLink> neighbors = new List<MapPointLink>();

        void Start()
        {

        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.white;
            // Lines are drawn in white before the color changes; a pair that lists each other is
            // drawn twice.
            foreach (var neighbor in neighbors)
            {
                if (neighbor != null)
                {
                    Gizmos.DrawLine(transform.position, neighbor.transform.position);
                }
            }
            // Types not listed below get lines but no sphere.
            switch (type)
            {
                case MapPointType.Start:
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawSphere(transform.position, 0.1f);
                    break;
                case MapPointType.Village:
                    Gizmos.color = Color.green;
                    Gizmos.DrawSphere(transform.position, 0.1f);
                    break;
                case MapPointType.Tower:
                    Gizmos.color = Color.blue;
                    Gizmos.DrawSphere(transform.position, 0.2f);
                    break;
                case MapPointType.Fort:
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawSphere(transform.position, 0.3f);
                    break;
                case MapPointType.Castle:
                    Gizmos.color = Color.red;
                    Gizmos.DrawSphere(transform.position, 0.4f);
                    break;
            }
        }
    }

}
