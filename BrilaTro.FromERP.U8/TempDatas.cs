namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// YERP_006 已关联 SMPL_CST 的凭证行（年、月、日、凭证号），用于避免重复发送
    /// </summary>
    public class TempDatas
    {
        public string YYYY { get; set; }

        public string MM { get; set; }

        public string DD { get; set; }

        public string SPTDOC_NO { get; set; }
    }
}
