namespace BrilaTro.FromERP.U8.Interface
{
    public interface IAbpResultDto
    {
        bool Success { get; set; }

        Model.ErrorDto Error { get; set; }

    }
}
