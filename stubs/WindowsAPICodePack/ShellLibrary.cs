// Stand-in for Microsoft.WindowsAPICodePack.Shell, a wrapper of the Windows shell, which these
// machines lack: the Windows libraries are read from their .library-ms files in the Libraries folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public enum LibraryFolderType { Generic, Documents, Music, Pictures, Videos }

    public class ShellObject
    {
        public string Name { get; internal set; }
        public string ParsingName { get; internal set; }
    }

    /// <summary>A known folder: its path, and its files as shell objects.</summary>
    public class KnownFolder : IEnumerable<ShellObject>
    {
        internal KnownFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IEnumerator<ShellObject> GetEnumerator()
        {
            foreach (FileInfo file in new DirectoryInfo(Path).GetFiles("*" + ShellLibrary.FileExtension))
                yield return new ShellObject { Name = System.IO.Path.GetFileNameWithoutExtension(file.Name), ParsingName = file.FullName };
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A library: its type and its folders.</summary>
    public class ShellLibrary : ShellObject, IEnumerable<ShellObject>, IDisposable
    {
        internal const string FileExtension = ".library-ms";
        private readonly List<ShellObject> _folders = new List<ShellObject>();

        /// <summary>%APPDATA%\Microsoft\Windows\Libraries, as on Windows.</summary>
        public static KnownFolder LibrariesKnownFolder
        {
            get { return new KnownFolder(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Libraries")); }
        }

        public LibraryFolderType LibraryType { get; private set; }

        /// <summary>
        /// Reads name.library-ms. Its folder type is a key of the registry's FolderTypes, whose
        /// CanonicalName names the library type, as Windows resolves it.
        /// </summary>
        public static ShellLibrary Load(string libraryName, bool isReadOnly)
        {
            ShellLibrary library = new ShellLibrary { Name = libraryName, ParsingName = System.IO.Path.Combine(LibrariesKnownFolder.Path, libraryName + FileExtension) };
            XmlDocument doc = new XmlDocument();
            doc.Load(library.ParsingName);
            XmlNodeList folderType = doc.GetElementsByTagName("folderType");
            if (folderType.Count > 0)
            {
                string canonicalName = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FolderTypes\" + folderType[0].InnerText, "CanonicalName", string.Empty);
                LibraryFolderType type;
                if (Enum.TryParse(canonicalName, out type))
                    library.LibraryType = type;
            }
            foreach (XmlNode url in doc.GetElementsByTagName("url"))
                library._folders.Add(new ShellObject { Name = System.IO.Path.GetFileName(url.InnerText), ParsingName = url.InnerText });
            return library;
        }

        public IEnumerator<ShellObject> GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _folders.Clear();
        }
    }
}
