/*
 * Small string helpers for labels that end in a number: checking letter case, stripping trailing
 * digits and splitting text around its last or first run of digits.
 */
using System;
using System.Linq;
using System.Text;

namespace lorlaVik
{
    public static class Strs
    {
        /// <summary>
        /// 判断是否全部是大写。
        /// </summary>
        /// <param name="input">字符串</param>
        /// <returns></returns>
        public static bool IsAllUpper(string input)
        {
            // Only letters are tested, so digits and symbols are ignored: "A1-B" and the empty
            // string give true, while "A1b" gives false.
            for (int i = 0; i < input.Length; i++)
            {
                if (Char.IsLetter(input[i]) && !Char.IsUpper(input[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 去除结尾的数字
        /// 如：C8的红点-10  返回C8的红点-
        /// </summary>
        /// <param name="text">字符</param>
        /// <returns></returns>
        public static string NumberTrim(string text)
        {
            // Only ASCII 0-9 are trimmed, and only from the end: "A12B3" becomes "A12B".
            char[] charsToTrim = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            return text.TrimEnd(charsToTrim);
        }

        /// <summary>
        /// 获取最后一段数字及其后面的字符。
        /// 如：11  返回11
        ///     A11B 返回11B
        /// </summary>
        /// <param name="text">字符</param>
        /// <returns></returns>
        public static string GetIncrement(string text)
        {
            // Text with no numeric character comes back unchanged.
            if (text.Where(n => Char.IsNumber(n)).Count() == 0)
            {
                return text;
            }
            // Working on the reversed text, the code takes the trailing non-digits, then the digit
            // run just before them, and reverses the result back. For "A1B2C", the reversed text
            // "C2B1A" gives "C" and "2", so the result is "2C".
            var reversed = new string(text.Reverse().ToArray());

            var str = new string(reversed.TakeWhile(n => !Char.IsNumber(n)).ToArray());
            var num = new string(reversed.Skip(str.Length).TakeWhile(n => Char.IsNumber(n)).ToArray());

            StringBuilder sb = new StringBuilder();
            sb.Append(str); sb.Append(num);
            return new string(sb.ToString().Reverse().ToArray());
        }

        /// <summary>
        /// 获取第一个数字前面的字符串。
        /// 如：11 返回 空
        ///     A11 返回 A
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string GetNoneIncrement(string text)
        {
            if (text.Where(n => Char.IsNumber(n)).Count() == 0)
            {
                return text;
            }
            // Char.IsNumber also accepts non-ASCII numeric characters, so this split can differ
            // from NumberTrim's 0-9 set.
            return new string(text.TakeWhile(n => !Char.IsNumber(n)).ToArray());
        }
    }
}
