/*
 * Returns a new random GUID as a string, for use as a primary key ID.
 */
using System;

namespace BrilaTro.Base.Config.AppConfig
{
    public class AppConfig
    {
        /// <summary>
        /// 取新的Guid字符串，用作主键ID
        /// </summary>
        /// <returns></returns>
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
