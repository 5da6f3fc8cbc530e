/*
 * Keeps one bookmarked item per folder as upper-cased full paths in the list of a shared
 * ObjectBookmark, stored with BinaryFormatter in Bookmark.dat. RefreshBookmark and UpdateBookmark
 * each reload the file into the static ser first and then match entries to a folder by their
 * directory part. UpdateBookmark then rewrites the whole file. The file path is built from
 * GlobalBookMark by plain concatenation, so a set value must end with a directory separator; an
 * empty value falls back to the user's application-data folder.
 */
using System;
using System.Collections.Generic;
using ALibrary.Code;
using AVideoBrowser.Code;
using System.IO;
using AVideoBrowser;
using System.Security;
using System.Security.Cryptography;
using Microsoft.MediaCenter;

namespace AVideoBrowser.Code
{
    public static class BookMarks
    {
        private static String _GlobalBookMark;
        /// <summary>
        /// Shared by every method here; ReadSerializedData swaps in a new instance, so a reference
        /// held elsewhere can go stale after a read.
        /// </summary>
        public static ObjectBookmark ser = new ObjectBookmark();

        /// <summary>
        /// Passes through to ser, so a value set here is replaced when a later read loads the file.
        /// </summary>
        public static String KeyToken
        {
            get { return (ser.PublicKeyToken); }
            set { ser.PublicKeyToken = value; }
        }

        public static string GlobalBookMark
        {
            get
            {
                return (_GlobalBookMark);
            }
            set
            {
                _GlobalBookMark = value;
            }
        }

        public static bool RefreshBookmark(Folder ARoot, Folder AFolder, Applic a, PlayList aPlayList)
        {
            // The return value is ignored; if the file is missing, the previous in-memory list is
            // used.
            ReadSerializedData(a);
            AFolder.ClearBookMark();
            // Entries are stored upper-cased, so "C:\VIDEOS\A.AVI" yields "C:\VIDEOS", which
            // matches a folder named "c:\Videos". Only the first match is applied.
            foreach (String s in ser._StrList)
                if (Path.GetDirectoryName(s) == AFolder.FullName.ToUpper())
                {
                    AFolder.SetBookMarkByFullName(s);
                    break;
                };
            return (true);
        }

        public static bool UpdateBookmark(Folder ARoot, Applic a, bool ANewValue, Folder AFolder, PlayList aPlayList, string AItem)
        {
            ReadSerializedData(a);
            foreach (String s in ser._StrList)
                if (Path.GetDirectoryName(s) == AFolder.FullName.ToUpper())
                {
                    // Breaking right after Remove ends the enumeration before the modified list is
                    // read again, which would otherwise throw.
                    ser._StrList.Remove(s);
                    break;
                };
            if (ANewValue)
                ser._StrList.Add(AItem.ToUpper());
            // Writes the whole list back before the folder's in-memory bookmark is changed.
            SerializeData(ARoot, a);
            AFolder.ClearBookMark();
            if (ANewValue)
                AFolder.SetBookMarkByFullName(AItem.ToUpper());
            return (true);
        }
        /// <summary>
        ///  Deserialize Application Bookmark Data
        /// </summary>
        public static bool ReadSerializedData(Applic a)
        {
            string d = _GlobalBookMark;
            if (d == "")
                d = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\AVideoBrowser\";
            d = d + @"Bookmark.dat";
            // Guarantees a non-null token even when no file exists, so SerializeData's empty check
            // can generate one.
            if (ser.PublicKeyToken == null)
                ser.PublicKeyToken = "";
            if (!File.Exists(d))
                return false;
            Stream openFileStream = null;
            try
            {
                openFileStream = File.Open(d, FileMode.Open);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter deserializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // ser is replaced before the version check, so a false return for a different
                // version still leaves the loaded data in use.
                ser = (ObjectBookmark)deserializer.Deserialize(openFileStream);
                openFileStream.Close();
                if (ser.PublicKeyToken == null)
                    ser.PublicKeyToken = "";
                // Data saved without this field deserializes it as null.
                if (ser._CL == null)
                    ser._CL = new ALibrary.Code.LCS();
                if (ser.Version != "1.0.0")
                    return false;
            }
            catch (System.InvalidCastException)
            {
                // Content that is not an ObjectBookmark fails silently and leaves the previous ser
                // in place.
                if (openFileStream != null)
                    openFileStream.Close();
                return false;
            }
            catch (Exception e)
            {

                // Any other error is shown in a Media Center dialog with a single Ok button whose
                // callback does nothing.
                a.MediaCenterEnvironment.Dialog(e.Message, "Error reading bookmark ", new object[1] { DialogButtons.Ok }, 0, true, null, (dialogResult) =>
                {
                    return;
                });
                if (openFileStream != null)
                    openFileStream.Close();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Serialize Application Bookmark Data, the key token is generated here
        /// </summary>
        public static bool SerializeData(Folder aRoot, Applic a)
        {
            string d = _GlobalBookMark;
            if (d == "")
                d = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\AVideoBrowser\";
            d = d + @"Bookmark.dat";

            try
            {
                // Creates the target folder on first save so File.Create does not fail.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(d));
                ser.Version = "1.0.0";
                // A token derived from today's date is generated only while empty, so once set it
                // persists across saves.
                if (ser.PublicKeyToken == "")
                    ser.PublicKeyToken = KeyGen.EncryptDate(System.DateTime.Today);
                // File.Create overwrites any existing bookmark file.
                using (Stream openFileStream = File.Create(d))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    serializer.Serialize(openFileStream, ser);
                }

                return true;
            }
            catch (Exception e)
            {
                a.MediaCenterEnvironment.Dialog(e.Message, "Error writing bookmark ", new object[1] { DialogButtons.Ok }, 0, true, null, (dialogResult) =>
                {
                    return;
                });
                
                return false;
            }

        }
    }
}
