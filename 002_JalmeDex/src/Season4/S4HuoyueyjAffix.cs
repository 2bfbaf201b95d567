/*
 * Holds only killPAdddPecent, 1 by default, and overrides no hook.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 活跃英军：击杀护卫所额外获得人物战力#%的经验（首区除外）
    /// </summary>
    public class S4HuoyueyjAffix : AS4NodeAffix
    {
        public float killPAdddPecent = 1;
    }
}
