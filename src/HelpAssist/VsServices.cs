/*
 * Drives the editor's F1 context refresh through the package's service provider. The update walks
 * a chain: text manager, active view, its buffer, the buffer's language service GUID, that
 * language service's IVsLanguageContextProvider (queried through the OLE service provider), the
 * application user context and the selection. It stops with false at the first missing piece or
 * failed HRESULT.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace DevExpress.HelpAssist {
    /// <summary>
    /// Reaches the IDE's editor services through the package.
    /// </summary>
    class VsServices {
        readonly IServiceProvider serviceProvider;
        public VsServices(IServiceProvider serviceProvider) {
            this.serviceProvider = serviceProvider;
        }
        /// <summary>
        /// The as-cast gives null both for a missing service and for one that doesn't implement T,
        /// so one null check covers both.
        /// </summary>
        T GetService<T>(Type serviceType) where T : class {
            return serviceProvider.GetService(serviceType) as T;
        }
        static T QueryService<T>(IOleServiceProvider provider, Guid serviceId) where T : class {
            Guid interfaceId = typeof(T).GUID;
            IntPtr pointer;
            // On success QueryService hands back a counted IUnknown pointer. The runtime wrapper
            // takes its own reference, so the finally releases the pointer's reference in every
            // case, also when the cast to T fails and null is returned.
            if(!ErrorHandler.Succeeded(provider.QueryService(ref serviceId, ref interfaceId, out pointer)) || pointer == IntPtr.Zero)
                return null;
            try {
                return Marshal.GetObjectForIUnknown(pointer) as T;
            }
            finally {
                Marshal.Release(pointer);
            }
        }
        /// <summary>
        /// Asks the language service of the active text view to put the F1 keywords of the selection
        /// into the IDE's user context. False when a service it needs is missing or the update fails.
        /// </summary>
        public bool TryUpdateVsLanguageContext() {
            IVsTextManager textManager = GetService<IVsTextManager>(typeof(SVsTextManager));
            IVsMonitorUserContext monitorUserContext = GetService<IVsMonitorUserContext>(typeof(SVsMonitorUserContext));
            IOleServiceProvider oleServiceProvider = GetService<IOleServiceProvider>(typeof(IOleServiceProvider));
            if(textManager == null || monitorUserContext == null || oleServiceProvider == null)
                return false;
            IVsTextView view;
            IVsTextLines buffer;
            Guid languageServiceId;
            IVsUserContext userContext;
            // The 1 asks only for a view that has focus, and the null buffer accepts a view of any
            // buffer. With no focused view the update gives false.
            if(!ErrorHandler.Succeeded(textManager.GetActiveView(1, null, out view)) || view == null)
                return false;
            if(!ErrorHandler.Succeeded(view.GetBuffer(out buffer)) || buffer == null)
                return false;
            if(!ErrorHandler.Succeeded(buffer.GetLanguageServiceID(out languageServiceId)))
                return false;
            // The buffer's language service GUID is used as the service id, so the provider comes
            // from the language service of the text being edited.
            IVsLanguageContextProvider contextProvider = QueryService<IVsLanguageContextProvider>(oleServiceProvider, languageServiceId);
            if(contextProvider == null || !ErrorHandler.Succeeded(monitorUserContext.get_ApplicationContext(out userContext)))
                return false;
            // GetSelectionSpan fills the single element of this array.
            TextSpan[] selection = new TextSpan[1];
            if(!ErrorHandler.Succeeded(view.GetSelectionSpan(selection)))
                return false;
            // The hint passed is 0, and the provider writes its keywords into userContext, the
            // application context fetched above.
            return ErrorHandler.Succeeded(contextProvider.UpdateLanguageContext(0, buffer, selection, userContext));
        }
    }
}
