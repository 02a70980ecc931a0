/*
 * Holds one SMT adhesive parameter reading: workshop, equipment, product and lot identifiers, a
 * collection time, resistance and height values, and a message.
 */
namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// SMT贴胶参数
    /// </summary>
    public class CapInputDto
    {
        /// <summary>
        /// 产线名称
        /// </summary>
        public string WorkshopID { get; set; }

        public string EquipmentID { get; set; }

        public string ProductNo { get; set; }

        public string LotNo { get; set; }

        /// <summary>
        /// Kept as a string, so no date format is checked here.
        /// </summary>
        public string CollectionTime { get; set; }

        public decimal ParamValue_Resistance { get; set; }

        public decimal ParamValue_Height { get; set; }

        public string Msg { get; set; }
    }
}
