// Stand-in for the IDE's managed shell (Microsoft.VisualStudio.Shell.15.0): the registration
// attributes on a package. The IDE's build tools read them; here they only have to compile.
using System;

namespace Microsoft.VisualStudio.Shell {
    public enum PackageAutoLoadFlags {
        None = 0,
        BackgroundLoad = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute {
        public bool UseManagedResourcesOnly { get; set; }
        public bool AllowsBackgroundLoading { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultRegistryRootAttribute : Attribute {
        /// <summary>
        /// The root is discarded here, while the IDE's attribute keeps it as the registry root
        /// under which the registration is written.
        /// </summary>
        public DefaultRegistryRootAttribute(string root) {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId) {
        }
        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideLoadKeyAttribute : Attribute {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId) {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute {
        public ProvideMenuResourceAttribute(int resourceId, int version) {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid, PackageAutoLoadFlags flags) {
        }
    }
}
