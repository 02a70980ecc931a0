namespace BrilaTro.FromERP.U8.Model
{
    public class ListForAllSeltarexParams
    {
        /// <summary>
        /// 工位号
        /// </summary>
        public int? StationIntCodeStart { get; set; }

        /// <summary>
        /// 结果是不是良品
        /// </summary>
        public int? StationIsQuality { get; set; }


        /// <summary>
        /// 起始时间
        /// </summary>
        public string CreateTimeFirst { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string CreateTimeEnd { get; set; }

        /// <summary>
        /// 工单号
        /// </summary>
        public string DocNo { get; set; }


        /// <summary>
        /// 工艺路线  路线ID
        /// </summary>
        public long? RouteId { get; set; }

        /// <summary>
        /// 产线
        /// </summary>
        public long? LM_LineId { get; set; }


        /// <summary>
        /// 镭雕号(起始)
        /// </summary>
        public string LaserCodeStart { get; set; }


        /// <summary>
        /// 镭雕号（结束）
        /// </summary>
        public string LaserCodeEnd { get; set; }



        /// <summary>
        /// 镭雕模糊查询
        /// </summary>
        public string LaserCode { get; set; }


        /// <summary>
        /// 条码（起始）
        /// </summary>
        public string BarCodeStart { get; set; }


        /// <summary>
        /// 条码（结束）
        /// </summary>
        public string BarCodeEnd { get; set; }


        /// <summary>
        /// 条码 模糊查询
        /// </summary>
        public string Barcode { get; set; }


        /// <summary>
        /// 下线开始时间
        /// </summary>
        public string OffLineTimeStart { get; set; }

        /// <summary>
        /// 下线结束时间
        /// </summary>
        public string OffLineTimeEnd { get; set; }


        /// <summary>
        ///  查询条件ID的值对应的是否检测合格
        /// </summary>
        public int? ValueIsQuality { get; set; }
    }
}
