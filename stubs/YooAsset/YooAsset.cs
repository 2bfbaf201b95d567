// Stand-in for the YooAsset plug-in: a resource package read from the project's Assets/ folder (built-in files), with HTTP version checks for host play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace YooAsset
{
    public enum EOperationStatus { None, Processing, Succeed, Failed }

    public interface IRemoteServices
    {
        string GetRemoteMainURL(string fileName);
        string GetRemoteFallbackURL(string fileName);
    }

    public class FileSystemParameters
    {
        internal IRemoteServices RemoteServices;
        internal bool Buildin;

        public static FileSystemParameters CreateDefaultBuildinFileSystemParameters() => new FileSystemParameters { Buildin = true };
        public static FileSystemParameters CreateDefaultCacheFileSystemParameters(IRemoteServices remoteServices)
            => new FileSystemParameters { RemoteServices = remoteServices };
    }

    public abstract class InitializeParameters { }

    public class OfflinePlayModeParameters : InitializeParameters
    {
        public FileSystemParameters BuildinFileSystemParameters;
    }

    public class HostPlayModeParameters : InitializeParameters
    {
        public FileSystemParameters BuildinFileSystemParameters;
        public FileSystemParameters CacheFileSystemParameters;
    }

    // An operation is an IEnumerator, so a coroutine can yield it; it finishes when its work is done.
    public abstract class AsyncOperationBase : IEnumerator
    {
        Action<AsyncOperationBase> m_completed;
        public EOperationStatus Status { get; protected set; } = EOperationStatus.Processing;
        public string Error { get; protected set; }
        public float Progress { get; protected set; }
        public bool IsDone => Poll();

        protected virtual bool Poll() => Status == EOperationStatus.Succeed || Status == EOperationStatus.Failed;

        protected void Finish(string error)
        {
            Error = error;
            Status = error == null ? EOperationStatus.Succeed : EOperationStatus.Failed;
            Progress = 1f;
            var c = m_completed;
            m_completed = null;
            c?.Invoke(this);
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public class InitializationOperation : AsyncOperationBase
    {
        internal InitializationOperation(string error) => Finish(error);
    }

    public class UpdatePackageManifestOperation : AsyncOperationBase
    {
        internal UpdatePackageManifestOperation(string error) => Finish(error);
    }

    // Assets here are plain files held by the engine's cache, so an unload has nothing to free and is done at once.
    public class UnloadUnusedAssetsOperation : AsyncOperationBase
    {
        internal UnloadUnusedAssetsOperation() => Finish(null);
    }

    public class RequestPackageVersionOperation : AsyncOperationBase
    {
        readonly List<string> m_urls;
        UnityWebRequest m_request;
        public string PackageVersion { get; private set; }

        internal RequestPackageVersionOperation(string version, string error)
        {
            PackageVersion = version;
            Finish(error);
        }

        internal RequestPackageVersionOperation(List<string> urls, int timeout)
        {
            m_urls = urls;
            m_timeout = timeout;
            Next();
        }

        readonly int m_timeout;

        void Next()
        {
            var url = m_urls[0];
            m_urls.RemoveAt(0);
            m_request = UnityWebRequest.Get(url);
            m_request.timeout = m_timeout;
            m_request.SendWebRequest();
        }

        protected override bool Poll()
        {
            if (base.Poll()) return true;
            if (!m_request.isDone) return false;
            if (m_request.result == UnityWebRequest.Result.Success)
            {
                PackageVersion = m_request.downloadHandler.text.Trim();
                Finish(string.IsNullOrEmpty(PackageVersion) ? "Remote package version is empty" : null);
                return true;
            }
            if (m_urls.Count > 0) { Next(); return false; }
            Finish(m_request.error);
            return true;
        }
    }

    public class ResourceDownloaderOperation : AsyncOperationBase
    {
        public int TotalDownloadCount { get; }
        public long TotalDownloadBytes { get; }
        public int CurrentDownloadCount { get; private set; }
        public long CurrentDownloadBytes { get; private set; }

        // Every file of the package is already local, so there is nothing to download.
        internal ResourceDownloaderOperation() { }

        public void BeginDownload()
        {
            CurrentDownloadCount = TotalDownloadCount;
            CurrentDownloadBytes = TotalDownloadBytes;
            Finish(null);
        }
    }

    public class AssetInfo
    {
        public string Address { get; internal set; }
        public string AssetPath { get; internal set; }
        public Type AssetType { get; internal set; }
    }

    public abstract class HandleBase : IEnumerator, IDisposable
    {
        public EOperationStatus Status { get; protected set; } = EOperationStatus.None;
        public string LastError { get; protected set; }
        public bool IsValid { get; private set; } = true;
        public virtual bool IsDone => Status == EOperationStatus.Succeed || Status == EOperationStatus.Failed;
        public virtual float Progress => IsDone ? 1f : 0f;
        public AssetInfo GetAssetInfo() => m_info;
        internal AssetInfo m_info;

        /// <summary>
        /// Release only marks the handle invalid: nothing is unloaded and AssetObject keeps its
        /// object. YooAsset's Release instead gives the handle's reference on the loaded asset back
        /// to the package.
        /// </summary>
        public void Release() => IsValid = false;
        public void Dispose() => Release();

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public sealed class AssetHandle : HandleBase
    {
        Action<AssetHandle> m_completed;
        public UnityEngine.Object AssetObject { get; private set; }

        internal AssetHandle(AssetInfo info, UnityEngine.Object asset)
        {
            m_info = info;
            AssetObject = asset;
            Status = asset != null ? EOperationStatus.Succeed : EOperationStatus.Failed;
            LastError = asset != null ? null : $"Failed to load asset : {info.Address ?? info.AssetPath}";
        }

        public event Action<AssetHandle> Completed
        {
            add { if (IsDone) value(this); else m_completed += value; }
            remove => m_completed -= value;
        }
    }

    public sealed class SubAssetsHandle : HandleBase
    {
        public UnityEngine.Object[] SubAssetObjects { get; }

        internal SubAssetsHandle(AssetInfo info, UnityEngine.Object[] assets)
        {
            m_info = info;
            SubAssetObjects = assets;
            Status = assets.Length > 0 ? EOperationStatus.Succeed : EOperationStatus.Failed;
        }

        public TObject GetSubAssetObject<TObject>(string assetName) where TObject : UnityEngine.Object
            => SubAssetObjects.OfType<TObject>().FirstOrDefault(o => o.name == assetName);
    }

    public sealed class SceneHandle : HandleBase
    {
        readonly UnityEngine.AsyncOperation m_op;
        readonly string m_name;

        internal SceneHandle(string name, UnityEngine.AsyncOperation op)
        {
            m_name = name;
            m_op = op;
            Status = EOperationStatus.Processing;
        }

        public override bool IsDone
        {
            get
            {
                if (m_op.isDone && Status == EOperationStatus.Processing) Status = EOperationStatus.Succeed;
                return m_op.isDone;
            }
        }

        // A suspended load stops at 0.9, as Unity's does, until UnSuspend lets the scene activate.
        public override float Progress => m_op.progress;
        public bool UnSuspend()
        {
            m_op.allowSceneActivation = true;
            return true;
        }
    }

    public class ResourcePackage
    {
        // Where the package's files are: a location "Assets/..." is a path from the project's root;
        // any other location is an address under the game's resource folder.
        public const string AddressRoot = "Assets/Game/AssetsBundle/GameResource";
        // The built-in copy of a package: StreamingAssets/yoo/<package>/<package>.version holds its version.
        public const string BuildinRoot = "StreamingAssets/yoo";

        InitializeParameters m_params;
        string m_version;

        public string PackageName { get; }

        internal ResourcePackage(string name) => PackageName = name;

        static string ProjectRoot => Path.GetDirectoryName(Application.dataPath);
        string BuildinVersionFile => Path.Combine(Application.dataPath, BuildinRoot, PackageName, PackageName + ".version");

        /// <summary>
        /// The returned operation has already finished, and the play-mode parameters are only
        /// stored. Offline and host mode both read the same built-in version file, whereas YooAsset
        /// completes initialization over later frames.
        /// </summary>
        public InitializationOperation InitializeAsync(InitializeParameters parameters)
        {
            m_params = parameters;
            if (!File.Exists(BuildinVersionFile))
                return new InitializationOperation($"Not found built-in package version file : {BuildinVersionFile}");
            m_version = File.ReadAllText(BuildinVersionFile).Trim();
            return new InitializationOperation(null);
        }

        public RequestPackageVersionOperation RequestPackageVersionAsync(bool appendTimeTicks = true, int timeout = 60)
        {
            if (m_params is HostPlayModeParameters host && host.CacheFileSystemParameters?.RemoteServices is IRemoteServices remote)
            {
                string file = PackageName + ".version";
                var urls = new List<string> { remote.GetRemoteMainURL(file), remote.GetRemoteFallbackURL(file) };
                if (appendTimeTicks) urls = urls.Select(u => u + "?" + DateTime.UtcNow.Ticks).ToList();
                return new RequestPackageVersionOperation(urls, timeout);
            }
            return m_version == null
                ? new RequestPackageVersionOperation(null, "Package is not initialized")
                : new RequestPackageVersionOperation(m_version, null);
        }

        /// <summary>
        /// Only the version string is kept and timeout is unused. No manifest is fetched or read
        /// here, unlike YooAsset, which loads the manifest of that version.
        /// </summary>
        public UpdatePackageManifestOperation UpdatePackageManifestAsync(string packageVersion, int timeout = 60)
        {
            if (string.IsNullOrEmpty(packageVersion)) return new UpdatePackageManifestOperation("Package version is empty");
            m_version = packageVersion;
            return new UpdatePackageManifestOperation(null);
        }

        /// <summary>
        /// Both arguments are ignored and the downloader is always empty; YooAsset uses them as the
        /// number of parallel downloads and of retries after a failure.
        /// </summary>
        public ResourceDownloaderOperation CreateResourceDownloader(int downloadingMaxNumber, int failedTryAgain) => new ResourceDownloaderOperation();

        static string FindFile(string location)
        {
            if (string.IsNullOrEmpty(location)) return null;
            if (location.StartsWith("Assets/")) return UnityStandIn.AssetFiles.Find(ProjectRoot, location);
            return UnityStandIn.AssetFiles.Find(Path.Combine(ProjectRoot, AddressRoot), location);
        }

        public AssetInfo GetAssetInfo(string location)
        {
            var file = FindFile(location);
            if (file == null) return null;
            return new AssetInfo { Address = location, AssetPath = Path.GetRelativePath(ProjectRoot, file).Replace('\\', '/') };
        }

        public bool CheckLocationValid(string location) => FindFile(location) != null;

        AssetHandle Load(string location, Type type)
        {
            var file = FindFile(location);
            var info = new AssetInfo { Address = location, AssetType = type, AssetPath = file == null ? null : Path.GetRelativePath(ProjectRoot, file) };
            return new AssetHandle(info, file == null ? null : UnityStandIn.AssetFiles.LoadFile(file, type));
        }

        public AssetHandle LoadAssetSync<TObject>(string location) where TObject : UnityEngine.Object => Load(location, typeof(TObject));
        /// <summary>
        /// Loads synchronously, just as LoadAssetSync does, so the handle is done on return and
        /// priority is unused.
        /// </summary>
        public AssetHandle LoadAssetAsync<TObject>(string location, uint priority = 0) where TObject : UnityEngine.Object => Load(location, typeof(TObject));

        public SubAssetsHandle LoadSubAssetsSync<TObject>(string location) where TObject : UnityEngine.Object
        {
            var handle = Load(location, typeof(TObject));
            // Only the one object loaded from the file is returned, so GetSubAssetObject can find
            // at most that object by name, while YooAsset gives every sub-asset stored in the
            // file.
            var assets = handle.AssetObject == null ? new UnityEngine.Object[0] : new[] { handle.AssetObject };
            return new SubAssetsHandle(handle.GetAssetInfo(), assets);
        }

        public UnloadUnusedAssetsOperation UnloadUnusedAssetsAsync(int loopCount = 10) => new UnloadUnusedAssetsOperation();

        public SceneHandle LoadSceneAsync(string location, LoadSceneMode sceneMode = LoadSceneMode.Single,
            LocalPhysicsMode physicsMode = LocalPhysicsMode.None, bool suspendLoad = false, uint priority = 100)
        {
            // Only the file name of location reaches SceneManager, so the scene must be one
            // SceneManager can load by name from the build. physicsMode and priority are unused,
            // whereas YooAsset loads the scene by its location from the package.
            var name = Path.GetFileNameWithoutExtension(location);
            var op = SceneManager.LoadSceneAsync(name, sceneMode);
            if (suspendLoad) op.allowSceneActivation = false;
            return new SceneHandle(name, op);
        }
    }

    public static class YooAssets
    {
        static readonly Dictionary<string, ResourcePackage> s_packages = new Dictionary<string, ResourcePackage>();
        static ResourcePackage s_default;

        public static bool Initialized { get; private set; }

        public static void Initialize() => Initialized = true;

        public static ResourcePackage CreatePackage(string packageName)
        {
            if (s_packages.ContainsKey(packageName)) throw new Exception($"Package {packageName} already existed !");
            return s_packages[packageName] = new ResourcePackage(packageName);
        }

        public static ResourcePackage TryGetPackage(string packageName) => s_packages.TryGetValue(packageName, out var p) ? p : null;
        public static void SetDefaultPackage(ResourcePackage package) => s_default = package;

        public static SceneHandle LoadSceneAsync(string location, LoadSceneMode sceneMode = LoadSceneMode.Single,
            LocalPhysicsMode physicsMode = LocalPhysicsMode.None, bool suspendLoad = false, uint priority = 100)
            => s_default.LoadSceneAsync(location, sceneMode, physicsMode, suspendLoad, priority);
    }
}
