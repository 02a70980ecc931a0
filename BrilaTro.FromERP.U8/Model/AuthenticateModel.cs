namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// MES(ABP)登录参数 TokenAuth/Authenticate
    /// </summary>
    public class AuthenticateModel
    {
        /// <summary>
        /// 用户名或邮箱
        /// </summary>
        public string UserNameOrEmailAddress { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        public bool RememberClient { get; set; }

        /// <summary>
        /// 客户端类型
        /// </summary>
        public string ClientType { get; set; }

        /// <summary>
        /// 租户名称
        /// </summary>
        public string PdaTenantName { get; set; }
    }
}
