/*
 * A club search result: the matching clubs in rows, which starts empty, and a total count.
 */
using System.Collections.Generic;
namespace DataNet
{
    /// <summary>
    /// 联盟搜索结果
    /// </summary>
    public class S4ClubSearchReplyEntity
    {
        public int total;
        public List<S4ClubInfoEntity> rows = new List<S4ClubInfoEntity>();
    }
}
