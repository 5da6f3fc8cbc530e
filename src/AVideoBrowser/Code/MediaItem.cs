/*
 * Base type for a browsable media entry: title, path and an optional picture. Playback state lives
 * in a MediaDB file named from GetUid and loaded on first use by the MediaDB and IsResume getters.
 * The database, picture and bookmark and playlist flags are not serialized, so after
 * deserialization they start null or false and the database reloads lazily.
 */
using System;
using System.Collections.Generic;
using ALibrary.Code;
using Microsoft.MediaCenter.UI;
using System.Runtime.Serialization.Formatters.Binary;


namespace AVideoBrowser.Code
{
    [Serializable]
    public class MediaItem: IComparable
    {
        private string _Title = "";
        private string _FullName = "";
        private string _ImageFileName = "";
        [NonSerialized]
        private MediaDB _MediaDB;
        [NonSerialized]
        private Image _Image;
        // not serializable
        [NonSerialized]
        private bool _IsBookMark;
        [NonSerialized]
        private bool  _IsCurrentPlayList;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string FullName
        {
            get { return _FullName; }
            set { _FullName = value; }
        }

        public string ImageFileName
        {
            get { return _ImageFileName; }
            set { _ImageFileName = value; }
        }

        public Image Image
        {
            get { return _Image; }
            set { _Image = value; }
        }

        public bool IsCurrentPlayList
        {
            get { return _IsCurrentPlayList; }
            set { _IsCurrentPlayList = value; }
        }


        /// <summary>
        /// Subclasses override this to choose the key that names the MediaDB file; here it is the
        /// full path.
        /// </summary>
        public virtual  string GetUid()
        {
            return FullName;
        }

        public virtual void AssignPicture()
           {
                // Does nothing once a picture is set; otherwise loads ImageFileName, or the
                // built-in NoImage resource when it is empty, at the Const thumbnail size.
                if (Image == null)
                {
                    if (ImageFileName != "")
                    {

                        Image = new Image("file://" + ImageFileName, new ImageRequirements(new Size(Const.CSizex, Const.CSizey)));
                      
                    }
                    else
                    {
                        Image = new Image("resx://AVideoBrowser/AVideoBrowser.Resources/NoImage", new ImageRequirements(new Size(Const.CSizex, Const.CSizey)));
                    }
                }

        }

        public bool IsBookMark
        {
            get{ return _IsBookMark;}
            set { _IsBookMark = value; }
        }

        public bool IsNotBookMark
        {
            get{return !_IsBookMark;}
        }

        public MediaDB MediaDB
        {
            get 
            {
                if (_MediaDB == null)
                    GetMediaDB();
                return _MediaDB;
            }
            set { _MediaDB = value; }
        }

        public bool IsResume
        {
            get 
            {

                if (_MediaDB == null)
                    GetMediaDB();
                return (_MediaDB.Position!= TimeSpan.Zero); 

                
            }
        }

        public void GetMediaDB()
        {
            string s;
            string HomeMDBMedia;


            // Example: when BookMarks.GlobalBookMark is empty, a uid of 123 gives
            // <ApplicationData>\AVideoBrowser\Medias\123.dat.
            HomeMDBMedia = BookMarks.GlobalBookMark;
       
            if (HomeMDBMedia == "")
            {
                HomeMDBMedia = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\AVideoBrowser\\";
            }
      
            s = HomeMDBMedia + "Medias\\";

            _MediaDB = new MediaDB(s + GetUid() + ".dat");
        }

        public MediaItem()
        {
            _IsCurrentPlayList = false;
        }

        /// <summary>
        /// Title and MediaDB are left as they are.
        /// </summary>
        public void Clear()
        {
            
            _FullName = "";
            _ImageFileName = "";
            _Image = null;
        }

        public float GetBackdropAlpha(string aAlpha)
        {

           double v=0;

           // The first 8 characters are skipped, the length of BACKDROP in the upper-case name the
           // caller passes; a shorter string throws here, outside the try.
           aAlpha=aAlpha.Substring(8);
           if(aAlpha.StartsWith ("_"))
           {
                aAlpha=aAlpha.Substring(1);
           }

           
           
            try
            {
               // Example: BACKDROP_40 leaves 40, giving 0.4; BACKDROP50 gives 0.5. Parsing uses
               // the current culture, and non-numeric text gives 0.
               v = Convert.ToDouble(aAlpha);
               v = v / 100;

            }
        

            catch (Exception )
            {
                v = 0;
            }

            return (Single)v;
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // Orders by Title with a culture-aware comparison; an argument that is not a MediaItem
            // throws InvalidCastException.
            MediaItem ma = (MediaItem) obj;

            return String.Compare (this.Title , ma.Title);

           
        }

        public class sortFullNameHelper : IComparer<MediaItem>
        {
            public int Compare(MediaItem a, MediaItem b)
            {
                return String.Compare(a.FullName, b.FullName);
            }
        }
        public static IComparer<MediaItem> sortFullName()
        {
            return new sortFullNameHelper();
        }
        #endregion
    }
}
