/*
 * Defines the string keys the analytics layer works with. Event holds the preset event names, all
 * prefixed "ta_". Constant holds the property and field keys, each one the field name with a "#"
 * prefix. BIConfig is a static facade that reads the current account, app, device and screen
 * values on every access, from the BIManager singleton, Executor.SettingExecutor,
 * Executor.SystemExecutor, SG_FpsEvents and Unity's Screen. Nothing in BIConfig is cached, so each
 * read reflects the source's state at that moment.
 */
namespace FENNERA.BI{
    /// <summary>
    /// Preset lifecycle and scene event names. They are static readonly fields rather than const,
    /// so they are resolved at run time when read.
    /// </summary>
    internal static class Event{
        //================预置事件================
        /// <summary>
        /// 应用安装
        /// </summary>
        public static readonly string Install = "ta_app_install";

        /// <summary>
        /// 应用启动
        /// </summary>
        public static readonly string Start = "ta_app_start";

        /// <summary>
        /// 应用退出
        /// </summary>
        public static readonly string End = "ta_app_end";

        /// <summary>
        /// 应用崩溃
        /// </summary>
        public static readonly string Crash = "ta_app_crash";

        /// <summary>
        /// Unity Scene(场景) 加载时的事件
        /// </summary>
        public static readonly string Scene_Load = "ta_scene_loaded";

        /// <summary>
        /// Unity Scene(场景) 卸载时的事件
        /// </summary>
        public static readonly string Scene_UnLoad = "ta_scene_unloaded";
    }

    /// <summary>
    /// Property keys, grouped by the section comments into device and app properties,
    /// data-structure fields and user identifiers. Each value is "#" plus the field name, for
    /// example os_version maps to "#os_version", so a new key should follow the same pattern.
    /// </summary>
    internal static class Constant {
        //数据类型
        public static readonly string type = "#type";

        //IP
        public static readonly string ip = "#ip";

        //国家
        public static readonly string country = "#country";

        //国家代码
        public static readonly string country_code = "#country_code";

        //省
        public static readonly string province = "#province";

        //城市
        public static readonly string city = "#city";

        //系统版本号
        public static readonly string os_version = "#os_version";

        //厂商
        public static readonly string manufacturer = "#manufacturer";

        //操作系统
        public static readonly string os = "#os";

        //device_id
        public static readonly string device_id = "#device_id";

        //屏幕高度
        public static readonly string screen_height = "#screen_height";

        //屏幕宽度
        public static readonly string screen_width = "#screen_width";

        //机型
        public static readonly string device_model = "#device_model";

        //设备类型
        public static readonly string device_type = "#device_type";

        //用户端的App版本
        public static readonly string app_version = "#app_version";

        //bundle_id
        public static readonly string bundle_id = "#bundle_id";

        //SDK类型
        public static readonly string lib = "#lib";

        //SDK版本
        public static readonly string lib_version = "#lib_version";

        //服务端版本
        public static readonly string service_version = "#service_version";

        //网络类型
        public static readonly string network_type = "#network_type";

        //运营商
        public static readonly string carrier = "#carrier";

        //停留时长
        public static readonly string duration = "#duration";

        //从后台恢复
        public static readonly string resume_from_background = "#resume_from_background";

        //场景
        public static readonly string scene = "#scene";

        //场景名
        public static readonly string scene_name = "#scene_name";

        //场景地址
        public static readonly string scene_path = "#scene_path";

        //报错信息, KEY 固定为 #app_crashed_reason
        public static readonly string app_crashed_reason = "#app_crashed_reason";

        //时区偏移
        public static readonly string zone_offset = "#zone_offset";

        //系统语言
        public static readonly string system_language = "#system_language";

        //安装时间
        public static readonly string install_time = "#install_time";

        //是否模拟器
        public static readonly string simulator = "#simulator";

        //内存
        public static readonly string ram = "#ram";

