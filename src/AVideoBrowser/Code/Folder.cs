/*
 * Holds one node of a media library tree: its subfolders, plain media files, DVD-style movies, the
 * images found in its directory and a flat display list. Parent links form the tree, and the root
 * is its own parent (Clear sets _Parent = this), so upward walks stop at a node whose Parent is
 * itself and throw on a null Parent. Once the tree is built, PrepareAllFolder sorts the lists and
 * gathers images, and AssignPictureFilename picks and composes each folder's thumbnail. Search
 * copies matches into a result folder. Each folder keeps at most one bookmarked item of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using System.IO;
using System.Drawing.Imaging;

namespace AVideoBrowser.Code
{
  [Serializable]
  public class Folder : MediaItem
  {
    /// <summary>
    /// Set by AssignInfo when folder.jpg exists in this directory; such a folder uses that file as
    /// its picture.
    /// </summary>
    private bool _IsImgFolder;

    /// <summary>
    /// Set by AssignInfo when folder.txt exists; GetSynopsis reads that file and throws if it is
    /// missing.
    /// </summary>
    private bool _IsSynopsis;
    /// <summary>
    /// Path relative to FullName (for example "artwork\backdrop.jpg"), set by GetListImages;
    /// AssignBackdrop joins it to FullName.
    /// </summary>
    private string _BackdropFileName = "";
    private bool _IsBackdrop;

    /// <summary>
    /// After Clear this points to the folder itself, which marks the root for IncVideoCount and
    /// GetFolderImageBackdrop; a new Folder starts with null here.
    /// </summary>
    private Folder _Parent;
    private FolderType _FolderType;
    private Folders _ListFolders;
    private Medias _ListMedias;
    private Movies _ListMovies;
    /// <summary>
    /// Subfolders, then media, as appended by PrepareAllFolder; movies never go in here.
    /// </summary>
    private List<MediaItem> _ListMediaItems;
    /// <summary>
    /// File names relative to FullName; GetListImages puts the cover first and the backdrop last.
    /// </summary>
    private List<string> _ListImages;
    /// <summary>
    /// Media count for this folder and its descendants, raised by one per media in IncVideoCount.
    /// </summary>
    private int _VideoCount;
    /// <summary>
    /// True when the picture is a single image rather than a three-image composite;
    /// AssignPictureFilename leaves it true in both branches once the generated thumbnail replaces
    /// ImageFileName.
    /// </summary>
    private bool _Is1xImage;
    private float _BackdropAlpha;
    /// <summary>
    /// Fields marked NonSerialized get no initializer or constructor run on binary deserialization,
    /// so after loading they hold null or false rather than "".
    /// </summary>
    [NonSerialized]
    private MediaItem _MediaItemBookMarked;
    [NonSerialized]
    private Image _ImgBackdrop;
    [NonSerialized]
    private string _ImgVideo2FileName = "";
    [NonSerialized]
    private string _ImgVideo3FileName = "";
    [NonSerialized]
    private bool _IsImageAssigned;
    [NonSerialized]
    private bool _IsImageFolderAssigned;
    public MediaItem MediaItemBookMarked
    {
      get
      {
        return this._MediaItemBookMarked;
      }
      set
      {
        this._MediaItemBookMarked = value;
      }
    }
    public Image ImgBackdrop
    {
      get
      {
        return this._ImgBackdrop;
      }
      set
      {
        this._ImgBackdrop = value;
      }
    }
    public string ImgVideo2FileName
    {
      get
      {
        return this._ImgVideo2FileName;
      }
      set
      {
        this._ImgVideo2FileName = value;
      }
    }
    public string ImgVideo3FileName
    {
      get
      {
        return this._ImgVideo3FileName;
      }
      set
      {
        this._ImgVideo3FileName = value;
      }
    }
    public List<string> ListImages
    {
      get
      {
        return this._ListImages;
      }
      set
      {
        this._ListImages = value;
      }
    }
    public Folders ListFolders
    {
      get
      {
        return this._ListFolders;
      }
      set
      {
        this._ListFolders = value;
      }
    }
    public Medias ListMedias
    {
      get
      {
        return this._ListMedias;
      }
      set
      {
        this._ListMedias = value;
      }
    }
    public Movies ListMovies
    {
      get
      {
        return this._ListMovies;
      }
      set
      {
        this._ListMovies = value;
      }
    }
    public List<MediaItem> ListMediaItems
    {
      get
      {
        return this._ListMediaItems;
      }
      set
      {
        this._ListMediaItems = value;
      }
    }
    public Folder Parent
    {
      get
      {
        return this._Parent;
      }
      set
      {
        this._Parent = value;
      }
    }
    public int VideoCount
    {
      get
      {
        return this._VideoCount;
      }
      set
      {
        this._VideoCount = value;
      }
    }
    public bool Is1xImage
    {
      get
      {
        return this._Is1xImage;
      }
      set
      {
        this._Is1xImage = value;
      }
    }
    public FolderType FolderType
    {
      get
      {
        return this._FolderType;
      }
      set
      {
        this._FolderType = value;
      }
    }
    public string BackdropFileName
    {
      get
      {
        return this._BackdropFileName;
      }
      set
      {
        this._BackdropFileName = value;
      }
    }
    public float BackdropAlpha
    {
      get
      {
        return this._BackdropAlpha;
      }
      set
      {
        this._BackdropAlpha = value;
      }
    }
    public bool IsImgFolder
    {
      get
      {
        return _IsImgFolder;
      }
      set
      {
        this._IsImgFolder = value;
      }
    }
    public bool IsDetailInfo
    {
      get
      {
        // The non-short-circuit | evaluates both operands, so ListImages must not be null even
        // when a synopsis exists.
        if (this.IsListImages | this.IsSynopsis)
          return true;

        return false;
      }
    }
    public bool IsSynopsis
    {
      get
      {
        return this._IsSynopsis;
      }
      set
      {
        this._IsSynopsis = value;
      }
    }
    public bool IsImageAssigned
    {
      get
      {
        return this._IsImageAssigned;
      }
      set
      {
        this._IsImageAssigned = value;
      }
    }
    public bool IsImageFolderAssigned
    {
      get
      {
        return this._IsImageFolderAssigned;
      }
      set
      {
        this._IsImageFolderAssigned = value;
      }
    }
    public bool IsListImages
    {
      get
      {
        return this.ListImages.Count > 0;
      }
    }
    public bool IsRootFolder
    {
      get
      {
        return this.FolderType == FolderType.Library;
      }
    }
    public bool IsInfoFolder
    {
      get
      {
        // False for library and search folders and for any folder with a synopsis.
        return (FolderType != FolderType.Library) & (FolderType != FolderType.Search) & !this.IsSynopsis;
      }
    }
    public bool IsSearchableFolder
    {
      get
      {
        return (this.FolderType != FolderType.Search);
      }
    }
    public bool IsPlayAll
    {
      get
      {
        // The | operator always runs the IsMoviesVideoFile loop, even when media exist.
        return this._ListMedias.Count>0 | IsMoviesVideoFile;

      }
    }
    public bool IsBackdrop
    {
      get
      {
        return this._IsBackdrop;
      }
      set
      {
        this._IsBackdrop = value;
      }
    }
    public bool IsMovies
    {
      get
      {
          return this._ListMovies.Count > 0;
      }
    }
    public bool IsMediaItems
    {
      get
      {
        // The root library folder counts as having items even when its list is empty.
        return this._ListMediaItems.Count > 0 | this.IsRootFolder;
      }
    }
    public bool IsMoviesVideoFile
    {
        get {
            // True as soon as any movie has IsFalseDVD set; false for an empty movie list.
            bool hasVideoFile = false;
            foreach (Movie mov in _ListMovies) {
                if (mov.IsFalseDVD) {
                    hasVideoFile = true;
                    break;
                }
            }
            return hasVideoFile;
        }
    }
    public Folder()
    {
      // Every list starts empty so the Count-based properties never see null; Parent stays null
      // until a caller sets it.
      this._ListFolders = new Folders();
      this._ListMedias = new Medias();
      this._ListMovies = new Movies();
      this._ListMediaItems = new List<MediaItem>();
      this._ListImages = new List<string>();
    }
    /// <summary>
    /// Walks this folder and its whole subtree and appends each matching media, movie and folder to
    /// aFolderResult. Matching uses string.Contains, which is ordinal and case-sensitive, on the
    /// RemoveAccent text, so aSearchText is compared exactly as passed. Mode "Actor" checks only
    /// movies by performer and director; media and folders fall back to title.
    /// </summary>
    public void Search(string aSearchText, string aSearchMode, Folder aFolderResult)
    {
        string aSearchInt;
        string aSynopsis = "";

        foreach (Media media in this.ListMedias)
        {
            switch (aSearchMode)
            {
                case "Synopsis":
                    // Reset for every item so a synopsis from the previous item is not searched
                    // again when this one has none.
                    aSynopsis = "";
                    if (media.IsSynopsis)
                    {
                        aSynopsis = media.GetSynopsis();
                    }

                    aSearchInt = Movie.RemoveAccent(media.Title) + "," + Movie.RemoveAccent(aSynopsis);
                    break;
                default:
                    aSearchInt = Movie.RemoveAccent(media.Title);
                    break;
            }

            if (aSearchInt.Contains(aSearchText))
                aFolderResult.ListMedias.Add(media);
        }

        foreach (Movie movie in this.ListMovies)
        {
            switch (aSearchMode)
            {
                case "Actor":
                    aSearchInt = Movie.RemoveAccent(movie.LeadPerformer) + "," + Movie.RemoveAccent(movie.Director);
                    break;
                case "Synopsis":
                    aSearchInt = Movie.RemoveAccent(movie.Title) + "," + Movie.RemoveAccent(movie.Synopsis);
                    break;
                default:
                    aSearchInt = Movie.RemoveAccent(movie.Title);
                    break;
            }

            if (aSearchInt.Contains(aSearchText))
                aFolderResult.ListMovies.Add(movie);
        }
        foreach (Folder folder in this.ListFolders)
        {
            switch (aSearchMode)
            {
                case "Synopsis":
                    aSynopsis = "";
                    if (folder.IsSynopsis)
                    {
                        aSynopsis = folder.GetSynopsis();
                    }
                    aSearchInt = Movie.RemoveAccent(folder.Title) + "," + Movie.RemoveAccent(aSynopsis);
                    break;
                default:
                    aSearchInt = Movie.RemoveAccent(folder.Title);
                    break;
            }

            if (aSearchInt.Contains(aSearchText))
                aFolderResult.ListFolders.Add(folder);

            // Recursion runs whether or not the folder matched, so a matching folder and matching
            // items inside it all appear in the result.
            folder.Search(aSearchText, aSearchMode, aFolderResult);
        }
    }

    /// <summary>
    /// Hides rather than overrides the base Clear, so a call through a MediaItem reference runs
    /// only the base version. Setting _Parent to this makes the cleared folder a root for upward
    /// walks.
    /// </summary>
    public new void Clear()
    {
      base.Clear();
      this.ListMovies.Clear();
      this.ListImages.Clear();
      this.ListFolders.Clear();
      this.ListMedias.Clear();
      this.ListMediaItems.Clear();
      _IsImgFolder = false;
      _IsSynopsis = false;
      _IsBackdrop = false;
      _Parent = this;
      _VideoCount = 0;
      _Is1xImage = false;
      _BackdropFileName = "";
      _BackdropAlpha = 0f;
      _MediaItemBookMarked = null;
      _ImgBackdrop = null;
      _ImgVideo2FileName = "";
      _ImgVideo3FileName = "";
      _IsImageAssigned = false;
      _IsImageFolderAssigned = false;

    }

    /// <summary>
    /// Generates a string that contains information about the subfolders and files contained in this folder.
    /// </summary>
    public string GetInfo()
    {
      string Astring = "";
      // Media not counted directly here are taken to lie in subfolders: VideoCount 10 with 2
      // movies and 3 media gives X = 5.
      int X = this.VideoCount - this.ListMovies.Count - this.ListMedias.Count;
      Astring = this.VideoCount + " medias in total\r";
      if (this.ListMedias.Count > 0)
        Astring = Astring + ListMedias.Count + " videos in this folder\r";

      if (this.ListMovies.Count > 0)
        Astring = Astring + this.ListMovies.Count.ToString() + " movies in this folder\r";

      if (X > 0)
        Astring = Astring + X.ToString() + " medias in subfolder\r";

      if (this.ListImages.Count > 0)
        Astring = Astring + ListImages.Count + " images\r";

      if (this.ListFolders.Count > 0)
        Astring = Astring + this.ListFolders.Count.ToString() + " subfolders\r";

      // Lines within the counts are separated by "\r" alone; the full path follows on its own
      // line.
      Astring = Astring + "\r\n " + this.FullName + "\r\n ";
      return Astring;
    }

    /// <summary>
    /// Returns the nearest folder, starting with this one, whose IsBackdrop is set, or null. The
    /// walk moves up first and then tests for the root, so the root is checked only when called on
    /// the root itself. With A under B under Root, A and B are checked, then the loop stops at
    /// Root.
    /// </summary>
    public Folder GetFolderImageBackdrop()
    {
      Folder tmpFolder = this;
      do
      {
        if (tmpFolder.IsBackdrop)
          return tmpFolder;

        tmpFolder = tmpFolder.Parent;
      } while (tmpFolder.Parent != tmpFolder);

      return null;
    }

    /// <summary>
    /// Retrieve the synopsis of the current folder.
    /// </summary>
    public string GetSynopsis()
    {
      string Astring = "";
      string tfilename = FullName + "\\folder.txt";
      // Reads folder.txt as UTF-8 and adds "\r\n "; callers check IsSynopsis first because a
      // missing file throws here.
      StreamReader vStream = new StreamReader(tfilename, System.Text.Encoding.UTF8);
      Astring = vStream.ReadToEnd() + "\r\n ";
      vStream.Close();
      vStream.Dispose();
      return Astring;
    }

    /// <summary>
    /// Generates a string that shows the number of videos contained in this folder.
    /// </summary>
    public string GetVideoCount()
    {
      // A folder titled "Kids" with VideoCount 12 gives "Kids (12)".
      return this.Title + " (" + this.VideoCount.ToString() + ")";
    }
    /// <summary>
    /// Preprocess the folder before displaying it. 
    /// </summary>
    public void PrepareAllFolder(Applic aApplic, bool IsTopOnly)
    {
        // Sorts the lists and fills ListMediaItems with subfolders and then media. Movies are not
        // added. The list is appended to, not rebuilt, so a second call duplicates entries. Errors
        // are shown in a dialog whose title names the step reached.
        int step=0;

        try
        {
            step = 1;
            if (this.ListFolders != null)
            {
                this.ListFolders.Sort();
            }
            step = 2;
            if (this.ListMedias != null)
            {
                this.ListMedias.Sort();
            }
            step = 3;
            if (this.ListMovies != null)
            {
                this.ListMovies.Sort();
            }
            step = 4;
            foreach (Folder folder in ListFolders)
            {
                this._ListMediaItems.Add(folder);
            }
            step = 5;
            foreach (Media media in ListMedias)
            {
                this._ListMediaItems.Add(media);
            }
            step = 6;
            if (!String.IsNullOrEmpty(this.FullName))
            {
                GetListImages();
            }
            // For searching, preparing the top folder is enough
            step = 7;
            // Each child gets the same flag, so a full prepare covers the whole subtree.
            if (!IsTopOnly)
            {
                foreach (Folder folder in ListFolders)
                {
                    if (folder.ListFolders != null)
                    {
                        // An exception inside a child is caught and shown by that child, so its
                        // siblings are still prepared.
                        folder.PrepareAllFolder(aApplic, IsTopOnly);
                    }
                }
            }
            step = 8;
        }
        catch (Exception e)
        {
            aApplic.MediaCenterEnvironment.Dialog(e.Message,
            ("Preparing for folder step=" + step.ToString() + " name=" + this.Title),
            new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult)
                        {
                            // The dialog's callback ignores the result; the folder stays partly
                            // prepared from the failing step on.
                            return;
                        });
    }
    }

    /// <summary>
    /// Loads this folder's own backdrop through a file URI, or otherwise shares the parent's image
    /// object. The parent's image must therefore be assigned first, or a null is inherited.
    /// </summary>
    public void AssignBackdrop()
    {
      if (!String.IsNullOrEmpty(this.BackdropFileName))
      {
        this.ImgBackdrop = new Image("file://" + this.FullName + "\\" + this.BackdropFileName);
      }
      else
      {
        this.ImgBackdrop = this.Parent.ImgBackdrop;
      }
    }

    /// <summary>
    /// Assign a picture for each media and subfolder of this folder.
    /// </summary>
    public void AssignPictureCurrentFolder()
    {
      // Media and subfolders always get a picture again, but movies only when they have none yet.
      foreach (Media media in ListMedias)
      {
        media.AssignPicture();
      }

      foreach (Movie movie in ListMovies)
      {
        if (movie.Image == null)
        {
          movie.AssignPicture();
        }
      }

      foreach (Folder folder in ListFolders)
      {
        folder.AssignPicture();
      }
      IsImageAssigned = true;

    }

    /// <summary>
    /// Returns a source image path for this folder's picture, or "". AFolder is a 1-based position:
    /// subfolders before it are skipped. The first subfolder at or after it wins, using its
    /// folder.jpg or a recursive search from its first child. After that come this folder's media,
    /// then its movies. When takeonlynottaken is true, images already marked IsImageTaken are
    /// skipped, so repeated calls pick different images. Picked media and movies are marked taken.
    /// </summary>
    public string FindFirstImage(bool takeonlynottaken, int AFolder)
    {
      string rtString = "";
      int ctr = 0;

      // With no media to fall back on, a position past the end is clamped to the last subfolder: 2
      // subfolders and AFolder 3 becomes 2.
      if (this.ListFolders.Count < AFolder & this.ListMedias.Count == 0)
      {
        AFolder = this.ListFolders.Count;
      }
      foreach (Folder folder in ListFolders)
      {
        ctr++;
        if (ctr >= AFolder)
        {
          if (takeonlynottaken)
          {
            // Subfolders that already have a picture are passed over, and the loop moves on to the
            // next one.
            if (folder.ImageFileName == "")
            {
              // Priority to local image in subfolders
              if (folder.IsImgFolder)
              {
                folder.ImageFileName = folder.FullName + "\\folder.jpg";
                folder.Is1xImage = true;
                return (folder.ImageFileName);
              }
              else
              {
                // The child's result is returned even when empty, so later subfolders are not
                // tried.
                rtString = folder.FindFirstImage(takeonlynottaken, 1);
                return (rtString);
              }
            }
          }
          else
          {
            // Priority to local image in subfolders
            if (folder.IsImgFolder)
            {
              folder.ImageFileName = folder.FullName + "\\folder.jpg";
              folder.Is1xImage = true;
              return (folder.ImageFileName);
            }
            else
            {
              rtString = folder.FindFirstImage(takeonlynottaken, 1);
              return (rtString);
            }
          }
        }
      }
      foreach (Media media in ListMedias)
      {
        if (takeonlynottaken)
        {
          // The non-short-circuit & reads IsImageTaken even for media without an image.
          if (media.ImageFileName != "" & !media.IsImageTaken)
          {
            media.IsImageTaken = true;
            return media.ImageFileName;
          }
        }
        else
        {
          if (media.ImageFileName != "")
          {
            media.IsImageTaken = true;
            return media.ImageFileName;
          }
        }
      }

      foreach (Movie movie in ListMovies)
      {
        if (takeonlynottaken)
        {
          if (!movie.IsImageTaken)
          {
            movie.IsImageTaken = true;
            // The movie's picture is taken to be folder.jpg in its directory; the file's existence
            // is not checked.
            return movie.FullName + "\\folder.jpg";
          }
        }
        else
        {
            movie.IsImageTaken = true;
            return movie.FullName + "\\folder.jpg";
        }
      }
      return "";
    }

    /// <summary>
    /// For an existing file, returns its last-write time as base36 ticks, so editing an image
    /// yields a new cached name. For a missing file, returns its bare name; for "", returns "".
    /// </summary>
    public string GetNameDate(string AFileName)
    {
      if (AFileName != "")
      {
        FileInfo f = new FileInfo(AFileName);
        if (f.Exists)
        {
            return ALibrary.Code.Conversion.base36encode(f.LastWriteTime.Ticks);
        }
        else
          return Path.GetFileNameWithoutExtension(AFileName);
      }
      else
        return "";
    }

    /// <summary>
    /// Builds a cache file name from the folder path plus one stamp per source image. With ADest
    /// "C:\Temp\", AFolder "D:\Videos\Kids" and one image, this gives
    /// "C:\Temp\D-~Videos~Kids~&lt;stamp&gt;~~.jpg". ADest must end with a separator because it is
    /// joined directly.
    /// </summary>
    public string GetLocalFilename(string ADest, string AFolder, string AName1, string AName2, string AName3)
    {
      string tstr = GetNameDate(AName1) + "~" + GetNameDate(AName2) + "~" + GetNameDate(AName3);

      return ADest + AFolder.Replace(Path.DirectorySeparatorChar.ToString(), "~").Replace(":", "-").Replace(".", "-") + "~" + tstr + ".jpg";

    }

    /// <summary>
    /// Depth-first over the subtree. It fills each subfolder's source images, then recurses, then
    /// turns this folder's sources into a cached 300x159 thumbnail and points ImageFileName at it.
    /// ctr is shared across the whole walk to report progress every 50 folders.
    /// </summary>
    public void AssignPictureFilename(string ATmpFolder, ref int ctr, Applic aApplic)
    {
      // A backdrop found on an ancestor is copied down as IsBackdrop and alpha. Descendants then
      // stop at this folder in GetFolderImageBackdrop and get the same alpha.
      Folder backdropFolder = GetFolderImageBackdrop();
      if (backdropFolder != null)
      {
        if (backdropFolder != this)
        {
          IsBackdrop = true;
          BackdropAlpha = backdropFolder.BackdropAlpha;
        }
      }
      foreach (Folder folder in this.ListFolders)
      {
        ctr++;
        if (ctr % 50 == 0)
        {
          aApplic.TitleProcess = "Refreshing Library... Folder " + ctr.ToString();
        }

        if (folder.IsImgFolder)
        {
          if (folder.ImageFileName == "")
          {
            folder.ImageFileName = folder.FullName + "\\folder.jpg";
            folder.Is1xImage = true;
          }
        }
        else
        {
          if (folder.ImageFileName == "")
          {
            // Untaken images are tried first so sibling folders differ; if all are taken, any
            // image is reused.
            folder.ImageFileName = folder.FindFirstImage(true, 1);
            if (folder.ImageFileName == "")
            {
              folder.ImageFileName = folder.FindFirstImage(false, 1);
            }
          }
          if (folder.ImgVideo2FileName == "")
          {
            // The second and third pictures start from the second and third subfolder. As a last
            // resort they use the first position, which may repeat the first picture.
            folder.ImgVideo2FileName = folder.FindFirstImage(true, 2);
            if (folder.ImgVideo2FileName == "")
            {
              folder.ImgVideo2FileName = folder.FindFirstImage(false, 2);
            }
            if (folder.ImgVideo2FileName == "")
            {
              folder.ImgVideo2FileName = folder.FindFirstImage(false, 1);
            }
          }
          if (folder.ImgVideo3FileName == "")
          {
            folder.ImgVideo3FileName = folder.FindFirstImage(true, 3);
            if (folder.ImgVideo3FileName == "")
            {
              folder.ImgVideo3FileName = folder.FindFirstImage(false, 3);
            }
            if (folder.ImgVideo3FileName == "")
            {
              folder.ImgVideo3FileName = folder.FindFirstImage(false, 1);
            }
          }
        }

        // If only one image... duplicate
        if ((folder.ImgVideo2FileName == "" & folder.ImgVideo3FileName == "") | ((folder.ImgVideo2FileName == folder.ImgVideo3FileName & folder.ImageFileName == folder.ImgVideo3FileName)))
        {
          folder.Is1xImage = true;
        }

        // Runs after this subfolder's source names are set here, so the child composes its
        // thumbnail from them.
        folder.AssignPictureFilename(ATmpFolder, ref ctr, aApplic);
      }

      if ((ImgVideo2FileName == "" & ImgVideo3FileName == "") |(ImageFileName == ImgVideo2FileName & ImageFileName == ImgVideo3FileName))
      {
        Is1xImage = true;
      }

      if (Is1xImage)
      {
        int NewImgWidth = 0;
        int NewImgHeight = 0;
        string dest = GetLocalFilename(ATmpFolder, FullName, ImageFileName, "", "");

        // An existing file with the same name is reused. Because the name encodes each source's
        // write time, a changed source produces a new file.
        if (!File.Exists(dest))
        {
          ALibrary.Code.ScreenUtil.MakeThumbnail(300, 159, ImageFileName, dest, out NewImgWidth, out NewImgHeight);
        }
        ImageFileName = dest;
        return;
      }
      else
      {
        string dest = GetLocalFilename(ATmpFolder, FullName, ImageFileName, ImgVideo2FileName, ImgVideo3FileName);

        if (!File.Exists(dest))
        {
            // Combines the three sources into one 300x159 image at dest.
            ALibrary.Code.ScreenUtil.DrawOneImage(300, 159, ImageFileName, ImgVideo2FileName, ImgVideo3FileName, dest);
        }
        ImageFileName = dest;
        Is1xImage = true;
        return;
      }


    }

    /// <summary>
    /// Scans only the top level of AFolder, or of AFolder\sub, and throws if that directory does
    /// not exist. Image files named COVER (any extension, any case) become the cover, and names
    /// starting with BACKDROP become the backdrop; a later match overwrites an earlier one. Other
    /// images are added to ListImages unless a media in this folder already uses them as its image
    /// or cover. Names are stored relative to AFolder.
    /// </summary>
    public void GetListImagesAt(string AFolder, string sub, ref string CoverImg, ref string BackdropImg)
    {
      string SubS = "";
      // With no sub, no separator is added, so names stay bare, like "x.jpg" rather than "\x.jpg".
      if (sub != "")
      {
        SubS = "\\";
      }
      DirectoryInfo dirInfo = new DirectoryInfo(AFolder + SubS + sub);

      FileInfo[] files = dirInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);
      bool ImgMatch;

      foreach (FileInfo info2 in files)
      {
        if (ALibrary.Code.DetectMedia.IsImageFile(info2.FullName))
        {
          ImgMatch = false;
          foreach (Media media in ListMedias)
          {
            if (media.ImageFileName.ToUpper() == info2.FullName.ToUpper())
            {
              ImgMatch = true;
              break;
            }
            else if (media.Folder.FullName.ToUpper() + "\\" + media.CoverImg.ToUpper() == info2.FullName.ToUpper())
            {
              ImgMatch = true;
              break;
            }
          }
          if (Path.GetFileNameWithoutExtension(info2.Name).ToUpper() == "COVER")
          {
            CoverImg = sub + SubS + Path.GetFileName(info2.Name);
          }
          else if (Path.GetFileName(info2.Name).ToUpper().StartsWith("BACKDROP"))
          {
            BackdropImg = sub + SubS + Path.GetFileName(info2.Name);
          }
          else if (!ImgMatch)
          {
            ListImages.Add(sub + SubS + Path.GetFileName(info2.Name));
          }
        }
      }
    }

    /// <summary>
    /// Retrieves a list of images for this folder.
    /// </summary>
    public void GetListImages()
    {
      string CoverImg = "";
      string BackdropImg = "";

      // The artwork directory is scanned after the folder itself, so a cover or backdrop there
      // replaces one found at the top level.
      GetListImagesAt(this.FullName, "", ref CoverImg, ref BackdropImg);

      if (Directory.Exists(FullName + "\\artwork"))
      {
        GetListImagesAt(this.FullName, "artwork", ref CoverImg, ref BackdropImg);
      }

      // Sorted before the cover is inserted at index 0 and the backdrop appended, so those two
      // keep their first and last places. Each call appends again to the existing list.
      this.ListImages.Sort();
      if (CoverImg != "")
      {
        ListImages.Insert(0, CoverImg);
      }
      if (BackdropImg != "")
      {
        IsBackdrop = true;
        // A file named exactly BACKDROP keeps 0.25; any other BACKDROP-prefixed name, such as
        // BACKDROP50, has its alpha derived from the name.
        BackdropAlpha = 0.25f;
        string backDropStr = Path.GetFileNameWithoutExtension(BackdropImg).ToUpper();
        if (backDropStr != "BACKDROP")
        {
          BackdropAlpha = GetBackdropAlpha(backDropStr);
        }
        BackdropFileName = BackdropImg;
        ListImages.Add(BackdropImg);
      }
    }

    /// <summary>
    /// Increment the number of videos for the current directory and its parents.
    /// </summary>
    public void IncVideoCount()
    {
      // Raises the count of this folder and each ancestor, but stops before the self-parented
      // root, whose count is not raised. With Kids under Videos under Root, Kids and Videos go up
      // by one.
      Folder tfolder = this;
      while (tfolder.Parent != tfolder)
      {
        tfolder.VideoCount++;
        tfolder = tfolder.Parent;
      }
    }

    public void AssignInfo()
    {
      IsImgFolder = System.IO.File.Exists(FullName + "\\folder.jpg");
      string tmpfilename;

      tmpfilename = FullName + "\\folder.txt";
      if (System.IO.File.Exists(tmpfilename))
        IsSynopsis = true;
      else
        IsSynopsis = false;
    }
    public Folder FindFolderByString(string AStrFolder)
    {

      // Exact, case-sensitive, depth-first comparison on FullName; returns null when nothing in
      // the subtree matches.
      if (FullName == AStrFolder)
      {
        return this;

      }
      else
      {
        Folder titem = null;
        foreach (Folder fitem in ListFolders)
        {
          titem = fitem.FindFolderByString(AStrFolder);
          if (titem != null)
            return titem;
        }
        return titem;

      }

    }
    /// <summary>
    /// Keeps one bookmarked item per folder. Setting a new one clears the flag on the previous
    /// item, and unsetting acts only when the given item is the current one.
    /// </summary>
    public void SetBookMark(MediaItem aMediaItemBookMarked, bool aValue)
    {
      if (aValue)
      {
        if (_MediaItemBookMarked != null)
        {
          _MediaItemBookMarked.IsBookMark = false;
          _MediaItemBookMarked = null;

        }
        aMediaItemBookMarked.IsBookMark = aValue;
        _MediaItemBookMarked = aMediaItemBookMarked;
      }
      else
      {
        if (_MediaItemBookMarked == aMediaItemBookMarked)
        {
          _MediaItemBookMarked.IsBookMark = false;
          _MediaItemBookMarked = null;
        }
      }
    }

    /// <summary>
    /// Item names are upper-cased but AFullname is not, so the caller must pass it in upper case.
    /// Movies match on VideoFile, and subfolders are searched depth-first after this folder's own
    /// items.
    /// </summary>
    public MediaItem FindMediaByFullName(string AFullname)
    {
      MediaItem itemFound = null;

      foreach (Media media in ListMedias)
      {
        if (media.FullName.ToUpper() == AFullname)
        {
          return media;
        }
      }
      foreach (Movie movie in ListMovies)
      {
        if (movie.VideoFile.ToUpper()== AFullname)
        {
          return movie;
        }
      }


      foreach (Folder folder in ListFolders)
      {
        itemFound = folder.FindMediaByFullName(AFullname);
        if (itemFound != null)
          return itemFound;
      }
      return null;
    }

    public bool SetBookMarkByFullName(string aFullName)
    {
      foreach (Media media in ListMedias)
      {
        if (media.FullName.ToUpper() == aFullName)
        {
          SetBookMark(media, true);
          return true;
        }
      }
      foreach (Movie movie in ListMovies)
      {
        // Movies match here on their folder path plus Uid, not on VideoFile as in
        // FindMediaByFullName.
        if (movie.Folder.FullName.ToUpper() + "\\" + movie.Uid.ToUpper() == aFullName)
        {
          // SetBookMark runs on the folder that holds the item, so the bookmark is stored there,
          // not in the folder the search began from.
          SetBookMark(movie, true);
          return true;
        }
      }


      foreach (Folder folder in ListFolders)
      {
        if (folder.SetBookMarkByFullName(aFullName))
        {
          return true;
        }
      }
      return false;
    }

    public void ClearBookMark()
    {
      if (_MediaItemBookMarked != null)
      {
        SetBookMark(_MediaItemBookMarked, false);
      }
    }

    /// <summary>
    /// Clears the bookmark in this folder and in every folder below it; ClearBookMark above affects
    /// this folder only.
    /// </summary>
    public void ClearAllBookMark()
    {
      if (_MediaItemBookMarked != null)
      {
        SetBookMark(_MediaItemBookMarked, false);
      }
      foreach (Folder folder in ListFolders)
      {
        folder.ClearAllBookMark();
      }
    }
  }
}
