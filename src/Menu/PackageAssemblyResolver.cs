/*
 * Handles assembly-load failures in the current application domain, first by matching an already
 * loaded assembly by full name, then by loading a DLL with the same simple name from a fixed
 * folder. Start and Stop attach and detach the handler. Subclasses narrow the names handled
 * through CanResolveAssembly and may replace the lookup in TryToResolveNewAssembly. Results,
 * including failures, are cached per requested name for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DevExpress.Menu {
    public class PackageAssemblyResolver {
        string folder;
        /// <summary>
        /// Keyed by the name as requested; a stored null records a failed lookup, so that name is
        /// not tried again.
        /// </summary>
        Dictionary<string, Assembly> assemblyMap;
        public PackageAssemblyResolver(string folder) {
            this.folder = folder;
            assemblyMap = new Dictionary<string, Assembly>();
        }
        Dictionary<string, Assembly> GetAppDomainAssemblies() {
            if(assemblyMap != null)
                return assemblyMap;
            assemblyMap = new Dictionary<string, Assembly>();
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] loadedAssemblies = currentDomain.GetAssemblies();
            foreach(Assembly assembly in loadedAssemblies) {
                AssemblyName assemblyName = assembly.GetName();
                if(!assemblyMap.ContainsKey(assemblyName.FullName)) {
                    assemblyMap.Add(assemblyName.FullName, assembly);
                }
            }
            return assemblyMap;
        }
        Assembly FindAssemblyInLoadedAssembliesByFullName(string assemblyName) {
            return FindAssemblyInLoadedAssemblies(
                delegate (AssemblyName assembly) {
                    return (assembly.FullName == assemblyName);
                }
            );
        }
        Assembly FindOnDisk(string assemblyName) {
            int commaIndex = assemblyName.IndexOf(',');
            if(commaIndex > 0) {
                string nameOnly = assemblyName.Substring(0, commaIndex);
                string[] foundFiles = Directory.GetFiles(folder, nameOnly + ".dll");
                if(foundFiles.Length > 0) {
                    return LoadAssembly(foundFiles[0]);
                }
            }
            return null;
        }
        /// <summary>
        /// Load failures are swallowed and reported as null, which the caller then caches.
        /// </summary>
        Assembly LoadAssembly(string filePath) {
            try {
                return Assembly.LoadFile(filePath);
            }
            catch(Exception) { }
            return null;
        }
        /// <summary>
        /// A null entry is added before resolving, so a nested resolve of the same name during
        /// loading returns null instead of recursing. Another thread waits for the lock and then
        /// finds the result.
        /// </summary>
        Assembly TryToResolveAssembly(string assemblyName) {
            if(!CanResolveAssembly(assemblyName))
                return null;
            lock(assemblyMap) {
                Assembly assembly;
                if(assemblyMap.TryGetValue(assemblyName, out assembly))
                    return assembly;
                assemblyMap.Add(assemblyName, assembly);
                assembly = TryToResolveNewAssembly(assemblyName);
                assemblyMap[assemblyName] = assembly;
                return assembly;
            }
        }
        /// <summary>
        /// Any exception gives null, so the runtime raises its own load error.
        /// </summary>
        Assembly ehCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args) {
            try {
                return TryToResolveAssembly(args.Name);
            }
            catch(Exception) {
            }
            return null;
        }
        /// <summary>
        /// Returns the first loaded assembly, in GetAssemblies order, whose name passes the check.
        /// </summary>
        protected Assembly FindAssemblyInLoadedAssemblies(Predicate<AssemblyName> check) {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly[] loadedAssemblies = currentDomain.GetAssemblies();
            foreach(Assembly assembly in loadedAssemblies) {
                AssemblyName assemblyName = assembly.GetName();
                if(check(assemblyName))
                    return assembly;
            }
            return null;
        }
        /// <summary>
        /// The default accepts every name. Overrides filter names before the cache lock is taken,
        /// so rejected names are never cached.
        /// </summary>
        protected virtual bool CanResolveAssembly(string assemblyName) {
            return true;
        }
        /// <summary>
        /// The loaded-assembly match is on the exact full name, so a different version, culture or
        /// public key token falls through to the disk search, which ignores those parts.
        /// </summary>
        protected virtual Assembly TryToResolveNewAssembly(string assemblyName) {
            Assembly assemblyInAppDomain = FindAssemblyInLoadedAssembliesByFullName(assemblyName);
            if(assemblyInAppDomain != null)
                return assemblyInAppDomain;
            Assembly assemblyFromFolder = FindOnDisk(assemblyName);
            if(assemblyFromFolder != null)
                return assemblyFromFolder;
            return null;
        }
        public void Start() {
            AppDomain.CurrentDomain.AssemblyResolve += ehCurrentDomainAssemblyResolve;
        }
        public void Stop() {
            AppDomain.CurrentDomain.AssemblyResolve -= ehCurrentDomainAssemblyResolve;
        }
    }
}
