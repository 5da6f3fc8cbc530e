// Tokens of the licence scheme. Withheld: the string table AVideoBrowser.Data.DataCrypted.txt
// (registry keys and licence texts) is hidden by its owner and is not part of this project, so
// DecryptCode decodes nothing.
using System;
using System.Collections.Generic;

namespace ALibrary.Code
{
    class KeyGen
    {
        /// <summary>
        /// The date's token: its ticks in base 62.
        /// </summary>
        public static string EncryptDate(DateTime ADate)
        {
            return Conversion.base62encode(ADate.Ticks);
        }

        public static void DecryptCode(string ACode, ref List<string> AList)
        {
            throw new NotSupportedException("The string table AVideoBrowser.Data.DataCrypted.txt is not part of this project");
        }
    }
}
