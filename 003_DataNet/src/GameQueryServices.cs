/*
 * Gives YooAsset its download addresses: the main and fallback hosts are read from
 * YooAssetConfig.Instance once, at creation. Each address is the host, "/", and then the file
 * name, so host H and file F give "H/F". If no CDN entry matches, both hosts are "" and addresses
 * begin with "/".
 */
using JalmeDex;
using YooAsset;

/// <summary>
/// 远端资源地址服务：由 YooAssetConfig 的主备 CDN 地址拼出文件的下载地址。
/// </summary>
public static class GameQueryServices
{
    public static IRemoteServices CreateRemoteServices()
    {
        var config = YooAssetConfig.Instance;
        return new RemoteServices(config.GetHostServerURL(), config.GetFallbackHostServerURL());
    }

    private class RemoteServices : IRemoteServices
    {
        private readonly string m_mainServer;
        private readonly string m_fallbackServer;

        public RemoteServices(string mainServer, string fallbackServer)
        {
            m_mainServer = mainServer;
            m_fallbackServer = fallbackServer;
        }

        public string GetRemoteMainURL(string fileName)
        {
            return $"{m_mainServer}/{fileName}";
        }

        public string GetRemoteFallbackURL(string fileName)
        {
            return $"{m_fallbackServer}/{fileName}";
        }
    }
}
