/*
 * Shared base for Season7 listeners; its static ban flag always reads false.
 */
using UnityEngine;

namespace Season7
{
    public abstract class ABaseS7Listener : MonoBehaviour
    {
        public static bool ban
        {
            get { return false; }
        }
    }
}
