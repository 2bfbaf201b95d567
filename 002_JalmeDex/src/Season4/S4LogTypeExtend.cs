/*
 * An extension method reports whether a log type is a language key. It returns true for the eight
 * listed types and false for every other value.
 */
namespace Season4
{
    //s4log的一切扩展方法都在这个文件中

    public static class S4LogTypeExtend
    {
        public static bool IsLanguageKey(this S4LogType logType)
        {
            switch (logType)
            {
                case S4LogType.FindCastle:
                case S4LogType.FinishArea0:
                case S4LogType.FinishArea1:
                case S4LogType.FinishArea2:
                case S4LogType.FindDeTower:
                case S4LogType.TimeNotEnough:
                case S4LogType.BeginMap:
                case S4LogType.FortAttackable:
                    return true;
            }

            return false;
        }
    }
}
