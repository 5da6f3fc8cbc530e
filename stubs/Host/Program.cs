// The host example: does Media Center's part, which these machines lack. It starts the add-in as
// Media Center would, runs the application thread's queue until it is idle, and prints the page on
// screen with its properties (the dialogs are printed as they are shown).
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            AddInHost host = new AddInHost();
            AVideoBrowser.AddIn addIn = new AVideoBrowser.AddIn();
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            addIn.Launch(host);
            Application.RunUntilIdle();
            Page page = HistoryOrientedPageSession.OnScreen;
            Console.WriteLine("Page " + page.Name + " (" + page.Source + ")");
            foreach (KeyValuePair<string, object> property in page.Properties)
            {
                string title = property.Value is AVideoBrowser.Code.MediaItem ? " \"" + ((AVideoBrowser.Code.MediaItem)property.Value).Title + "\"" : "";
                Console.WriteLine("  " + property.Key + " = " + property.Value.GetType().Name + title);
            }
            Console.WriteLine("  IsBusy = " + ((AVideoBrowser.Applic)page.Properties["Applic"]).IsBusy);
            addIn.Uninitialize();
            return 0;
        }
    }
}
