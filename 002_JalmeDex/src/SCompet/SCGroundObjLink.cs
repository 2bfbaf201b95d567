/*
 * Marker added to each spawned ground object, pointing back to the affix that created it.
 */
using UnityEngine;

namespace SCompet
{
    public class SCGroundObjLink:MonoBehaviour
    {
        [System.NonSerialized]
        public SCGroundObjAffix linkAffix;
    }
}
