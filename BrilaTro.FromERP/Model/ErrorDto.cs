namespace BrilaTro.FromERP.Model
{
    /// <summary>
    /// Error part of the response envelope (AbpResultDto): Message tells why the call failed.
    /// </summary>
    public class ErrorDto
    {
        public string Message { get; set; }
    }
}
