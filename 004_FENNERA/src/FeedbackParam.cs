/*
 * User details for a feedback submission: payer flag, ID, name, recharge total and a free-form
 * extra map.
 */
using System.Collections.Generic;

namespace FENNERA {
    
    public class FeedbackParam {

        //是否是付费用户
        public bool isVIP;

        //玩家ID
        public string userId;

        //玩家名称
        public string userName;

        //充值金额
        public double rechargeAmount;

        //测评中心 - 额外数据
        public Dictionary<string, object> extra;

    }
}
