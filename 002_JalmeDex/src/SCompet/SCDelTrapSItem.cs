/*
 * Shop item that clears all traps through the affix controller, shows its use tip and always
 * finishes with true.
 */
using System;
using CommonCode;
using JalmeDex;

namespace SCompet {
    /// <summary>删除所有怪物或障碍</summary>
    public class SCDelTrapSItem : ASCShopItem
    {

        public override void Use(Action<bool> onFinish) {
            Season2.ASingleton<SCAffixController>.instance.ClearAllTraps();
            ShowUseTip();
            onFinish?.Invoke(true);
        }

    }
}
