/*
 * Gets the global DTE service cast to DTE2, which is null when the cast fails.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DevExpress.HelpAssist {

    internal class DefaultEnvDTEProvider : IEnvDTEProvider {
        public DTE2 GetDTEObject() {
            return Package.GetGlobalService(typeof(DTE)) as DTE2;
        }
    }
}
