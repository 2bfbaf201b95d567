/*
 * Affix that carries a Data_Level_MonPack array and has no behavior of its own.
 */
using JalmeDex;

namespace Season6
{
    /**
     * 替换深渊的怪物列表
     */
    public class S6ReplaceMonList:AS6Affix
    {
        public Data_Level_MonPack[] monList;
    }
}
