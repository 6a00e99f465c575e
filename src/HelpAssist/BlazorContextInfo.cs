/*
 * Plain data holder for a property name, a type name and a flag.
 */
namespace DevExpress.HelpAssist {
    public class BlazorContextInfo {
        public string PropName { get; set; }
        public string TypeName { get; set; }
        public bool IsTypeName { get; set; }
    }
}
