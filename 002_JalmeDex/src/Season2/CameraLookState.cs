/*
 * Pairs a camera look point with a state tag.
 */
using CommonCode;
using UnityEngine;

namespace Season2
{
[System.Serializable]
public class CameraLookState
{
    public Transform lookPoint;
    public string stateTag;
}
}
