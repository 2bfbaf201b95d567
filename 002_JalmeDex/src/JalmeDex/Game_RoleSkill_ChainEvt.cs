/*
 * Declares a chain skill subclass that adds nothing to Game_RoleSkill_Chain.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_ChainEvt : Game_RoleSkill_Chain
    {

    }
};
