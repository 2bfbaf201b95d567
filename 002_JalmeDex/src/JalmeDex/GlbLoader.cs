/*
 * Declares an internal MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex {
internal class GlbLoader : MonoBehaviour
{
}
}
