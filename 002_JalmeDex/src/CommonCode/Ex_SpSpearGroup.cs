/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using JalmeDex;
using UnityEngine;


namespace CommonCode
{
    public class Ex_SpSpearGroup : MonoBehaviour
    {
    }
}
