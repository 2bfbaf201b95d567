using CommonCode;
using JsonFx.Json;
using Rewired;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Template for one medal; Ui_Role_Cups clones it per season and rank type and finds it again by
/// the two hidden fields.
/// </summary>
public class Ui_SeasonCupItem : MonoBehaviour
{
    /// <summary>
    /// 对应的赛季编号
    /// </summary>
    [HideInInspector]
    public int seasonNum;
    /// <summary>
    /// 总排行还是赛季排行
    /// </summary>
    [HideInInspector]
    public bool isAllRank;

    /// <summary>
    /// 勋章图片
    /// </summary>
    public Image icon;

    /// <summary>
    /// 个人排名
    /// </summary>
    public Text rankText;

    /// <summary>
    /// 未上榜
    /// </summary>
    public Text noRankText;

}
