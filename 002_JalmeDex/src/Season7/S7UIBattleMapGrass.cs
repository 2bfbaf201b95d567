/*
 * Scatters random grass clones on Start. Create destroys earlier clones, hides the templates, then
 * places a random number of clones, each copied from a random template. Each clone sits at a
 * random angle on a circle of the given radius in the Y-Z plane, at a random X between -width and
 * width, and gets a random rotation.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Season7
{
    /// <summary>
    /// 生成草堆处理
    /// </summary>
    public class S7UIBattleMapGrass : MonoBehaviour
    {
        public float radius = 5;
        public Vector2Int countRange = new Vector2Int(20, 30);
        public float width = 500;
        public GameObject[] grassPres;
        public Vector2 xAngle;
        public Vector2 yAngle;
        public Vector2 zAngle;
        public List<GameObject> nowGrassList = new List<GameObject>();
        void Start()
        {
            Create();
        }

        private void Create()
        {
            foreach (var go in nowGrassList)
            {
                if (go != null)
                {
                    GameObject.Destroy(go);
                }
            }
            nowGrassList.Clear();


            foreach (var pre in grassPres)
            {
                pre.SetActive(false);
            }

            // Integer Random.Range excludes the maximum, so (20,30) gives 20 to 29 clones.
            var grassTreeCount = UnityEngine.Random.Range(countRange.x, countRange.y);
            var percS = 3.1415926f * 2f / 360f;
            for (int i = 0; i < grassTreeCount; i++)
            {
                // Float Random.Range, so the placement angle covers 0 to 360 degrees.
                var zAng = UnityEngine.Random.Range(0, 360f);
                var distenceX = UnityEngine.Random.Range(-width, width);

                var s = percS * zAng;
                // Same degree-to-radian step as for the point stars: angle 0 puts the clone at y =
                // radius, z = 0.
                var yPos = Mathf.Cos(s) * radius;
                var zPos = Mathf.Sin(s) * radius; ;

                var pos = new Vector3(distenceX, yPos, zPos);

                var randI = UnityEngine.Random.Range(0, grassPres.Length);
                var pre = grassPres[randI];

                // Clones go under the template's parent, beside the hidden templates.
                var newTree = GameObject.Instantiate(pre, pre.transform.parent);
                var yAng = UnityEngine.Random.Range(yAngle.x, yAngle.y);
                var zAng2 = UnityEngine.Random.Range(zAngle.x, zAngle.y);
                var xAng = UnityEngine.Random.Range(xAngle.x, xAngle.y);
                newTree.transform.localPosition = pos;
                // The X rotation adds the placement angle to a random offset from xAngle, so each
                // clone turns with its spot on the circle; Y and Z rotations are purely random.
                newTree.transform.localEulerAngles = new Vector3(
                    zAng + xAng,
                    yAng,
                    zAng2);
                newTree.gameObject.SetActive(true);

                nowGrassList.Add(newTree);
            }
        }
    }
}
