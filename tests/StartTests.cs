/*
 * Runs the IDE program as a separate process on the package's build output, feeding commands on
 * standard input and checking all it printed. Registry values are set before the process starts
 * and removed after it exits, so they decide what the package does from the moment it loads. The
 * activity log switch decides whether the package's Log lines reach that output at all.
 */
using VisualStudio;
using Xunit;

namespace MenuPackage.Tests {
    /// <summary>
    /// The stand-in IDE program with the package's build output, as the README starts it.
    /// </summary>
    public class StartTests {
        const string StrNotificationsKey = @"HKEY_CURRENT_USER\SOFTWARE\DevExpress\Notifications";
        const string StrProductsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DevExpress";

        [Fact]
        public void IdeLoadsThePackageAndItsJobsWriteToTheActivityLog() {
            // CanUseActivityXml lets Log lines reach the output, the cleared NotificationsDisabled
            // leaves notifications on, and InstalledVersion lets the client start.
            using(PackageHost.SetRegistryValue(StrNotificationsKey, "CanUseActivityXml", "1"))
            using(PackageHost.SetRegistryValue(StrNotificationsKey, "NotificationsDisabled", null))
            using(PackageHost.SetRegistryValue(StrProductsKey, "InstalledVersion", "23.1.3")) {
                // "quit" comes last so the package stops the notification client before the
                // process exits.
                string output = PackageHost.RunIde("F1 DevExpress.Xpf.Grid.GridControl", "Help.ShowOnlineHelp DevExpress.XtraGrid.GridControl", "Tools.ShowNotifications", "quit");
                Assert.Contains("ALE_INFORMATION DevExpressMenu: Notification client started", output);
                Assert.Contains("ALE_INFORMATION DevExpressMenu: Help url: https://", output);
                Assert.Contains("/WPF/DevExpress.Xpf.Grid.GridControl?utm_source=visualstudio", output);
                Assert.Contains("/WindowsForms/DevExpress.XtraGrid.GridControl?utm_source=visualstudio", output);
                Assert.Contains("Tools.ShowNotifications: Checked=False Visible=True Enabled=True", output);
                // The stop message must be the final output, after every command's lines.
                Assert.EndsWith("Notification client stopped", output.TrimEnd());
            }
        }

        [Fact]
        public void ActivityLogStaysEmptyWithoutItsSwitch() {
            // With the switch removed, no Log line is written, so only the IDE's own help line
            // remains.
            using(PackageHost.SetRegistryValue(StrNotificationsKey, "CanUseActivityXml", null)) {
                string output = PackageHost.RunIde("F1 DevExpress.Xpf.Grid.GridControl", "quit");
                Assert.Equal("IDE help cancelled: False", output.Trim());
            }
        }
    }
}
