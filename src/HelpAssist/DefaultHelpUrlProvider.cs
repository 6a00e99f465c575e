/*
 * Builds a help URL by giving a HelpUrlBuilder a type resolution service created over the given
 * DTE. A new pair is created on every call.
 */
using DevExpress.HelpAssist.TypeResolution;
using DevExpress.Diagnostics;
using EnvDTE80;

namespace DevExpress.HelpAssist {

    internal class DefaultHelpUrlProvider : IHelpUrlProvider {

        public string GetHelpUrl(DTE2 dte, HelpContext context) {
            CodeElementHelpTypeResolutionService typeResolutionService =
                new CodeElementHelpTypeResolutionService(dte);
            HelpUrlBuilder builder = new HelpUrlBuilder(typeResolutionService);

            return builder.GetHelpUrl(context);
        }
    }
}
