/*
 * Loads HybridCLR AOT metadata DLLs and then hot-update assemblies from the YooAsset package, both
 * listed in HybridCLR_Config. Each DLL is read as a TextAsset through LoadDllBytes, one after
 * another, and its bytes go either to RuntimeApi.LoadMetadataForAOTAssembly or to Assembly.Load.
 * Failures are logged and counted but do not stop the remaining DLLs, so the coroutine always runs
 * to the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using HybridCLR;
using YooAsset;
using Debug = UnityEngine.Debug;

public static class HybridCLR_Loader
{
    public static IEnumerator LoadAllDlls(ResourcePackage package)
    {
        // In EditorSimulate mode nothing is loaded, since editor play mode already has the
        // assemblies.
        if (JalmeDex.YooAssetConfig.Instance.GetRuntimePlayMode() ==
            JalmeDex.EYooPlayMode.EditorSimulate)
        {
            Debug.Log("[HybridCLR] EditorSimulate 模式，跳过 DLL 加载");
            yield break;
        }

        var config = JalmeDex.HybridCLR_Config.Instance;

        var aotList = config.aotMetaDlls;
        var hotList = config.hotUpdateDlls;

        // Loading is skipped only when both lists are null or empty; one empty list alone still
        // lets the other load.
        if ((aotList == null || aotList.Count == 0) &&
            (hotList == null || hotList.Count == 0))
        {
            Debug.Log("[HybridCLR] DLL 列表为空，跳过加载");
            yield break;
        }

        int aotCount = aotList?.Count ?? 0;
        int hotCount = hotList?.Count ?? 0;
        Debug.Log($"[HybridCLR] 开始加载: AOT={aotCount}, HotUpdate={hotCount}");

        // Times the whole AOT and hot-update load for the final log line.
        var sw = Stopwatch.StartNew();

        // ===== 1. AOT 补元数据 =====
        int aotSuccess = 0;
        // AOT metadata is loaded before any hot-update assembly, so hot-update code loaded
        // afterwards can use generic types from AOT assemblies.
        if (aotList != null && aotList.Count > 0)
        {
            foreach (var dllName in aotList)
            {
                var path = config.GetAOTAssetPath(dllName);
                byte[] bytes = null;

                // Bytes come back through the callback; they stay null when the asset failed to
                // load or was empty.
                yield return LoadDllBytes(package, dllName, path, "[AOT]", b => bytes = b);

                if (bytes != null)
                {
                    // SuperSet mode lets the supplied metadata DLL contain more than the AOT
                    // assembly built into the app.
                    var result = RuntimeApi.LoadMetadataForAOTAssembly(
                        bytes, HomologousImageMode.SuperSet);
                    Debug.Log($"[HybridCLR] [AOT] 补元数据完成: {dllName}, Result={result}");
                    // Only an OK result counts as a success; other codes are logged and the loop
                    // moves on.
                    if (result == LoadImageErrorCode.OK)
                        aotSuccess++;
                    else
                        Debug.LogWarning($"[HybridCLR] [AOT] 补元数据返回非 OK 状态: {dllName}, Result={result}");
                }
            }
            Debug.Log($"[HybridCLR] AOT 补元数据完成: {aotSuccess}/{aotList.Count}");
        }

        // ===== 2. 热更 DLL 加载 =====
        int hotSuccess = 0;
        if (hotList != null && hotList.Count > 0)
        {
            foreach (var dllName in hotList)
            {
                var path = config.GetHotUpdateAssetPath(dllName);
                byte[] bytes = null;

                yield return LoadDllBytes(package, dllName, path, "[HotUpdate]", b => bytes = b);

                if (bytes != null)
                {
                    try
                    {
                        // Assemblies load in list order, so a DLL should come after the DLLs it
                        // depends on.
                        Assembly.Load(bytes);
                        hotSuccess++;
                    }
                    catch (Exception ex)
                    {
                        // A failing DLL is logged and skipped; the remaining DLLs still load.
                        Debug.LogError($"[HybridCLR] [HotUpdate] Assembly.Load 异常: {dllName} @ {path}, Exception={ex.Message}");
                    }
                }
            }
            Debug.Log($"[HybridCLR] 热更 DLL 加载完成: {hotSuccess}/{hotList.Count}");
        }

        sw.Stop();
        Debug.Log($"[HybridCLR] 全部完成，耗时 {sw.Elapsed.TotalSeconds:F2}s");
    }

    // YooAsset AssetHandle 封装
    private static IEnumerator LoadDllBytes(
        ResourcePackage package,
        string dllName,
        string path,
        string tag,
        Action<byte[]> onResult)
    {
        // The path comes from the config's asset-path helper, so the DLL must exist as a TextAsset
        // at that location in the package.
        AssetHandle assetHandle = package.LoadAssetAsync<UnityEngine.TextAsset>(path);
        yield return assetHandle;

        // onResult is always called exactly once, with null for any failure, so the caller can
        // rely on the bytes variable being set.
        if (assetHandle.Status != EOperationStatus.Succeed)
        {
            Debug.LogError($"[HybridCLR] {tag} TextAsset 加载失败: {dllName} @ {path}, Error={assetHandle.LastError}");
            onResult(null);
            yield break;
        }

        var asset = assetHandle.AssetObject as UnityEngine.TextAsset;
        // A missing, null or zero-length byte array is treated as a failure, the same as a failed
        // load.
        if (asset == null || asset.bytes == null || asset.bytes.Length == 0)
        {
            Debug.LogError($"[HybridCLR] {tag} TextAsset.bytes 为空: {dllName} @ {path}");
            onResult(null);
            yield break;
        }

        Debug.Log($"[HybridCLR] {tag} TextAsset 加载成功: {dllName}, size={asset.bytes.Length} bytes");
        onResult(asset.bytes);
    }
}
