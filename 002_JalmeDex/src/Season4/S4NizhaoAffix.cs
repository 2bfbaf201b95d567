using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 逆兆: 每护卫敌人增加#战力
    /// </summary>
    public class S4NizhaoAffix : AS4BattleBuffNodeAffix
    {
    }
}
