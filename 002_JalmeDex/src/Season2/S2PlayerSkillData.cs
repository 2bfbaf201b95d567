/*
 * Serializable record pairing a skill name and level with a dept name and index.
 */
using System;

namespace Season2
{
    [Serializable]
    public class S2PlayerSkillData
    {
        public string skillName;

        public int lv;

        public string deptName;
        
        public int index;
    }
}
