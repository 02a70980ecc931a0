namespace BrilaTro.FromERP.U8.Interface
{
    /// <summary>
    /// Ant design  Table  使用
    /// </summary>
    public interface IAntDesignKey
    {
        string key { get; set; }
    }
}
