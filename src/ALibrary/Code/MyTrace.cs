/*
 * Formats an exception with a caller-supplied code, item and step number, and saves that text
 * under TEMP in a folder named after the assembly, replacing the previous report.
 */
using System;

namespace ALibrary.Code
{
    class MyTrace
    {
        private static string GetError(Exception aException, string aCode, string aCurItem, int errStep)
        {
            Exception aInner;
            string s;

            s = aCode + " @" + aCurItem + " s=" + errStep;
            s = s + "\n" + "e=" + aException.Message;
            aInner = aException.InnerException;
            if (aInner != null)
            {
                s = s + "\n" + "InnerException=";
            }
            while (aInner != null)
            {
                s = s + "\n" + aInner.Message;
                aInner = aInner.InnerException;
            }
            return s;
        }

        public static string SaveError(Exception aException, string aCode, string aCurItem, int errStep)
        {
            string s;
            string p;
            string n;

            s = GetError(aException, aCode, aCurItem, errStep);
            n = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // For an assembly named X the folder is %TEMP%\XData\, and each call overwrites
            // LastError.txt there.
            p = System.Environment.GetEnvironmentVariable("TEMP") + "\\" + n + "Data\\";
            System.IO.Directory.CreateDirectory(p);
            FileUtil.SaveStringToFile(s, p + "LastError.txt");
            return s;

        }
    }
}
