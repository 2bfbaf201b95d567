/*
 * Builds the localization key "s4Task_" plus the enum name and returns its localized text.
 */
using UnityEngine;
using CommonCode;

namespace Season4
{
    public class S4TaskUtil
    {
        public static string GetTaskDes(S4TaskType type)
        {
            return ("s4Task_" + type.ToString()).local();
        }
    }
}
