// Stand-in for the IDE's managed shell (Microsoft.VisualStudio.Shell.15.0): AsyncPackage and the
// static Package.GetGlobalService. SiteAsync is the stand-in IDE's way to site a package with its
// services and await the package's initialization.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.Shell {
    public static class Package {
        internal static IServiceProvider GlobalProvider { get; set; }
        public static object GetGlobalService(Type serviceType) {
            IServiceProvider provider = GlobalProvider;
            if(provider == null)
                return null;
            return provider.GetService(serviceType);
        }
    }

    public abstract class AsyncPackage : IAsyncServiceProvider, IServiceProvider, IDisposable {
        IServiceProvider services;
        /// <summary>
        /// Sites the package with the IDE's services, which also become the global services, and
        /// runs its initialization.
        /// </summary>
        public Task SiteAsync(IServiceProvider services) {
            this.services = services;
            Package.GlobalProvider = services;
            return InitializeAsync(CancellationToken.None, null);
        }
        protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress) {
            return Task.FromResult(0);
        }
        public object GetService(Type serviceType) {
            IServiceProvider provider = services;
            if(provider == null)
                return null;
            return provider.GetService(serviceType);
        }
        public Task<object> GetServiceAsync(Type serviceType) {
            return Task.FromResult(GetService(serviceType));
        }
        public void Dispose() {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing) {
            if(disposing)
                services = null;
        }
    }
}
