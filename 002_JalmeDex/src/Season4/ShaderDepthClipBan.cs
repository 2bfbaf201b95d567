/*
 * When the object is enabled, sets the shader property _ClipDepth to 0 on the assigned material,
 * or otherwise on this object's renderer's material.
 */
using UnityEngine;

namespace Season4
{
    public class ShaderDepthClipBan : MonoBehaviour
    {
        public Material mat;
        void OnEnable()
        {
            if (mat != null)
            {
                mat.SetFloat("_ClipDepth", 0);
            }
            else
            {
                Renderer r = GetComponent<Renderer>();
                if (r != null && r.sharedMaterial != null)
                {
                    // sharedMaterial is the material asset itself, so the change reaches every
                    // renderer that uses it.
                    r.sharedMaterial.SetFloat("_ClipDepth", 0);
                }
            }

        }
    }
}
