// Replacement for the ArabicSupport library (ArabicFixer.Fix). Real Arabic reshaping (joining letters
// into their initial/medial/final glyph forms) is not done here: letters keep their plain forms. What it
// does: a text without Arabic or Hebrew letters comes back unchanged; a text with them is turned into
// left-to-right display order (the right-to-left runs reversed, runs of Latin letters and digits and
// "{...}" placeholders kept as they read, brackets mirrored), without harakat unless showTashkeel, with
// Arabic-Indic digits if useHinduNumbers.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(str) || !HasRightToLeft(str))
            {
                return str;
            }

            // Cut the text into chunks: each placeholder, each run of left-to-right characters, and
            // each other character alone; then lay the chunks out in reverse.
            List<string> chunks = new List<string>();
            int i = 0;
            while (i < str.Length)
            {
                char c = str[i];
                if (c == '{')
                {
                    int close = str.IndexOf('}', i + 1);
                    if (close > i)
                    {
                        chunks.Add(str.Substring(i, close - i + 1));
                        i = close + 1;
                        continue;
                    }
                }
                if (IsLeftToRight(c))
                {
                    int start = i;
                    while (i < str.Length && IsLeftToRight(str[i]))
                    {
                        i++;
                    }
                    chunks.Add(Digits(str.Substring(start, i - start), useHinduNumbers));
                    continue;
                }
                if (!showTashkeel && IsTashkeel(c))
                {
                    i++;
                    continue;
                }
                chunks.Add(Mirror(c).ToString());
                i++;
            }

            StringBuilder result = new StringBuilder(str.Length);
            for (int k = chunks.Count - 1; k >= 0; k--)
            {
                result.Append(chunks[k]);
            }
            return result.ToString();
        }

        private static bool HasRightToLeft(string str)
        {
            foreach (char c in str)
            {
                if (IsRightToLeft(c))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsRightToLeft(char c)
        {
            return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
        }

        private static bool IsLeftToRight(char c)
        {
            return char.IsLetterOrDigit(c) && !IsRightToLeft(c);
        }

        private static bool IsTashkeel(char c)
        {
            return (c >= '\u064B' && c <= '\u0652') || c == '\u0670';
        }

        private static char Mirror(char c)
        {
            switch (c)
            {
                case '(': return ')';
                case ')': return '(';
                case '[': return ']';
                case ']': return '[';
                case '<': return '>';
                case '>': return '<';
                default: return c;
            }
        }

        private static string Digits(string run, bool hindu)
        {
            if (!hindu)
            {
                return run;
            }
            StringBuilder result = new StringBuilder(run.Length);
            foreach (char c in run)
            {
                result.Append(c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }
            return result.ToString();
        }
    }
}
