/*
 * Collects the folder locations of every Windows library whose type matches a given library folder
 * type, filling a caller-supplied list. It has two readers: GetWinLibrary goes through the Windows
 * API Code Pack shell library objects, while GetNewWinLibrary parses the library description files
 * under the Libraries known folder and checks each template type in the registry. Both clear the
 * list first and return an empty string on success, or the value from MyTrace.SaveError on any
 * exception. The step marker lPos is what that error record receives. GetFolderNameLibrary builds
 * a display name for a folder path.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell;
using System.IO;
using System.Xml;

namespace ALibrary.Code
{
    class WLibrary
    {
        /// <summary>
        /// Picks the library description files out of everything found under the Libraries folder;
        /// the EndsWith check against it is case-sensitive.
        /// </summary>
        internal const string FileExtension = ".library-ms";

        public static string GetWinLibrary(LibraryFolderType aLibType, ref List<string> aList)
        {
            int lPos = 0;
            string lLibName = "";
            // The list is cleared up front, so an exception part-way leaves only the paths
            // gathered before it.
            aList.Clear();
            try
            {
                // Each lPos assignment marks the step reached, so the error record shows where an
                // exception happened.
                lPos = 1;
                //read all libraries, because I don't know how to get it directly
                foreach (ShellObject lobject in ShellLibrary.LibrariesKnownFolder)
                {
                    lPos = 2;
                    // Stored before loading so that an error record names the library being read.
                    lLibName = Conversion.RemoveDiacritics(lobject.Name);
                    lPos = 3;
                    // Loads each library by its own name, read-only.
                    ShellLibrary library = ShellLibrary.Load(lobject.Name, true); //readonly, since it can become dirty
                    lPos = 4;
                    if (library != null)
                    {
                        lPos = 5;
                        // Paths from all matching libraries are appended in enumeration order, and
                        // duplicates are kept.
                        if (library.LibraryType == aLibType)
                        {
                            //match..return all folders
                            lPos = 6;
                            foreach (var item in library)
                            {
                                lPos = 7;
                                aList.Add(item.ParsingName);
                                lPos = 8;
                            }
                        }
                        lPos = 9;
                        // Each loaded library is disposed after it is read, matched or not.
                        library.Dispose();
                        lPos = 10;
                        //no refresh() function or close
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                // The returned string replaces the empty success value, so callers can tell
                // failure by a non-empty result.
                string psFN = MyTrace.SaveError(ex, "LLError", lLibName, lPos);
                return psFN;
            }
        }

        /// <summary>
        /// Example: "\\NAS\Videos\Movies" on a machine named PC1 gives "Movies (\\NAS)", and a
        /// local path or a share on PC1 itself gives just "Movies".
        /// </summary>
        public static string GetFolderNameLibrary(string AFolderStr)
        {
            string lLibFolderName = Path.GetFileName(AFolderStr);
            if (AFolderStr.StartsWith(@"\\"))
            {
                //try to get the end of the network name
                string lNetworkName = AFolderStr.Substring(2, AFolderStr.Substring(2).IndexOf(@"\"));
                // The comparison ignores case because both sides are upper-cased.
                if (lNetworkName.ToUpper() != Environment.MachineName.ToUpper())
                {
                    lLibFolderName = Path.GetFileName(AFolderStr) + " (" + @"\\" + lNetworkName + ")";
                }
            }
            return lLibFolderName;
        }

        public static string GetNewWinLibrary(LibraryFolderType aLibType, ref List<string> aList)
        {
            int lPos = 0;
            string lLibName = "";
            aList.Clear();
            // One document is reused; each Load replaces the content of the previous file.
            XmlDocument doc = new XmlDocument();
            string fn = "";
            try
            {
                lPos = 1;
                DirectoryInfo curDirLib = new DirectoryInfo(ShellLibrary.LibrariesKnownFolder.Path);
                lPos = 2;
                // All subfolders are searched, so library files in nested folders are read too.
                FileInfo[] libFiles = curDirLib.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
                lPos = 3;
                foreach (FileInfo file in libFiles)
                {
                    lPos = 4;
                    fn = file.FullName; //this is the library-ms file.
                    if (fn.EndsWith(FileExtension)) //only the library files, not the other files in the folder and its subfolders
                    {
                        lPos = 13;
                        doc.Load(fn);
                        lPos = 14;
                        XmlNodeList templateInfos = doc.GetElementsByTagName("templateInfo");
                        lPos = 15;
                        // Only the first templateInfo element counts, and a file without one
                        // yields an empty folder type.
                        XmlNode templateInfo = templateInfos.Item(0);
                        string folderType = (templateInfo == null) ? "" : templateInfo.InnerText;
                        lPos = 16;
                        // The templateInfo text is a registry key name whose CanonicalName must
                        // equal the enum name. A missing templateInfo, key or value matches no type.
                        string canonicalName = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FolderTypes\" + folderType, "CanonicalName", string.Empty);
                        lPos = 17;
                        // The enum member's name is what the registry value must equal, character
                        // for character.
                        if (canonicalName == aLibType.ToString())
                        {
                            lPos = 18;
                            XmlNodeList locations = doc.GetElementsByTagName("simpleLocation");
                            lPos = 19;
                            for (int i = 0; i < locations.Count; i++)
                            {
                                lPos = 20;
                                XmlNode location = locations.Item(i);
                                lPos = 21;
                                // The first child of each simpleLocation is taken as the location,
                                // and its text is added as-is.
                                XmlNode url = location.ChildNodes[0];
                                lPos = 22;
                                string psFullName = url.InnerText;
                                lPos = 23;
                                aList.Add(psFullName);
                                lPos = 24;
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                string psFN = MyTrace.SaveError(ex, "NLError", lLibName, lPos);
                return psFN;
            }
        }
    }//class
}
