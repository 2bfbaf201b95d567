using UnityEngine;

/// <summary>
/// The global look point that the shaders read ("_gLookPos", also written by the camera manager
/// every frame).
/// </summary>
public static class GLookPosSet
{
    private static readonly int _lookPosId = Shader.PropertyToID("_gLookPos");

    public static void SetGlobalLookPos(Vector3 pos)
    {
        Shader.SetGlobalVector(_lookPosId, pos);
    }

    public static Vector3 GetGlobalLookPos()
    {
        return Shader.GetGlobalVector(_lookPosId);
    }
}
