/*
 * Launch builds a new Applic over the host and a new history page session, then shows the menu, so
 * each launch starts fresh; Initialize and Uninitialize keep no state.
 */
using System.Collections.Generic;
using Microsoft.MediaCenter.Hosting;

namespace AVideoBrowser
{
    /// <summary>
    /// The entry class that Media Center loads and launches.
    /// </summary>
    public class AddIn : IAddInModule, IAddInEntryPoint
    {
        public void Initialize(Dictionary<string, object> appInfo, Dictionary<string, object> entryPointInfo)
        {
        }

        public void Uninitialize()
        {
        }

        public void Launch(AddInHost host)
        {
            HistoryOrientedPageSession session = new HistoryOrientedPageSession();
            Applic applic = new Applic(session, host);
            applic.GoToMenu();
        }
    }
}
