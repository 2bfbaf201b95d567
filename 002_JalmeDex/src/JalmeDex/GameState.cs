/*
 * Wraps the shared Fsm<IGameState> machine with two ways to switch state: change switches at once,
 * and changeAsync switches behind a loading screen. changeAsync looks up the target state, then
 * runs coLoading on the machine's coroutine runner. coLoading shows the loading UI and awaits the
 * state's asyncLoad. It then makes the Fsm switch, runs GC and unloads unused assets a frame
 * apart, calls onStateChangeEnd and closes the loading UI. The static _coLoading field marks a
 * load in flight: it is set before the coroutine starts and is cleared at its end or by
 * clearStates, and while it is set further async requests are refused.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex {
  // 游戏状态管理器
  public static class GameState {
    // 状态正在加载协程
    private static IEnumerator _coLoading = null;

    // 当前游戏状态
    public static IGameState rCurState {
      get {
        return Fsm<IGameState>.rCurState as IGameState;
      }
    }

    // 切换游戏界面
    public static bool change(string nextStateName, params object[] data) {
      return Fsm<IGameState>.change(nextStateName, data);
    }

    // 异步加载游戏界面
    public static bool changeAsync(string nextStateName, params object[] data) {
      // 如果当前正在加载界面，则不允许发起新的加载请求
      if(_coLoading != null) {
        // Only one async switch may run at a time; a second request while one is loading is
        // refused rather than queued.
        return false;
      }

      // 先获取下一个状态
      var nextState = Fsm<IGameState>.getState(nextStateName) as IGameState;

      // 如果无法获取状态，则返回失败 
      if(nextState == null)
        return false;

      // The actual Fsm switch is deferred into this callback, so it happens only after the next
      // state's asyncLoad has finished, while the loading UI still covers the screen.
      _coLoading = coLoading(nextState, data, delegate () {
        Fsm<IGameState>.change(nextStateName, data);
      });
      Fsm<IGameState>.startCo(_coLoading);

      return true;
    }

    // 清空游戏界面状态
    public static void clearStates() {
      Fsm<IGameState>.clearStates();
      // Resetting the marker here lets a new changeAsync start even if a load coroutine was cut
      // off by the clear.
      _coLoading = null;
    }

    // 是否正在加载界面
    public static bool isLoading() {
      return _coLoading != null;
    }

    // 协程：加载界面
    private static IEnumerator coLoading(IGameState nextState, object[] data, Action endFunc) {
      // 加载加载界面
      Ui_LevelLoading uiLoad = UnityEngine.Object.Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded).GetComponent<Ui_LevelLoading>();
      yield return null;

      // 显示加载界面
      uiLoad.ui_init(1001, true);
      uiLoad.ui_show("rc_tongyong", false);

      // 加载环境
      yield return nextState.asyncLoad(0, 1f, null, data);

      // 界面切换完毕
      endFunc();

      // 下帧gc，销毁上一个界面
      yield return null;
      Ex_GameObject.gc();

      // 卸载未使用资源
      yield return null;
      Resources.UnloadUnusedAssets();

      nextState.onStateChangeEnd();
      // The value ui_show returns for the closing animation is used as the delay before the
      // loading UI is destroyed; the null check covers the object being gone by the time the delay
      // ends.
      CommonCode.Ex.delayCallAbsLite(uiLoad.ui_show("tc_tongyong", false), delegate () {
        if(uiLoad != null) {
          Ex_GameObject.safeDestory(uiLoad.gameObject);
        }
      });
      // The marker is cleared only at the very end, so isLoading stays true through GC, asset
      // unloading and onStateChangeEnd.
      _coLoading = null;
    }

    // 协程：批量异步加载并实例化
    public static IEnumerator asyncBatchLoad(this IGameState state, RefGameObject[] refList, Action<GameObject> notifyFunc = null) {
      // Awaits each reference's request in order, one at a time, and instantiates its asset as a
      // GameObject. notifyFunc, if given, receives each new instance, which is how
      // IGameState.asyncLoad advances its progress rate. The state argument only makes this an
      // extension method and is not read.
      for(int i = 0; i < refList.Length; ++i) {
        ResourceRequest loadReq = refList[i].asyncLoadReq;
        yield return loadReq;
        GameObject o = UnityEngine.Object.Instantiate(loadReq.asset as GameObject);
        if(notifyFunc != null) {
          notifyFunc(o);
        }
      }
    }

    // 协程：批量异步加载
    public static IEnumerator asyncBatchLoad(this IGameState state, RefObject[] refList) {
      // Same in-order wait as above, but nothing is instantiated and no one is notified.
      for(int i = 0; i < refList.Length; ++i) {
        ResourceRequest loadReq = refList[i].asyncLoadReq;
        yield return loadReq;
      }
    }
  }
}
