/*
 * Public contract that looks up a reflection Type by full name alone.
 */
using System;

namespace DevExpress.HelpAssist.TypeResolution {
    public interface ITypeResolution {
        Type FindType(string fullName);
    }
}
