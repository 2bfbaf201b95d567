/*
 * Holds the fixed asset-folder prefixes used for hot-update DLLs, AOT DLLs, game resources and
 * code, and two helpers that build paths in Unity's forward-slash form.
 */
using System.IO;
using System.Linq;


public static class ConstantPaths
{
    public const string HotUpdatePathPrefix = "Assets/Game/AssetsBundle/HybridCLR/HotUpdate";
    

    public const string AOTPathPrefix = "Assets/Game/AssetsBundle/HybridCLR/AOT";


    public const string YooAsset_GameResourcePrefix = "Assets/Game/AssetsBundle/GameResource";

    public const string GameCodePathPrefix = "Assets/Game/Code";




    public static string CombineAssetPath(params string[] paths)
    {
        // Null and empty parts are dropped, e.g. ("Assets/Game", "", "Code") combines to
        // "Assets/Game/Code"; all parts empty gives an empty string.
        var validParts = paths.Where(p => !string.IsNullOrEmpty(p)).ToArray();

        if (validParts.Length == 0)
        {
            return string.Empty;
        }

        // Path.Combine uses backslashes on Windows, so they are replaced to keep asset paths
        // identical on every platform.
        return Path.Combine(validParts).Replace('\\', '/');
    }

    public static string ToUnityPath(string path)
    {
        // Null input stays null thanks to the null-conditional call.
        return path?.Replace('\\', '/');
    }
        /// <summary>
        /// These prefixes are plain constants; nothing in this class checks that the folders exist.
        /// </summary>
        public const string ResPathPrefix_Season = "Assets/GameRes/Seasons";
        public const string ResPathPrefix_SeasonCode = "Assets/Game/Code/Season";
        public const string ResPathPrefix_Spine = "Assets/Game/AssetsBundle/spine";

        public const string Res2DPathPrefix = "Assets/GameRes/Res2d";
        public const string Res2DPathPrefix_Ui = "Assets/GameRes/Res2d/ui";
        public const string Res2DPathPrefix_Ui_Icon = "Assets/GameRes/Res2d/ui/icon";
        public const string Res2DPathPrefix_Ui_IconSkin = "Assets/GameRes/Res2d/ui/icon_skin";
        public const string Res2DPathPrefix_Ui_IconTiny = "Assets/GameRes/Res2d/ui/iconTiny_rune";
        public const string Res2DPathPrefix_Item = "Assets/GameRes/Res2d/item";
        public const string Res2DPathPrefix_Skin = "Assets/GameRes/Res2d/skin";

}
