/*
 * Hidden toggle for test mode: repeated taps flip the persisted test-server setting, show a tip,
 * and then reload the loading scene.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
 
public class NetGateWhiteListButton : MonoBehaviour
{ 

    private int curCount = 0;
    private bool stopCount = false;
    
    /// <summary>
    /// Taps are counted only in a test-server session or for a whitelisted user. With rClickCount
    /// 5, taps one to four just log and the fifth switches the mode; after that, stopCount makes
    /// later taps do nothing.
    /// </summary>
    public void onClick()
    {
        Ex.log($"点击测试按钮={curCount} ：{stopCount} 、{NetGateWhiteList.Inst.isInTestServer()} 、{NetGateWhiteList.Inst.isTestUser()}");
        if (stopCount)
        {
            return;
        }
        else if (NetGateWhiteList.Inst.isInTestServer())
        {
            curCount++;
            if ((NetGateWhiteList.Inst.rClickCount - curCount) > 0)
            {
                Ex.log($"点击次数={curCount}/{NetGateWhiteList.Inst.rClickCount}");
            }
            else
            {
                stopCount = true;
                NetGateWhiteList.Inst.OpenTestServer(false);
                JalmeDex.Ex.showTip("已关闭测试模式,稍后重启游戏");
                reloadGame();
            }
        } else if (NetGateWhiteList.Inst.isTestUser())
        {
            curCount++;
            if ((NetGateWhiteList.Inst.rClickCount - curCount) > 0)
            {
                Ex.log($"点击次数={curCount}/{NetGateWhiteList.Inst.rClickCount}");
            }
            else
            {
                stopCount = true;
                NetGateWhiteList.Inst.OpenTestServer(true);
                JalmeDex.Ex.showTip("已开启测试模式,稍后重启游戏");
                reloadGame();
            }
        }
    }

    void reloadGame()
    {
        StartCoroutine(delayReload());
    }

    IEnumerator delayReload()
    {
        // The wait uses real time, so the reload still happens when the time scale is zero, and
        // the tip stays visible for a second.
        yield return new WaitForSecondsRealtime(1);
        Ex.log("重启游戏");
        var uiLoad = GetComponentInParent<Ui_Loading>();
        if (uiLoad != null)
        {
            Destroy(uiLoad.gameObject);
        }
        // The scene loads through the hot-update package when one exists, otherwise from the
        // built-in scene list.
        if (HotUpdateContext.Package != null)
            yield return HotUpdateContext.Package.LoadSceneAsync("loadingScene");
        else
            UnityEngine.SceneManagement.SceneManager.LoadScene("loadingScene");
    }
}
