/*
 * Scatters a random cluster of tree prefabs around this object. Init picks a count, then picks a
 * prefab, an x/z offset, a scale and an Euler angle for each tree, all from the owning area's
 * MyRandom, and sets y from the terrain height. Shadows and motion vectors are turned off on the
 * spawned mesh. areaRender is not serialized, so code must assign it before Init.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace Season4
{
    public class MapTree : MonoBehaviour
    {
        public Vector2Int countRange = new Vector2Int(1, 3);
        public Vector2 posRange = new Vector2(1, 1);
        public Vector3 minScale = new Vector3(1f, 1f, 1f);
        public Vector3 maxScale = new Vector3(1f, 1.5f, 1f);
        public Vector3 minAngle = Vector3.zero;
        public Vector3 maxAngle = Vector3.zero;
        public List<Transform> prefabs = new List<Transform>();
        [System.NonSerialized]
        public MapAreaRenderer areaRender;

        void Start()
        {

        }

        void TestPos()
        {
            var pos = transform.localPosition;
            // Snaps this object's local y to the terrain height at its local x and z.
            pos.y = areaRender.mapRender.GetLocalHeightOffSet(pos.x, pos.z);
            transform.localPosition = pos;
        }

        public void Init()
        {
            // Draws come in a fixed order: the count, then per tree the prefab, x, z, three scales
            // and three angles. Changing that order changes every later draw from the area
            // generator.
            int count = areaRender.rd.Rand(countRange.x, countRange.y);
            var worldPos = transform.position;
            for (int i = 0; i < count; i++)
            {
                int treeIndex = areaRender.rd.Rand(0, prefabs.Count);
                var treeNode = Instantiate(prefabs[treeIndex], transform);
                float offsetX = areaRender.rd.Rand(-posRange.x, posRange.x);
                float offsetZ = areaRender.rd.Rand(-posRange.y, posRange.y);
                // Height is sampled at the tree's world x and z.
                float heightY = areaRender.mapRender.GetWorldHeightOffSet(worldPos.x + offsetX, worldPos.z + offsetZ);
                treeNode.transform.localPosition = new Vector3(offsetX, heightY, offsetZ);
                Vector3 scale = new Vector3(areaRender.rd.Rand(minScale.x, maxScale.x),
                    areaRender.rd.Rand(minScale.y, maxScale.y), areaRender.rd.Rand(minScale.z, maxScale.z));
                treeNode.transform.localScale = scale;
                Vector3 angle =new Vector3(areaRender.rd.Rand(minAngle.x, maxAngle.x),
                    areaRender.rd.Rand(minAngle.y, maxAngle.y), areaRender.rd.Rand(minAngle.z, maxAngle.z));
                treeNode.transform.localEulerAngles = angle;
                // Only the first MeshRenderer found in the spawned object is changed.
                var meshRender = treeNode.GetComponentInChildren<MeshRenderer>();
                if (meshRender != null)
                {
                    meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    meshRender.receiveShadows = false;
                    meshRender.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                }
            }
        }

        public void Delete()
        {
            Destroy(this.gameObject);
        }
    }

}