        //存储
        public static readonly string disk = "#disk";

        //帧率
        public static readonly string fps = "#fps";

        //后台时间
        public static readonly string background_duration = "#background_duration";

        //启动原因
        public static readonly string start_reason = "#start_reason";

        //Deeplink的UTM参数
        public static readonly string utm = "#utm";

        //==============数据结构===============
        //数据时间
        public static readonly string time = "#time";

        //数据事件ID
        public static readonly string event_id = "#event_id";

        //事件名称
        public static readonly string event_name = "#event_name";

        /// <summary>
        /// Further data-structure keys with the same name-to-"#name" mapping as the fields above.
        /// </summary>
        public static readonly string event_sort = "#event_sort";

        public static readonly string uuid = "#uuid";


        //==============用户============
        public static readonly string user_id = "#user_id";
        /// <summary>
        /// User identity keys. account_id and distinct_id are distinct keys, matching the separate
        /// AccountId and DistinctId values that BIConfig exposes.
        /// </summary>
        public static readonly string account_id = "#account_id";
        public static readonly string distinct_id = "#distinct_id";
        public static readonly string server_id = "#server_id";
        public static readonly string reg_time = "#reg_time";
        public static readonly string app_id = "#app_id";
        public static readonly string first_check_id = "#first_check_id";
        public static readonly string time_version = "#time_version";

    }
    /// <summary>
    /// 服务端基础信息。
    /// </summary>
    public class BIConfig {
        //用户唯一标识
        public static string AccountId {
            // Reads the singleton each time it is accessed. A null accountId becomes "", so
            // callers always receive a non-null string.
            get => SGSingleton<BIManager>.Instance.accountId ?? "";
        }
        //用户匿名ID
        public static string DistinctId {
            // Uses the same null-to-"" fallback as AccountId, applied here to the anonymous
            // distinctId.
            get => SGSingleton<BIManager>.Instance.distinctId ?? "";
        }
        //SDK类型，如sgsdk
        public static string Lib {
            // A fixed literal that does not depend on device or settings.
            get => "fennera";
        }
        //SDK版本
        public static string LibVersion {
            // Unlike the SystemExecutor getters below, this and ServiceVersion return the
            // SettingExecutor value with no "" fallback, so a null source stays null.
            get => Executor.SettingExecutor.Version;
        }
        //服务端版本
        public static string ServiceVersion {
            get => Executor.SettingExecutor.ServiceVersion;
        }
        //设备UUID
        public static string DeviceId {
            // Passes UnityUniqueID through unchanged, with no null fallback.
            get => Executor.SystemExecutor.UnityUniqueID;
        }
        //App包名
        public static string BundleId {
            // BundleId, AppVersion, DeviceModel and OsVersion all map a null executor value to "".
            get => Executor.SystemExecutor.PackageName ?? "";
        }
        //用户App当前版本
        public static string AppVersion {
            get => Executor.SystemExecutor.AppVersion ?? "";
        }
        //机型
        public static string DeviceModel {
            get => Executor.SystemExecutor.DeviceModel ?? "";
        }
        //系统版本号
        public static string OsVersion {
            get => Executor.SystemExecutor.OsVersion ?? "";
        }
        //实时FPS
        public static float FPS {
            // Sampled at the moment of access, so two reads in a row can differ.
            get => SG_FpsEvents.RealTimeFPS;
        }
        //屏幕宽度
        public static int ScreenWidth {
            // Unity's Screen.currentResolution reports the display's current mode, which can
            // differ from the game window size in windowed mode.
            get => UnityEngine.Screen.currentResolution.width;
        }
        //屏幕高度
        public static int ScreenHeight {
            get => UnityEngine.Screen.currentResolution.height;
        }
        //注册时间
        public static long RegTime {
            // Registration time comes from the install time recorded by SettingExecutor, not from
            // any account data.
            get => Executor.SettingExecutor.InstallTime;
        }

    }
}
