using System;
using System.IO;
using System.Reflection;

namespace DevExpress.HelpAssist.TypeResolution {
    /// <summary>
    /// A separate AppDomain based in the folder of the first given assembly, so that the assemblies
    /// of that folder load in it, and unloaded with all it loaded.
    /// </summary>
    class AppDomainHelper {
        AppDomain domain;
        public void Start(string friendlyName, Assembly[] assemblies) {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(assemblies[0].Location);
            domain = AppDomain.CreateDomain(friendlyName, null, setup);
        }
        public T CreateInstanceAndUnwrap<T>() where T : MarshalByRefObject {
            Type type = typeof(T);
            return (T)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }
        public void Stop() {
            if(domain == null)
                return;
            AppDomain.Unload(domain);
            domain = null;
        }
    }
}
