/*
 * Gives device, app and screen information. The values come from a chosen platform handle when one
 * is registered, and Unity values fill the gaps. GetSystemInfo builds a SystemMessage, fills its
 * empty fields, lets ReviseSystemAction adjust it and caches a copy in _current, which the static
 * properties read through Current. UnityUniqueID is read first from a file through
 * FileStorageExecutor and written back there. GetScreenInfo falls back to a ScreenInfo built once
 * from Screen.
 */
using System;
using FENNERA.Kit;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 系统协议类
    /// </summary>
    public class SystemExecutor : SingletonExecutor<SystemExecutor, SystemExecutor.Handle>
    {
        #region Param

        /// <summary>
        /// 应用版本号(客户端)
        /// </summary>
        public static string AppVersion => Current.appVersion; 

        /// <summary>
        /// 渠道名称(客户端)
        /// </summary>
        public static string ChannelName =>  Current.channelName;
        
        
        /// <summary>
        /// 包名
        /// </summary>
        public static string PackageName =>  Current.packageName;
        
        /// <summary>
        /// 机型
        /// </summary>
        public static string DeviceModel =>  Current.deviceModel;
        /// <summary>
        /// 系统版本号
        /// </summary>
        public static string OsVersion => Current.osVersion;

        private static string _unityUniqueID;
        
        /// <summary>
        /// unity统一 获取来自游戏的唯一ID
        /// </summary>
        public static string UnityUniqueID
        {
            // Lookup order: the cache, then the file "fennera_uniqueID", then
            // SystemInfo.deviceUniqueIdentifier, then 16 random characters from SGTools. After a
            // file miss, the value produced is written back to the file.
            get
            {
                if (string.IsNullOrEmpty(_unityUniqueID))
                {
                    _unityUniqueID = FileStorageExecutor.ReadFile("fennera_uniqueID");
                    if (string.IsNullOrEmpty(_unityUniqueID))
                    {
                        _unityUniqueID = SystemInfo.deviceUniqueIdentifier;
                        if (string.IsNullOrEmpty(_unityUniqueID))
                        {
                            _unityUniqueID = SGTools.GetRandomString(16);
                        }
                        FileStorageExecutor.WriteFile("fennera_uniqueID", _unityUniqueID);
                    }
                }

                return _unityUniqueID;
            }
        }

        private static string _customUniqueID;
        
        /// <summary>
        /// 自定义设备唯一标识
        /// </summary>
        public static string CustomUniqueID
        {
            get
            {
                // If the handle returns null or empty, the cache stays empty and the next access
                // asks again; with no handle the value is UnityUniqueID.
                if (string.IsNullOrEmpty(_customUniqueID))
                {
                    var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                    _customUniqueID = item != null ? item.GetCustomUniqueID() : UnityUniqueID;
                }

                return _customUniqueID;
            }
        }
        #endregion


        #region CallBack_Regsiter

        public static void RegisterHandle(SystemExecutor.Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(SystemExecutor.Handle handle)
        {
            Instance.UnRegister(handle);
        }

        #endregion
        // 缓存数据，减少每次获取的花销
        private static  SystemMessage _current;

        /// <summary>
        /// When nothing is cached, GetSystemInfo fills _current. That first call returns the object
        /// GetSystemInfo built, and later calls return the cached copy.
        /// </summary>
        private static SystemMessage Current
        {
            get
            {
                if (_current != null)
                {
                    return _current;
                }

                return GetSystemInfo();
            }
           
        }
        
        private static ScreenInfo _screenInfo;

        /// <summary>
        /// Built once on first use, so later changes to the resolution or safe area are not
        /// reflected.
        /// </summary>
        private static ScreenInfo DefalutScreenInfo
        {
            get
            {
                if (_screenInfo == null)
                {
                    // Safe-area values are truncated to int; for example, x 0.0 and y 34.5 give
                    // left 0 and top 34.
                    var area = UnityEngine.Screen.safeArea;
                    
                    var screenArea = new ScreenArea()
                        {
                            top = (int)area.y,
                            left = (int)area.x,
                            bottom = (int)area.yMax,
                            right = (int)area.xMax,
                            width = (int)area.width,
                            height = (int)area.height
                        };
                    
                    // pixelRatio treats 160 dpi as 1, so a 320 dpi screen gives 2.0; Unity reports
                    // 0 dpi when it is unknown, which gives 0.
                    _screenInfo = new ScreenInfo()
                    {
                        screenWidth = Screen.width,
                        screenHeight = Screen.height,
                        pixelRatio = Screen.dpi / 160d,
                        safeArea = screenArea
                    };

                }
                return _screenInfo;
            }
        }

        /// <summary>
        ///获取平台系统信息
        /// </summary>
        public static SystemMessage GetSystemInfo()
        {
            // Each call asks the handle again and refreshes the cache, while Current only calls
            // here when nothing is cached.
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            var info = item != null ? item.GetSystemInfo() : new SystemMessage();
            // Each empty field gets a fallback: "unknown" for the channel, and Unity's SystemInfo
            // or Application values for the others.
            if (string.IsNullOrEmpty(info.channelName))
            {
                info.channelName = "unknown";
            }
            if (string.IsNullOrEmpty(info.deviceModel))
            {
                info.deviceModel = SystemInfo.deviceModel;
            }
            if (string.IsNullOrEmpty(info.osVersion))
            {
                info.osVersion = SystemInfo.operatingSystem;
            }
            
            if (string.IsNullOrEmpty(info.packageName))
            {
                info.packageName = Application.identifier;
            }
            
            if (string.IsNullOrEmpty(info.appVersion))
            {
                info.appVersion = Application.version;
            }
            // Runs after the fallbacks, so the hook sees the filled-in values and can override
            // them before they are cached.
            ReviseSystemAction?.Invoke(info);
            // The cache holds the result of MutableCopy, not the object returned to the caller.
            _current = info.MutableCopy();
            return info;
        }

        /// <summary>
        /// Set it before the first property read, because Current caches once and a later hook only
        /// applies when GetSystemInfo is called again.
        /// </summary>
        public static Action<SystemMessage> ReviseSystemAction;

        public static ScreenInfo GetScreenInfo()
        {
            var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
            if (item == null)
            {
                return DefalutScreenInfo;
            }
            // A handle that returns null also gets the fallback.
            return item.GetScreenInfo() ?? DefalutScreenInfo;
        }

      
        public  interface Handle:Priority
        {
            /// <summary>
            ///获取平台系统信息
            /// </summary>
            SystemMessage GetSystemInfo();
            
            /// <summary>
            ///获取屏幕信息
            /// </summary>
            ScreenInfo GetScreenInfo();
            
            /// <summary>
            ///获取自定义唯一键
            /// </summary>
            string GetCustomUniqueID();
        }
    }
}
