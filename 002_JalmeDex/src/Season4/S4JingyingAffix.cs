/*
 * Holds only elitMonAddPecent, 50 by default, and overrides no hook.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 精英  英军狩猎怪物奖励增加#%，怪物战力增加#%
    /// </summary>
    public class S4JingyingAffix : AS4NodeAffix
    {
        public float elitMonAddPecent = 50;
    }
}
