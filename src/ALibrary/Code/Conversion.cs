/*
 * Provides static text and number helpers: removing combining accent marks, showing a byte count
 * in GB, MB or KB, and converting longs to and from base-36 and base-62 strings that share one
 * digit alphabet. The encoders produce digits least significant first, and the decoders expect
 * them that way, so both depend on the private Reverse helper to flip the order.
 */
namespace ALibrary.Code
{ 
    using System;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    class Conversion
    {

        /// <summary>
        /// Digit alphabet shared by both bases. Base 36 uses only the first 36 characters (digits
        /// and lowercase letters), which is why base36decode lowercases its input first.
        /// </summary>
        private static string clist = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public static string RemoveDiacritics(string s)
        {
            string normalizedString = s.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                char c = normalizedString[i];
                // FormD splits a letter such as é into e plus a combining mark, so skipping
                // NonSpacingMark characters keeps only the e.
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);
            }

            return stringBuilder.ToString();
        }

        public static string GetFileSizeText(long aBytes)
        {
            decimal size = Convert.ToDecimal(aBytes);
            decimal ret = size / 1024 / 1024 / 1024;
            string unit = "GB";
            // Example: 5,000,000 bytes is about 0.0047 GB, which truncates to 0, so it falls
            // through to 4.77 MB. Anything under 1 MB ends in KB, so 512 bytes shows as 0.5 KB.
            if (Math.Truncate(ret) == 0)
            {
                ret = size / 1024 / 1024;
                unit = "MB";
            }
            if (Math.Truncate(ret) == 0)
            {
                ret = size / 1024;
                unit = "KB";
            }
            return string.Format("{0:0.0#}", ret) + " " + unit;
        }


        public static long base36decode(string inputString)
        {
            inputString = Reverse(inputString.ToLower());
            long decoded = 0;
            int iterator = 0;
            foreach (char c in inputString)
            {
                // After reversal, position i weights its digit by 36^i. For example, "10" becomes
                // "01", giving 0*1 + 1*36 = 36.
                decoded += clist.IndexOf(c) * (long)Math.Pow(36, iterator);
                iterator++;
            }
            return decoded;
        }

        public static string base36encode(long inputNumber)
        {
            char[] clistarr = clist.ToCharArray();
            var result = new StringBuilder();
            // An input of 0 never enters the loop, so it encodes to an empty string.
            while (inputNumber != 0)
            {
                result.Append(clistarr[inputNumber % 36]);
                inputNumber /= 36;
            }
            return Reverse(result.ToString());
        }

        public static long base62decode(string inputString)
        {
            inputString = Reverse(inputString);
            long decoded = 0;
            int iterator = 0;
            foreach (char c in inputString)
            {
                // Case matters here because there is no lowercasing: 'a' is 10 and 'A' is 36.
                decoded += clist.IndexOf(c) * (long)Math.Pow(62, iterator);
                iterator++;
            }
            return decoded;
        }

        public static string base62encode(long inputNumber)
        {
            char[] clistarr = clist.ToCharArray();
            var result = new StringBuilder();
            while (inputNumber != 0)
            {
                result.Append(clistarr[inputNumber % 62]);
                inputNumber /= 62;
            }
            return Reverse(result.ToString());
        }

        /// <summary>
        /// Pushes each character onto a stack and pops them back, which reverses their order.
        /// </summary>
        private static string Reverse(string input)
        {
            var inputChars = new Stack<char>();
            foreach (var c in input)
            {
                inputChars.Push(c);
            }
            var reversed = new StringBuilder();
            while (inputChars.Count > 0)
            {
                reversed.Append(inputChars.Pop());
            }
            return reversed.ToString();
        }
    }
}
