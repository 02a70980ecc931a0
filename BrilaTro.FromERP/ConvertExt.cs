/*
 * Extension methods that turn any object into a char, string, date, bool or number by parsing its
 * ToString() text. Each target has a plain form that returns a default (0, false, '\0', an empty
 * string or DateTime.MinValue) when the input is null or does not parse. Most targets also have a
 * nullable form that returns null in those cases. The date forms accept compact digit strings and
 * build the date from fixed positions, using ToInt on each slice. IsNumeric is a separate regex
 * check for signed whole numbers.
 */
using System;
using System.Text.RegularExpressions;

namespace BrilaTro.FromERP
{
    /// <summary>
    /// 任意类型到指定类型强制转型的扩展方法库
    /// </summary>
    public static class ConvertExt
    {
        #region 日期到string的转换扩展

        /// <summary>
        /// 日期转化成string
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToStringBz(this DateTime date)
        {
            // The custom pattern uses a 24-hour clock and zero-padded fields, giving
            // year-month-day then time, so 2:05:09 PM prints as 14:05:09; the ':' is the culture's
            // time separator.
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }
        #endregion


        #region 任意类型到字符型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转字符变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static char ToChar(this object data)
        {
            // char.TryParse succeeds only for text of exactly one character, so 5 gives '5', while
            // 12 or an empty string leaves '\0'.
            char defaultValue = '\0';
            if (data == null)
            {
                return defaultValue;
            }
            char.TryParse(data.ToString(), out defaultValue);

            return defaultValue;
        }
        #endregion

        #region 任意类型到字符串型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转字符串变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static string ToStringExt(this object data)
        {
            // Null becomes an empty string, so the regex checks in the date methods below never
            // receive null.
            if (data != null)
                return data.ToString();
            return string.Empty;
        }
        #endregion

        #region 任意类型到日期型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转日期变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static DateTime ToDate(this object data)
        {
            // The catch turns any exception from the DateTime constructor into MinValue. Text that
            // is not eight digits goes to DateTime.TryParse under the current culture, so a
            // DateTime argument is round-tripped through its default ToString text, which has no
            // fractions of a second.
            try
            {
                if (data == null) return DateTime.MinValue;
                DateTime defaultValue;
                // Exactly eight digits are read as yyyyMMdd: characters 0-3 give the year, 4-5 the
                // month and 6-7 the day. A slice out of range, such as month 13 or year 0000,
                // makes the constructor throw, and the result is MinValue.
                if (Regex.IsMatch(data.ToStringExt(), @"^\d{8}$"))
                {
                    string temp = data.ToStringExt();
                    return new DateTime(temp.Substring(0, 4).ToInt(), temp.Substring(4, 2).ToInt(), temp.Substring(6, 2).ToInt());
                }
                else
                    return DateTime.TryParse(data.ToString(), out defaultValue) ? defaultValue : DateTime.MinValue;
            }
            catch { return DateTime.MinValue; }

        }
        /// <summary>
        /// 所有接口的基类(object)转日期变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static DateTime? ToDateOrNull(this object data)
        {
            try
            {
                // Follows the same rules as ToDate, but null input, unparsable text and
                // out-of-range digit slices all give null instead of MinValue, so callers can tell
                // a failed parse from a real minimum date.
                if (data == null) return null;
                DateTime defaultValue;
                if (Regex.IsMatch(data.ToStringExt(), @"^\d{8}$"))
                {
                    string temp = data.ToStringExt();
                    return new DateTime(temp.Substring(0, 4).ToInt(), temp.Substring(4, 2).ToInt(), temp.Substring(6, 2).ToInt());
                }
                else
                    return DateTime.TryParse(data.ToString(), out defaultValue) ? defaultValue : (DateTime?)null;
            }
            catch { return null; }
        }

        /// <summary>
        /// 所有接口的基类(object)转日期变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static DateTime ToDateTime(this object data)
        {
            try
            {
                if (data == null) return DateTime.MinValue;
                DateTime defaultValue;
                // Exactly fourteen digits are read as yyyyMMddHHmmss and sliced at 0, 4, 6, 8, 10
                // and 12. An invalid slice such as hour 24 throws inside the constructor and ends
                // as MinValue. An eight-digit string gets no special handling here and goes to
                // TryParse.
                if (Regex.IsMatch(data.ToStringExt(), @"^\d{14}$"))
                {
                    string temp = data.ToStringExt();
                    return new DateTime(temp.Substring(0, 4).ToInt(), temp.Substring(4, 2).ToInt(), temp.Substring(6, 2).ToInt(), temp.Substring(8, 2).ToInt(), temp.Substring(10, 2).ToInt(), temp.Substring(12, 2).ToInt());
                }
                else
                    return DateTime.TryParse(data.ToString(), out defaultValue) ? defaultValue : DateTime.MinValue;
            }
            catch { return DateTime.MinValue; }

        }
        /// <summary>
        /// 所有接口的基类(object)转日期变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static DateTime? ToDateTimeOrNull(this object data)
        {
            try
            {
                // Nullable form of ToDateTime with the same fourteen-digit rule; every failure
                // path returns null.
                if (data == null) return null;
                DateTime defaultValue;
                if (Regex.IsMatch(data.ToStringExt(), @"^\d{14}$"))
                {
                    string temp = data.ToStringExt();
                    return new DateTime(temp.Substring(0, 4).ToInt(), temp.Substring(4, 2).ToInt(), temp.Substring(6, 2).ToInt(), temp.Substring(8, 2).ToInt(), temp.Substring(10, 2).ToInt(), temp.Substring(12, 2).ToInt());
                }
                else
                    return DateTime.TryParse(data.ToString(), out defaultValue) ? defaultValue : (DateTime?)null;
            }
            catch { return null; }
        }

