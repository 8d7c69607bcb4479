using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalritor
{
    /// <summary>
    /// Nickname filtering helpers, written as string extension methods.
    /// </summary>
    public static class Badwords
    {
        public static string CleanNickname(this string txt)
        {
            // Separators and quotes are stripped on top of what Clean removes.
            txt = Regex.Replace(txt, "(~|,|\"|'|\n|<|>)", string.Empty);
            return txt.Clean();
        }

        public static string VisibleNickname(this string txt)
        {
            txt = removeDuplicates(txt.ToCharArray(), ' ');
            // Names with fewer than three ASCII letters or digits get bracketed so they stay
            // visible.
            if (txt.CountAlphaNumeric() < 3)
            {
                txt = @">[[ " + txt + @" ]]<";
            }

            return txt;
        }

        static string alphaNumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static int CountAlphaNumeric(this string txt)
        {
            int c = 0;
            foreach (char s in txt)
            {
                if (alphaNumerics.Contains(s))
                {
                    c++;
                }
            }

            return c;
        }

        static string removeDuplicates(char[] chars, char letter)
        {
            int length = chars.Length;
            if (length < 2)
            {
                return new string(chars);
            }

            int srcIdx = 0;

            // Compacts in place: a space following a kept space is dropped, so "a   b" becomes "a
            // b".
            for (int idx = 1; idx < length; idx++)
            {
                if (chars[srcIdx] != letter || chars[srcIdx] != chars[idx])
                {
                    chars[++srcIdx] = chars[idx];
                }
            }

            var tmp = new char[srcIdx + 1];
            System.Array.Copy(chars, 0, tmp, 0, srcIdx + 1);

            return new string(tmp);
        }

        public static string Clean(this string txt, string replaceWith = "")
        {
            txt = Regex.Replace(txt, "(~|\n|<|>)", string.Empty);

            string txt2 = Regex.Replace(txt, @"[^a-zA-Z0-9 ]", string.Empty);
            // Drops each third and later repeat of a character, so "aaab" becomes "aab".
            txt2 = Regex.Replace(txt2, @"(.)(?<=\1\1\1)", string.Empty);
            txt2 = Regex.Replace(txt2, "1", "i");
            txt2 = Regex.Replace(txt2, "3", "e");
            txt2 = Regex.Replace(txt2, " ", string.Empty);
            txt2 = Regex.Replace(txt2, "\".", string.Empty);

            string test = Regex.Replace(
                txt2, Game.badWords, string.Empty,
                RegexOptions.IgnoreCase);
            // A length change means Game.badWords matched; the masked result is built from the
            // stripped text.
            if (test.Length != txt2.Length)
            {
                return Regex.Replace(
                    txt2, Game.badWordsRemovePortion, " " + replaceWith + " ",
                    RegexOptions.IgnoreCase);
            }
            else
            {
                // Without a match the text keeps its punctuation and spaces.
                return txt;
            }
        }
    }
}
