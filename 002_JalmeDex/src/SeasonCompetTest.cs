/*
 * Test harness for the season competition service. Inspector fields choose the competition, the
 * user and an optional tag, and each public method makes one SeasonCompetDao call. Callbacks log
 * the result code and serialize any returned objects to JSON. A code of 0 is treated as success
 * and anything else is logged as failure. Methods run when they are wired to onDebug and the debug
 * flag is ticked.
 */
using UnityEngine;
using UnityEngine.Events;

public class SeasonCompetTest : MonoBehaviour
{
    /// <summary>
    /// userId feeds the by-user-id lookups, while userOrder goes to the calls for the player's own
    /// rank data.
    /// </summary>
    public int userId;
    public int userOrder;
    public int competId = 1;

    public string tag;
    public UnityEvent onDebug;
    public bool debug;
    private void Update()
    {
        // The flag is cleared before invoking, so one tick of the box fires onDebug exactly once.
        if (debug)
        {
            debug = false;
            onDebug.Invoke();
        }
    }

    /// <summary>
    /// An empty tag is sent as null, so a blank field passes no tag rather than an empty string.
    /// </summary>
    private string GetTag() {
       if (string.IsNullOrEmpty(tag)) {
            return null;
        }
        return tag;
    }

    public void GetCompetInfo()
    {
        DataNet.SeasonCompetDao.GetCompetInfo( competId, (result, info) =>
        {
            Debug.Log("获取竞赛信息:" + result);
            if (result == 0)
            {
                var json = JsonUtility.ToJson(info);
                Debug.Log("竞赛信息:" + json);
            }
        });
    }

    public void GetUserCompetInfo()
    {
        DataNet.SeasonCompetDao.GetUserInfo(userId, (result, data) =>
        {
            Debug.Log("获取角色竞赛信息:" + result);
            if (result == 0)
            {
                var json = JsonUtility.ToJson(data);
                Debug.Log("角色竞赛信息:" + json);
            }
        });
    }
    public void SetUserCompetInfo()
    {
    }

    public void SetMyRankData() {
        // Random.Range with int bounds excludes the upper bound, so the submitted value falls
        // between 100 and 999.
        DataNet.SeasonCompetDao.SetUserRankData(userOrder, competId, Random.Range(100, 1000), GetTag(), (result) =>
        {
            Debug.Log("设置排行榜数据:" + result);
        });
    }
    public void GetMyRankData()
    {
        DataNet.SeasonCompetDao.GetUserRankData(userOrder, competId, (result, data) =>
        {
            Debug.Log("获取排行数据:" + result);
            if (result == 0)
            {
                var json = JsonUtility.ToJson(data);
                Debug.Log("排行数据:" + json);
            }
        });
    }
    public void GetRankDataByUserId()
    {
        DataNet.SeasonCompetDao.GetUserRankDataByUserId(userId, competId, (result, data) =>
        {
            Debug.Log("按角色ID获取排行数据:" + result);
            if (result == 0)
            {
                var json = JsonUtility.ToJson(data);
                Debug.Log("排行数据:" + json);
            }
        });
    }

    //总排名
    public void GetMyTotalRank()
    {
        DataNet.SeasonCompetDao.GetMyRank(userOrder, competId, GetTag(), (result, msg) =>
        {
            if (result == 0)
            {
                Debug.Log("获取我的竞赛排名成功,排名:" + msg);
            }
            else
            {
                Debug.Log("获取我的竞赛排名失败:" + result);
            }
        });
    }
    public void GetTotalRankList()
    {
        // The 50 and the tag go straight to the DAO. Positions are printed one-based in the order
        // of the returned list.
        DataNet.SeasonCompetDao.GetRankList(competId, 50, GetTag(), (result, list) =>
        {
            if (result == 0)
            {
                Debug.Log("获取总排行榜成功:");
                for (int i = 0; i < list.Count; i++)
                {
                    var userData = list[i];
                    Debug.Log($"第{i + 1}:" + JsonUtility.ToJson(userData));
                }
            }
            else
            {
                Debug.Log("获取总排行榜失败:" + result);
            }
        });
    }

    public void GetTotalNearbyRankList()
    {
        DataNet.SeasonCompetDao.GetTotalNearbyRankList(userOrder, competId, 10, 10, GetTag(), (result, entity) =>
        {
            if (result == 0)
            {
                Debug.Log("获取总排行自身排行附近排名成功:");
                Debug.Log("自身排名:" + entity.rank);
                for (int i = 0; i < entity.list.Count; i++)
                {
                    var userData = entity.list[i];
                    // The entry whose userId matches entity.userId is marked as the caller's own
                    // row. Its printed number is its list index plus one, which need not equal
                    // entity.rank.
                    if (userData.userId != entity.userId)
                    {
                        Debug.Log($"第{i + 1}:" + JsonUtility.ToJson(userData));
                    }
                    else
                    {
                        Debug.Log($"第{i + 1},这里自己:" + JsonUtility.ToJson(userData));
                    }
                }
            }
            else
            {
                Debug.Log("获取总排行自身排行附近排名失败:" + result);
            }
        });
    }

    public void GetAllCompets()
    {
        DataNet.SeasonCompetDao.GetCompetList((result, list) =>
        {
            if (result == 0)
            {
                Debug.Log("获取所有竞赛信息成功:");

                // An empty list logs only the success header.
                for (int i = 0; i < list.Count; i++)
                {
                    var info = list[i];
                    var json = JsonUtility.ToJson(info);
                    Debug.Log($"第{i + 1}竞赛:" + json);
                }
            }
            else
            {
                Debug.Log("获取所有竞赛信息失败:" + result);
            }
        });
    }
}
