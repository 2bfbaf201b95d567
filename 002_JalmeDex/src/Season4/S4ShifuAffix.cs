using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 师父：每护卫1敌增加#%战力
    /// </summary>
    public class S4ShifuAffix : AS4BattleBuffNodeAffix
    {
    }
}
