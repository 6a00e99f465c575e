/*
 * Passes the online-help check to VSHelpUtil.UseOnlineHelp for the given DTE.
 */
using EnvDTE80;

namespace DevExpress.HelpAssist {

    internal class DefaultOnlineHelpCheck : IVSOnlineHelpCheck {
        public bool CanUseOnlineHelp(DTE2 dte) {
            return VSHelpUtil.UseOnlineHelp(dte);
        }
    }
}
