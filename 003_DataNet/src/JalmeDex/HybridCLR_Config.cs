using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// HybridCLR 配置：AOT 补元数据 DLL 与热更 DLL 列表（列表顺序即加载顺序）。
    /// The asset is loaded from Resources under the name HybridCLR_Config.
    /// </summary>
    [CreateAssetMenu(fileName = "HybridCLR_Config", menuName = "Config/HybridCLR_Config")]
    public class HybridCLR_Config : ScriptableObject
    {
        [Header("--AOT 补元数据 DLL--")]
        public List<string> aotMetaDlls = new List<string>();

        [Header("--热更 DLL--")]
        public List<string> hotUpdateDlls = new List<string>();

        private static HybridCLR_Config _instance;

        public static HybridCLR_Config Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<HybridCLR_Config>("HybridCLR_Config");
                    if (_instance == null)
                    {
                        Debug.LogError("[HybridCLR_Config] Resources/HybridCLR_Config 未找到，请创建并放入 Resources 目录");
                    }
                }
                return _instance;
            }
        }

        // DLLs are packed as TextAssets named <dll>.bytes under the AOT and HotUpdate folders.
        public string GetAOTAssetPath(string dllName)
        {
            return ConstantPaths.CombineAssetPath(ConstantPaths.AOTPathPrefix, dllName + ".bytes");
        }

        public string GetHotUpdateAssetPath(string dllName)
        {
            return ConstantPaths.CombineAssetPath(ConstantPaths.HotUpdatePathPrefix, dllName + ".bytes");
        }
    }
}
