// The start: what Unity's player does for the launcher scene, and no more. It makes the scene's object,
// HotUpdateManager, with the values the scene gives its fields, and says what each later scene holds.
using System;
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

    // The servers' stand-ins, on the ports that the settings name: the account server (VersionConfigs) and the
    // SDK's server (FENNERA_Settings).
    public static StandInServers.StandInServer[] StartServers()
    {
        var servers = new System.Collections.Generic.List<StandInServers.StandInServer>();
        var url = VersionConfigs.Instance?.accountServerUrl;
        if (!string.IsNullOrEmpty(url)) servers.Add(new StandInServers.AccountServer(new Uri(url).Port));
        var sdk = FENNERA.FENNERA_Settings.Instance;
        if (sdk.UseCustomeServer) servers.Add(new StandInServers.SdkServer(sdk.AppId, sdk.AppSecret, new Uri(sdk.CustomeServer).Port));
        foreach (var server in servers) server.Start();
        return servers.ToArray();
    }
}