        #endregion

        #region 任意类型到布尔型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转布尔变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static bool ToBool(this object data)
        {
            ///设置默认值为false
            bool defaultValue = false;

            // bool.TryParse accepts only True or False, ignoring case and surrounding white space,
            // so 1, yes or Y all give false; on failure the out value is set to false.
            if (data == null)
            {
                return defaultValue;
            }
            bool.TryParse(data.ToString(), out defaultValue);

            return defaultValue;
        }
        /// <summary>
        /// 所有接口的基类(object)转布尔变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static bool? ToBoolWithNull(this object data)
        {
            ///设置默认值为false
            bool defaultValue = false;

            if (data == null)
            {
                return null;
            }
            // Unlike ToBool, text that is not True or False gives null, so 1 yields null rather
            // than false.
            if (bool.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return null;
            }

        }
        #endregion

        #region 任意类型到decimal型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转decimal变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static decimal ToDecimal(this object data)
        {
            // decimal.TryParse uses the current culture, so the decimal and group separators
            // depend on the thread's culture. Text like abc, or a value beyond the decimal range,
            // returns 0.
            decimal defaultValue = 0;

            if (data == null)
            {
                return defaultValue;
            }
            else if (decimal.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return decimal.Zero;
            }
        }
        /// <summary>
        /// 所有接口的基类(object)转decimal变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static decimal? ToDecimalWithNull(this object data)
        {
            // Null input and unparsable text both give null, so an empty cell and a literal 0 stay
            // distinguishable.
            decimal defaultValue = 0;

            if (data == null)
            {
                return null;
            }
            else if (decimal.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 任意类型到float型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转float变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static float ToFloat(this object data)
        {
            // On failure float.TryParse sets the out value to 0, so the result can be returned
            // without checking whether the parse succeeded.
            float defaultValue = 0;

            if (data == null)
            {
                return defaultValue;
            }
            else
                float.TryParse(data.ToString(), out defaultValue);
            return defaultValue;

        }
        /// <summary>
        /// 所有接口的基类(object)转float变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static float? ToFloatWithNull(this object data)
        {
            // Returns null for null or unparsable text. A float keeps only about seven significant
            // digits, so long numeric strings lose precision.
            float defaultValue = 0;

            if (data == null)
            {
                return null;
            }
            else if (float.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 任意类型到double型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转double变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static double ToDouble(this object data)
        {
            // Parses with the current culture; any failure, including an empty string, returns 0.
            double defaultValue = 0;

            if (data == null)
            {
                return defaultValue;
            }
            else if (double.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 所有接口的基类(object)转double变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static double? ToDoubleWithNull(this object data)
        {
            double defaultValue = 0;

            if (data == null)
            {
                return null;
            }
            else if (double.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 任意类型到long型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转long变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static long ToInt64(this object data)
        {
            // long.TryParse uses integer style, so 12.5 or 1e3 fail and return 0, as does a value
            // outside the long range.
            long defaultValue = 0;

            if (data == null)
            {
                return defaultValue;
            }
            else if (long.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 所有接口的基类(object)转long变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static long? ToInt64WithNull(this object data)
        {
            long defaultValue = 0;

            if (data == null)
            {
                return null;
            }
            else if (long.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 任意类型到int型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转int变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static int ToInt(this object data)
        {
            // Parses integers only, so 12.5 returns 0, and 3000000000 is beyond the int range and
            // also returns 0. Leading and trailing white space and a leading sign are accepted.
            int defaultValue = 0;

            if (data == null)
            {
                return defaultValue;
            }
            else if (int.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
                return 0;
        }

        /// <summary>
        /// 所有接口的基类(object)转int变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static int? ToIntWithNull(this object data)
        {
            // Returns null for null input or any text that int.TryParse rejects; the date methods
            // use the non-nullable ToInt instead.
            if (data == null)
            {
                return null;
            }
            else
            {
                int defaultValue;
                return int.TryParse(data.ToString(), out defaultValue) ? defaultValue : (int?)null;
            }
        }
        #endregion

        #region 任意类型到int16型的转换扩展

        /// <summary>
        /// 所有接口的基类(object)转short变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static short ToInt16(this object data)
        {
            // A short holds -32768 to 32767, so 40000 returns 0, the same as non-numeric text.
            short defaultValue = 0;

            if (data == null)
            {
                return defaultValue;
            }
            else if (short.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
                return 0;
        }

        /// <summary>
        /// 所有接口的基类(object)转short变量类型
        /// </summary>
        /// <param name="data">object.to(类型)基础扩展</param>
        /// <returns></returns>
        public static short? ToInt16WithNull(this object data)
        {
            // Uses the same range as ToInt16, but an out-of-range or non-numeric value gives null.
            short defaultValue = 0;

            if (data == null)
            {
                return null;
            }
            else if (short.TryParse(data.ToString(), out defaultValue))
            {
                return defaultValue;
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// object是否为数字型
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool IsNumeric(this object o)
        {
            // Null and the empty string are rejected before the regex runs.
            if (o == null || o.ToString() == "")
                return false;

            string str = o.ToString();
            // Accepts only an optional leading minus followed by ASCII digits, with no length
            // limit. So 1.5, +3 and " 7" are false, while a twenty-digit string is true even
            // though ToInt64 would return 0 for it.
            Regex reg = new Regex(@"^-?[0-9]+$");

            return reg.IsMatch(str);
        }

    }
}
