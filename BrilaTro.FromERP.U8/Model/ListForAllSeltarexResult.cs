namespace BrilaTro.FromERP.U8.Model
{
    public class DordeRioLineResultDto<T> where T : class
    {
        public bool sucess { get; set; }

        public string targetUrl { get; set; }

        public DordeRioLineErrorDto error { get; set; }

        public T result { get; set; }

        public bool unAuthorizedRequest { get; set; }

        public bool _abp { get; set; }

    }

    public class ListForAllSeltarexResult
    {
        /// <summary>
        /// 系统条码
        /// </summary>
        public string barcode { get; set; }

        /// <summary>
        /// 镭雕code
        /// </summary>
        public string laserCode { get; set; }

        /// <summary>
        /// 工单代码
        /// </summary>
        public string docNo { get; set; }

        /// <summary>
        /// 路线名称
        /// </summary>
        public string routename { get; set; }


        /// <summary>
        /// 过站名称
        /// </summary>
        public string processName { get; set; }

        /// <summary>
        /// 上线时间
        /// </summary>
        public string onLineTime { get; set; }

        /// <summary>
        /// 下线时间
        /// </summary>
        public string offLineTime { get; set; }

        /// <summary>
        /// 检测结果
        /// </summary>
        public string result { get; set; }

        /// <summary>
        /// 采集项名称
        /// </summary>
        public string itemName { get; set; }

        /// <summary>
        /// 采集项数值
        /// </summary>
        public string itemValue { get; set; }
    }
}
