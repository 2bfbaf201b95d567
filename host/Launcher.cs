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

    // Scenes are not written: a scene loaded by name gets its objects here, in order, each with its components and the
    // values the scene gives their fields: the root component, and the objects the code finds and never makes.
    // main: the state players start in (GameState_Title is a test screen that no path reaches), and the camera's chase states (normal, a boss's entrance and fight).
    const string MainFields = "{\"_startGameState\":{\"asset\":\"Assets/Game/AssetsBundle/GameResource/GameState_Battle.prefab\"}}";
    const string CamMgrFields = "{\"_defCamState\":[{\"_tag\":\"normal\",\"_chaseDis\":20},{\"_tag\":\"boss\",\"_chaseDis\":20},{\"_tag\":\"high\",\"_chaseDis\":20},{\"_tag\":\"s4_uiMap\",\"_chaseDis\":20,\"_chaseEuler\":{\"x\":50,\"y\":45}}]}";
    // The world-space canvas that floating texts (damage, misses, hints) are laid on: its image and text layers are itself.
    const string Ui3dWorldFields = "{\"_rect_imgs\":{\"ref\":\"\"},\"_rect_texts\":{\"ref\":\"\"}}";
    // The points that drops fly to (gold, items, shards, loot time, activities): all at itself.
    const string FlyPosFields = "{\"_gold\":{\"ref\":\"\"},\"_item\":{\"ref\":\"\"},\"_shard\":{\"ref\":\"\"},\"_lootTime\":{\"ref\":\"\"},\"_gameActivity\":{\"ref\":\"\"}}";
    static readonly (string scene, string obj, (string type, string fields)[] components)[] SceneRoots =
    {
        ("loadingScene", "loadingManager", new[] { ("JalmeDex.loadingManager", (string)null) }),
        ("main", "Main Camera", new[] { ("UnityEngine.Camera", null), ("JalmeDex.Game_CamMgr", CamMgrFields), ("JalmeDex.Game_ShaderVals", null), ("UnityEngine.EventSystems.PhysicsRaycaster", null) }),
        ("main", "Directional Light", new[] { ("UnityEngine.Light", (string)null), ("JalmeDex.Game_LightMgr", null) }),
        ("main", "EventSystem", new[] { ("UnityEngine.EventSystems.EventSystem", (string)null) }),
        ("main", "Ui_3dWorld", new[] { ("UnityEngine.RectTransform", (string)null), ("UnityEngine.Canvas", null), ("JalmeDex.Ui_3dWorld", Ui3dWorldFields) }),
        ("main", "Ex_FlyPosList", new[] { ("UnityEngine.RectTransform", (string)null), ("JalmeDex.Ex_FlyPosList", FlyPosFields) }),
        // The front canvas that screen-lock spinners are laid on.
        ("main", "Ex_ScreenFront", new[] { ("UnityEngine.RectTransform", (string)null), ("UnityEngine.Canvas", null), ("JalmeDex.Ex_ScreenFront", null) }),
        ("main", "Main", new[] { ("Main", MainFields) }),
    };

    public static HotUpdateManager Boot()
    {
        foreach (var scene in SceneRoots.GroupBy(r => r.scene))
        {
            Player.RegisterScene(scene.Key, s =>
            {
                foreach (var (_, obj, components) in scene)
                {
                    var types = components.Select(c => (typeof(HotUpdateManager).Assembly.GetType(c.type) ?? typeof(Camera).Assembly.GetType(c.type), c.fields)).ToArray();
                    if (types.Any(t => t.Item1 == null))
                    {
                        Debug.LogWarning($"[host] {obj} is not in the build yet: the run ends at the load of {s.name}");
                        return;
                    }
                    Player.CreateSceneObject(obj, types);
                }
            });
        }
        return (HotUpdateManager)Player.CreateSceneObject("HotUpdateManager", typeof(HotUpdateManager), HotUpdateManagerFields);
    }

    // The servers' stand-ins, on the ports that the settings name: the account server (VersionConfigs), the
    // SDK's server (FENNERA_Settings), the game's own servers (DataNetConfig's zones: gate, real-name, log) with the gang
    // chat server that the gate hands out (on a free port), the other players' arena roles (ArenaRoles.json) and gangs (Gangs.json) and the
    // season competition's mode (environment variable SEASON_COMPET_MODE: RogueLike, the default, or Trial), and its hot-update file server
    // (the zones' hotUpdateUrls). The game server keeps what players send in GameServer<port>.json beside the program.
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
        var chat = new StandInServers.ChatServer();
        chat.Start();
        foreach (var port in gamePorts) servers.Add(new StandInServers.GameServer(port) { Editions = Enum.GetNames(typeof(versionType)), Chat = chat,
            ArenaRoles = StandInServers.GameServer.LoadArenaRoles(), OtherGangs = StandInServers.GameServer.LoadOtherGangs(),
            CompetMode = Environment.GetEnvironmentVariable("SEASON_COMPET_MODE") ?? "RogueLike",
            StateFile = System.IO.Path.Combine(AppContext.BaseDirectory, $"GameServer{port}.json") }); // last: what an earlier run kept takes the seeds' place
        foreach (var port in (net?.serverZoneInfo ?? new System.Collections.Generic.List<DataNet.ServerZoneInfo>())
                     .SelectMany(z => z.hotUpdateUrls ?? new System.Collections.Generic.List<string>()).Select(u => new Uri(u).Port).Distinct())
            servers.Add(new StandInServers.FileServer(port: port));
        // A port already taken is the servers of another run on this machine: they answer this one too, as a second device reaches them.
        foreach (var server in servers)
            try { server.Start(); }
            catch (System.Net.HttpListenerException) { Debug.Log($"[host] port {server.Port} is taken: its server answers this run"); }
        return servers.ToArray();
    }
}
