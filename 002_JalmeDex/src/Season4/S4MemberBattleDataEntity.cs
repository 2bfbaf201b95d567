/*
 * Pairs a member id with that member's per-point battle progress.
 */
using System;

namespace Season4
{
    [Serializable]
    public class S4MemberBattleDataEntity
    {
        public int memberId;
        public S4MemberBattlePEnttiy points = new S4MemberBattlePEnttiy();
    }
}
