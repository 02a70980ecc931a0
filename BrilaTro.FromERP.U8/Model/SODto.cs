using System;

namespace BrilaTro.FromERP.U8.Model
{
    public class SODto
    {

        /// <summary>
        /// ABP销售单号 来自ABP销售单主表 SO_SOMain.SOCode	
        /// </summary>
        public string SOCODE { get; set; }
        /// <summary>
        /// ABP销售单类型  SO_SOMain.Doctype
        /// </summary>
        public string SOTYPE { get; set; }

        /// <summary>
        /// ABP订单日期  来自ABP销售单主表 SO_SOMain.SOOrderDate
        /// </summary>
        public DateTime SOORDERDATE { get; set; }

        /// <summary>
        /// 交货日期 SO_SODetail.DeliveryDate
        /// </summary>
        public DateTime RequestedDeliveryDate { get; set; }

        /// <summary>
        /// 客户内码  SO_SOMain.CusName
        /// </summary>
        public string CUSCODE { get; set; }

        /// <summary>
        /// 客户名称  SO_SOMain.CusName
        /// </summary>
        public string CUSNAME { get; set; }

        /// <summary>
        /// 销售单行号
        /// </summary>
        public int SOLineNo { get; set; }

        /// <summary>
        /// 产品编码   SO_SODetail.ItemCode
        /// </summary>
        public string ITEMCODE { get; set; }

        /// <summary>
        /// cas号   WIP_ItemCode.item_DenaturantDesc
        /// </summary>
        public string CASNo { get; set; }

        /// <summary>
        /// 销售单详细表的数量  SO_SODetail.Qty
        /// </summary>
        public decimal Qty { get; set; }

        /// <summary>
        /// 订货单行  Tax
        /// </summary>
        public decimal Tax { get; set; }

        /// <summary>
        /// 所属报价单  SO_SODetail.SQCode
        /// </summary>
        public string SQCode { get; set; }

        /// <summary>
        /// 报价单行   SO_SODetail.SQLineNo
        /// </summary>
        public string SQLineNo { get; set; }


        /// <summary>
        /// 订单同步时间  重写 时间
        /// </summary>
        public DateTime Mtime { get; set; }

        /// <summary>
        /// 备注自定义
        /// </summary>
        public string Free1 { get; set; }

        /// <summary>
        /// 删除订单、修改订单标识
        /// </summary>
        public string Free2 { get; set; }

        public string Free3 { get; set; }

        public string Free4 { get; set; }
    }
}
