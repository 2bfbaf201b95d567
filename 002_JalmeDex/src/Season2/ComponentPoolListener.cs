/*
 * Destroys its own GameObject on the first Update in which listenTarget is null or destroyed.
 */
using UnityEngine;

namespace Season2
{
    [AddComponentMenu("")]
    public class ComponentPoolListener : MonoBehaviour
    {
        [System.NonSerialized]
        public UnityEngine.Object listenTarget;

        void Update()
        {
            if (listenTarget == null)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
