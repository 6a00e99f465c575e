/*
 * Runs a single ReflectionTypeResolution call through an AppDomainHelper that is started for that
 * call and stopped afterwards.
 */
using System.Reflection;

namespace DevExpress.HelpAssist.TypeResolution {
    class SeparateAppDomainReflectionTypeResolution {
        AppDomainHelper appDomain;
        /// <summary>
        /// The nested finally blocks remove the resolver's assembly handlers before appDomain.Stop
        /// runs. appDomain.Stop still runs when creating the instance or resolving throws.
        /// </summary>
        public ElementTypeInfo ResolveElementTypeByFullName(ITypeResolution context, string fullName) {
            try {
                appDomain = new AppDomainHelper();
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                appDomain.Start("HelpAssemblyResolver", new Assembly[] { executingAssembly });
                ReflectionTypeResolution reflectionTypeResolutionWithSeparateAppDomain = appDomain.CreateInstanceAndUnwrap<ReflectionTypeResolution>();
                try {
                    reflectionTypeResolutionWithSeparateAppDomain.Start();
                    return reflectionTypeResolutionWithSeparateAppDomain.ResolveElementTypeByFullName(context, fullName);
                }
                finally {
                    reflectionTypeResolutionWithSeparateAppDomain.Stop();
                }
            }
            finally {
                appDomain.Stop();
            }
        }
    }
}
