/*
 * Exposes one SBoxConfigData instance as a singleton config asset, loaded from the given config
 * path and creatable from the editor's asset menu.
 */
using CommonCode;


namespace SBox
{

    [ConfigPath("Config_SBox/SBoxConfig")]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "SBoxConfig", menuName = "Season/SBox/SBoxConfig")]
    public class SBoxConfig : SingletonConfig<SBoxConfig>
    {
        public SBoxConfigData data = new SBoxConfigData();
    }
}
