/*
 * Base for pooled objects that tracks whether an instance is in use. Begin gives it a fresh ID and
 * timestamp. End runs the OnRecycle hook, marks the object recycled and resets its ID to -999.
 * GuidSH logs an error when read while recycled, unless told to ignore that.
 */
using Shimmer.Interface;
using UnityEngine;

using Shimmer;
using Debug = UnityEngine.Debug;

public class PoolObj : IPoolObj
{
    private bool _isRecycle = false;
    public  bool IsRecycle() { return _isRecycle; }
    private long _guid      = -999;

    public long GuidSH(bool ignore = false)
    {
        if (_isRecycle && !ignore)
        {
            Debug.LogError(" PoolObj分配有问题 guid: " + _guid);
        }

        return _guid;
    }

    /// <summary>
    /// Real time since startup of the last Begin or End call; -1 until either one runs.
    /// </summary>
    public float CTime = -1;

    public void Begin()
    {
        _isRecycle = false;
        _guid      = GlobalClientID.GetID();
        CTime      = UnityEngine.Time.realtimeSinceStartup;
    }

    public void End()
    {
        // OnRecycle runs while the object still holds its ID, so overrides can read GuidSH without
        // an error.
        OnRecycle();
        _isRecycle = true;
        _guid      = -999;
        CTime      = UnityEngine.Time.realtimeSinceStartup;
    }

    protected virtual void OnRecycle()
    {
    }
}
