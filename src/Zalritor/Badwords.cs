/*
 * String extension helpers for nicknames: CleanNickname strips some punctuation, then Clean
 * normalizes a copy (letters, digits, repeats capped at two, 1→i, 3→e, spaces removed) and tests
 * it against Game.badWords. VisibleNickname separately collapses space runs and brackets names
 * with few letters or digits.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalritor
{
    public static class Badwords
    {
        public static string CleanNickname(this string txt)
        {
            txt = Regex.Replace(txt, "(~|,|\"|'|\n|<|>)", string.Empty);
            return txt.Clean();
        }

        public static string VisibleNickname(this string txt)
        {
            // Only space runs collapse, so "a   b" becomes "a b".
            txt = removeDuplicates(txt.ToCharArray(), ' ');
            // A name with fewer than three ASCII letters or digits, such as "!?", becomes ">[[ !?
            // ]]<".
            if (txt.CountAlphaNumeric() < 3)
            {
                txt = @">[[ " + txt + @" ]]<";
            }

            return txt;
        }

        static string alphaNumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static int CountAlphaNumeric(this string txt)
        {
            int count = 0;
            foreach (char ch in txt)
            {
                if (alphaNumerics.Contains(ch))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Overwrites chars in place and returns the prefix up to lastKept; a character is skipped
        /// only when it and the last kept one both equal letter.
        /// </summary>
        static string removeDuplicates(char[] chars, char letter)
        {
            int length = chars.Length;
            if (length < 2)
            {
                return new string(chars);
            }

            int lastKept = 0;

            for (int idx = 1; idx < length; idx++)
            {
                if (chars[lastKept] != letter || chars[lastKept] != chars[idx])
                {
                    chars[++lastKept] = chars[idx];
                }
            }

            var compacted = new char[lastKept + 1];
            System.Array.Copy(chars, 0, compacted, 0, lastKept + 1);

            return new string(compacted);
        }

        public static string Clean(this string txt, string replaceWith = "")
        {
            txt = Regex.Replace(txt, "(~|\n|<|>)", string.Empty);

            string stripped = Regex.Replace(txt, @"[^a-zA-Z0-9 ]", string.Empty);
            // Removes each character that completes three identical in a row, so "aaaa" becomes
            // "aa".
            stripped = Regex.Replace(stripped, @"(.)(?<=\1\1\1)", string.Empty);
            stripped = Regex.Replace(stripped, "1", "i");
            stripped = Regex.Replace(stripped, "3", "e");
            stripped = Regex.Replace(stripped, " ", string.Empty);
            stripped = Regex.Replace(stripped, "\".", string.Empty);

            string withoutBadWords = Regex.Replace(
                stripped, Game.badWords, string.Empty,
                RegexOptions.IgnoreCase);
            // A length change means Game.badWords matched somewhere in the normalized text.
            if (withoutBadWords.Length != stripped.Length)
            {
                // Returns the normalized text, not txt, with matches of the removal pattern
                // replaced.
                return Regex.Replace(
                    stripped, Game.badWordsRemovePortion, " " + replaceWith + " ",
                    RegexOptions.IgnoreCase);
            }
            else
            {
                // Without a match, the input comes back with only the first removal applied.
                return txt;
            }
        }
    }
}
