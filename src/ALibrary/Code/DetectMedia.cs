/*
 * Classifies a path by its extension alone, never opening the file. Each Is… method takes the
 * extension, upper-cases it with the invariant culture and looks it up in one of four static
 * tables, so "clip.mp4" and "CLIP.MP4" match alike.
 */
using System;

namespace ALibrary.Code
{
    class DetectMedia
    {
       /// <summary>
       /// .ASX appears here and in PlayListExtensions, so an .asx path is reported both as media
       /// and as a playlist.
       /// </summary>
       private static string [] mediaExtensions=
        {

           ".WAV", ".MID", ".MIDI", ".WMA", ".MP3", ".OGG", ".RMA",            
           ".AVI", ".MP4", ".DIVX", ".WMV", ".MKV", ".MPG",".MP2",".ASF",".MPEG",
           ".ASX",".WTV",".TS",
        };

        private static string [] ImageExtensions =
        {

           ".JPG", ".BMP", ".PNG", ".GIF", ".EMF",  ".TIFF", ".WMF"             

        };

        private static string [] ShortcutExtensions =
        {

           ".LNK"            

        };

        private static string [] PlayListExtensions =
        {

           ".ASX"            

        };

        /// <summary>
        /// A path with no extension yields an empty string, which matches no entry, so the result
        /// is false.
        /// </summary>
        public static bool IsMediaFile(string  path)
        {
            return -1 != Array.IndexOf(DetectMedia.mediaExtensions, System.IO.Path.GetExtension(path).ToUpperInvariant());
        }

         public static bool IsImageFile(string  path)
        {
            return -1 != Array.IndexOf(DetectMedia.ImageExtensions, System.IO.Path.GetExtension(path).ToUpperInvariant());
        }

        public static bool IsShortcut(string  path)
        {
          return -1 != Array.IndexOf(DetectMedia.ShortcutExtensions, System.IO.Path.GetExtension(path).ToUpperInvariant());
        }

        public static bool IsPlayList(string  path)
        {
            return -1 != Array.IndexOf(DetectMedia.PlayListExtensions, System.IO.Path.GetExtension(path).ToUpperInvariant());
        }

    }
}
