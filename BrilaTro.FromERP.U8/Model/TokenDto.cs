namespace BrilaTro.FromERP.U8.Model
{
    /// <summary>
    /// LorriNor 获取Token的结果
    /// </summary>
    public class TokenDto
    {
        public string access_token { get; set; }
    }
}
