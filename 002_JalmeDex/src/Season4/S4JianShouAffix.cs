/*
 * Holds only countAdd, 3 by default, and overrides no hook.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 坚守
    /// </summary>
    public class S4JianShouAffix : AS4NodeAffix
    {
        public int countAdd = 3;
    }
}
