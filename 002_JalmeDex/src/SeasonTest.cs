/*
 * Test harness for the season service. Inspector fields pick the season, the player, the tag and
 * the randTimeId used by the new-player rankings. Each public method wraps one SeasonNetDao call,
 * and its callback logs the result code and, when that code is 0, the returned data as JSON.
 * Writes cover the score, the data string or both, keyed by userOrder or userId. Reads cover
 * scores, the total and new-player boards with their nearby slices, gift claims, new-player
 * status, bans and season listings. Methods run when they are wired to onDebug and the debug flag
 * is ticked.
 */
using UnityEngine;
using UnityEngine.Events;

public class SeasonTest : MonoBehaviour
{
    /// <summary>
    /// userId is used only by the ByUserId calls; every other player call goes by userOrder.
    /// </summary>
    public int userId;
    public int userOrder;
    public int seasonNum = 1;
    /// <summary>
    /// Passed only to the new-player rank calls, alongside the tag.
    /// </summary>
    public int randTimeId = 1;

    public string tag;
    public UnityEvent onDebug;
    public bool debug;
    private void Update()
    {
        // The flag is cleared before invoking, so each tick of the box runs onDebug once, on the
        // next frame.
        if (debug)
        {
            debug = false;
            onDebug.Invoke();
        }
    }

    /// <summary>
    /// A blank tag becomes null, so the DAO receives no tag instead of an empty string.
    /// </summary>
    private string GetTag() {
       if (string.IsNullOrEmpty(tag)) {
            return null;
        }
        return tag;
    }

    public void GetSeasonInfo()
    {
        DataNet.SeasonNetDao.GetSeasonInfo( seasonNum, (result, info) =>
        {
            Debug.Log("获取赛季信息:" + result);
            if (result == 0)
            {
                var json = JsonUtility.ToJson(info);
                Debug.Log("赛季信息:" + json);
            }
        });
    }

    public void SetScore()
    {
        // Int Random.Range excludes its maximum, so each call writes a random score from 100 to
        // 999.
        DataNet.SeasonNetDao.SetScore(userOrder, seasonNum, Random.Range(100, 1000), GetTag(), (result) =>
        {
            Debug.Log("设置自身赛季分数:" + result);
        });
    }

    public void SetData()
    {
        // Sends a fixed data string and no score argument, unlike SetAllData.
        DataNet.SeasonNetDao.SetData(userOrder, seasonNum, "xxx", GetTag(), (result) =>
        {
            Debug.Log("设置自身赛季数据:" + result);
        });
    }

    public void SetAllData()
    {
        // Sends a score and a data string together in one call.
        DataNet.SeasonNetDao.SetAllData(userOrder, seasonNum, Random.Range(100, 1000), "xxx", GetTag(), (result) =>
        {
            Debug.Log("设置自身赛季所有数据:" + result);
        });
    }
    public void SetScoreByUserId()
    {
        DataNet.SeasonNetDao.SetScoreByUserId(userId, seasonNum, Random.Range(100, 1000), GetTag(), (result) =>
        {
            Debug.Log($"设置{userId}赛季分数:" + result);
        });
    }

    public void GetScore()
    {
        // The score is logged only when the result is 0; on failure, only the code appears.
        DataNet.SeasonNetDao.GetScore(userOrder, seasonNum, (result, score) =>
        {
            Debug.Log("获取自身赛季分数:" + result);
            if (result == 0)
            {
                Debug.Log("分数为:" + score);

            }
        });
    }

    public void GetMySeasonData()
    {
        DataNet.SeasonNetDao.GetAllData(userOrder, seasonNum, (result, info) =>
         {
             Debug.Log("获取自身赛季数据:" + result);
             if (result == 0)
             {
                 Debug.Log(JsonUtility.ToJson(info));
             }
         });
    }
    public void GetDataByUserId()
    {
        DataNet.SeasonNetDao.GetDataByUserId(userId, seasonNum, (result, info) =>
          {
              Debug.Log($"获取{userId}赛季数据:" + result);
              if (result == 0)
              {
                  Debug.Log(JsonUtility.ToJson(info));
              }
          });
    }

    /// <summary>
    /// Same call as SetAllData, differing only in the data string sent.
    /// </summary>
    public void SetMySeasonData()
    {
        DataNet.SeasonNetDao.SetAllData(userOrder, seasonNum, Random.Range(100, 1000), "sdfsdf0", GetTag(), (result) =>
        {
            Debug.Log("设置自身赛季数据:" + result);
        });
    }

    //总排名
    public void GetMyTotalRank()
    {
        DataNet.SeasonNetDao.GetMyRankInTotal(userOrder, seasonNum, GetTag(), (result, msg) =>
        {
            if (result == 0)
            {
                Debug.Log("获取我的赛季排名成功,排名:" + msg);
            }
            else
            {
                Debug.Log("获取我的赛季排名失败:" + result);
            }
        });
    }

