/*
 * Encodes map node values as pitIndex*100 + status. Status 0 is NotFound, 1 is Digged and 11 to 14
 * are the four ores, so CreateNodeCode(3, 12) gives 312, which ParseNodeCode splits back. Affix
 * archive codes keep com indices as they are and store the others as 10000 + index.
 */
namespace Season6
{
    public class S6NodeCode
    {
        public const int NotFound = 0;
        public const int Digged = 1;
        public static bool IsOre(int code)
        {
            // Compares the whole code, so an ore inside a pit, such as 312, is not matched.
            return code == ore1 || code == ore2 || code == ore3 || code == ore4;
        }
        public const int ore1 = 11;
        public const int ore2 = 12;
        public const int ore3 = 13;
        public const int ore4 = 14;

        public static bool IsNotFound(int code)
        {
            // True for every multiple of 100, so pits also count as not found; IsPit additionally
            // requires a positive pit index.
            return code % 100 == 0;
        }

        public static bool IsPit(int code)
        {
            return code % 100 == 0 && code / 100 > 0;
        }

        public static int CreateNodeCode(int pitIndex, int statusCode)
        {
            return pitIndex * 100 + statusCode;
        }

        public static void ParseNodeCode(int code, out int pitIndex, out int status)
        {
            status = code % 100;
            pitIndex = code / 100;
        }

        public static int GetOreStatus(int oreIndex)
        {
            return ore1 + oreIndex;
        }
        public static int GetOreIndex(int oreStatus)
        {
            return oreStatus - ore1;
        }

        public static bool IsComAffix(int archiveAffixCode)
        {
            return archiveAffixCode < 10000;
        }

        public static int GetRealAffixIndex(int archiveAffixCode)
        {
            return archiveAffixCode % 10000;
        }

        public static int GetArchiveAffixCode(int index,bool isCom)
        {
            if(isCom)
            {
                return index;
            }
            return 10000 + index;
        }
    }
}
