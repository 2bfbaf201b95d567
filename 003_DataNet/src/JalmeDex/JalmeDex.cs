/*
 * Declares CDN source choices with explicit values 0 to 3, and three play modes numbered
 * implicitly 0 to 2.
 */
namespace JalmeDex
{
    //链接CDN的种类
    public enum ECdnSource
    {
        COS_Test = 0,
        //测试环境
        NAS = 1,
        //热更资源生成路径(本地机测试用)
        COS_Production = 2,
        //正式环境(国内)
        COS_ProductionOverseas = 3, //正式环境(海外)
    }

    public enum EYooPlayMode
    {
        EditorSimulate,
        OfflinePlay,
        HostPlay
    }
}
