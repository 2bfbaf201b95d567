/*
 * String constants naming role states, each one's value equal to its field name.
 */
namespace JalmeDex
{
    public class eGame_RoleState
    {
        public const string _atkTheBack = "_atkTheBack";
        public const string _beAtkTheBack = "_beAtkTheBack";
    }
}
