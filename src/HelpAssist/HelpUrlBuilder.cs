/*
 * Builds a docs.devexpress.com address from a HelpContext as base URL, technology, a slash, an API
 * path and a fixed tracking query. GetHelpUrl takes the first "DevExpress."-prefixed value of the
 * DXHelpKeyword attribute, else of the Keyword attribute, and accepts either a plain full name or
 * the form "identifier;technology;elementType". When no element type is given,
 * IHelpTypeResolutionService supplies it, along with parameter types and the defining assembly's
 * location. Technology comes from the explicit part, then from the assembly file name via
 * KnownAssemblyTechnology, then from the namespace prefix. Each failed step logs a message and
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.ComponentModelHost;
using DevExpress.HelpAssist.TypeResolution;
using DevExpress.Diagnostics;

namespace DevExpress.HelpAssist {
    class HelpUrlBuilder {


        /// <summary>
        /// Holds the parts parsed from a keyword. Technology and ElementType stay unset when the
        /// keyword has no ";"-separated parts.
        /// </summary>
        private class HelpUrlArgs {
            public string Keyword { get; set; }
            public string Technology { get; set; }
            public ElementType ElementType { get; set; }

        }
        private class HelpUrlInfo {
            /// <summary>
            /// True when either part is missing, and such info never produces a URL.
            /// </summary>
            public bool IsEmpty {
                get { return string.IsNullOrEmpty(Technology) || string.IsNullOrEmpty(PathToAPI); }
            }
            public string Technology { get; set; }
            public string PathToAPI { get; set; }
        }

        const string StrBaseUrl = "https://docs.devexpress.com/";
        const string StrKeyword = "Keyword";
        const string StrDXHelpKeyword = "DXHelpKeyword";
        const string StrDevExpressPrefix = "DevExpress.";
        const string StrDevExpressXpfPrefix = "DevExpress.Xpf.";
        const string StrDevExpressMvvmPrefix = "DevExpress.Mvvm.";
        /// <summary>
        /// This prefix has no trailing dot, so it also matches "DevExpress.XtraReports." names,
        /// which is why reporting is tested before WinForms.
        /// </summary>
        const string StrDevExpressXtraPrefix = "DevExpress.Xtra";
        const string StrDevExpressWebDotPrefix = "DevExpress.Web.";
        const string StrDevExpressWebPrefix = "DevExpress.Web";
        const string StrDevExpressExpressAppPrefix = "DevExpress.ExpressApp.";
        const string StrDevExpressPersistentPrefix = "DevExpress.Persistent.";
        const string StrDevExpressXtraReportsPrefix = "DevExpress.XtraReports.";
        const string StrDevExpressBlazorPrefix = "DevExpress.Blazor.";
        /// <summary>
        /// This query string is appended to every URL built here.
        /// </summary>
        const string StrUtmPostfix = "?utm_source=visualstudio&utm_medium=DXHelpAssistant&utm_campaign=onlinehelp";
        const string StrDot = ".";
        const string StrCtor = "-ctor";
        const string StrSlash = "/";

        KnownAssemblyTechnology knownTechnology;
        IHelpTypeResolutionService typeResolution;
        public HelpUrlBuilder(IHelpTypeResolutionService typeResolution) {
            this.typeResolution = typeResolution;
            knownTechnology = new KnownAssemblyTechnology();
        }


        /// <summary>
        /// Keeps non-empty values that start with "DevExpress.", in their original order:
        /// ["System.String", "DevExpress.XtraGrid.GridControl"] gives
        /// ["DevExpress.XtraGrid.GridControl"]. Null or empty input yields an empty array, never
        /// null.
        /// </summary>
        IEnumerable<string> FilterDevExpressKeywordValues(IEnumerable<string> values) {
            if(values == null)
                return new string[0];
            if(values.Count() == 0)
                return new string[0];
            List<string> filteredValues = new List<string>();
            foreach(string value in values) {
                if(string.IsNullOrEmpty(value))
                    continue;
                if(!value.StartsWith(StrDevExpressPrefix))
                    continue;
                filteredValues.Add(value);
            }
            return filteredValues;
        }

        string GetDXHelpKeywordValue(HelpContext context) {
            return GetKeywordValue(context, StrDXHelpKeyword);
        }
        string GetFirstKeywordValue(HelpContext context) {
            return GetKeywordValue(context, StrKeyword);
        }
        /// <summary>
        /// Returns null when the attribute is absent or has no DevExpress value, otherwise the
        /// first filtered value.
        /// </summary>
        string GetKeywordValue(HelpContext context, string keywordName) {

            HelpContextAttribute attribute = context.GetAttribute(keywordName);
            if(attribute == null)
                return null;
            IEnumerable<string> keywordValues = FilterDevExpressKeywordValues(attribute.Values);
            if(keywordValues == null)
                return null;
            return keywordValues.FirstOrDefault();
        }
        bool IsDevExpressAPI(string keyword) {
            if(string.IsNullOrEmpty(keyword))
                return false;
            if(!keyword.StartsWith(StrDevExpressPrefix))
                return false;
            return true;
        }
        /// <summary>
        /// These predicates call StartsWith without a null check, and GetTechnologyEnum tests for
        /// an empty keyword before calling them.
        /// </summary>
        bool IsWpfTechnology(string keyword) {
            if(keyword.StartsWith(StrDevExpressXpfPrefix))
                return true;
            if(keyword.StartsWith(StrDevExpressMvvmPrefix))
                return true;
            return false;
        }
        bool IsWinFormsTechnology(string keyword) {
            if(keyword.StartsWith(StrDevExpressXtraPrefix))
                return true;
            return false;
        }
        bool IsAspNetTechnology(string keyword) {
            if(keyword.StartsWith(StrDevExpressWebDotPrefix))
                return true;
            if(keyword.StartsWith(StrDevExpressWebPrefix))
                return true;
            return false;
        }
        bool IsReportingTechnology(string keyword) {
            if(keyword.StartsWith(StrDevExpressXtraReportsPrefix))
                return true;
            return false;
        }
        bool IsExpressAppTechnology(string keyword) {
            if(keyword.StartsWith(StrDevExpressExpressAppPrefix))
                return true;
            if(keyword.StartsWith(StrDevExpressPersistentPrefix))
                return true;
            return false;
        }
        bool IsBlazorTechnology(string keyword) {
            if(keyword.StartsWith(StrDevExpressBlazorPrefix))
                return true;
            return false;
        }
        /// <summary>
        /// Order matters here: "DevExpress.XtraReports.UI.XtraReport" also starts with
        /// "DevExpress.Xtra", so testing WinForms first would file it as WindowsForms. An unmatched
        /// prefix, such as "DevExpress.Data.", gives None.
        /// </summary>
        TechnologyType GetTechnologyEnum(string keyword) {
            if(string.IsNullOrEmpty(keyword))
                return TechnologyType.None;
            if(IsReportingTechnology(keyword))
                return TechnologyType.XtraReports;
            if(IsWpfTechnology(keyword))
                return TechnologyType.WPF;
            if(IsWinFormsTechnology(keyword))
                return TechnologyType.WindowsForms;
            if(IsAspNetTechnology(keyword))
                return TechnologyType.AspNet;
            if(IsExpressAppTechnology(keyword))
                return TechnologyType.eXpressAppFramework;
            if(IsBlazorTechnology(keyword))
                return TechnologyType.Blazor;
            return TechnologyType.None;
        }
        string GetTechnology(string keyword) {
            TechnologyType tech = GetTechnologyEnum(keyword);
            return TechnologyTypeUtil.ToString(tech);
        }
        /// <summary>
        /// Uses only the assembly file name: Path.GetFileName drops the folder from
        /// ExternalLocation, and KnownAssemblyTechnology maps that name. The keyword is only
        /// checked for emptiness.
        /// </summary>
        TechnologyType GetTechnology(string keyword, ElementTypeInfo elementTypeInfo) {
            if(string.IsNullOrEmpty(keyword))
                return TechnologyType.None;
            if(elementTypeInfo == null)
                return TechnologyType.None;
            string location = elementTypeInfo.ExternalLocation;
            if(string.IsNullOrEmpty(location))
                return TechnologyType.None;
            string assemblyName = Path.GetFileName(location);
            return knownTechnology.GetAssemblyTechnology(assemblyName);
        }
        /// <summary>
        /// An Unknown element type returns the keyword unchanged. Constructors, namespaces, types,
        /// enums, enum elements and members get converted paths, and any other element type yields
        /// null, which stops URL building later.
        /// </summary>
        string GetPathToAPI(string keyword, ElementType elementType, string[] parameterTypes) {
            if(string.IsNullOrEmpty(keyword)) {
                Log.SendInfo("Keyword is empty");
                return null;
            }
            Log.SendInfo("Keyword: {0}", keyword);
            if(elementType == ElementType.Unknown) {
                Log.SendInfo("Can not resolve element type {0}", keyword);
                return keyword;
            }
            Log.SendInfo("Element type resolved: {0}", elementType);
            if(elementType == ElementType.Ctor) {
                // Drops the last dot-separated segment and appends ".-ctor":
                // "DevExpress.XtraGrid.GridControl.GridControl" becomes
                // "DevExpress.XtraGrid.GridControl.-ctor". A keyword reaching here starts with
                // "DevExpress.", so LastIndexOf finds a dot. Parameter types are not added for
                // constructors.
                int classNameEndIndex = keyword.LastIndexOf(StrDot);
                string classApiPath = keyword.Substring(0, classNameEndIndex);
                return classApiPath + StrDot + StrCtor;
            }
            if(elementType == ElementType.Namespace || elementType == ElementType.Type || elementType == ElementType.Enum || elementType == ElementType.EnumElement || elementType == ElementType.Member) {
                // The generic arity marker becomes a hyphen, so "DevExpress.Mvvm.Foo`1" becomes
                // "DevExpress.Mvvm.Foo-1", and then any parameter types are appended.
                string result = keyword.Replace("`", "-");
                result = AddParameters(result, parameterTypes);
                return result;
            }
            return null;
        }
        /// <summary>
        /// Appends parameter types in parentheses, joined by hyphens: "P" with ["System.String",
        /// "System.Int32"] becomes "P(System.String-System.Int32)". Null or empty types leave the
        /// path as is.
        /// </summary>
        string AddParameters(string path, string[] parameterTypes) {
            if(parameterTypes == null || parameterTypes.Length == 0)
                return path;
            path += "(";
            string sep = "";
            foreach(string parameterType in parameterTypes) {
                path = path + sep + parameterType;
                sep = "-";
            }
            path += ")";
            return path;
        }

        /// <summary>
        /// Splits on ";" and drops empty parts, so position, not content, decides each role.
        /// "DevExpress.Xpf.Grid.GridControl;#WPF;Type" gives identifier
        /// "DevExpress.Xpf.Grid.GridControl", technology "WPF" and element type Type, while
        /// "X;;Type" shifts "Type" into the technology slot. Parts after the third are ignored.
        /// </summary>
        void ParseHelpUrlArgs(HelpUrlArgs helpUrlArgs, string keyword) {
            if(string.IsNullOrEmpty(keyword))
                return;
            string[] args = keyword.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            string identifier = null;
            if(args.Length >= 1)
                identifier = args[0];
            string technology = null;
            if(args.Length >= 2)
                technology = args[1];
            string elementTypeString = null;
            if(args.Length >= 3)
                elementTypeString = args[2];
            // Strips one leading "#" from the technology.
            if(!string.IsNullOrEmpty(technology) && technology.StartsWith("#"))
                technology = technology.Substring(1);
            helpUrlArgs.Keyword = identifier;
            helpUrlArgs.Technology = technology;

            ElementType elementType;
            // The parse is case-sensitive. On failure, including a missing third part, ElementType
            // keeps its current value.
            if(Enum.TryParse<ElementType>(elementTypeString, out elementType))
                helpUrlArgs.ElementType = elementType;

        }
        /// <summary>
        /// Both internal helpers read only the Keyword attribute and test the whole value's prefix,
        /// without splitting on ";".
        /// </summary>
        internal TechnologyType GetTechnologyEnum(HelpContext context) {
            string keyword = GetFirstKeywordValue(context);
            return GetTechnologyEnum(keyword);
        }
        internal string GetTechnology(HelpContext context) {
            string keyword = GetFirstKeywordValue(context);
            return GetTechnology(keyword);
        }
        HelpUrlArgs GetHelpUrlArgs(string keyword) {
            if(string.IsNullOrEmpty(keyword))
                return null;
            HelpUrlArgs args = new HelpUrlArgs();
            // Without ";" the whole keyword is the identifier and technology stays empty, so both
            // must be found through type resolution or the prefix.
            if(keyword.Contains(";")) {
                ParseHelpUrlArgs(args, keyword);
            }
            else {
                args.Keyword = keyword;
            }
            return args;
        }
        HelpUrlInfo GetHelpUrlInfo(HelpUrlArgs args) {
            if(args == null)
                return null;
            HelpUrlInfo info = new HelpUrlInfo();
            info.Technology = args.Technology;
            info.PathToAPI = null;
            // Resolution runs only in this branch and may set the element type and parameter
            // types. If it returns null, the element type stays Unknown and the path is the bare
            // keyword.
            if(args.ElementType == ElementType.Unknown) {
                ElementTypeInfo elementTypeInfo = typeResolution.ResolveElementTypeByFullName(args.Keyword);
                string[] types = new string[0];
                if(elementTypeInfo != null) {
                    args.ElementType = elementTypeInfo.ElementType;
                    types = elementTypeInfo.ParameterTypes;
                }
                info.PathToAPI = GetPathToAPI(args.Keyword, args.ElementType, types);
                // An explicit technology from the keyword takes precedence over the assembly
                // lookup.
                if(string.IsNullOrEmpty(info.Technology)) {
                    TechnologyType tech = GetTechnology(args.Keyword, elementTypeInfo);
                    info.Technology = TechnologyTypeUtil.ToString(tech);
                }
            }
            else {
                // An explicit element type skips resolution, so no parameter list is appended.
                info.PathToAPI = GetPathToAPI(args.Keyword, args.ElementType, new string[0]);
            }
            // As a last fallback, the technology comes from the keyword's namespace prefix.
            if(string.IsNullOrEmpty(info.Technology))
                info.Technology = GetTechnology(args.Keyword);
            if(string.IsNullOrEmpty(info.Technology)) {
                Log.SendInfo("Can not determine technology");
                return null;
            }
            if(string.IsNullOrEmpty(info.PathToAPI)) {
                Log.SendInfo("Can not determine path to API");
                return null;
            }
            return info;
        }
        /// <summary>
        /// The result is StrBaseUrl + technology + "/" + path + StrUtmPostfix, or null when any
        /// step fails.
        /// </summary>
        public string GetHelpUrl(HelpContext context) {
            if(context == null)
                return null;
            // DXHelpKeyword wins over Keyword, and each contributes only its first
            // "DevExpress."-prefixed value.
            string keyword = GetDXHelpKeywordValue(context);
            if(string.IsNullOrEmpty(keyword)) {
                keyword = GetFirstKeywordValue(context);
            }
            if(string.IsNullOrEmpty(keyword)) {
                Log.SendInfo("No keyword in help context");
                return null;
            }
            Log.SendInfo("Help context keyword: " + keyword);
            HelpUrlArgs args = GetHelpUrlArgs(keyword);
            if(args == null) {
                Log.SendInfo("No valid help url args in help context");
                return null;
            }
            if(!IsDevExpressAPI(args.Keyword)) {
                Log.SendInfo("Can not determine API");
                return null;
            }
            HelpUrlInfo info = GetHelpUrlInfo(args);
            if(info == null || info.IsEmpty) {
                Log.SendInfo("Can not determine help url info");
                return null;
            }
            return StrBaseUrl + info.Technology + StrSlash + info.PathToAPI + StrUtmPostfix;
        }
    }
}
