/*
 * Serializable record pairing a tag with three RefGameObject references named start, end and
 * shout.
 */
using System;
using UnityEngine; 
[System.Serializable]
public class Vals_BossEnterCfg
{
    public string _tag;
    public CommonCode.RefGameObject _bossEnter_start;
    public CommonCode.RefGameObject _bossEnter_end;
    public CommonCode.RefGameObject _bossEnter_shout;
}
