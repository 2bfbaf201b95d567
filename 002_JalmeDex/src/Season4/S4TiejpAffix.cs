/*
 * Holds only elitDropAddPercent, 20 by default, and overrides no hook.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 贴近炮手
    /// </summary>
    public class S4TiejpAffix : AS4NodeAffix
    {
        public float elitDropAddPercent = 20;
    }
}
