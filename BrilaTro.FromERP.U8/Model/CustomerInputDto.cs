namespace BrilaTro.FromERP.U8.Model
{
    public class CustomerInputDto
    {
        /// <summary>
        /// 供应商/客户内码   来自ABP客户资料  cus_RefIntCode  这是客户，供应商统一的唯一标识
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// 供应商/客户编码   来自ABP客户资料  Cus_Code
        /// </summary>
        public string CusCode { get; set; }

        /// <summary>
        /// 供应商/客户简称   来自ABP客户资料  cus_Name
        /// </summary>
        public string CusName { get; set; }


        /// <summary>
        /// 拉取数据起始时间
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 拉取数据结束时间
        /// </summary>
        public string EndTime { get; set; }
    }
}
