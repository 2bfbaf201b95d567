/*
 * Wraps a list of gang fight defense entries for a single payload.
 */
using System.Collections.Generic;
namespace DataNet
{
    public class ReplaceDefenseDataList
    {
        public List<GangFightDefenseData> defenseDatas;
    }
}
