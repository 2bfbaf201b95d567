/*
 * Value type describing a signed-in user's id, union id, token, email, nickname and channel, with
 * a field-by-field copy and a JSON text form.
 */
namespace FENNERA
{
    public struct UserInfo
    {
        /// <summary>
        /// 用户标识
        /// </summary>
        public string uid;

        /// <summary>
        /// 苹果开发者账号ID，用于底层判断。
        /// </summary>
        public string unionId;

        /// <summary>
        /// 用户token
        /// </summary>
        public string accessToken;

        /// <summary>
        /// 用户邮箱信息，用于登录账号
        /// </summary>
        public string email;

        /// <summary>
        /// 用户昵称
        /// </summary>
        public string name;

        /// <summary>
        /// 用户登录渠道
        /// </summary>
        public string channel;

        internal UserInfo MutableCopy()
        {
            // Every field must be assigned before copy is returned, so a field added to the struct
            // must be copied here too or the build fails.
            UserInfo copy;
            copy.uid = this.uid;
            copy.unionId = this.unionId;
            copy.accessToken = this.accessToken;
            copy.email = this.email;
            copy.name = this.name;
            copy.channel = this.channel;       
            return copy;
        }

        public override string ToString()
        {
            return SGTools.ToJson(this);
        }
    }
}
