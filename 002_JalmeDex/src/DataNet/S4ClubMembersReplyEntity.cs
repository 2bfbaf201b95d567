/*
 * A club member list reply with the server time. Init marks each member online when their last
 * visit falls less than ten minutes before that time, and offline otherwise.
 */
using System.Collections.Generic;
using Season2;
namespace DataNet
{
    /// <summary>
    /// 联盟成员返回
    /// </summary>
    [System.Serializable]
    public class S4ClubMembersReplyEntity
    {
        public List<S4ClubUserEntity> list = new List<S4ClubUserEntity>();
        public string nowTime;

        public void Init()
        {
            System.DateTime now = DateUtil.ParseDateTimeOrNow(nowTime);
            foreach (var i in this.list)
            {
                System.DateTime lastVisitOn = DateUtil.ParseDateTimeOrZero(i.lastVisitTime);
                
                // For example, a now of 12:00 and a last visit of 11:52 give 8 minutes, so the
                // member is online; a visit at 11:45 gives 15, so the member is offline. A visit
                // later than now gives negative minutes and also counts as online.
                if ((now - lastVisitOn).TotalMinutes<10)
                {
                    i.onLine = true;
                }else{
                    i.onLine = false;
                }
            }
        }
    } 
}
