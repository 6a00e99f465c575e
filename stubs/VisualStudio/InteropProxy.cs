// Part of the stand-in IDE: implements the IDE's automation interfaces (EnvDTE and the shell's
// interop interfaces) by answering each member the package calls from a handler given by the
// member's name; any other member throws.
using System;
using System.Collections.Generic;
using System.Reflection;
using DevExpress.HelpAssist.TypeResolution;

namespace VisualStudio {
    public class InteropProxy : DispatchProxy {
        Dictionary<string, Func<object[], object>> members;
        public static T Create<T>(Dictionary<string, Func<object[], object>> members) {
            return Create<T, InteropProxy>(members);
        }
        protected static T Create<T, TProxy>(Dictionary<string, Func<object[], object>> members) where TProxy : InteropProxy {
            T proxy = Create<T, TProxy>();
            ((InteropProxy)(object)proxy).members = members;
            return proxy;
        }
        protected override object Invoke(MethodInfo targetMethod, object[] args) {
            Func<object[], object> member;
            if(!members.TryGetValue(targetMethod.Name, out member))
                throw new NotImplementedException(targetMethod.DeclaringType.Name + "." + targetMethod.Name);
            return member(args);
        }
    }

    /// <summary>
    /// A code model type that also tells the assembly file it comes from, as the IDE's C# code
    /// model does.
    /// </summary>
    public class CodeTypeProxy : InteropProxy, ICSCodeTypeLocation {
        public static T Create<T>(string externalLocation, Dictionary<string, Func<object[], object>> members) {
            T proxy = Create<T, CodeTypeProxy>(members);
            ((CodeTypeProxy)(object)proxy).ExternalLocation = externalLocation;
            return proxy;
        }
        public string ExternalLocation { get; private set; }
    }
}
