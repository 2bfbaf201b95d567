/*
 * Builds a localization key from the AI type's enum name and looks it up, giving its display name
 * or description.
 */
using CommonCode;
using JalmeDex;
using Ex = CommonCode.Ex;

namespace Season7
{
    public static class S7RoleAITypeExtend
    {
        public static string Local(this SimulateAIType type)
        {
            // A value named X produces the key "s7_aiType_X".
            return Ex.local($"s7_aiType_{type}");
        }
        
        public static string LocalDes(this SimulateAIType type)
        {
            return Ex.local($"s7_aiTypeDes_{type}");
        }
    }
}
