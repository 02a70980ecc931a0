namespace BrilaTro.FromERP.U8
{
    public class GetRegistErrModel
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 错误代码
        /// </summary>
        public string errcode { get; set; }
        /// <summary>
        /// 错误编码
        /// </summary>
        public int code { get; set; }
        public string msgShowType { get; set; }

        public bool status { get; set; }
    }
}
