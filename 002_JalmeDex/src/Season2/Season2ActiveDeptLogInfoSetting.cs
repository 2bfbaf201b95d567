/*
 * Serializable description list for one department; GetDescription falls back to the first entry
 * when index is too large, such as 5 with three entries.
 */
using System;
using System.Collections.Generic;


namespace Season2
{
    [Serializable]
    public class Season2ActiveDeptLogInfoSetting
    {
        public string deptName;
        public List<string> desList = new List<string>();


        public string GetDescription(int index)
        {
            if(index < desList.Count)
            {
                return desList[index];
            }
            return desList[0];
        }
    }
}
