/*
 * Generic envelope pairing a typed result with success flag and error.
 */
using System.Web;

namespace BrilaTro.FromERP.Model
{
    public class AbpResultDto<T>
    {
        public T Result { get; set; }
        public bool Success { get; set; }
        public ErrorDto Error { get; set; }
    }
}
