/*
 * Keeps a count of active instances of an effect type in the shared fx_tool_pool: enabling adds
 * one and disabling removes one. IsLimit passes LimitCount to the pool's check. EffectType none
 * opts out of counting and is never limited.
 */
using JalmeDex;
using UnityEngine;

public class OnlyEffect : MonoBehaviour
{
    public EEffectType EffectType;
    public int LimitCount = 10;

    private void OnEnable()
    {
        if (EffectType != EEffectType.none)
        {
            SingletonUnity<fx_tool_pool>.Instance.AddCount(EffectType);
        }
    }

    private void OnDisable()
    {
        if (EffectType != EEffectType.none)
        {
            SingletonUnity<fx_tool_pool>.Instance.RemoveCount(EffectType);
        }
    }

    public bool IsLimit()
    {
        if (EffectType == EEffectType.none)
        {
            return false;
        }
        
        return SingletonUnity<fx_tool_pool>.Instance.IsLimit(EffectType, LimitCount);
    }
}
