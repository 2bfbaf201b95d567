using UnityEngine;

/// <summary>
/// Test-scene switches. While an instance with _autoFight is in the scene, the game counts every
/// guide as complete so automated fights are not stopped by guide steps.
/// </summary>
public class testMod : MonoBehaviour
{
    public bool _autoFight;

    public static testMod Inst { get; private set; }

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }
}
