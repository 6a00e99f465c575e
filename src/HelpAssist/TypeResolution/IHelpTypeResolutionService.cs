/*
 * Public contract that maps an element's full name to type information.
 */
namespace DevExpress.HelpAssist.TypeResolution {
    public interface IHelpTypeResolutionService {
        ElementTypeInfo ResolveElementTypeByFullName(string fullName);
    }
}
