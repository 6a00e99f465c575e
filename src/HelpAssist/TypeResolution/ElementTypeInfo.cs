using System;
using System.Collections.Generic;

namespace DevExpress.HelpAssist.TypeResolution {
    /// <summary>
    /// Serializable, so it is copied back from the AppDomain that resolved it.
    /// </summary>
    [Serializable]
    public class ElementTypeInfo {
        readonly List<string> parameterTypes = new List<string>();
        public static ElementTypeInfo Create(ElementType elementType) {
            ElementTypeInfo info = new ElementTypeInfo();
            info.ElementType = elementType;
            return info;
        }
        public void AddParameterTypes(string[] types) {
            parameterTypes.AddRange(types);
        }
        public ElementType ElementType { get; private set; }
        public string[] ParameterTypes {
            get { return parameterTypes.ToArray(); }
        }
        /// <summary>
        /// The assembly file that defines the element.
        /// </summary>
        public string ExternalLocation { get; set; }
    }
}
