using EnvDTE80;
using Microsoft.Win32;

namespace DevExpress.HelpAssist {
    /// <summary>
    /// The IDE keeps its help preference per user under its own registry root: the value
    /// UseOnlineHelp of the Help key is 0 when help opens in the local help viewer. Without the
    /// value the IDE's default, help online in the browser, holds.
    /// </summary>
    static class VSHelpUtil {
        const string StrHelpKey = @"HKEY_CURRENT_USER\{0}\Help";
        const string StrUseOnlineHelp = "UseOnlineHelp";
        public static bool UseOnlineHelp(DTE2 dte) {
            if(dte == null)
                return false;
            object value = Registry.GetValue(string.Format(StrHelpKey, dte.RegistryRoot), StrUseOnlineHelp, null);
            if(value == null)
                return true;
            return value.ToString() != "0";
        }
    }
}
