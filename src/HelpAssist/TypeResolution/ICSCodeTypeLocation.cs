/*
 * Declares a COM-imported dual interface, identified by its GUID, exposing one read-only location
 * string.
 */
using System.Runtime.InteropServices;

namespace DevExpress.HelpAssist.TypeResolution {
    [ComImport, Guid("72551468-315B-47C6-92E2-D20B3B92DC94"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface ICSCodeTypeLocation {
        string ExternalLocation { get; }
    }
}
