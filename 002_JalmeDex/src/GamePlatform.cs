/*
 * Base component that reports whether its VersionType matches the running build's current version;
 * the value stays Invalid until it is set on the component.
 */
using Shimmer;
using UnityEngine;

public class GamePlatform : MonoBehaviour
{
     public versionType VersionType = versionType.Invalid;
    
    private void Awake()
    {
    }

    private void Start()
    {
    }

    public bool IsRight()
    {
        return VersionType == Vals_Version.Inst._versionType._curVersion;
    }
}
