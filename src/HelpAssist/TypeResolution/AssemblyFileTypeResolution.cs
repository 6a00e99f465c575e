using System;
using System.Reflection;

namespace DevExpress.HelpAssist.TypeResolution {
    /// <summary>
    /// Finds types in one assembly file. Serializable, so it is copied into the AppDomain it is
    /// handed to and loads the file there.
    /// </summary>
    [Serializable]
    public class AssemblyFileTypeResolution : ITypeResolution, IReflectionTypeFiner {
        readonly string assemblyFullPath;
        public AssemblyFileTypeResolution(string assemblyFullPath) {
            this.assemblyFullPath = assemblyFullPath;
        }
        public Type FindType(string fullName) {
            return GetType(assemblyFullPath, fullName);
        }
        public Type GetType(string assemblyFullPath, string typeFullName) {
            Assembly assembly = Assembly.LoadFrom(assemblyFullPath);
            return assembly.GetType(typeFullName, false);
        }
    }
}
