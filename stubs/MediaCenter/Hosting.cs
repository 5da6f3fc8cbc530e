// Stand-in for Windows Media Center's API (Microsoft.MediaCenter.Hosting), which these machines lack.
// A page is opened from its MCML resource and kept with its properties; nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;

namespace Microsoft.MediaCenter.Hosting
{
    public interface IAddInModule
    {
        void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }

    public class AddInHost
    {
        public MediaCenterEnvironment MediaCenterEnvironment { get; } = new MediaCenterEnvironment();
    }

    /// <summary>A page on screen: its MCML source and the properties it was given.</summary>
    public class Page
    {
        private readonly Dictionary<string, object> _uiProperties;

        internal Page(string source, Dictionary<string, object> properties)
        {
            Source = source;
            _uiProperties = properties;
        }

        public string Source { get; }

        public string Name { get { return Source.Substring(Source.LastIndexOf('/') + 1); } }

        public IDictionary<string, object> Properties { get { return _uiProperties; } }
    }

    public class HistoryOrientedPageSession
    {
        private const string McmlNamespace = "http://schemas.microsoft.com/2006/mcml";
        private readonly Stack<Page> _history = new Stack<Page>();

        /// <summary>The page that the last session opened: what the screen shows.</summary>
        public static Page OnScreen { get; private set; }

        public Page CurrentPage { get; private set; }

        /// <summary>
        /// source is resx://assembly/resource base name/name. Fails when the resource is missing or
        /// not MCML, or when its UI does not declare a property that is passed.
        /// </summary>
        public void GoToPage(string source, IDictionary<string, object> properties)
        {
            string[] parts = source.Substring("resx://".Length).Split('/');
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            byte[] markup = new ResourceManager(parts[1], assembly).GetObject(parts[2]) as byte[];
            if (markup == null)
                throw new InvalidOperationException("No MCML resource " + source);
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(markup));
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("m", McmlNamespace);
            XmlNode ui = doc.SelectSingleNode("/m:Mcml/m:UI", ns);
            if (ui == null)
                throw new InvalidOperationException("No UI in " + source);
            foreach (string name in properties.Keys)
            {
                if (ui.SelectSingleNode("m:Properties/*[@Name='" + name + "']", ns) == null)
                    throw new InvalidOperationException(source + " does not declare the property " + name);
            }
            if (CurrentPage != null)
                _history.Push(CurrentPage);
            CurrentPage = new Page(source, new Dictionary<string, object>(properties));
            OnScreen = CurrentPage;
        }

        public void BackPage()
        {
            if (_history.Count > 0)
                CurrentPage = _history.Pop();
            OnScreen = CurrentPage;
        }
    }
}
