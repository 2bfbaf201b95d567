/*
 * Extends Game_Level with empty exit, battle-start and revive hooks that subclasses override as
 * needed.
 */
using JalmeDex;
using UnityEngine;

namespace SCompet
{
    public abstract class ASCGame_Level : Game_Level
    {
        public virtual void Exit() { }

        public virtual void BeginBattle() { }

        public virtual void AfterPlayerRevive() { }
    }
}
