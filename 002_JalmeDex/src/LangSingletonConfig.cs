/*
 * Provides a per-type lazy singleton for ScriptableObject configs. The asset path is a prefix
 * taken from a class attribute, followed by the current language key. The instance getter compares
 * LangPack.rwCurLang with the language it last loaded. When they differ, it releases the old asset
 * handle, loads the new asset, keeps its handle and runs OnInit. Release forces a reload on the
 * next access even when the language has not changed.
 */
using System;
using CommonCode;
using UnityEngine;
using YooAsset;

/// <summary>
/// 携带语言参数的路径注解。标记在 LangSingletonConfig 派生类上，
/// 运行时从类型元数据 MemberInfo 读取路径前缀拼接当前语言。
///
/// 配合效果：
/// - 修改注解参数即可换路径前缀，运行时自动拼接语言
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class LangConfigPathAttribute : Attribute
{
    public string PathPrefix { get; }

    public LangConfigPathAttribute(string pathPrefix)
    {
        this.PathPrefix = pathPrefix;
    }
}

/// <summary>
/// 携带语言配置的泛型单例 ScriptableObject 基类。
///
/// 路径届于运行时进行拼接：通过 [LangConfigPath("前缀")] 注解取得前缀，
/// 再在运行时一次性拼接当前语言的配置路径。
///
/// 设计优势：
/// 1. 路径前缀填写在一个地方，只需改注解参数即可换路径
/// 2. 子类无需声明自己的语言相关逻辑，彻底复用
/// </summary>
public abstract class LangSingletonConfig<T> : ScriptableObject where T : LangSingletonConfig<T>
{
    private static T _instance;
    private static string _currentLangKey;
    private static string _cachedPrefix;
    private static bool _prefixResolved;
    private static AssetHandle _handle;

    /// <summary>运行时解析规则前缀（MemberInfo 反射，静态缓存只执行一次）</summary>
    private static string LoadPrefix
    {
        get
        {
            if (!_prefixResolved)
            {
                // The flag is set before the lookup, so a missing or broken attribute is reported
                // once. After that, every access gets null without retrying.
                _prefixResolved = true;
                try
                {
                    // The attribute is declared with Inherited = false and is looked up on T
                    // itself, so it must sit on the concrete class. One placed on an intermediate
                    // base class is not found.
                    _cachedPrefix = ((LangConfigPathAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(LangConfigPathAttribute)))?.PathPrefix;
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[LangSingletonConfig] {typeof(T).Name} 反射获取路径前缀失败: {ex}");
                }
                if (string.IsNullOrEmpty(_cachedPrefix))
                {
                    Debug.LogError("[LangSingletonConfig] " + typeof(T).Name + " 缺少有效的 [LangConfigPath] 注解");
                }
            }
            return _cachedPrefix;
        }
    }

    /// <summary>子类初始化回调。配置加载成功后被调用，用于校验数据等。</summary>
    protected virtual void OnInit()
    {
        // NOP
    }

    /// <summary>
    /// 全局唯一访问入口，自动按当前语言加载配置。
    /// 语言切换后自动重新加载，并释放旧句柄。
    /// </summary>
    public static T instance
    {
        get
        {
            string curLang = LangPack.rwCurLang;

            // 如果已有实例且语言没有改变，直接返回
            if (_instance != null && curLang.Equals(_currentLangKey))
            {
                return _instance;
            }

            // 讲旧句柄引用计数递减
            if (_handle != null && _handle.IsValid)
            {
                _handle.Release();
            }
            _handle = null;
            _instance = null;

            string prefix = LoadPrefix;
            if (string.IsNullOrEmpty(prefix))
            {
                return null;
            }

            // For example, a prefix of Cfg/Text_ and a current language of en give the path
            // Cfg/Text_en.
            string cfgPath = prefix + curLang;

            // The key is recorded before loading. A failed load still leaves _instance null, so
            // the next access retries instead of returning a cached failure.
            _currentLangKey = curLang;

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
                    handle.Release();
                }
            }
            else if (!ResLoader.IsInitialized)
            {
                // A direct load without a handle is tried only while ResLoader is not yet
                // initialized. After initialization, a null handle means the load failed.
                _instance = ResLoader.Load<T>(cfgPath);
            }

            if (_instance == null)
            {
                Debug.LogError("[LangSingletonConfig] [" + typeof(T).Name + "] 加载失败: " + cfgPath);
                return null;
            }

            try
            {
                _instance.OnInit();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[LangSingletonConfig] [{typeof(T).Name}] OnInit 异常: {ex}");
                // A config whose OnInit throws is discarded and its handle released, so the next
                // access loads it again.
                if (_handle != null && _handle.IsValid)
                {
                    _handle.Release();
                }
                _handle = null;
                _instance = null;
                return null;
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
        _currentLangKey = null;
    }

    public static bool IsNullInstance()
    {
        // Checks the cached field only, without triggering a load or a language check.
        return _instance == null;
    }
}
