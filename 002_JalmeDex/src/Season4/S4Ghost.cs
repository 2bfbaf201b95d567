/*
 * Component holding a sprite icon for a Season 4 ghost.
 */
using UnityEngine;
namespace Season4
{
    public class S4Ghost : MonoBehaviour
    {
        public Sprite icon;
    }
}
