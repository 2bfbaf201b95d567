/*
 * Declares in-app purchase states with explicit values (3, 5, 6) and an event pairing one state
 * with a product id.
 */
using UnityEngine;

namespace FENNERA
{
    public enum IAP_State
    {

        IAP_CheckValid = 3,
        IAP_RewardQuest = 5,
        IAP_RewardGet = 6
    }

    public struct Event_IAP
    {
        public IAP_State IapState;
        public string productId;
    }

}
