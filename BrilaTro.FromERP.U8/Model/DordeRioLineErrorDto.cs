namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// DordeRioLineResultDto 的错误信息
    /// </summary>
    public class DordeRioLineErrorDto
    {
        public string message { get; set; }
    }
}
