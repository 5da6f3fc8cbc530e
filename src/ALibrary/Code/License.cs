// The licence scheme. Withheld: the key that signs licences is not part of this project, so no
// licence is ever accepted and the add-in stays unregistered; the trial days are counted as usual.
using System;
using System.IO;

namespace ALibrary.Code
{
    static class License
    {
        private const int TrialDays = 30;
        private static int _Days;

        public static bool IsRegistered { get { return false; } }
        public static bool IsRevoked { get { return false; } }
        public static string Username { get { return ""; } }
        public static string Email { get { return ""; } }
        public static string TypeLic { get { return ""; } }

        /// <summary>
        /// Trial days left, set by SetDaysRun.
        /// </summary>
        public static int Days { get { return _Days; } }

        /// <summary>
        /// Text of the named manifest resource of the add-in's assembly, "" when there is none.
        /// </summary>
        public static string GetFromResources(string AName)
        {
            Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(AName);
            if (stream == null)
                return "";
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Reads the licence file, when one is given, into ASerial, then refuses the licence: the
        /// result is the reason, or the read error.
        /// </summary>
        public static string ReadLicense(string AFile, ref string ASerial, string AProduct, string ACode)
        {
            if (AFile != "")
            {
                try
                {
                    ASerial = File.ReadAllText(AFile);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
            return "No valid licence for " + AProduct + ": the key that signs licences is not part of this project";
        }

        /// <summary>
        /// The trial starts at the earlier of the dates in AKeyToken and ASerialCode (KeyGen tokens,
        /// "" for today). AKeyToken becomes the start's token, which is returned, and Days the days
        /// left of the trial.
        /// </summary>
        public static string SetDaysRun(ref string AKeyToken, string ASerialCode, ref LCS ALcs)
        {
            DateTime start = DateTime.Today;
            foreach (string token in new string[] { AKeyToken, ASerialCode })
            {
                if (token != "")
                {
                    DateTime date = new DateTime(Conversion.base62decode(token));
                    if (date < start)
                        start = date;
                }
            }
            AKeyToken = KeyGen.EncryptDate(start);
            _Days = Math.Max(0, TrialDays - (int)(DateTime.Today - start).TotalDays);
            return AKeyToken;
        }
    }
}
