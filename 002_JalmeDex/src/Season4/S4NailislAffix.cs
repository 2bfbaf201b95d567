/*
 * Holds stamina cap and refund settings, 20 and 10 by default, and overrides no hook.
 */
using JalmeDex;
using UnityEngine;
namespace Season4
{
    /// <summary>
    /// 耐力：每占领一个小据点体力上限增加#
    /// </summary>
    public class S4NailislAffix : AS4NodeAffix
    {
        [Header("每占领一个小据点增加的体力上限")]
        public int addPhy = 20;
        [Header("每占领一个小据点返回的体力")]
        public int rebackPhy = 10;
    }
}
