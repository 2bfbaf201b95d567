/*
 * Removes, in place, every role in a target list that has any of the given buffs; a null argument
 * or an empty buff list leaves the list unchanged.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;

public static class TargetFilterUtils
{
    public static void FilterTargetsWithBanBuffsAnyOf(List<Game_Role> targets, string[] buffs)
    {
        if (targets == null || buffs == null)
        {
            return;
        }

        if (buffs.Length == 0)
        {
            return;
        }

        // Walking backwards keeps the remaining indices valid after each RemoveAt.
        for (var i = targets.Count - 1; i >= 0; i--)
        {
            if (targets[i].hasBuffAnyOf(buffs))
            {
                targets.RemoveAt(i);
            }
        }
    }
}
