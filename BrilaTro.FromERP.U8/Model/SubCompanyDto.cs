namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// 子公司编码和名称
    /// </summary>
    public class SubCompanyDto
    {
        /// <summary>
        /// 子公司编码和名称
        /// </summary>
        public string customerId { get; set; }

        public string customerName { get; set; }
    }
}
