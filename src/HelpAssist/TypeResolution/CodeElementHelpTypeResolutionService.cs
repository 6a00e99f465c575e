/*
 * Resolves a full name first as a type in the project's code model, giving Enum or Type with the
 * type's external location. Otherwise it resolves the name as a member: the part before the last
 * dot is looked up as a type, and the whole name is reflected over in that type's assembly file.
 * Exceptions from the code model or from reflection are logged and give null.
 */
using System;
using DevExpress.Diagnostics;
using EnvDTE;
using EnvDTE80;

namespace DevExpress.HelpAssist.TypeResolution {
    /// <summary>
    /// Finds a type through the code model of the active document's project. A member is found by
    /// reflection over the assembly file of its type, in a separate AppDomain. Nothing found gives
    /// null.
    /// </summary>
    class CodeElementHelpTypeResolutionService : IHelpTypeResolutionService {
        readonly DTE2 dte;
        public CodeElementHelpTypeResolutionService(DTE2 dte) {
            this.dte = dte;
        }
        CodeType FindCodeType(string fullName) {
            try {
                Document document = dte.ActiveDocument;
                if(document == null || document.ProjectItem == null)
                    return null;
                Project project = document.ProjectItem.ContainingProject;
                if(project == null || project.CodeModel == null)
                    return null;
                return project.CodeModel.CodeTypeFromFullName(fullName);
            }
            catch(Exception ex) {
                // Any exception from the code model is logged and counts as not found, so
                // ResolveElementTypeByFullName goes on to try the name as a member.
                Log.SendException(ex);
                return null;
            }
        }
        static string GetExternalLocation(CodeType codeType) {
            // A null code type, or one that doesn't implement ICSCodeTypeLocation, gives a null
            // location, which ResolveMember treats as not found.
            ICSCodeTypeLocation location = codeType as ICSCodeTypeLocation;
            if(location == null)
                return null;
            return location.ExternalLocation;
        }
        ElementTypeInfo ResolveMember(string fullName) {
            // For "N.C.M" the last dot is at index 3, so "N.C" is looked up as the type and
            // "N.C.M" is handed to reflection. A name with no dot gives -1 and one starting with a
            // dot gives 0, and both give null.
            int lastDotIndex = fullName.LastIndexOf('.');
            if(lastDotIndex <= 0)
                return null;
            string location = GetExternalLocation(FindCodeType(fullName.Substring(0, lastDotIndex)));
            if(string.IsNullOrEmpty(location))
                return null;
            try {
                SeparateAppDomainReflectionTypeResolution resolution = new SeparateAppDomainReflectionTypeResolution();
                ElementTypeInfo info = resolution.ResolveElementTypeByFullName(new AssemblyFileTypeResolution(location), fullName);
                // Setting the location on the returned info tells the caller which assembly file
                // defined the member.
                info.ExternalLocation = location;
                return info;
            }
            catch(Exception ex) {
                Log.SendException(ex);
                return null;
            }
        }
        public ElementTypeInfo ResolveElementTypeByFullName(string fullName) {
            if(string.IsNullOrEmpty(fullName))
                return null;
            CodeType codeType = FindCodeType(fullName);
            if(codeType == null)
                return ResolveMember(fullName);
            // Only enums are told apart; any other kind the code model reports becomes Type.
            ElementTypeInfo info = ElementTypeInfo.Create(codeType.Kind == vsCMElement.vsCMElementEnum ? ElementType.Enum : ElementType.Type);
            info.ExternalLocation = GetExternalLocation(codeType);
            return info;
        }
    }
}
