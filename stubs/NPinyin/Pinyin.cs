// Stand-in for NPinyin (not served here): only the member this project calls. It holds no pinyin
// table, so the text is returned as it is: letters and digits pass through, Chinese characters are not
// transliterated.
namespace NPinyin
{
    /// <summary>
    /// Pinyin of Chinese text.
    /// </summary>
    public static class Pinyin
    {
        /// <summary>
        /// Returns <paramref name="str"/> as it is (the stand-in has no pinyin table).
        /// </summary>
        public static string GetPinyin(string str)
        {
            return str;
        }
    }
}
