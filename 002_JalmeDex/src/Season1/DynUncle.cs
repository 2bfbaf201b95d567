/*
 * Creates a child SkeletonGraphic from a resource loaded at the configured path, either when the
 * component is enabled or when uncle is first read, and caches it for later calls.
 */
using Spine.Unity;
using UnityEngine;

namespace Season1
{
    public class DynUncle : MonoBehaviour
    {
        public string path;

        private SkeletonGraphic _uncle;

        private void OnEnable()
        {
            Check();
        }

        public SkeletonGraphic uncle
        {
            get
            {
                Check();
                return _uncle;
            }
        }

        private void Check()
        {
            // If the load returns null, nothing is cached, so every later Check tries the load
            // again.
            if (_uncle == null)
            {
                var template = CommonCode.ResLoader.Load<SkeletonGraphic>(path);
                if (template != null)
                {
                    _uncle = Instantiate(template, transform);
                    _uncle.transform.localPosition = Vector3.zero;
                    _uncle.gameObject.SetActive(true);
                }
            }
        }
    }
}
