using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 野性 大据点，驿站怪物战力增加#
    /// </summary>
    public class S4YexingAffix : AS4BattleBuffNodeAffix
    {
    }
}
