namespace DataNet
{
    /// <summary>
    /// 简易成员信息，供实体使用
    /// 1.用于存储成员Id作为字典key
    /// 2.用于存储当前用户身份
    /// </summary>
    [System.Serializable]
    public class SimpleGangMemberInfo
    {
        /// <summary>
        /// Member id plus the current user's GangIdentity.
        /// </summary>
        public int memberId;
        public GangIdentity identity;
    }
    
}
