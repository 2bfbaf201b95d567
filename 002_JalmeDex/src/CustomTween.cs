/*
 * Plays named groups of DOTween transitions configured in the inspector. Play looks up the group
 * whose id matches, kills every entry in it before starting any, then starts each entry with the
 * same end callback. Dokill stops the entries of all groups at once, for example when leaving a
 * screen.
 */
using CommonCode;
using DG.Tweening;
using System;
using UnityEngine;


/// <summary>
/// 自定义Tween组件
/// </summary>
public class CustomTween : MonoBehaviour
{
    /// <summary>
    /// 置顶和退出置顶界面的过渡Tween
    /// </summary>
    [SerializeField] private CustomTweenData[] transTweendata;

    /// <summary>
    /// 播放动作，播完回调
    /// </summary>
    /// <param name="id"></param>
    /// <param name="onEnd"></param>
    public void Play(string id, Action onEnd = null)
    {
        // Resets the global DOTween time scale to 1 before playing, which affects every DOTween
        // tween in the game, not only these.
        DOTween.timeScale = 1;
        var tweenInfo = Ex.find(transTweendata, (val) => val.id == id);
        // An unknown id logs an error and returns without calling onEnd.
        if (tweenInfo == null)
        {
            Debug.LogError("CustomTween，未找到对应ID:" + id);
            return;
        }

        //强制清除死板切换
        foreach (var info in tweenInfo.transInfo)
        {
            // All entries are killed before any starts, so tweens left from an earlier Play of
            // this group are cleared first; each entry's own isDoKillComplete flag is passed
            // through.
            info.DoKill(info.isDoKillComplete);
        }
        foreach (var info in tweenInfo.transInfo)
        {
            info.Play(onEnd);
        }
    }

    /// <summary>
    /// 强制清除所有Tween，避免残留干扰，一般用于退出此界面时
    /// </summary>
    public void Dokill(bool isDoKillComplete)
    {
        foreach (var tweenInfo in transTweendata)
        {
            foreach (var info in tweenInfo.transInfo)
            {
                info.DoKill(isDoKillComplete);
            }
        }
    }
}
