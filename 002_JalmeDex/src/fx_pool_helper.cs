/*
 * Base for helpers that reinitialize pooled effects. Subclasses override startGo to fetch and
 * reset their Game_Fx and cast components and then call exInit, which clears the in-pool flag.
 */
using CommonCode;
using FMOD;
using FMODUnity;
using UnityEngine;
using JalmeDex;

/// <summary>
/// 只用于场景创建后常驻脚本初始化一次，活着的时候各个特效需要的操作时机不一样
/// 命中type相关的
/// </summary>
public class fx_pool_helper : MonoBehaviour {

    public bool _notClearActivePolls;
    bool _isInPool;
    protected Game_Fx _fx;
    protected Game_CastObj _castObj;
    protected Game_CastObj_CheckArea _castArea;
    /// <summary>
    /// Does nothing here; each subclass supplies its own reset.
    /// </summary>
    public virtual void startGo()
    {
        
    } 

    public virtual void exInit()
    {
        _isInPool = false;
    }

    public bool rwIsInPool {
        get{ return _isInPool; }
        set{ _isInPool = value;}
    }

    public Game_Fx rFx { get { return _fx; } }
    public Game_CastObj rCastObj { get { return _castObj; } }
    public Game_CastObj_CheckArea rCastArea { get { return _castArea; } }

}
