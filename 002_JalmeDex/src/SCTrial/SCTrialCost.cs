/*
 * Holds one cost entry of time, gold and gem as DInt values, converted from the plain integers
 * given to the constructor.
 */
using System;
using CommonCode;
namespace SCTrial
{


    [Serializable]
    public class SCTrialCost
    {
        public DInt time;
        public DInt gold;
        public DInt gem;
        public SCTrialCost(int time,int gold,int gem)
        {
            this.time = (DInt)time;
            this.gold = (DInt)gold;
            this.gem = (DInt)gem;
        }
    }
}
