/*
 * Adds nothing to the base affix, so every hook keeps its neutral default.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    public class S4YiwangzdAffix : AS4NodeAffix
    {
    }
}
