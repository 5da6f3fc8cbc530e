/*
 * Acts as the bindable model behind the Media Center pages. It holds the video library tree in a
 * static object that can be serialized, exposes properties that raise change notifications, and
 * opens each page with a vars dictionary keyed "Applic", "Folder", "PlayList" and so on. The first
 * GoToMenu call starts thread_PrepareLibrary on a worker thread. That worker decodes ListCode,
 * reads registry settings and the license, then loads the tree from TEMP\AVideoBrowserData.dat or
 * rebuilds it with BuildTree and saves it, and finally refreshes bookmarks.
 * Endthread_PrepareLibrary then fires the list notifications and clears the busy flag. Search and
 * DisplayFolder follow the same worker/end handler pattern. Members that index ListCode need
 * thread_PrepareLibrary to have filled it first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;
using ALibrary.Code;
using AVideoBrowser.Code;

namespace AVideoBrowser
{
    public class Applic : ModelItem
    {
      /// <summary>
      /// Static, so every Applic instance shares one library tree. ReadSerializedData replaces the
      /// whole object, and Root reads it on each access, so callers of Root see the replacement.
      /// </summary>
      static ObjectVideoBrowser ser = new ObjectVideoBrowser();
      /// <summary>
      /// Starts true, so bound pages show the busy state until SetBusy or an end handler clears it.
      /// </summary>
      private bool _isBusy = true;
      public HistoryOrientedPageSession session;
      /// <summary>
      /// Set by GoToMenu so the library preparation is scheduled only once per instance. Refresh
      /// schedules it again on its own.
      /// </summary>
      private bool TreePrepared = false;
      /// <summary>
      /// Scratch path, reassigned in ReadSerializedData and BuildTree just before use.
      /// </summary>
      private string TmpFolder = "";

      private AVideoBrowser.Code.ImageBrowse _ImgBrowse = new AVideoBrowser.Code.ImageBrowse();
      private AVideoBrowser.Code.TextBrowser _TextBrowser = new AVideoBrowser.Code.TextBrowser();
      private Image _ImgDetail;
      /// <summary>
      /// Holds search results. GetCurrentObject maps any folder of type Search to this single
      /// instance, so each search reuses it after Search clears it.
      /// </summary>
      private Folder _FolderSearch;
      /// <summary>
      /// Reused by ShowMediaImages, which clears it on each call.
      /// </summary>
      private List<string> _ListImagesMedia = new List<string>();      
      private string _TxtShowMessage;
      private bool _IsShowMessage = false;
      private bool _IsMediaBookmarked;
      private string _LicenseFile="";
      private string _SerialLicense="";
      private string _SerialCode="";
      private string _SerialId = "";
      private string _SettingsResult="";
      private string _TitleProcess = "";
      private string _Message="";
      private string _FolderDVDInfo = "";
      private PlayList _PlayList;
      /// <summary>
      /// Filled by KeyGen.DecryptCode in thread_PrepareLibrary; the code indexes entries 0 through
      /// 10. Before that, any indexer such as TxtRegNotValid, GetLicenseText or SaveSettings throws
      /// ArgumentOutOfRangeException on the empty list.
      /// </summary>
      private List<string> ListCode = new List<string>();
      /// <summary>
      /// The value lives in the static BookMarks class, not in this instance, so every Applic sees
      /// the same setting.
      /// </summary>
      public string GlobalBookmark { get { return BookMarks.GlobalBookMark; } set { BookMarks.GlobalBookMark = value; FirePropertyChanged("GlobalBookmark"); } }
      /// <summary>
      /// Delegates to _PlayList, which the constructor always creates, so this is usable right
      /// after construction.
      /// </summary>
      public string GlobalPlayList { get { return _PlayList.GlobalPlayList; } set { _PlayList.GlobalPlayList = value; FirePropertyChanged("GlobalPlayList"); } }
      public string LicenseFile { get { return _LicenseFile; } set { _LicenseFile = value; FirePropertyChanged("LicenseFile"); } }
      public string SettingsResult { get { return _SettingsResult; } set { _SettingsResult = value; FirePropertyChanged("SettingsResult"); } }
      public string TitleProcess { get { return _TitleProcess; } set { _TitleProcess = value; FirePropertyChanged("TitleProcess"); } }
      public string Message { get { return _Message; } set { _Message = value; FirePropertyChanged("Message"); } }
      /// <summary>
      /// Parses the assembly full name. For "Name, Version=a.b.c.d, Culture=..." it skips the 8
      /// characters of "Version=" and cuts at the next comma, giving "AVideoBrowser a.b.c.d".
      /// </summary>
      public string CurrentVersion { get {
        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
        string strVersion = assembly.FullName;
        strVersion = strVersion.Substring(strVersion.IndexOf("Version=", 0) + 8);
        strVersion = strVersion.Substring(0, strVersion.IndexOf(",", 0));
        return "AVideoBrowser "+strVersion;
        } }
      public AVideoBrowser.Code.Folder Root { get { return ser.Root; } }
      public Image ImgDetail { get { return _ImgDetail; } set { _ImgDetail = value; } }
      public AVideoBrowser.Code.ImageBrowse ImgBrowse { get { return _ImgBrowse; } set { _ImgBrowse = value; } }
      public AVideoBrowser.Code.TextBrowser TextBrowser { get { return _TextBrowser; } set { _TextBrowser = value; } }

      public AddInHost host { get { return _host; } }
      private AddInHost _host;

      /// <summary>
      /// Picks ListCode[8] when the license is revoked and ListCode[1] otherwise.
      /// </summary>
      public string TxtRegNotValid { get { if (License.IsRevoked) return ListCode[8]; else return ListCode[1]; } }
      public bool IsUnregistered { get { return (!License.IsRegistered); } }
      public bool IsPlayList { get { return true; } }
      public int MaxInt32 { get { return Int32.MaxValue; } }

      public string TxtShowMessage { get { return _TxtShowMessage; } set { _TxtShowMessage = value; FirePropertyChanged("TxtShowMessage"); } }
      /// <summary>
      /// Raises the negated property too, so bindings on IsNotShowMessage refresh; it has no setter
      /// of its own.
      /// </summary>
      public bool IsShowMessage { get { return _IsShowMessage; } set { _IsShowMessage = value; FirePropertyChanged("IsShowMessage"); FirePropertyChanged("IsNotShowMessage"); } }
      public bool IsNotShowMessage { get { return (!_IsShowMessage); } }

      /// <summary>
      /// Also notifies IsNotMediaBookmarked, because that property only derives from this field.
      /// </summary>
      public bool IsMediaBookmarked { get { return _IsMediaBookmarked; } set { _IsMediaBookmarked = value; FirePropertyChanged("IsMediaBookmarked"); FirePropertyChanged("IsNotMediaBookmarked"); } }
      public bool IsNotMediaBookmarked { get { return (!_IsMediaBookmarked); } }

      public string FolderDVDInfo { get { return _FolderDVDInfo; } set { _FolderDVDInfo = value; } }

      /// <summary>
      /// Notifies IsNotBusy along with IsBusy for the same reason.
      /// </summary>
      public bool IsBusy { get { return _isBusy; } set { _isBusy = value; FirePropertyChanged("IsBusy"); FirePropertyChanged("IsNotBusy"); } }
      /// <summary>
      /// Prefixes ListCode[0] only when License.Days is 0; otherwise the text starts with a single
      /// space. Username, email and license type follow, each ending in a newline.
      /// </summary>
      public string GetLicenseText { get { string tmp=""; if (License.Days == 0) tmp = ListCode[0]; return tmp+" "+License.Username + "\n" + License.Email + "\n" + License.TypeLic+"\n"; } }
      public bool IsNotBusy { get { return (!_isBusy); } }
      private string _SearchText="";
      public string SearchText { get { return _SearchText; } set { _SearchText = value; FirePropertyChanged("SearchText"); } }
      private string _SearchMode = "";

      /// <summary>
      /// Chains to the main constructor with a null session and host. Navigation methods then skip
      /// GoToPage where they check session, and MediaCenterEnvironment returns null.
      /// </summary>
      public Applic() : this(null, null)
      {
         // Fake constructor
      }

      /// <summary>
      /// Sets up the shared root and the search folder, each as its own parent, which marks the top
      /// of its tree. ReadSerializedData repeats the same root setup when it discards an outdated
      /// cache.
      /// </summary>
      public Applic(HistoryOrientedPageSession session, AddInHost ahost)
      {
        this.session = session;
        _host = ahost;
        ser.Root.Parent = ser.Root;
        ser.Root.FolderType = FolderType.Library;
        ser.Root.Title = "Video Library";
        _FolderSearch = new Folder();
        _FolderSearch.Parent = _FolderSearch;
        _FolderSearch.FolderType = FolderType.Search;
        _FolderSearch.Title = "Search results";
        // The playlist gets the host and this instance, and GlobalPlayList reads through it.
        _PlayList = new PlayList(ahost, this);
      }

      /// <summary>
      /// Returns null when no host was given. Dialog calls throughout the class go through this
      /// property.
      /// </summary>
      public MediaCenterEnvironment MediaCenterEnvironment
      {
          get
          {
              if (host == null)
                  return null;
              return host.MediaCenterEnvironment;
          }
      }

      /// <summary>
      /// Goes through the properties rather than the fields so both notifications fire together.
      /// </summary>
      public void SetBusy(string AText, bool AValue)
      {
          IsBusy = AValue;
          TitleProcess = AText;
      }

      public void ShowMessage(string AMessage)
      {
          TxtShowMessage = AMessage;
          IsShowMessage = true;
      }

      /// <summary>
      /// Deletes only the files in AFolder that match AMask; subfolders and the folder itself stay.
      /// A missing folder is a silent no-op.
      /// </summary>
      public void DeleteFolder(string AFolder, string AMask)
      {
        DirectoryInfo di = new DirectoryInfo(AFolder);
        if (!di.Exists)
            return;
        FileInfo[] files = di.GetFiles(AMask, SearchOption.TopDirectoryOnly);
        foreach (FileInfo file in files)
        {
          File.Delete(file.FullName);
        }
      }
      /// <summary>
      /// Writes the shared object to filename + ".dat", stamping Version "1.4.0" first because
      /// ReadSerializedData accepts only that value. On any exception it shows a dialog and deletes
      /// the partly written file, so the next start rebuilds instead of reading it. Returns whether
      /// the write succeeded.
      /// </summary>
      public bool SerializeData(string filename)
      {
        try 
        {
            if (File.Exists(filename + ".dat")) File.Delete(filename + ".dat");
            ser.Version = "1.4.0";
            using (Stream stream = File.Create(filename + ".dat"))
            {
              BinaryFormatter bFormatter = new BinaryFormatter();      
              bFormatter.Serialize(stream, ser);      
            }
            return true;
        }
        catch (Exception e)
        {
          MediaCenterEnvironment.Dialog(e.Message, "Error ",new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) {return; });
          if (File.Exists(filename + ".dat")) File.Delete(filename + ".dat");
          return false;
        }
       }

      /// <summary>
      /// Returns true only when the file exists, deserializes, and carries Version "1.4.0". A
      /// different version still replaces ser with the loaded object but gives it a fresh empty
      /// root and returns false, so thread_PrepareLibrary calls BuildTree. For example, a "1.2.0"
      /// file also clears the *.jpg files under AppData\AVideoBrowser\ before the reset.
      /// </summary>
      public bool ReadSerializedData(string filename)
      {
        if (!File.Exists(filename + ".dat")) return false;

        try
        {
          using (Stream stream = File.Open(filename + ".dat", FileMode.Open))
          {
            BinaryFormatter bFormatter = new BinaryFormatter();      
            // If Deserialize throws, this assignment does not happen and ser keeps its previous
            // object.
            ser = (ObjectVideoBrowser)bFormatter.Deserialize(stream);      
          }
          // Later steps call Merge and Encrypt on _CL, so a cache written without one gets a new
          // instance here.
          if (ser._CL == null)
            ser._CL = new ALibrary.Code.LCS();
          if (ser.Version != "1.4.0")
          {
              // Only these three older versions also clear cached jpg files; any other mismatch
              // only resets the root.
              if ((ser.Version == "1.1.0") || (ser.Version == "1.1.1") || (ser.Version == "1.2.0"))
              {
                TmpFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\AVideoBrowser\";
                Directory.CreateDirectory(TmpFolder);
                DeleteFolder(TmpFolder, "*.jpg");
              }
              ser.Root = new Folder();
              ser.Root.Parent = ser.Root;
              ser.Root.FolderType = FolderType.Library;
              ser.Root.Title = "Video Library";
              return false;
          }        
        }
        catch (Exception)
        {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Runs on a worker thread via DeferredInvokeOnWorkerThread. The counter i records the last
      /// step reached, and the error dialog title "PLError @" + i names the step that threw.
      /// ListCode must be decoded first, because every registry call below takes its key and value
      /// names from it.
      /// </summary>
      public void thread_PrepareLibrary(Object args)
      {
        int i = 0;
        try
        {
            i = 1;
            // this could run in a second thread
            System.Reflection.Assembly assembly;
            assembly = this.GetType().Assembly; // get assembly containing self
            // The returned names are discarded.
            assembly.GetManifestResourceNames(); // enumerates all resources in the assembly
            i = 2;
            string sFileName;
            string sTmp = ALibrary.Code.License.GetFromResources("AVideoBrowser.Data.DataCrypted.txt");
            i = 3;
            // Fills ListCode by reference from the text of the embedded resource.
            ALibrary.Code.KeyGen.DecryptCode(sTmp, ref ListCode);
            i = 4;
            // Registry.GetValue returns null when the key is absent and the given default when
            // only the value is missing. That is why the results are normalized to "" further
            // down.
            GlobalBookmark = (String)Microsoft.Win32.Registry.GetValue(ListCode[4], ListCode[5], string.Empty);
            i = 5;
            // Needed before Path.GetFileName and ToUpper, which would fail on null.
            if (String.IsNullOrEmpty(GlobalBookmark)) GlobalBookmark = "";
            // Turns a stored setting that names the file itself into its folder and writes that
            // back. The comparison ignores case through ToUpper, so "C:\Data\bookmark.dat" becomes
            // "C:\Data\".
            if (Path.GetFileName(GlobalBookmark).ToUpper() == "BOOKMARK.DAT")
            {
                i = 6;
                GlobalBookmark = Path.GetDirectoryName(GlobalBookmark) + @"\";
                i = 7;
                Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[5], GlobalBookmark);
                i = 8;
            }
            i = 9;
            GlobalPlayList = (String)Microsoft.Win32.Registry.GetValue(ListCode[4], ListCode[7], string.Empty);
            i = 10;
            _SerialLicense = (String)Microsoft.Win32.Registry.GetValue(ListCode[4], ListCode[6], string.Empty);
            i = 11;
            _SerialCode = (String)Microsoft.Win32.Registry.GetValue(ListCode[2],ListCode[3], string.Empty);
            i = 12;
            _SerialId = (String)Microsoft.Win32.Registry.GetValue(ListCode[4], ListCode[9], string.Empty);
            i = 13;
            FolderDVDInfo = (String)Microsoft.Win32.Registry.GetValue(ListCode[4], ListCode[10], string.Empty);
            i = 14;

            // Any of these reads may return null when the key does not exist; later string
            // comparisons and concatenations expect "".
            if (_SerialLicense == null)
                _SerialLicense = "";
            if (_SerialCode == null)
                _SerialCode = "";
            if (GlobalBookmark == null)
                GlobalBookmark = "";
            if (GlobalPlayList == null)
                GlobalPlayList = "";
            if (_SerialId == null)
                _SerialId = "";
            if (FolderDVDInfo == null)
                FolderDVDInfo = "";
            i = 15;
            // ReadLicense returns "" on success. Any other status clears the serial and retries
            // with an empty file name.
            string MyStatus = License.ReadLicense(_LicenseFile, ref _SerialLicense, "AVideoBrowser", "AVID-1");
            i = 16;
            if (MyStatus != "")
            {
                _SerialLicense = "";
                i = 17;
                MyStatus = License.ReadLicense("", ref _SerialLicense, "AVideoBrowser", "AVID-1");
            }
            i = 18;
            // Same cache path that Refresh deletes to force a rebuild.
            sFileName = System.Environment.GetEnvironmentVariable("TEMP") + @"\AVideoBrowserData";

            i = 19;
            // Both branches rebuild when no usable cache exists and save only after BuildTree
            // succeeds. A failed build leaves no cache, so the next start tries again.
            if (File.Exists(sFileName + ".dat"))
            {
                i = 20;
                if (!ReadSerializedData(sFileName))
                {
                    i = 21;
                    if (BuildTree())
                    {
                        SerializeData(sFileName);
                    }
                }
            }
            else
            {
                i = 22;
                if (BuildTree())
                {
                    SerializeData(sFileName);
                }
            }
            i = 23;
            // Runs for a cached or a rebuilt tree alike: assigns root pictures, clears every
            // bookmark flag, then reapplies the stored bookmarks through BookMarks.
            ser.Root.AssignPictureCurrentFolder();
            i = 24;
            ser.Root.ClearAllBookMark();
            i = 25;
            BookMarks.RefreshBookmark(ser.Root, ser.Root, this, _PlayList);
            i = 26;
            // Merges the BookMarks copy of _CL into the shared one using the stored _SerialId.
            // SetDaysRun may rewrite sKeyToken and returns an id compared with _SerialCode below.
            // The result is then encrypted, shared with BookMarks and saved through
            // BookMarks.SerializeData before _SerialId is read back from it.
            ser._CL.Merge(BookMarks.ser._CL, _SerialId);
            i = 27;
            string sKeyToken = BookMarks.KeyToken;
            i = 28;
            string MyId = ALibrary.Code.License.SetDaysRun(ref sKeyToken, _SerialCode, ref ser._CL);
            i = 29;
            ser._CL.Encrypt();
            i = 30;
            // Writes the token back only when SetDaysRun changed it.
            if (sKeyToken != BookMarks.KeyToken)
            {
                BookMarks.KeyToken = sKeyToken;
            }
            i = 31;
            BookMarks.ser._CL = ser._CL;
            i = 32;
            BookMarks.SerializeData(ser.Root, this);
            i = 33;
            _SerialId = ser._CL.Me.Data;
            i = 34;
            Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[9], _SerialId);
            i = 35;
            // Updates the registry only when the returned id differs from the one read at startup.
            if (MyId != _SerialCode)
            {
              Microsoft.Win32.Registry.SetValue(ListCode[2],ListCode[3], MyId);
            }
            i = 36;
            // Ensures a "Medias\" subfolder exists under the bookmark folder, or under
            // AppData\AVideoBrowser\ when none is set. CreateDirectory does nothing if it already
            // exists.
            string gb = GlobalBookmark;
            if (gb == "")
                gb = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\AVideoBrowser\";
            i = 37;
            gb += "Medias\\";
            i = 38;
            Directory.CreateDirectory(gb);
            i = 39;
        }
        catch (Exception e)
        {
            // Any exception ends preparation at the failed step; the end handler still runs and
            // clears the busy state.
            MediaCenterEnvironment.Dialog(e.Message, "PLError @" + i.ToString(), new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });
        }
    }

      /// <summary>
      /// Runs after thread_PrepareLibrary returns. It notifies every binding that depends on the
      /// loaded tree or license, then clears the busy flag.
      /// </summary>
      public void Endthread_PrepareLibrary(Object args)
      {
        FirePropertyChanged("TxtRegNotValid");
        FirePropertyChanged("IsUnregistered");
        FirePropertyChanged("ListMediaItems");
        FirePropertyChanged("ListMovies");
        SetBusy("", false);
      }

      /// <summary>
      /// Reads the folders of the Windows Videos library, adds each one under Root, and scans it
      /// with Movies.AjoutRepertoire, passing count by reference. A non-empty error string from any
      /// folder shows a dialog and returns false. After all folders are scanned it prepares the
      /// tree and assigns picture files in AppData\AVideoBrowser\Images\. ISeqError records the
      /// step reached for MyTrace.SaveError.
      /// </summary>
      public bool BuildTree()
      {
        int count=0;
        string sErr= "";
        int ISeqError = 0;
        List<string> MyDirectories = new List<string>();
        string sRet = ALibrary.Code.WLibrary.GetNewWinLibrary(Microsoft.WindowsAPICodePack.Shell.LibraryFolderType.Videos, ref MyDirectories);
        // A failure to read the library folders shows a dialog and aborts the application thread.
        if (sRet != "")
        {
          MediaCenterEnvironment.Dialog(sRet, "Error getting Library folders", new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });
          Application.ApplicationThread.Abort();
        }
        
        Medias Movies = new Medias();
        try
        {
        foreach (string D  in MyDirectories)
       { 
        ISeqError = 1;
        ser.Root.ListFolders.AjoutFolder(ser.Root, ALibrary.Code.WLibrary.GetFolderNameLibrary(D), D, null, 0);
        ISeqError = 5;
        sErr = Movies.AjoutRepertoire(D, ser.Root, null, this, ref count, FolderDVDInfo);
        if (sErr != "")
        {
          MediaCenterEnvironment.Dialog(sErr, "Error",  new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult){ return;} );
          return false;
        }
        ISeqError = 6;
       }
       ISeqError = 7;
       // Updates the busy text while still on the worker thread.
       TitleProcess = "Refreshing Library...Sorting";
       ser.Root.PrepareAllFolder(this, false);
       ISeqError = 8;
        TmpFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\AVideoBrowser\Images\";
       ISeqError = 9;
       Directory.CreateDirectory(TmpFolder);
       ISeqError = 10;
        int indImage = 0;
       ISeqError = 11;
        // indImage starts at 0 and is passed by reference, so numbering runs on through the whole
        // tree.
        ser.Root.AssignPictureFilename(TmpFolder, ref indImage, this);
       ISeqError = 12;
       }
       catch (Exception e)
        {
            string MessageError = ALibrary.Code.MyTrace.SaveError(e, "BTError", sErr, ISeqError);
            MediaCenterEnvironment.Dialog(MessageError, "Error while loading library", new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });
            return false;
        }
       return true;
      }

      /// <summary>
      /// Maps a folder held by a page to the live object. Search folders map to _FolderSearch,
      /// playlist folders to _PlayList.FolderSelect, and any other folder is looked up by FullName
      /// in the current Root, which may have been replaced since the page opened. A null argument
      /// or a failed lookup falls back to Root.
      /// </summary>
      public Folder GetCurrentObject(Folder aFolder)
      {
          if (aFolder != null)
          {
            if (aFolder.FolderType == FolderType.Search)
            {
            aFolder = _FolderSearch;
            }
            else if (aFolder.FolderType == FolderType.PlayList)
            { 
            aFolder = _PlayList.FolderSelect;
            }
            else
            {
            aFolder = ser.Root.FindFolderByString(aFolder.FullName);
            }
          }
          if (aFolder == null)
            aFolder = ser.Root;
          return aFolder;
      }

      public Folder GetCurrentFolder()
      {
        // Reads the current page's non-public _uiProperties field by reflection and returns its
        // "Folder" entry. A page opened without that key makes the dictionary indexer throw
        // KeyNotFoundException.
        Dictionary<string, object> vars = (Dictionary<string, object>)session.CurrentPage.GetType().GetField("_uiProperties", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(session.CurrentPage);
        Folder aFolder = (Folder)vars["Folder"];          
        return aFolder;
      }

      /// <summary>
      /// Builds a new ListDataSet on each read, so a FirePropertyChanged("ListMediaItems") makes
      /// bindings fetch fresh contents.
      /// </summary>
      public ListDataSet ListMediaItems
      {
        get 
        {
          Folder aFolder = GetCurrentFolder();
          aFolder = GetCurrentObject(aFolder);
          return new ListDataSet(aFolder.ListMediaItems);
        }
      }

      /// <summary>
      /// Same resolution as ListMediaItems, but over the folder's movie list.
      /// </summary>
      public ListDataSet ListMovies
      {
        get
        {
          Folder aFolder = GetCurrentFolder();
          aFolder = GetCurrentObject(aFolder);
          return new ListDataSet(aFolder.ListMovies);
        }
      }

     public void GoToWebSite()
     {
        host.MediaCenterEnvironment.NavigateToPage(PageId.ExtensibilityUrl, "http://mediasite.example/");
    }

     /// <summary>
     /// Does nothing without a session. It resolves the folder, loads its backdrop and pictures
     /// only when missing, and fills the text browser with the synopsis when there is one, else the
     /// info. It then sets the detail image and opens the Folder page.
     /// </summary>
     public void GotoInfoFolder(Folder aFolder, string aMode, bool IsWideScreen)
     {
        if (session != null)
        {
            aFolder = GetCurrentObject(aFolder);            
            if (((aFolder.IsBackdrop) && (aFolder.ImgBackdrop == null)))
                aFolder.AssignBackdrop();
            Dictionary<string, object> vars = new Dictionary<string, object>();
            vars["Applic"] = this;
            vars["Folder"] = aFolder;
            vars["TextBrowser"] = TextBrowser;
            vars["PlayList"] = _PlayList;
            if (!aFolder.IsImageAssigned)
                aFolder.AssignPictureCurrentFolder();
            if (aFolder.IsSynopsis)
            {
                TextBrowser.SetText(aFolder.GetSynopsis(), IsWideScreen);
            }
            else
            {
                TextBrowser.SetText(aFolder.GetInfo(), IsWideScreen);
            }
            string strImgFilename = "";
            // A folder flagged IsImgFolder uses its own folder.jpg; otherwise
            // FindFirstImage(false, 1) picks the file.
            if (aFolder.IsImgFolder)
                strImgFilename = aFolder.FullName + @"\folder.jpg";
            else
                strImgFilename = aFolder.FindFirstImage(false, 1);
            SetImgDetail(strImgFilename);
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Folder", vars);
        }
     }

     /// <summary>
     /// Copies the bookmark flag before navigating so the Media page shows the current state.
     /// </summary>
     public void GotoInfoMedia(Media aMedia, bool IsWideScreen)
     {
        if (session != null)
        {
            
            Dictionary<string, object> vars = new Dictionary<string, object>();
            vars["Applic"] = this;
            vars["Media"] = aMedia;
            vars["TextBrowser"] = TextBrowser;
            vars["PlayList"] = _PlayList;
            IsMediaBookmarked = aMedia.IsBookMark;
            if (aMedia.IsSynopsis)
            {
                TextBrowser.SetText(aMedia.GetSynopsis(), IsWideScreen);
            }
            else
            {
                TextBrowser.SetText(aMedia.GetInfo(), IsWideScreen);
            }
            SetImgDetail(aMedia.ImageFileName);
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Media", vars);
        }
    }

     /// <summary>
     /// Loads the folder backdrop and the movie backdrop only when missing. The detail image is
     /// always the movie folder's folder.jpg.
     /// </summary>
     public void ShowMovie(Movie aMovie)
     {
        if (session != null)
        {
            if (((aMovie.Folder.IsBackdrop) && (aMovie.Folder.ImgBackdrop == null)))
                aMovie.Folder.AssignBackdrop();
            Dictionary<string, object> vars = new Dictionary<string, object>();
            vars["Applic"] = this;
            vars["Movie"] = aMovie;
            vars["PlayList"] = _PlayList;
            SetImgDetail(aMovie.FullName + @"\folder.jpg");
            if (aMovie.ImgBackdrop == null)
                aMovie.AssignBackdrop();
            IsMediaBookmarked = aMovie.IsBookMark;
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/DVD", vars);
        }
    }

      public void SetImgDetail(string aFile)
      {
          if (ImgDetail != null)
          {
              ImgDetail.Dispose();
              ImgDetail = null;
          }
          if (aFile != "")
              ImgDetail = new Image("file://" + aFile);
          FirePropertyChanged("ImgDetail");
      }

     /// <summary>
     /// Picks the default image the same way GotoInfoFolder does, then starts browsing the folder's
     /// images at index 0.
     /// </summary>
     public void ShowFolderImages(Folder aFolder)
     {
        string strDefault = "";
        if (aFolder.IsImgFolder)
            strDefault = aFolder.FullName + @"\folder.jpg";
        else
            strDefault = aFolder.FindFirstImage(false, 1);
        _ImgBrowse.SetImagesList(0, aFolder.FullName, aFolder.ListImages);
        _ImgBrowse.SetDefaultImg(strDefault);
        _ImgBrowse.SetImg();
        GotoImages();
    }

      /// <summary>
      /// The list holds the cover first when there is one, then only the file name of
      /// ImageFileName; both resolve against the media's folder path.
      /// </summary>
      public void ShowMediaImages(Media aMedia)
      {
          _ListImagesMedia.Clear();
          if (aMedia.CoverImg != "")
              _ListImagesMedia.Add(aMedia.CoverImg);
          _ListImagesMedia.Add(Path.GetFileName(aMedia.ImageFileName));
          _ImgBrowse.SetImagesList(0, aMedia.Folder.FullName, _ListImagesMedia);
          _ImgBrowse.SetImg();
          GotoImages();
      }

      /// <summary>
      /// Browses the movie's own images with its folder.jpg as the default.
      /// </summary>
      public void ShowCover(Movie aMovie)
      {
          _ImgBrowse.SetImagesList(0, aMovie.FullName, aMovie.ListImages);
          _ImgBrowse.SetDefaultImg(aMovie.FullName + @"\folder.jpg");
          _ImgBrowse.SetImg();
          GotoImages();
      }

      public void GotoImages()
    {
        if (session != null)
        {
            Dictionary<string, object> vars = new Dictionary<string, object>();
            vars["Applic"] = this;
            vars["ImageBrowse"] = ImgBrowse;
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Images", vars);
        }
    }      

     /// <summary>
     /// Clears the previous result text before the Settings page opens.
     /// </summary>
     public void GoToSettings()
     {
        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars["Applic"] = this;
        SettingsResult = "";
        if (session != null)
        {
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Settings", vars);
        }
     }

     /// <summary>
     /// Applies each setting and stores it in the registry. A non-empty path without an extension
     /// counts as a folder: it gets a trailing backslash and is created, so "D:\Marks" becomes
     /// "D:\Marks\" while "D:\Marks\b.dat" is kept as is. A playlist folder that cannot be created
     /// only shows a dialog; the value is still saved. The license is reloaded only when its path
     /// differs from _LicenseFile.
     /// </summary>
     public void SaveSettings(string strGlobalBookmark, string strGlobalPlayList, string strLicense, string strInfoLibrary)
     {
        SettingsResult = "";
        if ((strGlobalBookmark != "") && (Path.GetExtension(strGlobalBookmark) == ""))
        {
            if (!strGlobalBookmark.EndsWith(@"\"))
                strGlobalBookmark = strGlobalBookmark + @"\";
            Directory.CreateDirectory(strGlobalBookmark);
        }
        GlobalBookmark = strGlobalBookmark;
        // Bookmarks are reapplied right after the location changes, before the "Medias\" subfolder
        // is ensured.
        AVideoBrowser.Code.BookMarks.RefreshBookmark(ser.Root, ser.Root, this, _PlayList);
        Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[5], GlobalBookmark);
        string mg = GlobalBookmark;
            if (mg == "")
                mg = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\AVideoBrowser\";
        mg += "Medias\\";
        Directory.CreateDirectory(mg);

        if ((strGlobalPlayList != "") && (Path.GetExtension(strGlobalPlayList) == ""))
        {
            if (!strGlobalPlayList.EndsWith(@"\"))
                strGlobalPlayList = strGlobalPlayList + @"\";
            try
            {
                if (strGlobalPlayList != "")
                    Directory.CreateDirectory(strGlobalPlayList);
            }
            catch (Exception e)
            {
                MediaCenterEnvironment.Dialog(e.Message, "Cannot create folder for PlayList", new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });
            }
        }
        GlobalPlayList = strGlobalPlayList;
        Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[7], GlobalPlayList);
        
        if (strInfoLibrary != "")
        {
            if (!strInfoLibrary.EndsWith(@"\"))
                strInfoLibrary = strInfoLibrary + @"\";
            try
            {
                // A folder that does not exist only shows a dialog; the registry then receives the
                // unchanged FolderDVDInfo.
                if (Directory.Exists(strInfoLibrary))
                    FolderDVDInfo = strInfoLibrary;
                else
                    MediaCenterEnvironment.Dialog(strInfoLibrary, "Cannot read Folder for lib Info ", new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });

                Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[10], FolderDVDInfo);
                SettingsResult += " Folder Lib Info ok";
            }
            catch(Exception e)
            {
                MediaCenterEnvironment.Dialog(e.Message, "Cannot read Folder for lib Info "+ strInfoLibrary, new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });
            }
        }
        // On failure LicenseFile is set to the new path, so saving the same path again skips the
        // reload. On success it becomes "".
        if (strLicense != _LicenseFile)
        {
            _SerialLicense = "";
            string MyStatus = License.ReadLicense(strLicense, ref _SerialLicense, "AVideoBrowser", "AVID-1");
            if (MyStatus != "")
            {
                MediaCenterEnvironment.Dialog(MyStatus, "Cannot open license file", new object[] { DialogButtons.Ok }, 0, true, (String)null, delegate(DialogResult dialogResult) { return; });
                _SerialLicense = "";
                MyStatus = License.ReadLicense("", ref _SerialLicense, "AVideoBrowser", "AVID-1");
                if (MyStatus != "")
                {
                    MediaCenterEnvironment.Dialog(MyStatus, "Cannot open license file", new object[] { DialogButtons.Ok }, 0, true, (String)null, delegate(DialogResult dialogResult) { return; });
                }
                Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[6], "");
                LicenseFile = strLicense;
            }
            else
            {

                try
                {
                    // Stores the serial, refreshes bookmarks, and removes the entries for this
                    // computer name from both _CL copies. It then merges them with an empty id,
                    // adds this machine, encrypts, shares the result with BookMarks, saves it and
                    // stores the new _SerialId.
                    Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[6], _SerialLicense);
                    BookMarks.RefreshBookmark(ser.Root, ser.Root, this, _PlayList);
                    BookMarks.ser._CL.Decrypt();
                    ser._CL.Delete(ser._CL.GetMyComputerName());
                    BookMarks.ser._CL.Delete(ser._CL.GetMyComputerName());
                    _SerialId = "";
                    ser._CL.Merge(BookMarks.ser._CL, _SerialId);
                    ser._CL.AddMySelf();
                    ser._CL.Encrypt();
                    BookMarks.ser._CL = ser._CL;
                    BookMarks.SerializeData(ser.Root, this);
                    _SerialId = ser._CL.Me.Data;
                    Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[9], _SerialId);
                    LicenseFile = "";
                }
                catch (Exception)
                {
                    MediaCenterEnvironment.Dialog(MyStatus, "Problem when applying new license", new object[] { DialogButtons.Ok }, 0, true, (String)null, delegate(DialogResult dialogResult) { return; });
                    _SerialLicense = "";
                    MyStatus = License.ReadLicense("", ref _SerialLicense, "AVideoBrowser", "AVID-1");
                    if (MyStatus != "")
                    {
                        MediaCenterEnvironment.Dialog(MyStatus, "Cannot open license file (1)", new object[] { DialogButtons.Ok }, 0, true, (String)null, delegate(DialogResult dialogResult) { return; });
                    }
                    Microsoft.Win32.Registry.SetValue(ListCode[4], ListCode[6], "");
                    LicenseFile = strLicense;
                }
            }
            // Refreshes the license-dependent bindings after either outcome.
            FirePropertyChanged("IsUnregistered");
            FirePropertyChanged("GetLicenseText");
        }
        SettingsResult = "Settings succesfully saved";
        MediaCenterEnvironment.Dialog("Settings succesfully saved", "AvideoBrowser", new object[] { DialogButtons.Ok }, 0, true, null, delegate(DialogResult dialogResult) { return; });
     }

     /// <summary>
     /// The first call schedules thread_PrepareLibrary and sets TreePrepared at once. Later calls
     /// only navigate, even while the worker is still running. The Menu page opens on Root right
     /// away, and its lists fill when Endthread_PrepareLibrary fires.
     /// </summary>
     public void GoToMenu()
     {
        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars["Applic"] = this;
        vars["Folder"] = ser.Root;
        vars["PlayList"] = _PlayList;
      if (!TreePrepared)
      {
        SetBusy("Video Library", true);
        Application.DeferredInvokeOnWorkerThread(
        new DeferredHandler(thread_PrepareLibrary),
        new DeferredHandler(Endthread_PrepareLibrary),
        this);
        TreePrepared = true;
      }

        if (session != null)
        {
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Menu", vars);
        }
    }

     public void GotoLegend()
    {
        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars["Applic"] = this;
        vars["Folder"] = ser.Root;
        vars["PlayList"] = _PlayList;
        if (session != null)
        {
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/LegendRem", vars);
        }
    }

     public void Back(Folder aFolder)
     {
     }
     /// <summary>
     /// Runs on a worker thread: loads the folder pictures if not yet assigned, then reapplies
     /// bookmarks for that folder against the whole Root.
     /// </summary>
     public void thread_PrepareForDisplayFolder(Object args)
     {
       Folder aFolder = (Folder)args;
       if (!aFolder.IsImageAssigned)
         aFolder.AssignPictureCurrentFolder();
       BookMarks.RefreshBookmark(ser.Root, aFolder, this, _PlayList);
     }
     /// <summary>
     /// Clears IsBusy directly rather than through SetBusy, so TitleProcess keeps the folder title
     /// set by DisplayFolder.
     /// </summary>
     public void Endthread_PrepareForDisplayFolder(Object args)
     {
       Folder aFolder = (Folder)args;
       IsBusy = false;
       FirePropertyChanged("ListMediaItems");
       FirePropertyChanged("ListMovies");
     }
     /// <summary>
     /// Dereferences session without checking it. The page opens immediately while the worker
     /// prepares pictures and bookmarks, and the lists refresh when the end handler fires.
     /// </summary>
     public void DisplayFolder(Folder aFolder)
     {
        if (((aFolder.IsBackdrop) && (aFolder.ImgBackdrop == null)))
            aFolder.AssignBackdrop();
        TitleProcess = aFolder.Title;
        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars["Applic"] = this;
        vars["Folder"] = aFolder;
        vars["PlayList"] = _PlayList;
        IsBusy = true;
          Application.DeferredInvokeOnWorkerThread(new DeferredHandler(thread_PrepareForDisplayFolder), new DeferredHandler(Endthread_PrepareForDisplayFolder), aFolder);
        session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Menu", vars);
    }

     /// <summary>
     /// Passes the negation of IsBookMark, so each call flips the state. A Media is keyed by its
     /// FullName; a Movie by its folder path plus Uid, so folder "D:\Films" with Uid "42" gives
     /// "D:\Films\42". The flag read back afterwards reflects the updated item.
     /// </summary>
     public void BookMark(MediaItem aMediaItem)
     {
       if (aMediaItem is Media)
       {
         Media aMedia = (Media)aMediaItem;
         BookMarks.UpdateBookmark(ser.Root, this, !aMediaItem.IsBookMark, aMedia.Folder, _PlayList, aMediaItem.FullName);
       }
       else if (aMediaItem is Movie)
       {
         Movie aMovie = (Movie)aMediaItem;
         BookMarks.UpdateBookmark(ser.Root, this, !aMediaItem.IsBookMark, aMovie.Folder, _PlayList, aMovie.Folder.FullName+@"\"+aMovie.Uid);
       }
       IsMediaBookmarked = aMediaItem.IsBookMark;
       FirePropertyChanged("ListMediaItems");
       FirePropertyChanged("ListMovies");
     }

     public void PlayMedia(MediaItem aMediaItem, bool IsResume)
     {
        MediaType aMediaType;
        string aMediaLocator ="";
        if ((_PlayList.CurrentMediaItem != null) & (_PlayList.IsPlaying) & (!_PlayList.IsActive))
        {
          _PlayList.WriteCurrentResume();
          _PlayList.Stop();
        }
        else if (_PlayList.IsPlaying)
        {
          _PlayList.Stop();
        }
        _PlayList.IsActive = false;
        _PlayList.CurrentMediaItem = aMediaItem;
        aMediaType = MediaType.Video;
        aMediaLocator = aMediaItem.FullName;
        if (aMediaItem is Movie)
        {
          Movie aMovie = (Movie)aMediaItem;
          if (!aMovie.IsFalseDVD)
          {
            aMediaType = MediaType.Dvd;
            aMediaLocator = "DVD://" + aMovie.FullName;
          }
          else
          {
            aMediaLocator = aMovie.VideoFile;
          }
        }
        
        if (session != null)
        {
            System.Threading.Thread.Sleep(100);
            this.MediaCenterEnvironment.PlayMedia(aMediaType, aMediaLocator, false);
            // Resume restores the stored position only when a media experience exists after
            // PlayMedia.
            if ((IsResume) && (MediaCenterEnvironment.MediaExperience != null))
                MediaCenterEnvironment.MediaExperience.Transport.Position = _PlayList.CurrentMediaItem.MediaDB.Position;
            // A fresh play goes through BookMark, which flips the current flag, and increments the
            // play count.
            if (!IsResume)
            {             
              BookMark(aMediaItem);
              _PlayList.IncStatPlay(_PlayList.CurrentMediaItem);
            }
            if (MediaCenterEnvironment.MediaExperience != null)
                MediaCenterEnvironment.MediaExperience.GoToFullScreen();
        }
    }

      /// <summary>
      /// Deletes the cache so thread_PrepareLibrary takes the BuildTree branch, and clears the root
      /// in place. The immediate notifications show the emptied tree until the end handler fires
      /// again.
      /// </summary>
      public void Refresh()
      {
        string sFileName = System.Environment.GetEnvironmentVariable("TEMP") + @"\AVideoBrowserData";
        if (File.Exists(sFileName + ".dat"))
            File.Delete(sFileName + ".dat");
        ser.Root.Clear();
        SetBusy("Refreshing Video Library", true);
          Application.DeferredInvokeOnWorkerThread(new DeferredHandler(thread_PrepareLibrary), new DeferredHandler(Endthread_PrepareLibrary), this);
        FirePropertyChanged("ListMediaItems");
        FirePropertyChanged("ListMovies");
        }

        /// <summary>
        /// Dereferences session without checking it.
        /// </summary>
        public void GotoSearch(Folder aFolder)
        {
            Dictionary<string, object> vars = new Dictionary<string, object>();
            vars["Applic"] = this;
            vars["Folder"] = aFolder;            
            session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Search", vars);
        }

        /// <summary>
        /// Runs on a worker thread and fills _FolderSearch from the given folder using the stored
        /// text and mode. It then prepares the results with true as the second PrepareAllFolder
        /// argument, where BuildTree passes false.
        /// </summary>
        public void thread_DoSearch(Object args)
        {
          Folder aFolder = (Folder)args;
          aFolder.Search(SearchText, _SearchMode, _FolderSearch);
          _FolderSearch.AssignPictureCurrentFolder();
          _FolderSearch.PrepareAllFolder(this, true);
        }
        
        public void Endthread_DoSearch(Object args)
        {
          FirePropertyChanged("ListMediaItems");
          FirePropertyChanged("ListMovies");
          SetBusy("", false);
        }

        /// <summary>
        /// Stores the text after Movie.RemoveAccent but shows the original in the busy title. It
        /// clears previous results, starts the worker on the resolved folder and opens the Menu
        /// page on _FolderSearch. Because that folder has type Search, later list reads resolve
        /// back to it.
        /// </summary>
        public void Search(string strSearch, string strMode, Folder aFolder)
        {
            aFolder = GetCurrentObject(aFolder);            
            SearchText = Movie.RemoveAccent(strSearch);
            _SearchMode = strMode;
            _FolderSearch.Clear();
            SetBusy("Searching "+strMode+" for "+strSearch, true);
          Dictionary<string, object> vars = new Dictionary<string, object>();
          vars["Applic"] = this;
          vars["Folder"] = _FolderSearch;
          Application.DeferredInvokeOnWorkerThread(new DeferredHandler(thread_DoSearch), new DeferredHandler(Endthread_DoSearch), aFolder);
          session.GoToPage(@"resx://AVideoBrowser/AVideoBrowser.Resources/Menu", vars);
        }

	};
}
