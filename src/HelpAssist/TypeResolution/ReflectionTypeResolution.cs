/*
 * Classifies a dotted full name as a type, enum, constructor, enum value or member, by reflecting
 * over types found through an ITypeResolution context. ResolveElementTypeByFullName first tries
 * the whole name as a type, and only then splits off the last segment as a member name. The class
 * derives from MarshalByRefObject, so it can be created in another application domain and called
 * through a proxy. Start and Stop add and remove assembly-resolve handlers on whichever domain
 * holds the instance, and they should bracket the resolve calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Diagnostics;

namespace DevExpress.HelpAssist.TypeResolution {
    [Serializable]
    public class ReflectionTypeResolution : MarshalByRefObject {
        /// <summary>
        /// Returns the full names of a method's or constructor's parameter types in declaration
        /// order; properties, fields, events and nested types give an empty array. If an exception
        /// occurs part way through, it is logged and the names collected so far are returned.
        /// </summary>
        string[] GetParameterTypes(MemberInfo member) {
            if(member == null)
                return new string[0];
            MethodBase method = member as MethodBase;
            if(method == null)
                return new string[0];
            ParameterInfo[] parameters = method.GetParameters();
            if(parameters == null)
                return new string[0];
            List<string> parameterTypes = new List<string>();
            try {
                foreach(ParameterInfo parameter in parameters) {
                    if(parameter == null)
                        continue;
                    Type type = parameter.ParameterType;
                    if(type == null)
                        continue;
                    string typeName = type.FullName;
                    parameterTypes.Add(typeName);
                }
            }
            catch(Exception ex) {
                Log.SendException(ex);
            }
            return parameterTypes.ToArray();
        }
        /// <summary>
        /// Splits at the last dot: for "System.String.Format" the type part is "System.String" and
        /// the member part is "Format". A name with no dot, or with the dot at the start, gives
        /// Unknown, as does a type the context cannot find or a member the type does not have.
        /// </summary>
        ElementTypeInfo TryResolveMemberElementTypeByFullNameViaReflection(ITypeResolution context, string fullName) {
            if(context == null)
                return ElementTypeInfo.Create(ElementType.Unknown);
            int lastDotIndex = fullName.LastIndexOf('.');
            if(lastDotIndex <= 0)
                return ElementTypeInfo.Create(ElementType.Unknown);
            string typeFullName = fullName.Substring(0, lastDotIndex);
            string memberName = fullName.Substring(lastDotIndex + 1);
            Type foundType = context.FindType(typeFullName);
            if(foundType == null)
                return ElementTypeInfo.Create(ElementType.Unknown);
            // The constructor name is recognised before member lookup, so no parameter types are
            // gathered for constructors.
            if(memberName == "#ctor")
                return ElementTypeInfo.Create(ElementType.Ctor);
            MemberInfo[] members = foundType.GetMember(memberName);
            if(members == null)
                return ElementTypeInfo.Create(ElementType.Unknown);
            // With overloads, only the first member returned by GetMember is used, so the reported
            // parameter types belong to that one overload.
            MemberInfo member = members.FirstOrDefault();
            if(member == null)
                return ElementTypeInfo.Create(ElementType.Unknown);
            // The member existence check above runs first, so an unknown name on an enum still
            // gives Unknown rather than EnumElement.
            if(foundType.IsEnum)
                return ElementTypeInfo.Create(ElementType.EnumElement);
            ElementTypeInfo elementInformation = ElementTypeInfo.Create(ElementType.Member);
            string[] parameterTypes = GetParameterTypes(member);
            if(parameterTypes != null && parameterTypes.Length > 0)
                elementInformation.AddParameterTypes(parameterTypes);
            return elementInformation;
        }
        /// <summary>
        /// Thread-static, so the guard blocks only re-entry on the same thread; loads on other
        /// threads still go ahead.
        /// </summary>
        [ThreadStatic]
        static bool mResolving;
        /// <summary>
        /// Resolves by display name in the current domain; a failed load is logged and null lets
        /// the runtime report its own error. The load raises this event again when it fails, and
        /// that nested raise gives null instead of recursing.
        /// </summary>
        Assembly ehAssemblyResolve(object sender, ResolveEventArgs args) {
            if(mResolving)
                return null;
            try {
                mResolving = true;
                return Assembly.Load(args.Name);
            }
            catch(Exception ex) {
                Log.SendException(ex);
            }
            finally {
                mResolving = false;
            }
            return null;
        }
        Assembly ehReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args) {
            try {
                return Assembly.ReflectionOnlyLoad(args.Name);
            }
            catch(Exception ex) {
                Log.SendException(ex);
            }
            return null;
        }
        /// <summary>
        /// These run in the domain that owns the instance, so when the object is reached through a
        /// proxy, the handlers attach to that domain and not to the caller's.
        /// </summary>
        public void Start() {
            AppDomain.CurrentDomain.AssemblyResolve += ehAssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += ehReflectionOnlyAssemblyResolve;
        }
        public void Stop() {
            AppDomain.CurrentDomain.AssemblyResolve -= ehAssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= ehReflectionOnlyAssemblyResolve;
        }
        /// <summary>
        /// A name that is itself a type wins over any member reading. For example,
        /// "System.DayOfWeek" gives Enum, and only when FindType fails is "System.DayOfWeek.Monday"
        /// split into type and member, giving EnumElement.
        /// </summary>
        public ElementTypeInfo ResolveElementTypeByFullName(ITypeResolution context, string fullName) {
            if(context == null)
                return ElementTypeInfo.Create(ElementType.Unknown);
            Type elementType = context.FindType(fullName);
            if(elementType != null) {
                if(elementType.IsEnum)
                    return ElementTypeInfo.Create(ElementType.Enum);
                else
                    return ElementTypeInfo.Create(ElementType.Type);
            }
            return TryResolveMemberElementTypeByFullNameViaReflection(context, fullName);
        }
    }
}
