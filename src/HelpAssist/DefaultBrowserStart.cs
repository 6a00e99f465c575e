/*
 * Opens a help URL by passing it directly to Process.Start.
 */
using System.Diagnostics;

namespace DevExpress.HelpAssist {

    internal class DefaultBrowserStart : IBrowserStart {
        public void Start(string url) {
            Process.Start(url);
        }
    }
}
