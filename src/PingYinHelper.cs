using System.Text;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Pinyin initials, used to index students by letter.
    /// </summary>
    public static class PingYinHelper
    {
        /// <summary>
        /// GB2312 orders its common characters by pinyin: each letter starts at the code of its
        /// first character (I, U and V start no syllable) and the last letter ends at 55289.
        /// </summary>
        private static readonly int[] letterStarts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481 };
        private const string letters = "ABCDEFGHJKLMNOPQRSTWXYZ";
        private const int lastCode = 55289;

        /// <summary>
        /// The first letter of the pinyin of each Chinese character of text; any other character
        /// is kept as it is.
        /// </summary>
        public static string GetFirstSpell(string text)
        {
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            StringBuilder spell = new StringBuilder();
            foreach (char c in text)
            {
                byte[] bytes = gb2312.GetBytes(c.ToString());
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                int index = letterStarts.Length - 1;
                while (index >= 0 && code < letterStarts[index])
                {
                    index--;
                }
                spell.Append(index >= 0 && code <= lastCode ? letters[index] : c);
            }
            return spell.ToString();
        }
    }
}