    //新玩家排名名次
    public void GetMyNewPlayerRank()
    {
        // randTimeId is sent together with the tag here; the total-rank call does not take it.
        DataNet.SeasonNetDao.GetMyRankInNewPlayer(userOrder, seasonNum, GetTag(), randTimeId, (result, msg) =>
        {
            if (result == 0)
            {
                Debug.Log("获取我的赛季新玩家排名成功,排名:" + msg);
            }
            else
            {
                Debug.Log("获取我的赛季新玩家排名失败:" + result);
            }
        });
    }


    //总排行榜
    public void GetTotalRankList()
    {
        // The 50 and the tag are handed to the DAO unchanged, and each row is printed one-based
        // from its list position.
        DataNet.SeasonNetDao.GetTotalRankList(seasonNum, 50, GetTag(), (result, list) =>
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

    //新玩家排行榜
    public void GetNewPlayerRankList()
    {
        DataNet.SeasonNetDao.GetNewPlayerRankList(seasonNum, 50, GetTag(), randTimeId, (result, list) =>
        {
            if (result == 0)
            {
                Debug.Log("获取新玩家排行榜成功:");
                for (int i = 0; i < list.Count; i++)
                {
                    var userData = list[i];
                    Debug.Log($"第{i + 1}:" + JsonUtility.ToJson(userData));
                }
            }
            else
            {
                Debug.Log("获取新玩家排行榜失败:" + result);
            }
        });
    }

    //自身总排行榜 自身排行附近排名
    public void GetTotalNearbyRankList()
    {
        // The player's own rank comes from entity.rank. In the list, the row whose userId equals
        // entity.userId is labelled as the player's own, and its printed index is list position
        // plus one, which need not equal that rank.
        DataNet.SeasonNetDao.GetTotalNearbyRankList(userOrder, seasonNum, 10, 10, GetTag(), (result, entity) =>
        {
            if (result == 0)
            {
                Debug.Log("获取总排行自身排行附近排名成功:");
                Debug.Log("自身排名:" + entity.rank);
                for (int i = 0; i < entity.list.Count; i++)
                {
                    var userData = entity.list[i];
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


    //自身新玩家排行榜 自身排行附近排名
    public void GetNewPlayerNearbyRankList()
    {
        // Same as the total nearby query but against the new-player board, so it also takes
        // randTimeId.
        DataNet.SeasonNetDao.GetNewPlayerNearbyRankList(userOrder, seasonNum, 10, 10, GetTag(), randTimeId, (result, entity) =>
        {
            if (result == 0)
            {
                Debug.Log("获取新玩家排行自身排行附近排名成功:");
                Debug.Log("自身排名:" + entity.rank);
                for (int i = 0; i < entity.list.Count; i++)
                {
                    var userData = entity.list[i];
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
                Debug.Log("获取新玩家排行自身排行附近排名失败:" + result);
            }
        });
    }

    public void ReceiveGift()
    {
        DataNet.SeasonNetDao.ReceiveGift(userOrder, seasonNum, (result) =>
        {
            Debug.Log("领取奖励:" + result);
        });
    }

    public void HashReceiveGift()
    {
        // msg is a bool here: true logs as already claimed and false as not claimed. Neither is
        // logged unless the result is 0.
        DataNet.SeasonNetDao.HasReceiveGift(userOrder, seasonNum, (result, msg) =>
        {
            Debug.Log("领取奖励:" + result);
            if (result == 0)
            {
                if (msg)
                {
                    Debug.Log("已领取");
                }
                else
                {
                    Debug.Log("未领取");
                }
            }
        });
    }

    public void IsNewPlayer()
    {
        // Same pattern as the gift check: the bool is read only when the result is 0.
        DataNet.SeasonNetDao.IsNewPlayer(userOrder, seasonNum, (result, msg) =>
        {
            Debug.Log("是否为新玩家:" + result);
            if (result == 0)
            {
                if (msg)
                {
                    Debug.Log("是新玩家");
                }
                else
                {
                    Debug.Log("不是新玩家");
                }
            }
        });
    }

    public void Ban()
    {
        // Sends a fixed reason string with the ban request.
        DataNet.SeasonNetDao.Ban(userOrder, seasonNum, "测试....", (result) =>
        {
            Debug.Log("禁用:" + result);
        });
    }

    public void GetNowSeasonInfo()
    {
        // Uses none of the inspector fields.
        DataNet.SeasonNetDao.GetNowSeasonInfo((result, info) =>
        {
            Debug.Log("获取当前赛季信息:" + result);
            if (result == 0)
            {
                var json = JsonUtility.ToJson(info);
                Debug.Log("当前赛季信息:" + json);
            }
        });
    }

    public void GetAllSeasons()
    {
        DataNet.SeasonNetDao.GetAllSeasons((result, list) =>
        {
            if (result == 0)
            {
                Debug.Log("获取所有赛季信息成功:");

                // An empty list logs only the success header, and seasons print one-based in the
                // order returned.
                for (int i = 0; i < list.Count; i++)
                {
                    var info = list[i];
                    var json = JsonUtility.ToJson(info);
                    Debug.Log($"第{i + 1}赛季:" + json);
                }
            }
            else
            {
                Debug.Log("获取所有赛季信息失败:" + result);
            }
        });
    }
}
