/*
 * Event reward data, one list per area, read through S4EventConfig. Each event carries four reward
 * lists that match the a, b and two c results of its text entry. Each reward holds a type, an
 * amount and a referenced item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
namespace Season4
{
    [Serializable]
    public class S4EventSetting
    {
        public List<S4EventDomain> area0 = new List<S4EventDomain>();
        public List<S4EventDomain> area1 = new List<S4EventDomain>();
        public List<S4EventDomain> area2 = new List<S4EventDomain>();
    }
    [Serializable]
    public class S4EventDomain
    {
        public List<S4EventRewardDomain> aRewards = new List<S4EventRewardDomain>();
        public List<S4EventRewardDomain> bRewards = new List<S4EventRewardDomain>();
        public List<S4EventRewardDomain> c1Rewards = new List<S4EventRewardDomain>();
        public List<S4EventRewardDomain> c2Rewards = new List<S4EventRewardDomain>();
    }
    [Serializable]
    public class S4EventRewardDomain
    {
        public S4EventRewardType type;
        public DInt amount;
        public RefGameObject item = new RefGameObject();
    }
}
