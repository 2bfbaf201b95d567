/*
 * Provides a per-type lazy singleton for ScriptableObject configs whose asset path comes from a
 * ConfigPath attribute on the concrete class. The first access to instance resolves and caches
 * that path, loads the asset while keeping its handle, and runs OnInit. Later accesses return the
 * cached object until Release clears it. A failed load or a failed OnInit logs an error and
 * returns null, and the next access tries again.
 */
using System;
using CommonCode;
using UnityEngine;
using YooAsset;

/// <summary>
/// 标记在 SingletonConfig 派生类上指定资源加载路径。
/// 运行时从类型元数据 MemberInfo 读取路径。
///
/// 配合效果：
/// - 修改注解参数即可换路径，无需改每个子类
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class ConfigPathAttribute : Attribute
{
    public string Path { get; }

    public ConfigPathAttribute(string path)
    {
        this.Path = path;
    }
}

/// <summary>
/// 通过 [ConfigPath] 注解加载的单例 ScriptableObject 配置基类。
///
/// 路径由注解 [ConfigPath] 统一管理：未标记时 LoadPath 返回 null，实例化失败。
///
/// 设计优势：
/// 1. 路径填写在一个地方，只需改注解参数即可换路径
/// 2. 子类可以完全没有自己的方法，彻底复用
/// 3. 配合资源加载器：优先通过 ResLoader.LoadWithHandle 加载并持有句柄
/// </summary>
public abstract class SingletonConfig<T> : ScriptableObject where T : SingletonConfig<T>
{
    private static T _instance;
    private static string _cachedPath;
    private static bool _pathResolved;

    /// <summary>YooAsset Handle：对象来自 ResLoader.LoadWithHandle 时持有其句柄，保持文件不被驱逐</summary>
    private static AssetHandle _handle;

    /// <summary>运行时解析资源路径（MemberInfo 反射，静态缓存只执行一次）</summary>
    private static string LoadPath
    {
        get
        {
            if (!_pathResolved)
            {
                // The flag is set before the lookup, so a missing attribute is logged only once.
                // The null path is then returned on every access without retrying.
                _pathResolved = true;
                try
                {
                    // The attribute is declared with Inherited = false, so one placed on a base
                    // class is not found for T.
                    _cachedPath = ((ConfigPathAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ConfigPathAttribute)))?.Path;
                    Debug.Log("[SingletonConfig] " + typeof(T).Name + " 反射获取路径成功: " + _cachedPath);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[SingletonConfig] {typeof(T).Name} 反射获取路径失败: {ex}");
                }
                if (string.IsNullOrEmpty(_cachedPath))
                {
                    Debug.LogError("[SingletonConfig] " + typeof(T).Name + " 缺少有效的 [ConfigPath] 注解");
                }
            }
            return _cachedPath;
        }
    }

    /// <summary>子类初始化回调。配置加载成功后被调用，用于校验数据等。</summary>
    protected virtual void OnInit()
    {
        // NOP
    }

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                string cfgPath = LoadPath;
                if (string.IsNullOrEmpty(cfgPath))
                {
                    return null;
                }

                // 尝试用句柄加载
                AssetHandle handle = ResLoader.LoadWithHandle<T>(cfgPath);
                if (handle != null)
                {
                    _instance = handle.AssetObject as T;
                    if (_instance != null)
                    {
                        _handle = handle;
                    }
                    else
                    {
                        // An asset that is not of type T is not kept, so its handle is released at
                        // once.
                        handle.Release();
                    }
                }
                else if (!ResLoader.IsInitialized)
                {
                    // A direct load without a handle is tried only before ResLoader is
                    // initialized. After that, a null handle leaves _instance null and the load
                    // counts as failed.
                    _instance = ResLoader.Load<T>(cfgPath);
                }

                if (_instance == null)
                {
                    Debug.LogError("[SingletonConfig] [" + typeof(T).Name + "] 加载失败: " + cfgPath);
                    return null;
                }

                try
                {
                    _instance.OnInit();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[SingletonConfig] [{typeof(T).Name}] OnInit 异常: {ex}");
                    // When OnInit fails, the object and its handle are discarded. The next access
                    // then reloads rather than handing out a config that failed its checks.
                    if (_handle != null && _handle.IsValid)
                    {
                        _handle.Release();
                    }
                    _handle = null;
                    _instance = null;
                    return null;
                }
                Debug.Log("[SingletonConfig] " + typeof(T).Name + " 配置获取成功: " + LoadPath);
            }
            return _instance;
        }
    }

    /// <summary>释放当前配置与句柄，下次访问时重新加载。</summary>
    public static void Release()
    {
        if (_handle != null && _handle.IsValid)
        {
            _handle.Release();
        }
        _handle = null;
        _instance = null;
    }

    public static bool IsNullInstance()
    {
        // Reads only the field and does not trigger loading.
        return _instance == null;
    }
}
