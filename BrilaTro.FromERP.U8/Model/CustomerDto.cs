using System;

namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// LorriNor 客户资料
    /// </summary>
    public class CustomerDto
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CusCode { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CusName { get; set; }

        /// <summary>
        /// 客户简称
        /// </summary>
        public string CusAbbName { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string CusAddress { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string CusPerson { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string CusPhone { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string CusEmail { get; set; }

        public DateTime Mtime { get; set; }

        public string Free1 { get; set; }

        public string Free2 { get; set; }

        public string Free3 { get; set; }

        public string Free4 { get; set; }
    }
}
