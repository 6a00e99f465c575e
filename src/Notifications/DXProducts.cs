/*
 * Decides whether notifications may show by reading the machine-wide InstalledVersion string
 * through IRegistryService and accepting it only when it parses as a System.Version.
 */
using System;

namespace DevExpress.Notifications {
    /// <summary>
    /// Notifications are shown only when the registry names an installed product version.
    /// </summary>
    public class DXProducts {
        const string StrProductsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DevExpress";
        const string StrInstalledVersion = "InstalledVersion";
        readonly IRegistryService registryService;
        public DXProducts(IRegistryService registryService) {
            this.registryService = registryService;
        }
        public bool CanShowNotificationsForInstalledVersion() {
            string value;
            if(!registryService.TryGetLocalMachineStringValue(StrProductsKey, StrInstalledVersion, out value))
                return false;
            Version version;
            // Version.TryParse needs two to four numeric parts, so "19.2.5" passes while "19" or
            // "v19.2" gives false.
            return Version.TryParse(value, out version);
        }
    }
}
