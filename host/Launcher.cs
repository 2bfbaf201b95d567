// The start: what Unity's player does for the launcher scene, and no more. It makes the scene's object,
// HotUpdateManager, with the values the scene gives its fields, and says what each later scene holds.
using System;
using System.Linq;
using UnityEngine;
using UnityStandIn;

public static class Launcher
{
    // The launcher scene's serialized values: the logo clip and the message box view.
    const string HotUpdateManagerFields =
        "{\"logoVideoClip\":{\"asset\":\"Assets/Game/HotUpdate/Logo.asset\"}," +
        "\"beforePatchMessageBoxPrefab\":{\"asset\":\"Assets/Game/HotUpdate/BeforePatchMessageBox.prefab\"}}";

    // Scenes are not written: a scene loaded by name gets its root component here.
    static readonly (string scene, string component)[] SceneRoots =
    {
        ("loadingScene", "JalmeDex.loadingManager"),
    };

    public static HotUpdateManager Boot()
    {
        foreach (var (scene, component) in SceneRoots)
        {
            var name = component;
            Player.RegisterScene(scene, s =>
            {
                var type = typeof(HotUpdateManager).Assembly.GetType(name);
                if (type == null)
                {
                    Debug.LogWarning($"[host] {name} is not in the build yet: the run ends at the load of {s.name}");
                    return;
                }
                Player.CreateSceneObject(name.Substring(name.LastIndexOf('.') + 1), type);
            });
        }
        return (HotUpdateManager)Player.CreateSceneObject("HotUpdateManager", typeof(HotUpdateManager), HotUpdateManagerFields);
    }

    // The servers' stand-ins, on the ports that the settings name: the account server (VersionConfigs), the
    // SDK's server (FENNERA_Settings) and the game's own servers (DataNetConfig's zones: gate, real-name, log).
    public static StandInServers.StandInServer[] StartServers()
    {
        var servers = new System.Collections.Generic.List<StandInServers.StandInServer>();
        var url = VersionConfigs.Instance?.accountServerUrl;
        if (!string.IsNullOrEmpty(url)) servers.Add(new StandInServers.AccountServer(new Uri(url).Port));
        var sdk = FENNERA.FENNERA_Settings.Instance;
        if (sdk.UseCustomeServer) servers.Add(new StandInServers.SdkServer(sdk.AppId, sdk.AppSecret, new Uri(sdk.CustomeServer).Port));
        var net = (DataNet.DataNetConfig)AssetFiles.Load(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.dataPath),
            YooAsset.ResourcePackage.AddressRoot), "DataNetConfig", typeof(DataNet.DataNetConfig));
        var gamePorts = new System.Collections.Generic.SortedSet<int>();
        foreach (var zone in net?.serverZoneInfo ?? new System.Collections.Generic.List<DataNet.ServerZoneInfo>())
            foreach (var u in (zone.netGateUrls ?? new System.Collections.Generic.List<string>()).Append(zone.idVerifyUrl).Append(zone.logServerUrl))
                if (Uri.TryCreate(u, UriKind.Absolute, out var uri)) gamePorts.Add(uri.Port);
        foreach (var port in gamePorts) servers.Add(new StandInServers.GameServer(port) { Editions = Enum.GetNames(typeof(versionType)) });
        foreach (var server in servers) server.Start();
        return servers.ToArray();
    }
}
