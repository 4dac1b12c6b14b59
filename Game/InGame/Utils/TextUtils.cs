/*
 * Provides string helpers: character stripping, rendering of sequences and dictionaries as text,
 * template matching, and parsing of separated names into enum bit flags. The many ParseFlags
 * overloads fill in defaults and funnel into the one that takes a token sequence and a transform.
 * String inputs are first stripped of non-separator whitespace and then split into those tokens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Common;

namespace InGame.Utils
{
    public static class TextUtils
    {
        public static String Identity(String s)
        {
            return s;
        }

        /// <summary>
        /// Copies the kept characters into a buffer the length of the input, with j counting them.
        /// For example, "a b\tc" with ' ' and '\t' gives "abc"; null input is returned as null.
        /// </summary>
        public static String RemoveChars(this String s, params Char[] chars)
        {
            if (s == null)
                return s;

            int len = s.Length;
            Char[] newchars = new Char[len];

            int j = 0;
            for (int i = 0; i < len; ++i)
            {
                Char c = s[i];
                if (!chars.Contains(c))
                    newchars[j++] = c;
            }

            return new String(newchars, 0, j);
        }

        public static String RemoveUnquotedCharacters(this String input, String chars = " \n\t\r", String quote = "\"")
        {
            // Each match is either a lazily quoted run or a run of characters outside the set, and
            // the matches are joined. Set characters outside quotes are therefore never matched,
            // so `a "b c" d` becomes `a"b c"d`. chars goes inside a regex character class and
            // quote goes in as-is, so both are read as regex syntax.
            var pattern = "(?:" + quote + ".*?" + quote + ")|(?:[^" + chars + "]*)";

            // Would read better as two lines, but hey
            return Regex.Matches(input, pattern)
                .Cast<Match>()
                .Select(m => m.Value)
                .Reduce((s1, s2) => s1 + s2);
        }

        /// <summary>
        /// Whitespace that is not a separator is stripped before splitting, so "A, B" and "A,B" both give tokens A and B.
        /// </summary>
        public static int ParseFlags<T>(String source, Char[] separators, Func<String, String> transformTokens, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            source = source.RemoveChars(new[] { ' ', '\n', '\r', '\t' }.Where(c => separators == null || !separators.Contains(c)).ToArray());
            // This path passes ignoreMisses as false, so every unknown token logs a warning.
            return ParseFlags<T>(source.Split(separators), transformTokens, false, failOnMiss);
        }

        public static int ParseFlags<T>(IEnumerable<String> source, bool ignoreMisses = false, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            return ParseFlags<T>(source, TextUtils.Identity, ignoreMisses, failOnMiss);
        }


        /// <summary>
        /// Joins matched enum values with bitwise OR. For example, with an enum {A=1, B=2, C=4} and
        /// tokens "A" and "C", the result is 5.
        /// </summary>
        public static int ParseFlags<T>(IEnumerable<String> source, Func<String, String> transformTokens, bool ignoreMisses = false, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException("ParseFlags expected an enumerated type, got " + typeof(T) + ".");

            Int32 result = 0;

            var values = Enum.GetValues(enumType);

            // Enum.GetNames and Enum.GetValues list members in the same order, so a position found
            // in names picks the matching entry in values.
            var names = Enum.GetNames(enumType).ToList();

            // Null or empty tokens are skipped, which absorbs the blanks that adjacent separators
            // produce, as in "A,,B".
            foreach (String s in source.Where(s => !String.IsNullOrEmpty(s)))
            {
                String trans = transformTokens(s);

                // Matching is exact and case-sensitive against the transformed token, so any
                // normalisation such as FirstCaps must happen in transformTokens.
                int index = names.IndexOf(trans);

                if (index < 0)
                {
                    if (!ignoreMisses)
                        Logger.LogWarning(String.Format("Unknown enum flag {1} (from {0})", s, trans));

                    // When failOnMiss is given, that value is returned at once and flags collected
                    // so far are discarded; otherwise the unknown token is simply skipped.
                    if (failOnMiss != null)
                        return (int)failOnMiss;
                    else
                        continue;
                }

                result |= (int)values.GetValue(index);
            }

            return result;
        }

        public static int ParseFlags<T>(IEnumerable<String> source, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            return ParseFlags<T>(source, TextUtils.Identity, false, failOnMiss);
        }

        public static int ParseFlags<T>(String source, Func<String, String> transformTokens, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            // The default separators include a space, so spaces are kept and split on instead of
            // being stripped.
            return ParseFlags<T>(source, new[] { ',', '|', ';', ' ' }, transformTokens, failOnMiss);
        }

        public static int ParseFlags<T>(String source, Char[] separators, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            return ParseFlags<T>(source, separators, TextUtils.Identity, failOnMiss);
        }

        public static int ParseFlags<T>(String source, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            return ParseFlags<T>(source, new[] { ',', '|', ';', ' ' }, TextUtils.Identity, failOnMiss);
        }

        // Format an enumerable object into a string
        public static String Format<T>(this IEnumerable<T> list, String open = "{", String close = "}", String separator = ", ")
        {
            return list.FormatConvert(t => t.ToString(), open, close, separator);
        }

        /// <summary>
        /// Produces open, the converted items joined by separator, then close. For example, [1, 2,
        /// 3] gives "{1, 2, 3}", while an empty sequence returns onEmpty, which defaults to "{}".
        /// </summary>
        public static String FormatConvert<T>(this IEnumerable<T> list, Func<T, String> f, String open = "{", String close = "}", String separator = ", ", String onEmpty = null)
        {
            if (onEmpty == null)
                onEmpty = open + close;

            String r = open;

            using (IEnumerator<T> iterator = list.GetEnumerator())
            {
                // The first item is written without a leading separator, and every later item gets
                // one.
                if (iterator.MoveNext())
                    r += f(iterator.Current);
                else
                    return onEmpty;

                while (iterator.MoveNext())
                    r += separator + f(iterator.Current);
            }
            r += close;

            return r;
        }

        public static bool IsNumber(this Char c)
        {
            // Accepts only ASCII '0' to '9', unlike Char.IsDigit, which also accepts other Unicode
            // digits.
            return '0' <= c && c <= '9';
        }

        /// <summary>
        /// Does the same as FormatConvert for sequences that are not generic, with each item passed
        /// to f as an object.
        /// </summary>
        public static String FormatNonGeneric(this IEnumerable list, Func<Object, String> f, String open = "{", String close = "}", String separator = ", ", String onEmpty = null)
        {
            if (onEmpty == null)
                onEmpty = open + close;

            String r = open;

            IEnumerator iterator = list.GetEnumerator();

            if (iterator.MoveNext())
                r += f(iterator.Current);
            else
                return onEmpty;

            while (iterator.MoveNext())
                r += separator + f(iterator.Current);

            r += close;

            return r;
        }

        // test whether a particular string matches a format. If it does return a dictionary mapping format
        // entries to respective values
        public static Dictionary<int, String> ScanFormat(String template, String str)
        {

            // Placeholder numbers are recorded in order of appearance, so capture group i belongs
            // to indices[i - 1]. For example, "Score: {0} of {1}" against "Score: 3 of 5" yields
            // {0: "3", 1: "5"}.
            List<int> indices = new List<int>();
            Match m;

            for (m = Regex.Match(template, @"\{[0-9]+\}"); m.Success; m = m.NextMatch())
                indices.Add(int.Parse(m.Value.Substring(1, m.Value.Length - 2)));

            // Escapes regex metacharacters in the literal text so it matches literally; braces are
            // left alone so the placeholders can still be found next.
            template = Regex.Replace(template, @"[\\\^\$\.\|\?\*\+\(\)]", c => "\\" + c.Value);
            // Each placeholder becomes a lazy capture group, and the pattern is anchored at both
            // ends so the whole string must fit.
            var pattern = @"^" + Regex.Replace(template, @"\{[0-9]+\}", "(.*?)") + "$";

            Regex reggie = new Regex(pattern);
            Match match = reggie.Match(str);

            Dictionary<int, String> state = new Dictionary<int, String>();

            // A repeated placeholder number keeps its last capture, so "{0}-{0}" stores the second
            // group.
            for (int i = 1; i < match.Groups.Count; i++)
                state[indices[i - 1]] = match.Groups[i].Value;

            return state;
        }

        public static String FormatDictionary<K, V>(Dictionary<K, V> dictionary)
        {
            String r = "{";
            foreach (KeyValuePair<K, V> pair in dictionary)
            {
                r += String.Format("({0}: {1}) ", pair.Key, pair.Value);
            }

            // Every pair is written with a trailing space, and TrimEnd removes the final one. For
            // example, {a: 1, b: 2} gives "{(a: 1) (b: 2)}", and an empty dictionary gives "{}".
            return r.TrimEnd() + "}";
        }

        public static String FormatDictionary<K, V>(Dictionary<K, V> dictionary, Func<K, String> fk, Func<V, String> fv)
        {
            String r = "{";
            foreach (KeyValuePair<K, V> pair in dictionary)
            {
                r += string.Format("({0}: {1}) ", fk(pair.Key), fv(pair.Value));
            }

            return r.TrimEnd() + "}";
        }


        public static String FirstCaps(String src)
        {
            if (!String.IsNullOrEmpty(src))
            {
                char[] charArray = src.ToCharArray();
                // Only the first character is upper-cased using the invariant culture; the rest of
                // the string is left as it is.
                charArray[0] = System.Char.ToUpperInvariant(charArray[0]);
                return new String(charArray);
            }

            return src;
        }

        public static int ParseEnum<T>(String source, bool ignoreMiss = true, int? failOnMiss = null)
            where T : struct, IConvertible
        {
            // No separator splitting or whitespace removal happens here. ignoreMiss defaults to
            // true, so an unknown name is not logged.
            return ParseFlags<T>(source.AsSingleElement(), TextUtils.Identity, ignoreMiss, failOnMiss);
        }
    }
}
