/*
 * Holds the asset settings as a ScriptableObject that is loaded lazily from Resources and cached
 * in a static field. GetRuntimePlayMode adjusts the chosen mode for player builds. The two host
 * getters look up the cdnUrls entry whose source matches cdnSource.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// YooAsset 运行配置：运行模式、资源包名、各 CDN 的主备地址。
    /// The asset is loaded from Resources under the name YooAssetConfig.
    /// </summary>
    [CreateAssetMenu(fileName = "YooAssetConfig", menuName = "Config/YooAssetConfig")]
    public class YooAssetConfig : ScriptableObject
    {
        [Serializable]
        public class CdnUrl
        {
            public ECdnSource source;
            public string mainUrl;
            public string fallbackUrl;
        }

        [Header("--运行模式--")]
        public EYooPlayMode playMode = EYooPlayMode.OfflinePlay;

        [Header("--资源包--")]
        public string packageName = "DefaultPackage";

        [Header("--CDN--")]
        public ECdnSource cdnSource = ECdnSource.COS_Production;
        public List<CdnUrl> cdnUrls = new List<CdnUrl>();

        /// <summary>
        /// Set after the first successful load; while loading fails it stays null, and every access
        /// retries the load and logs the error again.
        /// </summary>
        private static YooAssetConfig _instance;

        public static YooAssetConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<YooAssetConfig>("YooAssetConfig");
                    if (_instance == null)
                    {
                        Debug.LogError("[YooAssetConfig] Resources/YooAssetConfig 未找到，请创建并放入 Resources 目录");
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Outside the editor there is no editor simulation, so that mode runs as OfflinePlay.
        /// </summary>
        public EYooPlayMode GetRuntimePlayMode()
        {
            // EditorSimulate in a built player returns OfflinePlay; every other mode is returned
            // unchanged.
            if (!Application.isEditor && playMode == EYooPlayMode.EditorSimulate)
                return EYooPlayMode.OfflinePlay;
            return playMode;
        }

        public string GetHostServerURL()
        {
            // Gives "" when no entry matches or when the entry's URL is null.
            return FindCdn()?.mainUrl ?? "";
        }

        public string GetFallbackHostServerURL()
        {
            return FindCdn()?.fallbackUrl ?? "";
        }

        private CdnUrl FindCdn()
        {
            // Picks the first entry whose source equals cdnSource, so later entries with the same
            // source are ignored; gives null when none matches.
            return cdnUrls.Find(c => c.source == cdnSource);
        }
    }
}
