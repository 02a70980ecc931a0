namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// LorriNor 获取Token的表单参数（HttpHelper.PostForm 按属性逐个提交）
    /// </summary>
    public class TokenInputDto
    {
        public string route { get; set; }

        public string grant_type { get; set; }

        public string client_id { get; set; }

        public string client_secret { get; set; }

        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public long timestamp { get; set; }

        public string username { get; set; }

        /// <summary>
        /// 签名 LANTAVIAHelper.ApiSign(client_id, client_secret, timestamp)
        /// </summary>
        public string sign { get; set; }

        public string clientExplorer { get; set; }
    }
}
