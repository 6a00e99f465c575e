using System;
using System.Reflection;
using DevExpress.Diagnostics;

namespace DevExpress.Notifications {
    public interface IDXVSNotificationService {
        void Start(object serviceProvider);
        void Stop();
    }

    public interface IDXVSNotificationServiceFactory {
        IDXVSNotificationService CreateDXVSNotificationService();
    }

    /// <summary>
    /// Asks for the assembly by a display name with a comma, so that the package's assembly
    /// resolver looks for it on disk beside the package.
    /// </summary>
    public class ServiceFactoryLoader {
        const string StrDisplayNameSuffix = ", Culture=neutral, PublicKeyToken=null";
        public T LoadServiceFactory<T>(string assemblyName, string typeName) where T : class {
            try {
                Assembly assembly = Assembly.Load(assemblyName + StrDisplayNameSuffix);
                Type factoryType = assembly.GetType(typeName, true);
                return Activator.CreateInstance(factoryType) as T;
            }
            catch(Exception ex) {
                Log.SendException(ex);
                return null;
            }
        }
    }
}
