/*
 * Base for a tree link line between two transforms; subclasses reposition it and Show toggles it.
 */
using UnityEngine;

namespace Season2 {
    public abstract class AUITreeLinkLine : MonoBehaviour {
        public Transform startP;
        public Transform endP;

        public abstract void RefreshPos();

        public virtual void Show(bool value) {
            gameObject.SetActive(value);
        }
    }
}
