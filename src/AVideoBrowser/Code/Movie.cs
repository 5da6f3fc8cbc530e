/*
 * Describes one DVD folder: metadata filled in by the caller, a Uid that names its MediaDB file,
 * and pictures found on disk. GetListImages scans the folder and its artwork subfolder, sorts the
 * gallery, puts any cover first and any backdrop last, and reads the backdrop alpha from its file
 * name. GetVideoFile tells a DVD structure from a single media file, AssignBackdrop falls back to
 * the parent Folder's backdrop, and GetCastCrew builds the cast and play-history text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ALibrary.Code;
using Microsoft.MediaCenter.UI;
using System.IO;

namespace AVideoBrowser.Code
{
    [Serializable]
    public class Movie : MediaItem
    {

        private string _TitleSort = "";
        private string _genre = "";
        private string _ReleaseDate = "";
        private string _Duration = "";
        private string _Studio = "";
        private string _LeadPerformer = "";
        private string _Director = "";
        private string _Language = "";
        private string _MPAARating = "";
        private string _VideoFile = "";
        private Folder _Folder;
        private string _BackdropFileName ="";
        private float  _BackdropAlpha;
        [NonSerialized]
        private bool _IsImageTaken;
        [NonSerialized]
        private Image _ImgBackdrop;
        private string _Synopsis="";
        private string _Uid = "";
        /// <summary>
        /// Relative paths under FullName such as cover.jpg or artwork\cover.jpg; the constructor
        /// creates the list, and IsListImages and the scans rely on it.
        /// </summary>
        private List<string> _ListImages;
        private bool _CatDraw;

        public bool  IsListImages
        {
            get { return ListImages.Count > 0; }
        }

        public string TitleSort
        {
            get { return _TitleSort; }
            set { _TitleSort = value; }
        }

        public string genre
        {
            get { return _genre; }
            set { _genre = value; }
        }

        public Image ImgBackdrop
        {
            get { return _ImgBackdrop; }
            set { _ImgBackdrop = value; }
        }

        public string ReleaseDate
        {
            get { return _ReleaseDate; }
            set { _ReleaseDate = value; }
        }

        public string Duration
        {
            get { return _Duration; }
            set { _Duration = value; }
        }

        public string Studio
        {
            get { return _Studio; }
            set { _Studio = value; }
        }

        public string LeadPerformer
        {
            get { return _LeadPerformer; }
            set { _LeadPerformer = value; }
        }

        public string Director
        {
            get { return _Director; }
            set { _Director = value; }
        }

        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }

        public string MPAARating
        {
            get { return _MPAARating; }
            set { _MPAARating = value; }
        }

        public string Synopsis
        {
            get { return _Synopsis; }
            set { _Synopsis = value; }
        }

        public bool CatDraw
        {
            get
            {
                return _CatDraw;
            }

            set
            {
                _CatDraw = value;
            }
        }

        public List<string> ListImages
        {
            get { return _ListImages; }
            set { _ListImages = value; }

        }

        public bool IsDetailInfo
        {
            get
            {
                return true;
            }
        }
        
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

        public string VideoFile
        {
            get { return _VideoFile; }
            set { _VideoFile = value; }
        }

        /// <summary>
        /// True when GetVideoFile found a playable file rather than a VIDEO_TS structure.
        /// </summary>
        public bool IsFalseDVD
        {
            get { return _VideoFile !=""; }
        }

        public string BackdropFileName
        {
            get { return _BackdropFileName; }
            set { _BackdropFileName = value; }
        }

        public float BackdropAlpha
        {
            get { return _BackdropAlpha; }
            set { _BackdropAlpha = value; }
        }

        public bool IsBackdrop
        {
            get {
                return _BackdropFileName != "" && !(_BackdropFileName == null); }
           
        }

        public string  Uid
        {
          get { return _Uid; }
           set { _Uid = value; }
        }

        public Movie()
        {
            _ListImages = new List<string>();

        }

        public  override void AssignPicture()
        {
            // Unlike the base version this always builds a new image, from folder.jpg in the movie
            // folder, 158 wide with height 0 in the requirements.
            this.Image = new Image("file://" + FullName + "\\folder.jpg", new ImageRequirements(new Size(158, 0)));
        }

        public override string GetUid()
        {
            return Uid;
        }

        public void AssignBackdrop()
       {
            
            // Folder is read only when the movie has no backdrop of its own. Inheriting sets the
            // name to Parent, so IsBackdrop turns true and later calls take the else branch, which
            // keeps an image already assigned.
            if (IsBackdrop==false && this.Folder.IsBackdrop == true )
            {
                BackdropAlpha = this.Folder.BackdropAlpha;
                BackdropFileName = "Parent";
                if (ImgBackdrop == null)
                {
                    ImgBackdrop = this.Folder.ImgBackdrop;
                }
            }
            else
            {
                if ((IsBackdrop == true) && (ImgBackdrop == null))
                {
                    this.ImgBackdrop = new Image("file://" + FullName + "\\" + BackdropFileName);
                }
            }
        
           
        }
       



        public string RemoveDenominator(string atext)
        {
            string c = "";
            string[] w;

            // Examples: The Matrix gives MATRIX, L'Armée gives ARMÉE, and a lone A stays A, since
            // an article is removed only when more words follow.
            w = atext.ToUpper().Split(' ');
            if ((w.Length > 1) && ((w[0] == "LE") || (w[0] == "LA") || (w[0] == "LES") || (w[0] == "THE") || (w[0] == "A")))
            {
                c = atext.Substring(w[0].Length + 1, atext.Length - (w[0].Length + 1)).ToUpper();
            }
            else if (w[0].Length >= 2 && w[0].Substring(0, 2) == "L'")
            {
                c = atext.Substring(2, atext.Length - 2).ToUpper();
            }
            else
            {
                c = atext.ToUpper();
            }
            return c;
        }

        public static string RemoveAccent(string atext)
        {
            if (atext != null)
            {
                byte[] tempBytes;
                // Round-trips the text through the ISO-8859-8 code page, whose encoder replaces
                // characters it cannot hold, then decodes the bytes as UTF-8 and upper-cases; null
                // gives an empty string.
                tempBytes = System.Text.Encoding.GetEncoding("ISO-8859-8").GetBytes(atext);
                return System.Text.Encoding.UTF8.GetString(tempBytes).ToUpper();
            }
           
            return "";
        }

        public string GetCastCrew()
        {

            string g = "";
            string css;
            string LastPlay="";

            string []w;
            css = "";
            // Example: "A, B" becomes A and B on separate lines; an empty value still yields one
            // empty line.
            w=LeadPerformer.Split(',');
            
            foreach (string d in w)
            {
                css += d.Trim() + "\r";
                
            }

            if (Language != "")
            {
                LastPlay="Language : " + Language + "\r";
            }

            // Reading MediaDB loads the .dat file on first use; play history is shown only after
            // at least one play.
            if (this.MediaDB.NbrPlay != 0)
            {
                LastPlay = LastPlay  + "\rLast time played : " +  this.MediaDB.LastPlayed + "\rNumber of times played : " + this.MediaDB.NbrPlay +"\r"  ;
            }

            g = g + "Studio : " + Studio + "\r" +
                "Director : " + Director + "\r"  + LastPlay +
                "\r\nCast + Crew : \r" + css + "\r\r" +
                 this.FullName + "\r\n ";
            return g;
          
        }

         /// <summary>
         /// Returns an empty string on success, or the error text, also saved to ADErrorListImg.txt
         /// under TEMP; errStep records how far it got.
         /// </summary>
         public string GetListImagesAt(string AFolder,string sub, ref string CoverImg, ref string BackdropImg )
        {
            int errStep=0;
            string xVal="";

            try
            {
               
                errStep = 1;
                string s = "";
                // Paths are stored relative to AFolder: with sub artwork, cover.jpg is recorded as
                // artwork\cover.jpg; with no sub, as cover.jpg.
                if (sub != "")
                       s = "\\";

                DirectoryInfo di = new DirectoryInfo(AFolder + s + sub);

                errStep = 2;
                FileInfo[] rgFiles = di.GetFiles("*.*", SearchOption.TopDirectoryOnly);

                errStep = 3;
                foreach (FileInfo fi in rgFiles)
                {

                    errStep = 4;
                    xVal = fi.FullName;
                    if (DetectMedia.IsImageFile(fi.FullName) == true)
                    {

                        errStep = 5;
                        // Cover must match the name without extension exactly, while a backdrop
                        // only needs the prefix, so backdrop_40.jpg counts; each ref keeps the
                        // last match, and FOLDER images stay out of the gallery.
                        if (Path.GetFileNameWithoutExtension(fi.Name).ToUpper() == "COVER")
                        {

                            CoverImg = sub + s + Path.GetFileName(fi.Name);

                        }
                        else
                        {

                            if (Path.GetFileName(fi.Name).ToUpper().StartsWith("BACKDROP"))
                            {

                                BackdropImg = sub + s + Path.GetFileName(fi.Name);
                            }
                            else
                            {
                                

                                if (Path.GetFileNameWithoutExtension(fi.Name).ToUpper() != "FOLDER")
                                {
                                 
                                    
                                    this.ListImages.Add(sub + s + Path.GetFileName(fi.Name));

                                }
                            }
                        }
                        errStep = 6;

                    }
                }
            }
            catch (Exception e)
            {

                string z = "ADError.ListImage @ " + AFolder + "\n> " + xVal + "\n>" + errStep + "\n> " + e.Message;

                string HomeTemp = System.Environment.GetEnvironmentVariable("TEMP") + "\\AVideoBrowserData";
                FileUtil.SaveStringToFile(z, HomeTemp + "\\ADErrorListImg.txt");
                return z;
            }

            return "";
        }


        public void GetListImages()
        {

           

            string BackdropImg = "";
            string CoverImg = "";

            // The artwork scan runs second, so a cover or backdrop found there replaces one from
            // the root; gallery entries are appended to the existing list, which nothing clears
            // first.
            GetListImagesAt(FullName, "", ref CoverImg, ref BackdropImg);

            if (System.IO.Directory.Exists (FullName + "\\artwork") == true )
                 GetListImagesAt(FullName, "artwork", ref CoverImg, ref BackdropImg);

            // Only the gallery is sorted; the cover then goes to index 0 and the backdrop to the
            // end.
            this.ListImages.Sort();

            if (CoverImg != "")
                this.ListImages.Insert(0, CoverImg);

            if (BackdropImg != "")
            {
                // Alpha defaults to 0.25; a suffix overrides it, e.g. artwork\backdrop_40.jpg
                // gives BACKDROP_40 and so 0.4.
                this.BackdropAlpha = 0.25f;
                string alpha = Path.GetFileNameWithoutExtension(BackdropImg).ToUpper();
                if (alpha != "BACKDROP")
                {
                    BackdropAlpha = this.GetBackdropAlpha(alpha);
                }

                this.BackdropFileName = BackdropImg;
                this.ListImages.Add(BackdropImg);
            }

        }

        public void GetVideoFile()
        {
            this.VideoFile = "";



            // A VIDEO_TS.IFO in VIDEO_TS or at the root marks a DVD structure, leaving VideoFile
            // empty.
            if (System.IO.File.Exists(this.FullName + "\\VIDEO_TS\\VIDEO_TS.IFO") == true ||
                System.IO.File.Exists(this.FullName + "\\VIDEO_TS.IFO") == true)
            {
                this.VideoFile = "";
                return;
            }

            DirectoryInfo di = new DirectoryInfo(FullName);
            FileInfo[] rgFiles = di.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            // Each top-level media file overwrites VideoFile, so the last in enumeration order
            // wins; .ASX files count as media here.
            foreach (FileInfo fi in rgFiles)
            {
                if (DetectMedia.IsMediaFile(fi.Name) == true)
                {
                    this.VideoFile = this.FullName + "\\" + fi.Name;
                }
            }
        }


    }
      


}
