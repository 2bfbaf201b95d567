/*
 * Loads Unity assets by path from a YooAsset package, and falls back to Resources until ResLoader
 * holds both the initialized flag and a package. RefRes<T> is a serializable reference that
 * returns its serialized asset when set, and otherwise loads from a path that is re-resolved from
 * a stored GUID. Each RefRes<T> keeps one handle plus a runtime cache, and it registers in a
 * static per-type set while it holds that handle. ResLoader keeps handles from its tracked loads
 * in a scene list, and ReleaseSceneHandles releases that list together with four RefRes sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using YooAsset;
using FENNERA;

namespace CommonCode {
    /// <summary>
    /// Lets code that is not a MonoBehaviour start coroutines by running them on one shared
    /// component that is created on first use.
    /// </summary>
    public class RefResLoader : MonoBehaviour {
        private static RefResLoader _loader;

        /// <summary>
        /// Creates the host GameObject lazily and marks it DontDestroyOnLoad, so coroutines survive
        /// scene changes; if the object is destroyed, Unity's null comparison makes the next access
        /// build a new one.
        /// </summary>
        private static RefResLoader Loader {
            get {
                if (_loader == null) {
                    var glbObj = new GameObject("RefResLoader");
                    _loader = glbObj.AddComponent<RefResLoader>();
                    DontDestroyOnLoad(glbObj);
                }

                return _loader;
            }
        }

        /// <summary>
        /// Starts the coroutine immediately on the shared host; the caller gets no Coroutine back,
        /// so it cannot stop it through this method.
        /// </summary>
        public static void load(IEnumerator co) {
            Loader.StartCoroutine(co);
        }
    }

    [Serializable]
    public class RefRes<T> : IRefRes where T : UnityEngine.Object {

        /// <summary>
        /// Static per closed generic type: RefRes&lt;GameObject&gt; and RefRes&lt;AudioClip&gt;
        /// each have their own set, and RefObject shares the set of RefRes&lt;Object&gt;; an
        /// instance is in the set while it holds a handle, so ReleaseAllHandles can reach it.
        /// </summary>
        private static readonly HashSet<RefRes<T>> _activeInstances = new HashSet<RefRes<T>>();

        [SerializeField] [ReAsset(false)] [NoLabel]
        private string _resGUID = "";

        [SerializeField]
        private T _res;

        private T _runRes; // 运行时加载的资源缓存

        [SerializeField]
        private string _assetPath;

        /// <summary>
        /// Reading this property has a side effect: when Ex.isNotNull accepts _resGUID, the path
        /// resolved by FENNERACommon.getRePath overwrites _assetPath, so a GUID wins over any path
        /// written directly.
        /// </summary>
        private string _curPath {
            get {
                if (Ex.isNotNull(_resGUID)) {
                    _assetPath = FENNERACommon.getRePath(_resGUID);
                }

                return _assetPath;
            }
            set { _assetPath = value; }
        }

        [NonSerialized]
        private string _newResName = "";

        public RefRes() {
        }

        public RefRes(string path) {
            _curPath = path;
        }

        /// <summary>
        /// At most one YooAsset handle per instance; loading replaces it, and ReleaseHandle or
        /// ReleaseAllHandles drops it.
        /// </summary>
        private AssetHandle _handle;

        /// <summary>
        /// Bridges component types: a handle loaded for a Component T holds a GameObject, so for T
        /// = AudioSource the prefab root's AudioSource is returned (null if it has none); any other
        /// asset is simply cast.
        /// </summary>
        private static T asT(UnityEngine.Object obj) {
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) {
                return go.GetComponent(typeof(T)) as T;
            }
            return obj as T;
        }

        /// <summary>
        /// Releases the handle only while YooAsset still reports it valid, then clears the cache
        /// and the registration, so the next loaded read loads again and repeated calls do nothing
        /// extra.
        /// </summary>
        private void ReleaseHandle() {
            if (_handle != null && _handle.IsValid) {
                _handle.Release();
            }
            _handle = null;
            _runRes = null;
            _activeInstances.Remove(this);
        }

        public void ReleaseAfterRead() {
            ReleaseHandle();
        }

        /// <summary>
        /// Clears each instance inline rather than through ReleaseHandle, because ReleaseHandle
        /// removes from the set being enumerated, which would throw; the set is emptied once at the
        /// end instead.
        /// </summary>
        public static void ReleaseAllHandles() {
            foreach (var inst in _activeInstances) {
                if (inst._handle != null && inst._handle.IsValid) {
                    inst._handle.Release();
                }
                inst._handle = null;
                inst._runRes = null;
            }
            _activeInstances.Clear();
        }

        /// <summary>
        /// Priority: serialized _res first (logged each read), then the cached _runRes, then a
        /// synchronous load; a failed load leaves _runRes null, so each later read tries again.
        /// </summary>
        public T loaded {
            get {
                if (_res != null) {
                    Ex.log($"load ref:{_res} path = " + _curPath, Color.cyan);
                    return _res;
                }

                if (_runRes == null && Ex.isNotNull(_curPath)) {
                    // 直接使用Handle模式同步加载，以便随时Release
                    AssetHandle handle = ResLoader.LoadWithHandle<T>(_curPath);
                    if (handle != null) {
                        // Releases the older handle before replacing it so it is not leaked; the
                        // check against handle avoids releasing the one just received.
                        if (_handle != null && _handle != handle && _handle.IsValid) {
                            _handle.Release();
                        }
                        _handle = handle;
                        _runRes = asT(handle.AssetObject);
                        // Registering here is what lets ResLoader.ReleaseSceneHandles reach this
                        // instance later.
                        _activeInstances.Add(this);
                    } else {
                        // 降级：非初始化时使用Resources
                        _runRes = ResLoader.Load<T>(_curPath);
                    }
                }
                // In the fallback branch no handle is kept, and the asset's lifetime follows
                // ResLoader's scene list or Resources rather than this instance.
                return _runRes;
            }
        }

        // 异步加载
        private event Action<T> _onAsyncLoaded;


        /// <summary>
        /// Write-only: assigning a callback starts a load and hands the asset to that callback;
        /// each assignment starts a new load, and nothing is cached in _runRes on this path.
        /// </summary>
        public Action<T> asyncLoad {
            set {
                if (_res != null) {
                    // With a serialized asset the callback runs synchronously, before the setter
                    // returns.
                    value(_res);
                    return;
                }

                // 发起异步调用，通过回调调用value
                // 路径为空时，结束。避免频繁加载
                if (_curPath.Length == 0) {
                    // With an empty path the callback is never called, so callers that wait on it
                    // must not rely on getting a null.
                    return;
                }

                // 直接使用Handle模式异步加载，以便随时Release
                AssetHandle handle = ResLoader.LoadAsyncHandle<T>(_curPath);
                if (handle != null) {
                    // The callback runs when the load ends, even if it failed, in which case value
                    // receives null. Each call keeps only the latest handle and releases an
                    // earlier one.
                    handle.Completed += (h) => {
                        if (_handle != null && _handle != h && _handle.IsValid) {
                            _handle.Release();
                        }
                        _handle = h;
                        _activeInstances.Add(this);
                        value?.Invoke(asT(h.AssetObject));
                    };
                } else {
                    // 降级：非初始化时使用Resources
                    ResLoader.LoadAsync<T>(_curPath, (asset) => {
                        // Resources or ResLoader deliver the asset here; no handle is stored on
                        // this instance, so ReleaseHandle has nothing to release for it.
                        value?.Invoke(asset);
                    });
                }
            }
        }

        /// <summary>
        /// 已废弃：YooAsset不提供AssetBundleRequest。请使用asyncLoadHandle代替。
        /// </summary>
        [Obsolete("Use asyncLoadHandle instead")]
        public ResourceRequest asyncLoadReq {
            // Every read logs the type name and throws NotSupportedException.
            get {
                var t = typeof(T);
                Debug.LogError("asyncLoadReq  type " + t.Name);
                throw new NotSupportedException("asyncLoadReq is deprecated. Use asyncLoadHandle instead.");
            }
        }
        /// <summary>
        /// YooAsset异步Handle，两种选择：
        /// 1.使用协程阻塞方式等待加载完成：yield return refRes.asyncLoadHandle;
        /// 2.使用Completed回调方式通知加载完成：refRes.asyncLoadHandle.Completed += (callback) => {};
        /// 协程阻塞方式与主线程同步，回调方式会异步执行。
        /// </summary>
        public AssetHandle asyncLoadHandle {
            // Each read starts a fresh load and returns null when ResLoader cannot give a handle;
            // the handle is not stored in _handle or in the active set, so releasing it is up to
            // the caller.
            get {
                var req = ResLoader.LoadAsyncHandle<T>(_curPath);
                return req;
            }
        }
        
        /// <summary>
        /// Coroutine version of the async load that reports the result through _onAsyncLoaded
        /// instead of a passed callback.
        /// </summary>
        private IEnumerator coLoading() {
            AssetHandle handle = ResLoader.LoadAsyncHandle<T>(_curPath);
            if (handle != null) {
                // Yielding the handle suspends the coroutine until YooAsset finishes the load, so
                // AssetObject is ready on the next line.
                yield return handle;
                _handle = handle;
                _activeInstances.Add(this);
                _onAsyncLoaded?.Invoke(handle.AssetObject as T);
            } else {
                // 降级：非初始化时使用Resources
                T result = null;
                bool done = false;
                ResLoader.LoadAsync<T>(_curPath, (asset) => {
                    result = asset;
                    done = true;
                });
                // Resources-style loading only reports through a callback, so the coroutine polls
                // the done flag once per frame until it fires.
                while (!done) {
                    yield return null;
                }
                _onAsyncLoaded?.Invoke(result);
            }
            // Dropping every subscriber after one delivery means each subscriber receives at most
            // one result.
            _onAsyncLoaded = null;
        }

        public void loadInEditor() {
        }

        public void unloadToPath(Action onFail = null, GameObject mainObj = null) {
        }

        // 热更专用: 设置资源路径
        public string hotSetAssetPath {
            // Order matters: the handle and cache are released first, so the next loaded read
            // cannot return the old asset; clearing the GUID stops _curPath from overwriting the
            // new path, and clearing _res stops the serialized asset from taking priority.
            set {
                ReleaseHandle();
                _resGUID = String.Empty;
                _res = null;
                _curPath = value;
            }
        }

        public string rwAssetPath {
            get { return _curPath; }
            // Unlike hotSetAssetPath, this keeps _resGUID and _res, so a stored GUID still
            // overrides the written path on the next read, and a serialized asset is still
            // returned first.
            set {
                ReleaseHandle();
                _curPath = value;
            }
        }

        /// <summary>
        /// 解析出当前名字
        /// </summary>
        public string rResName {
            // Computed from the GUID, not from _curPath, and cached after the first read: a GUID
            // resolving to "Art/Hero.prefab" gives "Hero", and the path setters do not refresh it.
            get {
                if (Ex.isNull(_newResName)) {
                    _newResName = Path.GetFileNameWithoutExtension(FENNERACommon.getRePath(_resGUID));
                }

                return _newResName;
            }
        }
    }

    /// <summary>
    /// Non-generic subclasses fix T; a RefObject registers in the RefRes&lt;Object&gt; set, so
    /// ReleaseSceneHandles reaches it.
    /// </summary>
    [Serializable]
    public class RefObject : RefRes<UnityEngine.Object> {
    }

    [Serializable]
    public class RefGameObject : RefRes<GameObject> {
    }

    [Serializable]
    public class RefAudioClip : RefRes<AudioClip> {
    }

    [Serializable]
    public class RefTexture2D : RefRes<Texture2D> {
    }

    /// <summary>
    /// 全局资源加载器，自动配辅助go
    /// </summary>
    public static class ResLoader {
        // YooAsset 资源包
        private static ResourcePackage _package;
        /// <summary>
        /// Both this flag and _package must be set before YooAsset is used; otherwise every load
        /// falls back to Resources or returns null.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// YooAsset是否已初始化
        /// </summary>
        public static bool IsInitialized => _initialized;

        /// <summary>
        /// 标记为已初始化（由 YooAssetManager.InitSync 调用）
        /// </summary>
        public static void MarkInitialized(ResourcePackage package) {
            // Sets the package and the flag together, which is what moves loads from Resources to
            // YooAsset.
            _package = package;
            _initialized = true;
        }

        /// <summary>
        /// 标记为已初始化（无参数版本，已弃用）
        /// </summary>
        public static void MarkInitialized() {
            // Only sets the flag; loads keep falling back until SetPackage supplies a package.
            _initialized = true;
        }

        /// <summary>
        /// 设置资源包（备用）
        /// </summary>
        public static void SetPackage(ResourcePackage package) {
            _package = package;
        }

        // 场景级资源缓存
        private static readonly List<HandleBase> _sceneHandles = new List<HandleBase>();

        /// <summary>
        /// 同步加载资源（使用 YooAsset Handle）
        /// </summary>
        public static T Load<T>(string location) where T : UnityEngine.Object {
            // Handles from this overload go into the scene list and live until
            // ReleaseSceneHandles.
            return Load<T>(location, _sceneHandles);
        }

        /// <summary>
        /// 同步加载资源到指定的 Handle 列表（用于 ScopedResGroup）
        /// </summary>
        public static T Load<T>(string location, List<HandleBase> handleList) where T : UnityEngine.Object {
            if (string.IsNullOrEmpty(location)) {
                Debug.LogError("[ResLoader] Load failed: location is null or empty.");
                return null;
            }

            // 未初始化时降级到 Resources
            if (!_initialized || _package == null) {
                // No handle exists in this mode, so handleList is left untouched.
                return Resources.Load<T>(location);
            }

            // 检查资源是否存在，避免 CheckLocationValid 的错误日志
            if (!_package.CheckLocationValid(location)) {
                // Returns null without logging when the package does not know the location.
                return null;
            }

            try {
                // 如果 T 是组件类型，先加载 GameObject 然后获取组件
                if (typeof(Component).IsAssignableFrom(typeof(T))) {
                    // Loads the prefab because a component cannot be an asset by itself; its
                    // handle is kept even when GetComponent finds nothing.
                    var handle = _package.LoadAssetSync<GameObject>(location);
                    if (handle.AssetObject == null) {
                        Debug.LogWarning($"[ResLoader] Load failed, asset not found (Assignable): {location}");
                        // A failed handle is released right away, so only handles with an asset
                        // reach handleList.
                        handle.Release();
                        return null;
                    }
                    // The list owns the handle from here on; the asset stays loaded until
                    // ReleaseHandles or ReleaseSceneHandles releases it.
                    handleList.Add(handle);
                    var go = handle.AssetObject as GameObject;
                    return go != null ? go.GetComponent<T>() : null;
                } else {
                    var handle = _package.LoadAssetSync<T>(location);
                    if (handle.AssetObject == null) {
                        Debug.LogWarning($"[ResLoader] Load failed, asset not found: {location}");
                        handle.Release();
                        return null;
                    }
                    handleList.Add(handle);
                    return handle.AssetObject as T;
                }
            } catch (System.Exception e) {
                // Any exception from YooAsset is logged and turned into a null result rather than
                // thrown to the caller.
                Debug.LogError($"[ResLoader] Load exception for '{location}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// 同步加载资源并返回Handle（用于外部自行管理生命周期，如RefRes）
        /// </summary>
        public static AssetHandle LoadWithHandle<T>(string location) where T : UnityEngine.Object {
            // Returns the handle itself and tracks it nowhere, so the caller (such as RefRes)
            // decides when to release it; null means uninitialized, empty location, missing asset
            // or exception.
            if (string.IsNullOrEmpty(location)) {
                Debug.LogError("[ResLoader] LoadWithHandle failed: location is null or empty.");
                return null;
            }

            // No Resources fallback here, because a Resources asset has no handle to return.
            if (!_initialized || _package == null) {
                Debug.LogWarning($"[ResLoader] LoadWithHandle called before initialization, fallback not supported for handle mode: {location}");
                return null;
            }

            try {
                // For Component T the handle holds the GameObject, so callers must extract the
                // component, as RefRes.asT does.
                var handle = typeof(Component).IsAssignableFrom(typeof(T))
                    ? _package.LoadAssetSync<GameObject>(location)
                    : _package.LoadAssetSync<T>(location);

                if (handle.AssetObject == null) {
                    Debug.LogError($"[ResLoader] LoadWithHandle failed, asset not found: {location}");
                    handle.Release();
                    return null;
                }

                return handle;
            } catch (System.Exception e) {
                Debug.LogError($"[ResLoader] LoadWithHandle exception for '{location}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// 异步加载资源（回调方式，兼容旧代码）
        /// </summary>
        public static void LoadAsync<T>(string location, System.Action<T> callback) where T : UnityEngine.Object {
            // The callback runs exactly once on each path: synchronously with null for an empty
            // location or an exception, otherwise when loading completes, with null on failure.
            if (string.IsNullOrEmpty(location)) {
                Debug.LogError("[ResLoader] LoadAsync failed: location is null or empty.");
                callback?.Invoke(null);
                return;
            }

            // 未初始化时降级到 Resources 异步
            if (!_initialized || _package == null) {
                // Resources fallback: the asset is read from the finished request; nothing is
                // tracked for release.
                var req = Resources.LoadAsync<T>(location);
                req.completed += (a) => {
                    callback?.Invoke(req.asset as T);
                };
                return;
            }

            try {
                if (typeof(Component).IsAssignableFrom(typeof(T))) {
                    _package.LoadAssetAsync<GameObject>(location).Completed += (h) => {
                        // The handle joins the scene list even when the asset is missing, so
                        // ReleaseSceneHandles still releases failed loads.
                        _sceneHandles.Add(h);
                        var go = h.AssetObject as GameObject;
                        var result = go != null ? go.GetComponent<T>() : null;
                        if (result == null) {
                            Debug.LogError($"[ResLoader] LoadAsync failed, asset not found: {location}");
                        }
                        callback?.Invoke(result);
                    };
                } else {
                    _package.LoadAssetAsync<T>(location).Completed += (h) => {
                        _sceneHandles.Add(h);
                        var result = h.AssetObject as T;
                        if (result == null) {
                            Debug.LogError($"[ResLoader] LoadAsync failed, asset not found: {location}");
                        }
                        callback?.Invoke(result);
                    };
                }
            } catch (System.Exception e) {
                Debug.LogError($"[ResLoader] LoadAsync exception for '{location}': {e.Message}");
                callback?.Invoke(null);
            }
        }

        /// <summary>
        /// 异步加载AssetBundleRequest替代品 - 返回Handle以便获取进度和资源
        /// 用于替代原 Resources.LoadAsync<T>() 的 ResourceRequest
        /// </summary>
        public static AssetHandle LoadAsyncHandle<T>(string location) where T : UnityEngine.Object {
            // Returns the running operation untracked; callers can yield it or subscribe
            // Completed, and must release it themselves.
            if (string.IsNullOrEmpty(location)) {
                Debug.LogError("[ResLoader] LoadAsyncHandle failed: location is null or empty.");
                return null;
            }

            // 未初始化时返回null，避免Dummy Stub问题
            if (!_initialized || _package == null) {
                Debug.LogWarning($"[ResLoader] LoadAsyncHandle called before initialization, fallback not supported for handle mode: {location}");
                return null;
            }

            try {
                if (typeof(Component).IsAssignableFrom(typeof(T))) {
                    return _package.LoadAssetAsync<GameObject>(location);
                } else {
                    return _package.LoadAssetAsync<T>(location);
                }
            } catch (System.Exception e) {
                Debug.LogError($"[ResLoader] LoadAsyncHandle exception for '{location}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// 加载子物体资源（Sub Assets）
        /// </summary>
        public static T LoadSub<T>(string location, string subName) where T : UnityEngine.Object {
            // Loads the whole sub-asset container and returns the one named subName; a miss
            // releases the handle and yields null.
            if (string.IsNullOrEmpty(location)) {
                Debug.LogError("[ResLoader] LoadSub failed: location is null or empty.");
                return null;
            }

            // 未初始化时降级到 Resources
            if (!_initialized || _package == null) {
                // Before initialization subName is ignored and the main asset at location is
                // returned.
                return Resources.Load<T>(location);
            }

            try {
                SubAssetsHandle handle = _package.LoadSubAssetsSync<T>(location);
                T result = handle.GetSubAssetObject<T>(subName);
                
                if (result == null) {
                    Debug.LogError($"[ResLoader] LoadSub failed, sub asset '{subName}' not found in: {location}");
                    handle.Release();
                    return null;
                }

                // Kept in the scene list so the container stays loaded while the sub-asset is
                // used.
                _sceneHandles.Add(handle);
                return result;
            } catch (System.Exception e) {
                Debug.LogError($"[ResLoader] LoadSub exception for '{location}/{subName}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// 释放指定的 Handle 列表（用于释放 ScopedResGroup 中的资源）
        /// </summary>
        public static void ReleaseHandles(List<HandleBase> handleList) {
            // A null list is ignored; invalid or null entries are skipped, and the list is cleared
            // so a second call releases nothing twice.
            if (handleList == null) {
                return;
            }

            for (var i = 0; i < handleList.Count; i++) {
                var h = handleList[i];
                if (h != null && h.IsValid) {
                    h.Release();
                }
            }
            handleList.Clear();
        }

        /// <summary>
        /// 释放当前场景所有已加载的资源 Handle（用于场景切换时清理）
        /// </summary>
        public static void ReleaseSceneHandles() {
            // Releases every tracked scene handle, then the handles held by RefRes<GameObject>,
            // RefRes<Object>, RefRes<AudioClip> and RefRes<Texture2D>; each closed generic type
            // has its own static set, so only these four sets are cleared here.
            for (var i = 0; i < _sceneHandles.Count; i++) {
                var h = _sceneHandles[i];
                if (h != null && h.IsValid) {
                    h.Release();
                }
            }
            _sceneHandles.Clear();
            RefRes<UnityEngine.GameObject>.ReleaseAllHandles();
            RefRes<UnityEngine.Object>.ReleaseAllHandles();
            RefRes<UnityEngine.AudioClip>.ReleaseAllHandles();
            RefRes<UnityEngine.Texture2D>.ReleaseAllHandles();
        }

        /// <summary>
        /// 卸载未使用的资源（委托给 YooAsset）
        /// </summary>
        public static UnloadUnusedAssetsOperation UnloadUnusedAssets() {
            // Checks only _package, not the initialized flag; without a package it warns and
            // returns null, otherwise the caller gets YooAsset's async unload operation to wait
            // on.
            if (_package == null) {
                Debug.LogWarning("[ResLoader] UnloadUnusedAssets called but package is null.");
                return null;
            }

            return _package.UnloadUnusedAssetsAsync(10);
        }
    }
}
