using System;

namespace BrilaTro.FromERP.U8.Model
{
    public class LantaviaMoEditDto
    {

        /// <summary>
        /// 主键
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 工单号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoCode { get; set; }

        /// <summary>
        /// 工单序号
        /// </summary>
        public int MoSeq { get; set; }

        /// <summary>
        /// 工单类型
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string DocType { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string MoMemo { get; set; }

        /// <summary>
        /// 投料类型
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoType { get; set; }

        /// <summary>
        /// 工单描述
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string MoDesc { get; set; }

        /// <summary>
        /// 工单路线
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoRoute { get; set; }

        /// <summary>
        /// BIOS版本
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoBiosVer { get; set; }

        /// <summary>
        /// PCBA版本
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoPcbaVer { get; set; }

        /// <summary>
        /// 计划数量
        /// </summary>
        public decimal MoPlanQty { get; set; }

        /// <summary>
        /// 完成数量
        /// </summary>
        public decimal MoInputQty { get; set; }

        /// <summary>
        /// 报废数量
        /// </summary>
        public decimal MoScrapQty { get; set; }

        /// <summary>
        /// 实发数量
        /// </summary>
        public decimal MoActQty { get; set; }

        /// <summary>
        /// 计划开始日期
        /// </summary>
        public DateTime MoPlanStartDate { get; set; }

        /// <summary>
        /// 计划完成日期
        /// </summary>
        public DateTime MoPlanEndDate { get; set; }

        /// <summary>
        /// 实际开工日期
        /// </summary>
        public DateTime? MoActStartDate { get; set; }

        /// <summary>
        /// 实际完工日期
        /// </summary>
        public DateTime? MoActEndDate { get; set; }

        /// <summary>
        /// 工厂
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string FacCode { get; set; }

        /// <summary>
        /// 班段
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string SegCode { get; set; }

        /// <summary>
        /// 客户代码
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string CusCode { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string CusName { get; set; }

        /// <summary>
        /// 客户订单号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string CusOrderNo { get; set; }

        /// <summary>
        /// 客户产品
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string CusItemCode { get; set; }

        /// <summary>
        /// 关联订单号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string OrderNo { get; set; }

        /// <summary>
        /// 关联订单序号
        /// </summary>
        public int? OrderSeq { get; set; }

        /// <summary>
        /// 计划员代码
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoUser { get; set; }

        /// <summary>
        /// 工单读取日期
        /// </summary>
        public DateTime? MoDownDate { get; set; }

        /// <summary>
        /// 工单状态
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoStatus { get; set; }

        /// <summary>
        /// 工单版本
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoVer { get; set; }

        /// <summary>
        /// 是否合并数量
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(10)]
        public string IsConInput { get; set; }

        /// <summary>
        /// 是否通过BOM检验
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(10)]
        public string IsBomPass { get; set; }

        /// <summary>
        /// 合并工单规则
        /// </summary>
        public decimal? IdMergeRule { get; set; }

        /// <summary>
        /// 关联产品
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string ItemCode { get; set; }

        /// <summary>
        /// 工单下达时间
        /// </summary>
        public DateTime? MoReleaseTime { get; set; }

        /// <summary>
        /// 工单暂停原因
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string MoPendingCause { get; set; }

        /// <summary>
        /// 工单导入时间
        /// </summary>
        public DateTime? MoImportTime { get; set; }

        /// <summary>
        /// 线外订单数量
        /// </summary>
        public decimal? OffMoQty { get; set; }

        /// <summary>
        /// 是否已与ERP工单比较过
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(10)]
        public string IsCompareSoft { get; set; }

        /// <summary>
        /// 返修工单对应的RMA单
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string RMABillcode { get; set; }

        /// <summary>
        /// 涉及返修公共件的工单号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string ReMoCode { get; set; }

        /// <summary>
        /// 返修项目料号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string ReMoItemCode { get; set; }

        /// <summary>
        /// 返修项目料号描述
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string ReMoItemDesc { get; set; }

        /// <summary>
        /// 公共件返修涉及的批次号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string ReMoLotno { get; set; }

        /// <summary>
        /// 是否启用该规则
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string ReMoEnabled { get; set; }

        /// <summary>
        /// 物料表/BOM
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoBom { get; set; }

        /// <summary>
        /// 工艺路线
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoOp { get; set; }

        /// <summary>
        /// ERP线别
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string MoPlanLine { get; set; }

        /// <summary>
        /// 指定扣料仓
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string BackflushStorage { get; set; }

        /// <summary>
        /// 异常停工线别
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string WarningStopLine { get; set; }

        /// <summary>
        /// 采集方式 按序列采集/按批采集
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string CollectModel { get; set; }

        /// <summary>
        /// 自定义类型
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string CollectType { get; set; }

        /// <summary>
        /// 客户订单号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string ProjectCode { get; set; }

        /// <summary>
        /// 生产的批号
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(200)]
        public string ProductLotNo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(500)]
        public string Memo { get; set; }



        /// <summary>
        /// 自定义存储列1
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default1 { get; set; }

        /// <summary>
        /// 自定义存储列2
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default2 { get; set; }

        /// <summary>
        /// 自定义存储列3
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default3 { get; set; }

        /// <summary>
        /// 自定义存储列4
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default4 { get; set; }

        /// <summary>
        /// 自定义存储列5
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default5 { get; set; }

        /// <summary>
        /// 自定义存储列6
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default6 { get; set; }

        /// <summary>
        /// 自定义存储列7
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default7 { get; set; }

        /// <summary>
        /// 自定义存储列8
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default8 { get; set; }

        /// <summary>
        /// 自定义存储列9
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default9 { get; set; }

        /// <summary>
        /// 自定义存储列10
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(1000)]
        public string Default10 { get; set; }

        public string ErrorMsg { get; set; }
    }
}
