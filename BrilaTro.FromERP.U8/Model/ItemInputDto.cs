namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// LorriNor 拉取产品资料的参数
    /// </summary>
    public class ItemInputDto
    {
        /// <summary>
        /// 供应商/客户内码
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// cas号
        /// </summary>
        public string CASNo { get; set; }
    }
}
