/*
 * An inspector harness for the global rank queries. Setting debugEvent makes the next Update clear
 * it and fire cbEvent, which can be wired to one of the public methods. Each method passes the
 * inspector fields to GlobalRankDao and prints the result code. A result of 0 is treated as
 * success, and the returned list or data is then printed as JSON.
 */
using DataNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace DataNet
{
    public class GlobalRankTest : MonoBehaviour
    {

        public int seasonNum = 0;
        public int count = 500;
        public int userId = 0;
        public string serverName;
        public int userOrder = 0;
        public int rankTimeId = 0;
        public int competId = 0;

        public UnityEvent cbEvent;
        public bool debugEvent = false;
        void Start()
        {

        }
        void Update()
        {

            // The flag is cleared before the invoke, so one inspector tick fires the event once.
            if (debugEvent)
            {
                debugEvent = false;
                cbEvent.Invoke();
            }
        }

        public void GetSeasonRankList()
        {
            // count sets how many entries are requested. rankTimeId and seasonNum together select
            // the season board.
            GlobalRankDao.GetSeasonRankList(seasonNum, count, rankTimeId, (result, list) =>
            {
                print("获取赛季排行:" + result);
                // Only result 0 prints the list. On any other code just the code is shown.
                if(result == 0)
                {
                    print("共有:" + list.Count);
                    for(int i = 0; i < list.Count; i++)
                    {
                        print(i + ":" + JsonUtility.ToJson(list[i]));
                    }
                       
                }
            });
        }

        public void GetMySeasonRank()
        {
            GlobalRankDao.GetMySeasonRank(userOrder, seasonNum, rankTimeId, (result, rank) =>
            {
                print("获取赛季排名:" + result+ "," + rank);
            });
        }
        public void GetCompetRankList()
        {
            GlobalRankDao.GetCompetRankList(competId, count,  (result, list) =>
            {
                print("获取竞赛排行:" + result);
                if (result == 0)
                {
                    // Each entry is serialized with JsonUtility, so only fields Unity can
                    // serialize show up in the output.
                    for (int i = 0; i < list.Count; i++)
                    {
                        print(i + ":" + JsonUtility.ToJson(list[i]));
                    }

                }
            });
        }

        public void GetMyCompetRank()
        {
            GlobalRankDao.GetMyCompetRank(userOrder, competId,(result, rank) =>
            {
                print("获取竞赛排名:" + result + "," + rank);
            });
        }

        public void GetMyUserData()
        {
            // serverName selects the server that is searched for the given userId.
            GlobalRankDao.GetDataByUserId(userId, serverName,(result, data) =>
            {
                print("获取角色数据:" + result );
                if(result == 0)
                {
                    print("角色数据:" + JsonUtility.ToJson(data));
                }
            });
        }
    }
}
