/*
 * Holds a response time and a result, both as unparsed strings.
 */
namespace BrilaTro.FromERP.U8.Model
{
    public class ResponseInfoDto
    {
        public string ResponseTime { get; set; }
        public string Result { get; set; }
    }
}
