/*
 * Forwards method calls from Unity scripts to the current Android activity through
 * AndroidJavaObject. The activity is looked up on first access and cached. Off Android the lookup
 * yields null, so both call overloads do nothing and the generic one returns the type's default
 * value. The ad helpers only pass a Java method name and arguments through these overloads.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.Rendering;

public class Aux_UnityAndroid : MonoBehaviour
{
    private void onMsg(string rawStr)
    {
        DebugConsole.log(rawStr);
    } 
    /*
     * 上层封装函数
     */
    #region
    
   
    AndroidJavaObject _androidObj = null;
    AndroidJavaObject Android
    {
        get
        {
            if (_androidObj == null)
            {
                AndroidJavaClass playerClass = null; 
                // Only on Android is the UnityPlayer class queried. Elsewhere null is returned
                // without caching anything, so the check repeats on every access.
                if(Application.platform == RuntimePlatform.Android)
                    playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

                if(playerClass == null)
                    return null;
                _androidObj = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return _androidObj;
        }
    }

    public T call<T>( string funcName, params object[] args )
    {
        if(Android == null)
            return default(T);
        
        return Android.Call<T>(funcName, args);
    }
    
    public void call( string funcName, params object[] args )
    {
        if (Android == null)
            return;
        Android.Call(funcName, args);
    }
        
    #endregion
    
    /// <summary>
    /// 请客户端显示一个广告横条
    /// </summary>
    /// <param name="bShow">是否显示广告横条，如果全局设置不显示，这里无论设置为什么值都无法显示</param>
    public void showAdBanner(bool bShow, bool isOnTop = true)
    {
        call("showAdBanner", bShow ,isOnTop );
    }

    // 获取原生广告图标保持的比例
    public float getAdIconKeepRatio()
    {
        return call<float>("getAdIconKeepRatio");
    }
}
