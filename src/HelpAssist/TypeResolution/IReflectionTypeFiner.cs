/*
 * Public contract returning a reflection Type from an assembly path and full type name.
 */
using System;

namespace DevExpress.HelpAssist.TypeResolution {
    public interface IReflectionTypeFiner {
        Type GetType(string assemblyFullPath, string typeFullName);
    }
}
