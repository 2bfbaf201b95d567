using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 聚落 英军胜利护卫所，奖励增加#%
    /// </summary>
    public class S4JuluoAffix : AS4NodeAffix
    {
        /// <summary>
        /// Percent value, read elsewhere.
        /// </summary>
        public float addPercent = 50;
    }
}
