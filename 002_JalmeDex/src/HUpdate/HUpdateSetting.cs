/*
 * Holds the hot-update settings asset with a version string and a build folder path. The asset is
 * loaded by the name "HUpdateSetting" and cached in a static field.
 */
using UnityEngine;
namespace HUpdate
{
    /// <summary>
    /// HUpdate配置文件
    /// </summary>   
    public class HUpdateSetting : ScriptableObject
    {
        static HUpdateSetting _instance;
        public static HUpdateSetting instance
        {
            get
            {
                if (_instance == null)
                {
                    // Loads on first access; if the load returns null, the next access tries
                    // again.
                    _instance = CommonCode.ResLoader.Load<HUpdateSetting>("HUpdateSetting");
                }
                return _instance;
            }
        }
        [Header("配置版本号")]
        public string version = "1";

        [Header("配置文件夹路径")]
        public string buidPath = "Assets/HUpdate/Build";
    }
}
