/*
 * Gives every test its own copy of the add-in. There is a temporary folder for its files, a
 * launched add-in whose Applic and PlayList are read off the page it first shows, and a registry
 * folder shared by the whole test run. A test creates a Harness in a using block. The constructor
 * launches the add-in and empties the library. BuildLibrary then writes a fixed Videos tree and
 * builds it. Dispose lets queued work finish before deleting the folder. TEMP, XDG_CONFIG_HOME and
 * the on-screen page are process-wide, so tests are run one at a time and never see each other's
 * folders or pages.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using AVideoBrowser;
using AVideoBrowser.Code;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AVideoBrowser.Tests
{
    /// <summary>
    /// The add-in launched through its entry class in the stand-in host, with its files (TEMP,
    /// %APPDATA%, bookmarks, playlists, registry) in a temporary folder.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public const string VideosFolderType = "{5fa96407-7e77-483c-ac93-691d05850de8}";
        public readonly string Dir;
        public readonly AddInHost Host = new AddInHost();
        public readonly Applic Applic;
        public readonly PlayList PlayList;

        static Harness()
        {
            // Runs once per process, before the first harness, so every harness in the run shares
            // this one registry folder. The folder-type value that BuildLibrary writes is
            // therefore not reset between tests.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "avb-registry-" + Guid.NewGuid().ToString("N")));
        }

        public Harness()
        {
            // A fresh GUID per harness keeps each test's files apart, even if an earlier folder
            // was left behind.
            Dir = Path.Combine(Path.GetTempPath(), "avb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "tmp"));
            // Set before Launch so that temporary files, and on Mono the application-data folder
            // that follows XDG_CONFIG_HOME, land inside Dir. The thumbnail cache checked under
            // config/AVideoBrowser/Images relies on this.
            Environment.SetEnvironmentVariable("TEMP", Path.Combine(Dir, "tmp"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            new AddIn().Launch(Host);
            // Lets the work queued by Launch run, so the Menu page is on screen before its
            // properties are read below.
            Application.RunUntilIdle();
            // The harness reaches the add-in only through the objects handed to the on-screen
            // page.
            Applic = (Applic)Page.Properties["Applic"];
            PlayList = (PlayList)Page.Properties["PlayList"];
            // What a page's binding would set, the registry holding nothing here.
            Applic.GlobalBookmark = Path.Combine(Dir, "bookmark") + "/";
            // Both paths end in a separator, like the value SaveSettings stores.
            Applic.GlobalPlayList = Path.Combine(Dir, "playlists") + "/";
            // Applic's library is static: each test starts from an empty one.
            Applic.Root.Clear();
        }

        /// <summary>
        /// Static because the page session is: it is whatever page the add-in showed last, not one
        /// owned by this harness.
        /// </summary>
        public static Page Page { get { return HistoryOrientedPageSession.OnScreen; } }
        public MediaCenterEnvironment Env { get { return Host.MediaCenterEnvironment; } }
        public string Videos { get { return Path.Combine(Dir, "Videos"); } }
        /// <summary>
        /// Single() throws unless the root holds exactly one folder, so this property and the ones
        /// below work only after BuildLibrary.
        /// </summary>
        public Folder Library { get { return Applic.Root.ListFolders.Single(); } }
        public Media Film { get { return Library.ListMedias.Single(m => m.Title == "Film"); } }
        /// <summary>
        /// Toon lies two folders below Library, so it is found by its full path, upper-cased as
        /// passed to FindMediaByFullName here.
        /// </summary>
        public Media Toon { get { return (Media)Library.FindMediaByFullName(Path.Combine(Videos, "Kids", "Cartoons", "Toon.avi").ToUpper()); } }
        public Movie Matrix { get { return Find("Movies").ListMovies.Single(); } }
        /// <summary>
        /// Ronin is the DVD folder under Links. Clip, the shortcut beside it, is a media, not a
        /// movie.
        /// </summary>
        public Movie Ronin { get { return Find("Links").ListMovies.Single(); } }

        public Folder Find(string relative)
        {
            // Takes a path relative to Videos, which resolves only once BuildLibrary has built the
            // tree.
            return Applic.Root.FindFolderByString(Path.Combine(Videos, relative));
        }

        public string Write(string relative, string text)
        {
            // The path is relative to Dir and missing folders are created. The full path is
            // returned so tests can check or reopen the file.
            string path = Path.Combine(Dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string Picture(string relative, int width, int height)
        {
            string path = Path.Combine(Dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A blank bitmap: only its width and height matter, since tests check the sizes of
            // thumbnails made from it.
            using (Bitmap bmp = new Bitmap(width, height))
                bmp.Save(path, ImageFormat.Jpeg);
            return path;
        }

        /// <summary>
        /// A Videos library as Windows holds it, and the tree that Applic.BuildTree makes of it.
        /// </summary>
        public void BuildLibrary()
        {
            // Gives the folder type used below the canonical name Videos, which is what ties the
            // library file to the Videos library.
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FolderTypes\" + VideosFolderType, "CanonicalName", "Videos");
            // Placed under XDG_CONFIG_HOME, where the add-in looks for Windows libraries. Its one
            // location is the Videos folder.
            Write("config/Microsoft/Windows/Libraries/Videos.library-ms",
                "<libraryDescription xmlns=\"http://schemas.microsoft.com/windows/2009/library\"><templateInfo><folderType>" + VideosFolderType +
                "</folderType></templateInfo><searchConnectorDescriptionList><searchConnectorDescription><simpleLocation><url>" + Videos +
                "</url></simpleLocation></searchConnectorDescription></searchConnectorDescriptionList></libraryDescription>");
            // Film gets a 600x300 side picture, an artwork cover and a synopsis. Kids gets a
            // synopsis and two posters. Toon gets a picture two folders down.
            Write("Videos/Film.avi", "video");
            Picture("Videos/Film.jpg", 600, 300);
            Picture("Videos/artwork/Film.jpg", 300, 600);
            Write("Videos/Film.txt", "A film about a long night.");
            Write("Videos/Kids/Cartoons/Toon.avi", "video");
            Picture("Videos/Kids/Cartoons/Toon.png", 400, 200);
            Write("Videos/Kids/folder.txt", "Cartoons for the kids.");
            Picture("Videos/Kids/poster1.jpg", 640, 480);
            Picture("Videos/Kids/poster2.jpg", 800, 1000);
            // Each DVD folder names its disc ID, and the metadata for that ID sits in dvdinfo.
            Write("Videos/Movies/Matrix/Film.dvdid.xml", "<DISC><NAME>Matrix</NAME><ID>1234ABCD</ID></DISC>");
            Write("Videos/Movies/Matrix/VIDEO_TS/VIDEO_TS.IFO", "ifo");
            Picture("Videos/Movies/Matrix/folder.jpg", 300, 400);
            Write("dvdinfo/1234ABCD.xml", "<METADATA><MDR-DVD><dvdTitle>The Matrix</dvdTitle><genre>Science Fiction</genre>" +
                "<releaseDate>1999 01 01</releaseDate><duration>136</duration><leadPerformer>Keanu Reeves, Carrie-Anne Moss</leadPerformer>" +
                "<director>Wachowski</director><synopsis>A hacker learns the truth.</synopsis></MDR-DVD></METADATA>");
            Write("Videos/Links/Ronin/Ronin.dvdid.xml", "<DISC><NAME>Ronin</NAME><ID>5678EF01</ID></DISC>");
            Write("Videos/Links/Ronin/Ronin.avi", "video");
            Write("dvdinfo/5678EF01.xml", "<METADATA><MDR-DVD><dvdTitle>Ronin</dvdTitle><genre>Action</genre></MDR-DVD></METADATA>");
            Write("outside/Clip.avi", "video");
            // The shortcut's target lies outside Videos, so Links holds a media whose full name
            // points out of the library.
            WriteShortcut("Videos/Links/Clip.lnk", Path.Combine(Dir, "outside") + "/", "Clip.avi");
            // Set before BuildTree, which reads the movie metadata while building; Matrix gets the
            // title The Matrix only through it.
            Applic.FolderDVDInfo = Path.Combine(Dir, "dvdinfo") + "/";
            Assert.True(Applic.BuildTree());
        }

        /// <summary>
        /// A .lnk in the Shell Link binary format: header, an empty target ID list, and a LinkInfo
        /// with a VolumeID, LocalBasePath and CommonPathSuffix.
        /// </summary>
        public string WriteShortcut(string relative, string basePath, string suffix)
        {
            byte[] volumeId = { 0x11, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0 };
            byte[] local = Encoding.Default.GetBytes(basePath + "\0");
            byte[] common = Encoding.Default.GetBytes(suffix + "\0");
            // LinkInfo starts with the seven 4-byte values written below (28 bytes, 0x1C), then
            // the three blocks. For /data/videos/ and Clip.avi the total is 28 + 17 + 14 + 9 = 68.
            int infoSize = 0x1C + volumeId.Length + local.Length + common.Length;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The header size comes first. This int, the 16-byte class ID and the 4-byte flags
            // make 0x18 bytes, and the zero padding brings the header to the 0x4C it states.
            w.Write(0x4C);
            w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
            w.Write(0x1 | 0x2);
            w.Write(new byte[0x4C - 0x18]);
            // An ID list of size 2 holding only its zero terminator, so the list is empty.
            w.Write((ushort)2);
            w.Write((ushort)0);
            // Each offset counts from the start of LinkInfo. volumeId sits right after the 28-byte
            // header, the local path after volumeId, and the common suffix after both.
            foreach (int value in new[] { infoSize, 0x1C, 1, 0x1C, 0x1C + volumeId.Length, 0, 0x1C + volumeId.Length + local.Length })
                w.Write(value);
            w.Write(volumeId);
            w.Write(local);
            w.Write(common);
            w.Write(0);
            string path = Path.Combine(Dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        public void Dispose()
        {
            // Queued work is run out first, so nothing still uses the folder when it is deleted
            // recursively.
            Application.RunUntilIdle();
            Directory.Delete(Dir, true);
        }
    }
}
