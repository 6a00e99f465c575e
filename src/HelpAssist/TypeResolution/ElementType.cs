/*
 * Classifies code elements; Unknown is zero and so the default value.
 */
namespace DevExpress.HelpAssist.TypeResolution {
    public enum ElementType {
        Unknown,
        Type,
        Member,
        Enum,
        EnumElement,
        Ctor,
        Namespace
    }
}
