/*
 * Gives tree UI elements a shortcut to the shared Season2UIDeptTree instance.
 */
using UnityEngine;

namespace Season2 {
    public abstract class AUITreeElement : MonoBehaviour {
        public Season2UIDeptTree tree {
            get { return Season2UIDeptTree.instance; }
        }
    }
}
