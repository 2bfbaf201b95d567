/*
 * Shared enums and interfaces for roles, states, underlines and languages: anchor points on a
 * role, a resource contract for editor load and path unload, a state contract built on IProduct,
 * underline placement, and language codes with fixed values.
 */
namespace CommonCode
{
    public enum eRolePos
    {
        none = 0,
        center = 1,
        atk = 2,     //攻击点
        hit = 3,     //受击点
        yell = 4,    //呐喊点
        top = 5,     //顶部状态图标点
    }

    public interface IRefRes
    {
        void loadInEditor();
        void unloadToPath(System.Action onFail = null, UnityEngine.GameObject mainObj = null);
    }

    // 状态接口
    public interface IState : IProduct
    {
        void start(params object[] data);
        void end();
    }

    public enum UnderLineType
    {
        Bottom,
        Center
    }
    //语言类型
    public enum langCode
    {
        /// <summary>
        /// The values are set explicitly from 0 to 6, so a stored language number keeps its meaning
        /// even if the members are reordered.
        /// </summary>
        English = 0,                 //英语
        ChineseSimplified = 1,       //简体中文
        ChineseTraditional = 2,      //繁体中文
        Vietnamese = 3,              //越南语
        Japanese = 4,                //日语
        Korean = 5,                  //韩语
        Thai = 6,                    //泰语
    }
}
