/*
 * Component with empty Start and Update methods.
 */
using UnityEngine;

namespace Season2
{
    public class EmptyEffect : MonoBehaviour
    {
        void Start()
        {
        }

        void Update()
        {
        }
    }
}
