/*
 * Gives the entity library one shared settings instance whose property reads the
 * NORVAREX_NWConnectionString entry from the host configuration on every access; if that entry is
 * missing, reading the property throws a NullReferenceException.
 */
namespace BrilaTro.Frame.Data.Entity.Properties
{
    using System.Configuration;

    /// <summary>
    /// 实体库的设置：连接字符串取自宿主程序配置文件的 connectionStrings 节。
    /// </summary>
    internal sealed class Settings
    {
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public string NORVAREX_NWConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["NORVAREX_NWConnectionString"].ConnectionString; }
        }
    }
}
