/*
 * Base MonoBehaviour for season 3 listeners; its static ban always returns false.
 */
using UnityEngine;

namespace Season3
{
    public abstract class ABaseS3Listener : MonoBehaviour
    {
        public static bool ban { get { return false; } }
    }
}
