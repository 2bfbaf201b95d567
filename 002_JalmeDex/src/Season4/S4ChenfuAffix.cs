/*
 * Battle-buff affix with no overrides, so it always applies one stack.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    public class S4ChenfuAffix : AS4BattleBuffNodeAffix
    {
    }
}
