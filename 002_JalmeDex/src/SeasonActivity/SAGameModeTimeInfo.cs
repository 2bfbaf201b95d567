/*
 * Plain holder of an open flag and a DateTime, with no logic.
 */
using System;

namespace SeasonActivity
{
    public class SAGameModeTimeInfo
    {
        public bool _isOpen;
        public DateTime _time;
    }
}
