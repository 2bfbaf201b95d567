/*
 * Branches on the weapon type of the role's first equipment slot: a type containing "melee" goes
 * left, anything else goes right. The type is read once and then cached in this node instance.
 */
using CommonCode;
namespace JalmeDex
{
    public class DTNode_CheckEquipType : DTNode
    {
        private const string _meleeStr = "melee";
        private const string _rangStr = "range";
        /// <summary>
        /// An empty value means the type has not been read yet. Once set, it is never refreshed, so
        /// later equipment changes do not affect this node.
        /// </summary>
        private string _wpType = "";

        public override eAIActionType exce(Game_RoleAi_SimulatePlayer agent)
        {
            //如果没有枪械类型记录，则第一次的话记录下
            var eqs = agent.getRole().rEquips;
            if (_wpType.isNull())
            {
                // Only slot 0 is consulted.
                var token = eqs[0];
                // An empty slot goes left without caching anything, so the slot is read again on
                // the next call.
                if (token.isNull())
                    return exceLeft(agent);
                // The first element of the parsed item data looks up the equipment prefab, and the
                // second is loaded as saved data that yields the sub-type.
                var mDataStr = token.toItemData();
                var item = Game_Item.getPfb(mDataStr[0]) as Game_ItemEquip;
                var reloadData = Game_ItemEquip_Save.loadStr(mDataStr[1]);
                _wpType = reloadData.getSubType(item);
            }

            //如果角色攜帶武器中含近战類型
            if (_wpType.hasMatchWords(_meleeStr))
            {
                return exceLeft(agent);
            }
            return exceRight(agent);
        }
    }
}
