/*
 * Merges every child MeshFilter's mesh into one new mesh on this object's own MeshFilter. Inactive
 * children are included, and each source becomes its own submesh because merging is turned off.
 * Materials are copied in the same order, and the source objects are then deactivated so only the
 * combined mesh is drawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class CombineMesh : MonoBehaviour
    {
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void Combine()
        {
            // Passing true includes inactive children; this object's own filter is skipped below
            // so it does not combine into itself.
            MeshFilter[] meshFilters = base.GetComponentsInChildren<MeshFilter>(true);
            List<MeshFilter> mfs = new List<MeshFilter>();
            List<MeshRenderer> mrs = new List<MeshRenderer>();
            foreach (MeshFilter mf in meshFilters)
            {
                if (mf.gameObject != this.gameObject)
                {
                    mfs.Add(mf);
                    mrs.Add(mf.GetComponent<MeshRenderer>());
                }
            }
            CombineInstance[] cis = new CombineInstance[mfs.Count];
            Material[] ms = new Material[mrs.Count];
            for (int i = 0; i < mfs.Count; i++)
            {
                ms[i] = mrs[i].sharedMaterial;
                cis[i].mesh = mfs[i].sharedMesh;
                // The source's local-to-world matrix bakes each mesh into world-space coordinates
                // inside the combined mesh.
                cis[i].transform = mfs[i].transform.localToWorldMatrix;
                mfs[i].gameObject.SetActive(false);
            }

            base.transform.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            // mergeSubMeshes false keeps one submesh per source, so the material array set next
            // lines up with it one-to-one.
            base.transform.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(cis, false);
            base.transform.GetComponent<MeshRenderer>().sharedMaterials = ms;
            base.transform.gameObject.SetActive(true);
        }

    }
}
