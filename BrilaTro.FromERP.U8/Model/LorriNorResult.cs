namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// LorriNor ERP接口返回结果
    /// </summary>
    public class LorriNorResult<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 失败信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public T Data { get; set; }
    }
}
