using System;
using System.IO;
using ALibrary.Code;

namespace AVideoBrowser.Code
{
    /// <summary>
    /// A video file of the library. Folder is the tree node that holds it (for a shortcut, the
    /// shortcut's folder), serialised with the media like Movie's.
    /// </summary>
    [Serializable]
    public class Media : MediaItem
    {
        private Folder _Folder;
        [NonSerialized]
        private bool _IsImageTaken;
        private string _CoverImg = "";
        private bool _IsSynopsis;
        private long _FileSize = -1;
        private DateTime _FileDate;

        public Folder Folder
        {
            get { return _Folder; }
            set { _Folder = value; }
        }

        public bool IsImageTaken
        {
            get { return _IsImageTaken; }
            set { _IsImageTaken = value; }
        }

        /// <summary>
        /// The picture with the video's name in the folder's artwork subfolder, relative to the folder.
        /// </summary>
        public string CoverImg
        {
            get { return _CoverImg; }
            set { _CoverImg = value; }
        }

        public bool IsSynopsis
        {
            get { return _IsSynopsis; }
            set { _IsSynopsis = value; }
        }

        /// <summary>
        /// The play record is named after the full name, made a file name.
        /// </summary>
        public override string GetUid()
        {
            return FullName.Replace(Path.DirectorySeparatorChar, '~').Replace(':', '-');
        }

        /// <summary>
        /// Finds the picture beside the video and the cover with the same base name, and the synopsis
        /// (Film.avi: Film.jpg, artwork\Film.jpg, Film.txt). info is the video's file, or null for a
        /// shortcut's target, whose size and date stay unknown.
        /// </summary>
        public void AssignInfo(FileInfo info)
        {
            string name = Path.GetFileNameWithoutExtension(FullName);
            ImageFileName = FindImage(Path.GetDirectoryName(FullName), name);
            CoverImg = "";
            string cover = FindImage(Folder.FullName + "\\artwork", name);
            if (cover != "")
                CoverImg = "artwork\\" + Path.GetFileName(cover);
            IsSynopsis = File.Exists(Path.ChangeExtension(FullName, ".txt"));
            if (info != null)
            {
                _FileSize = info.Length;
                _FileDate = info.LastWriteTime;
            }
        }

        private static string FindImage(string AFolder, string AName)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(AFolder);
            if (dirInfo.Exists)
            {
                foreach (FileInfo f in dirInfo.GetFiles(AName + ".*", SearchOption.TopDirectoryOnly))
                {
                    if (Path.GetFileNameWithoutExtension(f.Name) == AName && DetectMedia.IsImageFile(f.Name))
                        return f.FullName;
                }
            }
            return "";
        }

        /// <summary>
        /// Reads Film.txt as UTF-8; callers check IsSynopsis first.
        /// </summary>
        public string GetSynopsis()
        {
            using (StreamReader vStream = new StreamReader(Path.ChangeExtension(FullName, ".txt"), System.Text.Encoding.UTF8))
                return vStream.ReadToEnd() + "\r\n ";
        }

        /// <summary>
        /// Size and date when known, the plays, and the full name.
        /// </summary>
        public string GetInfo()
        {
            string g = "";
            if (_FileSize >= 0)
                g = "Size : " + Conversion.GetFileSizeText(_FileSize) + "\rDate : " + _FileDate + "\r";
            if (this.MediaDB.NbrPlay != 0)
                g = g + "\rLast time played : " + this.MediaDB.LastPlayed + "\rNumber of times played : " + this.MediaDB.NbrPlay + "\r";
            return g + "\r\n" + this.FullName + "\r\n ";
        }
    }
}
