/*
 * Serializable data holder with a gold range and bag minimum and maximum.
 */
using System;

namespace JalmeDex
{
    [Serializable]
    internal class Ui_OfflineRes_GoldCfg
    {
        public int _goldRange;

        public int _bagMin;

        public int _bagMax;
    }
}
