/*
 * Checks the notifications command and service against registry values and the IDE version. Each
 * test sets its registry value before the host loads the package, then reads the check mark and
 * visibility from the IDE output, the stored state back from the registry, and refusals from the
 * log.
 */
using DevExpress.Notifications.VSPackage;
using Microsoft.Win32;
using Xunit;

namespace MenuPackage.Tests {
    public class NotificationsTests {
        const string StrNotificationsKey = @"HKEY_CURRENT_USER\SOFTWARE\DevExpress\Notifications";
        const string StrDisabled = "NotificationsDisabled";

        [Theory]
        [InlineData(null, "Checked=False", "True")]
        [InlineData("True", "Checked=True", "False")]
        public void NotificationsCommandFlipsItsCheckMarkAndStoredState(string stored, string firstChecked, string firstStored) {
            // A null stored value deletes the switch, so the first row starts with notifications
            // on.
            using(PackageHost.SetRegistryValue(StrNotificationsKey, StrDisabled, stored))
            using(PackageHost host = new PackageHost()) {
                // Each run flips the stored state: from none to "True" with the check mark
                // cleared, and from "True" to "False" with it set.
                Assert.Contains(firstChecked, host.Run("Tools.ShowNotifications"));
                Assert.Equal(firstStored, Registry.GetValue(StrNotificationsKey, StrDisabled, null));
                // A second run must undo the first, both in the output and in the registry.
                string second = host.Run("Tools.ShowNotifications");
                Assert.DoesNotContain(firstChecked, second);
                Assert.NotEqual(firstStored, Registry.GetValue(StrNotificationsKey, StrDisabled, null));
            }
        }

        [Fact]
        public void IdeBelowVersion12HidesAndDisablesTheCommand() {
            // Version 11.0 is below 12, the first version the command and the service accept.
            using(PackageHost host = new PackageHost("11.0")) {
                Assert.Contains("Visible=False Enabled=False", host.Run("Tools.ShowNotifications"));
                Assert.Contains("NotificationService is not allowed", host.Recorder.Messages);
            }
        }

        [Theory]
        [InlineData("14.0", "DevExpress.Notifications.Client2015")]
        [InlineData("15.0", "DevExpress.Notifications.Client2017")]
        [InlineData("16.0", "DevExpress.Notifications.Client2019")]
        [InlineData("17.0", "DevExpress.Notifications.Client")]
        public void ClientAssemblyIsChosenByIdeVersion(string version, string assemblyName) {
            using(PackageHost host = new PackageHost(version)) {
                // A fresh service only reads the package's IDE version to choose the client
                // assembly; versions 17.0 and later use the name with no year.
                Assert.Equal(assemblyName, new DXVSNotificationService().GetNotificationsClientAssemblyName(host.Package));
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("latest")]
        public void WithoutAnInstalledVersionTheServiceIsNotStarted(string installedVersion) {
            // Null deletes InstalledVersion, and "latest" is not a version number, so neither lets
            // the service start at load.
            using(PackageHost.SetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DevExpress", "InstalledVersion", installedVersion))
            using(PackageHost host = new PackageHost()) {
                Assert.Contains("NotificationService is not allowed", host.Recorder.Messages);
            }
        }
    }
}
