using System;

namespace DevExpress.HelpAssist {
    /// <summary>
    /// The technology of an assembly file by the start of its name. Reporting comes before
    /// WinForms, whose prefix also matches reporting assemblies.
    /// </summary>
    class KnownAssemblyTechnology {
        static readonly Tuple<string, TechnologyType>[] prefixes = {
            Tuple.Create("DevExpress.XtraReports.", TechnologyType.XtraReports),
            Tuple.Create("DevExpress.Xpf.", TechnologyType.WPF),
            Tuple.Create("DevExpress.Mvvm.", TechnologyType.WPF),
            Tuple.Create("DevExpress.Xtra", TechnologyType.WindowsForms),
            Tuple.Create("DevExpress.Web", TechnologyType.AspNet),
            Tuple.Create("DevExpress.ExpressApp.", TechnologyType.eXpressAppFramework),
            Tuple.Create("DevExpress.Persistent.", TechnologyType.eXpressAppFramework),
            Tuple.Create("DevExpress.Blazor.", TechnologyType.Blazor)
        };
        public TechnologyType GetAssemblyTechnology(string assemblyFileName) {
            if(string.IsNullOrEmpty(assemblyFileName))
                return TechnologyType.None;
            foreach(Tuple<string, TechnologyType> prefix in prefixes) {
                if(assemblyFileName.StartsWith(prefix.Item1, StringComparison.Ordinal))
                    return prefix.Item2;
            }
            return TechnologyType.None;
        }
    }

    static class TechnologyTypeUtil {
        /// <summary>
        /// The technology segment of the help address: the member's name, null for None.
        /// </summary>
        public static string ToString(TechnologyType technology) {
            if(technology == TechnologyType.None)
                return null;
            return technology.ToString();
        }
    }
}
