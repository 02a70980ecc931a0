using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrilaTro.FromERP.U8.Model
{
    public class LantaviaLotOnWipDto : Interface.IAntDesignKey
    {
        public string key { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 工单回报ID
        /// </summary>
        public long? OnWipID { get; set; }

        /// <summary>
        /// 工单回报明细ID
        /// </summary>
        public long? OnWipDetailID { get; set; }

        /// <summary>
        /// 上料单顺序码是否完整信息(1和2表示是，3表示否) 完整信息指序列码+工单号+批次顺序号+工序代码+资源代码
        /// </summary>
        public string IsCom { get; set; }

        /// <summary>
        /// 序列码
        /// </summary>
        [MaxLength(50)]
        public string LotNo { get; set; }

        /// <summary>
        /// 上料单顺序码状态（1有效 2无效）
        /// </summary>
        public string LotStatus { get; set; }

        /// <summary>
        /// 批次顺序号
        /// </summary>
        public int LotSeq { get; set; }

        /// <summary>
        /// 关联工单
        /// </summary>
        [MaxLength(50)]
        public string MoCode { get; set; }

        /// <summary>
        /// 关联工单序号
        /// </summary>
        public int MoSeq { get; set; }

        /// <summary>
        /// 源上级批次号
        /// </summary>
        [MaxLength(50)]
        public string TLotNo { get; set; }

        /// <summary>
        /// 源上级批次序号
        /// </summary>
        public int? TLotSeq { get; set; }

        /// <summary>
        /// 源执行批次号
        /// </summary>
        [MaxLength(50)]
        public string SLotNo { get; set; }

        /// <summary>
        /// 源执行批次序号
        /// </summary>
        public int? SLotSeq { get; set; }

        /// <summary>
        /// 回报报工单工序行的顺序码或采集方式为按批采集的回报工序行顺序码(用于区分同一个工序上多次上料,无需标识领料下料)
        /// </summary>
        public int? Seq { get; set; }

        /// <summary>
        /// 采集方式
        /// </summary>
        [MaxLength(50)]
        public string CollectForm { get; set; }

        /// <summary>
        /// 关联产品型号
        /// </summary>
        [MaxLength(50)]
        public string ModelCode { get; set; }

        /// <summary>
        /// 产品
        /// </summary>
        [MaxLength(50)]
        public string ItemCode { get; set; }


        /// <summary>
        /// 产品名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 产品规格
        /// </summary>
        public string ItemDesc { get; set; }


        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// 投入提示信息
        /// </summary>
        public string FeedMessage { get; set; }

        /// <summary>
        /// 产品管控方式
        /// </summary>
        public string ItemControlType { get; set; }



        /// <summary>
        /// 是否需要投料
        /// </summary>
        public bool IsNeedFeed { get; set; }

        /// <summary>
        /// 是否需要进行序列号比对
        /// </summary>
        public bool SerialCodeCompare { get; set; }

        /// <summary>
        /// 批次数量
        /// </summary>
        public decimal LotQty { get; set; }

        /// <summary>
        /// 完成数量
        /// </summary>
        public decimal CollectQty { get; set; }

        /// <summary>
        /// 是否禁用完成数量编辑
        /// </summary>
        public bool IsDisabledEditQty { get; set; }

        /// <summary>
        /// 剩余上报数量
        /// </summary>
        public decimal LeftCollectQty { get; set; }


        /// <summary>
        /// 良品数量
        /// </summary>
        public decimal GoodQty { get; set; }

        /// <summary>
        /// 不良品数量
        /// </summary>
        public decimal NGQty { get; set; }

        /// <summary>
        /// 行关联工艺路线号
        /// </summary>
        [MaxLength(50)]
        public string RouteCode { get; set; }

        /// <summary>
        /// 工艺路线名称
        /// </summary>
        public string RouteName { get; set; }

        /// <summary>
        /// 关联资源
        /// </summary>
        public string ResCode { get; set; }

        /// <summary>
        /// 资源名称
        /// </summary>
        public string ResName { get; set; }


        /// <summary>
        /// 关联工序
        /// </summary>
        [MaxLength(50)]
        public string OpCode { get; set; }

        /// <summary>
        /// 工序序号
        /// </summary>
        public int OpSeq { get; set; }

        /// <summary>
        /// 工序名称
        /// </summary>
        public string OpName { get; set; }

        /// <summary>
        /// SAP工作中心
        /// </summary>
        public string WorkCenter { get; set; }

        /// <summary>
        /// 班段代码
        /// </summary>
        [MaxLength(50)]
        public string SegCode { get; set; }


        /// <summary>
        /// 班组代码
        /// </summary>
        [MaxLength(50)]
        public string SSCode { get; set; }


        /// <summary>
        /// 班别
        /// </summary>
        public string CrewCode { get; set; }

        public string McCode { get; set; }

        public string McName { get; set; }

        public string SSName { get; set; }


        /// <summary>
        /// 设备代码
        /// </summary>
        [MaxLength(50)]
        public string EqpCode { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        [MaxLength(50)]
        public string EqpName { get; set; }


        /// <summary>
        /// 设备类型
        /// </summary>
        [MaxLength(40)]
        public string EqpType { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        [MaxLength(40)]
        public string EqpModel { get; set; }

        /// <summary>
        /// 关联设备
        /// </summary>
        [MaxLength(50)]
        public string DispatchEqpCode { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DispatchEqpName { get; set; }

        /// <summary>
        /// 作业
        /// </summary>
        [MaxLength(50)]
        public string Action { get; set; }

        /// <summary>
        /// 作业结果
        /// </summary>
        [MaxLength(2000)]
        public string ActionResult { get; set; }

        /// <summary>
        /// 投入不良次数
        /// </summary>
        public int? NGTimes { get; set; }

        /// <summary>
        /// 上料单顺序码状态
        /// </summary>
        [MaxLength(50)]
        public string CollectStatus { get; set; }

        /// <summary>
        /// 货架号
        /// </summary>
        [MaxLength(50)]
        public string ShelfNo { get; set; }

        /// <summary>
        /// RMA单
        /// </summary>
        [MaxLength(50)]
        public string RmaBillCode { get; set; }

        /// <summary>
        /// 处理流程
        /// </summary>
        [MaxLength(50)]
        public string Processed { get; set; }

        /// <summary>
        /// 回报报工单工序行生产该批次的操作员工号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 回报报工单工序行生产该批次的操作员姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 是否needfirstcheck(需要首检1 是  0 非)
        /// </summary>
        public bool NeedFirstCheck { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [MaxLength(500)]
        public string Memo { get; set; }

        /// <summary>
        /// 生产备注
        /// </summary>
        [MaxLength(5000)]
        public string ProductionMemo { get; set; }

        /// <summary>
        /// 包装备注
        /// </summary>
        [MaxLength(5000)]
        public string PackMemo { get; set; }

        /// <summary>
        /// 质检备注
        /// </summary>
        [MaxLength(5000)]
        public string QualifyMemo { get; set; }

        /// <summary>
        /// 工单下达备注
        /// </summary>
        [MaxLength(255)]
        public string MoReleaseMemo { get; set; }

        /// <summary>
        /// 自定义存储列1
        /// </summary>
        [MaxLength(1000)]
        public string Default1 { get; set; }

        /// <summary>
        /// 自定义存储列2
        /// </summary>
        [MaxLength(1000)]
        public string Default2 { get; set; }

        /// <summary>
        /// 自定义存储列3
        /// </summary>
        [MaxLength(1000)]
        public string Default3 { get; set; }

        /// <summary>
        /// 自定义存储列4
        /// </summary>
        [MaxLength(1000)]
        public string Default4 { get; set; }

        /// <summary>
        /// 自定义存储列5
        /// </summary>
        [MaxLength(1000)]
        public string Default5 { get; set; }

        /// <summary>
        /// 自定义存储列6
        /// </summary>
        [MaxLength(1000)]
        public string Default6 { get; set; }

        /// <summary>
        /// 自定义存储列7
        /// </summary>
        [MaxLength(1000)]
        public string Default7 { get; set; }

        /// <summary>
        /// 自定义存储列8
        /// </summary>
        [MaxLength(1000)]
        public string Default8 { get; set; }

        /// <summary>
        /// 自定义存储列9
        /// </summary>
        [MaxLength(1000)]
        public string Default9 { get; set; }

        /// <summary>
        /// 自定义存储列10
        /// </summary>
        [MaxLength(1000)]
        public string Default10 { get; set; }

        /// <summary>
        /// 创建完工入库计划日志  
        /// </summary>
        public string CreateCompRptMsg { get; set; }


        /// <summary>
        /// 箱号
        /// </summary>
        public string BoxNo { get; set; }

        /// <summary>
        /// 暂停类型:机械故障；异常停止线；物料不当；设备换型；
        /// </summary>
        public string PauseType { get; set; }

        /// <summary>
        /// 是否包装
        /// </summary>
        public bool IsPackage { get; set; }

        /// <summary>
        /// 维修次数
        /// </summary>
        public int? RepairTimes { get; set; }


        /// <summary>
        /// 维修原因（为BOM替代料的编码）
        /// </summary>
        [MaxLength(50)]
        public string RepairCause { get; set; }


        /// <summary>
        /// 客户订单
        /// </summary>
        [MaxLength(50)]
        public string OrderNo { get; set; }

        /// <summary>
        /// 标签编号
        /// </summary>
        [MaxLength(50)]
        public string TagNumber { get; set; }


        /// <summary>
        /// 阀体重量
        /// </summary>
        [Column(TypeName = "decimal(18,6)")]
        public decimal? ValveWeight { get; set; }

        /// <summary>
        /// 见证状态
        /// </summary>
        [MaxLength(50)]
        public string WitnessStatus { get; set; }


        /// <summary>
        /// 紧急
        /// </summary>
        [MaxLength(50)]
        public string Emergency { get; set; }

        /// <summary>
        /// 国别
        /// </summary>
        [MaxLength(50)]
        public string Country { get; set; }


        /// <summary>
        /// 是否PMI (序列码创建时  直接带出工序档案的 是否PMI)
        /// </summary>
        [MaxLength(1)]
        public string IsPMI { get; set; }


        /// <summary>
        /// PMI状态
        /// </summary>
        public string PMIStatus { get; set; }
    }
}
