namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// MES(ABP)登录结果
    /// </summary>
    public class AuthenticateResultModel
    {
        /// <summary>
        /// 访问令牌，后续请求放在 Authorization: Bearer 中
        /// </summary>
        public string AccessToken { get; set; }
    }
}
