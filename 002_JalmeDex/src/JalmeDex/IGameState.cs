/*
 * Base class for states run by the Fsm. start does nothing by default, and end destroys the
 * state's GameObject. asyncLoad instantiates each _preload entry, loading it first if needed. It
 * then shows a loading bar that eases up toward _loadedRate. _loadedRate is written by the load
 * loop and read by coShowLoadedRate. onStateChangeEnd is an empty hook that GameState.coLoading
 * calls after the switch.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex {
  public abstract class IGameState : Game_Cell, CommonCode.IState, IProduct {
    // 预加载资源列表
    [SerializeField]
    protected RefGameObject[] _preload;
    // 已加载资源比率
    float _loadedRate;

    // 状态开始
    public virtual void start(params object[] data) {
    }

    // 状态结束
    public virtual void end() {
      Destroy(gameObject);
    }

    // 异步加载
    public virtual IEnumerator asyncLoad(float from = 0f, float to = 1f, params object[] data) {
      // 加载资源对象
      if(_preload != null) {
        // Progress maps loaded counts onto the from-to span: k of n entries gives from + k/n times
        // dis, so from 0 to 1 with 4 entries steps by 0.25.
        float dis = to - from;
        GameObject o;
        int curLoaded = 0;

        // 显示当前加载进度
        System.Action<GameObject> notifyFunc = delegate (GameObject obj) {
          _loadedRate = from + ((float)++curLoaded / _preload.Length) * dis;
        };

        // 加载当前状态需要资源
        foreach(var p in _preload) {
          RefGameObject r = p;
          // Entries whose asset is already loaded skip the wait and are instantiated at once.
          if(r.loaded == null) {
            yield return GameState.asyncBatchLoad(this, new RefGameObject[] { r }, notifyFunc);
          }

          o = GameObject.Instantiate(r.loaded);
          notifyFunc(o);
        }

        // 显示加载进度条
        Ui_LevelLoading uiLoading = GameObject.Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded).GetComponent<Ui_LevelLoading>();
        IEnumerator coShowRate = null;
        uiLoading.onMsg("msgProgress", from);
        uiLoading.ui_show("rc_tongyong", false);

        // 更新当前进度
        coShowRate = coShowLoadedRate(from, to, uiLoading, delegate () {
          // Clearing coShowRate from the callback is what ends the wait loop below.
          coShowRate = null;
        });
        Glb.startCo(coShowRate);

        if(coShowRate != null) {
          while(coShowRate != null) {
            yield return null;
          }
        }
        uiLoading.ui_destroy();
      } else {
        yield return null;
      }
    }

    // 协程：显示资源加载比率
    IEnumerator coShowLoadedRate(float from, float to, Ui_Generic uiLoading, System.Action endFunc) {
      const float speed = 2f;
      float curShowRate = from;

      // The bar eases toward _loadedRate at speed 2 per second and stops just short of to; if
      // _loadedRate never gets that close this loop does not end.
      while(curShowRate < to - 0.001f) {
        // When the shown value is ahead of the loaded rate, the bar holds still for the frame.
        if(curShowRate > _loadedRate) {
          yield return null;
        } else {
          float d = _loadedRate - curShowRate;
          // Each frame closes a share of the gap: a gap of 0.5 at a frame time of 0.016 moves the
          // bar by 0.016.
          curShowRate += d * speed * Time.deltaTime;
          uiLoading.onMsg("msgProgress", curShowRate);
          yield return null;
        }
      }

      endFunc();
    }

    virtual public void onStateChangeEnd() { }
  }
}
