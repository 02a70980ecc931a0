/*
 * Stateless static helpers that turn a nullable decimal into a decimal, build a number from a
 * timestamp and digits, and count milliseconds since a local-time epoch.
 */
using System;

namespace BrilaTro.FromERP.U8
{
    public class Common
    {
        /// <summary>
        /// 转换数据类型
        /// </summary>
        /// <param name="deci"></param>
        /// <returns></returns>
        public static decimal TurnDecimal(decimal? deci)
        {
            decimal str;
            str = 0;
            // A null decimal? prints as an empty string, so null yields 0; any other value is
            // printed and parsed back, so 12.50 stays 12.50.
            if (!string.IsNullOrEmpty(deci.ToString()))
            {
                str = decimal.Parse(deci.ToString());
            }
            return str;
        }

        /// <summary>
        /// 创建编号
        /// </summary>
        /// <returns></returns>
        public static string CreateNo()
        {
            Random random = new Random();
            // The upper bound of Next is exclusive, so the suffix is always 1000–9999 and the
            // result is 14 timestamp digits plus 4, which makes 18 characters.
            string strRandom = random.Next(1000, 10000).ToString(); // 生成编号 
            return DateTime.Now.ToString("yyyyMMddHHmmss") + strRandom;
        }

        /// <summary>
        /// 从1970年1月1日 00:00:00 以来的毫秒数
        /// </summary>
        /// <param name="time">一个DateTime类型的时间</param>
        /// <returns></returns>
        public static long ConvertDateTimeToInt(DateTime time)
        {
            // The epoch is converted to local time, so an argument equal to it gives 0 and one
            // second later gives 1000.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
            long t = (time.Ticks - startTime.Ticks) / TimeSpan.TicksPerMillisecond;   //按毫秒调整为13位			
            return t;
        }
    }
}
