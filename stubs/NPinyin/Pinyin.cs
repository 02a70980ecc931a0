// Stand-in for NPinyin (not served here): only the member this project calls. The pinyin comes
// from the served ICU4N transliterator "Han-Latin; Latin-ASCII", one syllable per character,
// separated by spaces and without tone marks.
using ICU4N.Text;

namespace NPinyin
{
    /// <summary>
    /// Pinyin of Chinese text.
    /// </summary>
    public static class Pinyin
    {
        private static readonly Transliterator HanToAscii = Transliterator.GetInstance("Han-Latin; Latin-ASCII");

        /// <summary>
        /// Returns the pinyin of <paramref name="str"/>; letters and digits pass through.
        /// </summary>
        public static string GetPinyin(string str)
        {
            return HanToAscii.Transliterate(str);
        }
    }
}
