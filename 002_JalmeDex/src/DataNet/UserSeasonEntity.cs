/*
 * One user's season record: the season number, score, data, ban flag and tag.
 */
namespace DataNet
{   
    [System.Serializable]
    public class UserSeasonEntity
    {
        public int userId;
        public int seasonNum;
        public int score;
        public string data;
        public bool ban;
        public string tag;
    }
}
