using System;
using System.Globalization;
using System.Text;

namespace ADMIN
{
    /// <summary>
    /// Small text helpers ("procki") shared by the controller's settings code.
    /// </summary>
    public static class PROCKI
    {
        // Znak ucieczki dla StringFromNonPrintingChars / StringToNonPrintingChars.
        const char ESC = '\\';

        /// <summary>
        /// Upper-case hex, e.g. 10 -&gt; "A"; with withZero always two digits, e.g. 1 -&gt; "01".
        /// </summary>
        public static string byteToHEX(byte b, bool withZero)
        {
            return b.ToString(withZero ? "X2" : "X");
        }

        public static string removeBeginSpaces(string s)
        {
            return s.TrimStart();
        }

        public static string removeEndSpaces(string s)
        {
            return s.TrimEnd();
        }

        /// <summary>
        /// The parts between separators; empty parts are left out.
        /// </summary>
        public static string[] Split(string s, string sep)
        {
            return s.Split(new string[] { sep }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Replaces '.' with the decimal separator of the current culture, so TryParse reads it.
        /// </summary>
        public static string ConvDotToDecimalSep(string s)
        {
            return s.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }

        /// <summary>
        /// Each UTF-16 unit as four upper-case hex digits, e.g. "Mł" -&gt; "004D0142".
        /// </summary>
        public static string UTF_TO_UCS2(string s)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in s)
                sb.Append(((int)c).ToString("X4"));

            return sb.ToString();
        }

        /// <summary>
        /// The inverse of UTF_TO_UCS2. Throws FormatException when the text is not whole groups of
        /// four hex digits.
        /// </summary>
        public static string UCS2_TO_UTF(string s)
        {
            if (s.Length % 4 != 0)
                throw new FormatException("UCS2: length is not a multiple of 4");

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < s.Length; i += 4)
                sb.Append((char)ushort.Parse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier));

            return sb.ToString();
        }

        /// <summary>
        /// Makes the text one printable line: every character below 32 and the escape character
        /// itself become ESC and two hex digits, e.g. "\r\n" -&gt; "\0D\0A".
        /// </summary>
        public static string StringFromNonPrintingChars(string s)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in s)
                if (c < 32 || c == ESC)
                    sb.Append(ESC).Append(byteToHEX((byte)c, true));
                else
                    sb.Append(c);

            return sb.ToString();
        }

        /// <summary>
        /// Undoes StringFromNonPrintingChars.
        /// </summary>
        public static string StringToNonPrintingChars(string s)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < s.Length; i++)
                if (s[i] == ESC && i + 2 < s.Length)
                {
                    sb.Append((char)byte.Parse(s.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier));
                    i += 2;
                }
                else
                    sb.Append(s[i]);

            return sb.ToString();
        }
    }
}
