namespace BrilaTro.FromERP.U8
{
    public class PostRtnModel
    {
        /// <summary>
        /// 获得数据成功标识
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 返回数据（无数据为null)
        /// </summary>
        public Newtonsoft.Json.Linq.JObject data { get; set; }

        /// <summary>
        /// 获得请求错误信息
        /// </summary>
        public Newtonsoft.Json.Linq.JObject errMsg { get; set; }

    }
}
