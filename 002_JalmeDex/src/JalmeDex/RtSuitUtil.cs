using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Suit bonus calculation; the method currently applies nothing.
    /// </summary>
    public class RtSuitUtil
    {
        /// <summary>
        /// 计算角色基础属性加成（主角和同伴使用）
        /// </summary>
        /// <param name="role"></param>
        /// <param name="equip">装备信息</param>
        /// <param name="itemSave"></param>
        /// <param name="bActive">是否激活（如果数值依赖于等级属性，直接重算没有激活的属性用的是基础等级数值）</param>
        public static void CalPlayerBaseProperties(Game_Role role, Game_ItemEquip equip,
            Game_ItemEquip_Save itemSave, bool bActive)
        {
        }
    }
}
