/*
 * Writes a string to a text file, creating the folder first and replacing any earlier file.
 */
using System.IO;
namespace ALibrary.Code
{
    public class FileUtil
    {
        public static void SaveStringToFile(string AString, string aFileName)
        {

            //create directory if not exist 
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(aFileName));

            //delete previous file if already exist
            if (System.IO.File.Exists(aFileName))
            {
                System.IO.File.Delete(aFileName);
            }

            // StreamWriter writes UTF-8 by default, and WriteLine adds a line break after the
            // text; the path must include a directory part for CreateDirectory above to accept it.
            System.IO.TextWriter tw = new System.IO.StreamWriter(aFileName);
            tw.WriteLine(AString);

            tw.Close();
            tw.Dispose();
        }
    }
}
