/*
 * Holds the newcomer leaderboard's reward bands as a Unity asset. Each band caps a rank range with
 * rankMax and lists its rewards, and the lookup walks the bands in stored order.
 */
using System.Linq;
using JalmeDex;
using UnityEngine;

[System.Serializable]
public class NewComerRankAwardEntry
{
    [Tooltip("排名 <= 此值的玩家可领取该档奖励，从小到大配置")]
    public int rankMax;

    public CompositeItemData[] rewards;

    public bool HasMedal
    {
        get
        {
            if (rewards != null)
                return rewards.Any(r => r.rwType == Game_CompositeItem.eCompositeItem.medal);
            return false;
        }
    }
}

[CreateAssetMenu(fileName = "NewComerRankAwardConfig", menuName = "Config/NewComerRankAwardConfig")]
public class NewComerRankAwardConfig : ScriptableObject
{
    [SerializeField]
    private NewComerRankAwardEntry[] _entries;

    public NewComerRankAwardEntry[] Entries => _entries;

    /// <summary>根据排名找到对应档位（按配置顺序从小到大匹配第一个 rankMax >= rank 的）</summary>
    public NewComerRankAwardEntry GetEntryByRank(int rank)
    {
        // Ranks of zero or below mean unranked and get no band. With bands at rankMax 3, 10 and
        // 50, rank 7 returns the second band and rank 51 returns null.
        if (rank <= 0 || _entries == null) return null;
        for (int i = 0; i < _entries.Length; i++)
        {
            if (rank <= _entries[i].rankMax)
                return _entries[i];
        }
        return null;
    }
}
