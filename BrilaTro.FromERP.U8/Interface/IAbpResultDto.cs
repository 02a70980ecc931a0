/*
 * Contract for results that carry a success flag and an error payload.
 */
namespace BrilaTro.FromERP.U8.Interface
{
    public interface IAbpResultDto
    {
        bool Success { get; set; }

        BrilaTro.FromERP.Model.ErrorDto Error { get; set; }

    }
}
