/*
 * Reads the running host version from the DTE object and maps version enum values to their
 * major.minor numbers so callers can compare versions. SupportsUserNotifications builds on both to
 * allow notification features only at 12.0 and above.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;

namespace DevExpress.Notifications.VSPackage {
    class VSVersion {
        /// <summary>
        /// Blocks on the async DTE request. A missing service gives null. Any failure, including a
        /// DTE object that is not a DTE2 or a version string that Version cannot parse, is logged
        /// and gives null.
        /// </summary>
        public static Version GetVSVersion(object provider) {
            try {
                var serviceProvider = ((Microsoft.VisualStudio.Shell.IAsyncServiceProvider)provider);
                var dteObject = serviceProvider.GetServiceAsync(typeof(DTE)).Result as EnvDTE.DTE;
                if(dteObject == null)
                    return null;
                var dte2Object = dteObject as EnvDTE80.DTE2;
                return new Version(dte2Object.Version);
            }
            catch(Exception ex) {
                Diagnostics.Log.SendException(ex);
                return null;
            }
        }
        public static Version GetVSVersion(VisualStudioVersion vsVersion) {
            switch(vsVersion) {
                case VisualStudioVersion.VS2002: return new Version(7, 00); 
                case VisualStudioVersion.VS2003: return new Version(7, 1); 
                case VisualStudioVersion.VS2005: return new Version(8, 00);
                case VisualStudioVersion.VS2008: return new Version(9, 00);
                case VisualStudioVersion.VS2010: return new Version(10, 00);
                case VisualStudioVersion.VS2012: return new Version(11, 00);
                case VisualStudioVersion.VS2013: return new Version(12, 00);
                case VisualStudioVersion.VS2015: return new Version(14, 00);
                case VisualStudioVersion.VS2017: return new Version(15, 00);
                case VisualStudioVersion.VS2019: return new Version(16, 00);
            }
            // Values not listed map to 1.0, which compares below every listed version.
            return new Version(1, 00);
        }
        /// <summary>
        /// For example, 11.0 gives false, 12.0 and 16.0 give true, and a version that could not be
        /// read gives false.
        /// </summary>
        public static bool SupportsUserNotifications(object serviceProvider) {
            var vsVersion = GetVSVersion(serviceProvider);
            if(vsVersion == null)
                return false;
            return vsVersion >= GetVSVersion(VisualStudioVersion.VS2013);
        }
    }
}
