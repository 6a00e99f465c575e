/*
 * Finds the Dx Blazor component or property under the caret in the active editor by asking Visual
 * Studio's Quick Info about the caret position. Services come from the serviceProvider delegate on
 * first use and are cached in fields. The active document frame gives an IVsTextView, and the
 * editor adapters turn it into an IWpfTextView. The IAsyncQuickInfoBroker type is found by name in
 * the Microsoft.VisualStudio.Language assembly, taken from the component model and queried through
 * reflection. Type and property names are read from the first tooltip of the first item, and any
 * step that finds nothing, or any exception, ends in null.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Text.Editor;
using DevExpress.Diagnostics;

namespace DevExpress.HelpAssist {
    public class DefaultBlazorContextInfoProvider : IBlazorContextInfoProvider {
        /// <summary>
        /// Property names read by reflection from the Quick Info item and its tooltip object.
        /// </summary>
        const string StrTooltipData = "TooltipData";
        const string StrReturnTypeName = "ReturnTypeName";
        const string StrPropName = "PropName";
        const string StrTypeName = "TypeName";
        /// <summary>
        /// The keyword value that marks an HTML editor context, and the prefix of component names;
        /// IsPossibleDxBlazorContext uses both.
        /// </summary>
        const string StrHtmlContext = "vs.htmldesigner.html";
        const string StrDxPrefix = "Dx";

        /// <summary>
        /// The broker type and its members are reached by these names through reflection.
        /// </summary>
        const string StrLanguageAssembly = "Microsoft.VisualStudio.Language";
        const string StrIAsyncQuickInfoBrokerTypeName = "Microsoft.VisualStudio.Language.Intellisense.IAsyncQuickInfoBroker";
        const string StrGetServiceMethodName = "GetService";
        const string StrGetQuickInfoItemsAsyncMethodName = "GetQuickInfoItemsAsync";
        const string StrResultPropertyName = "Result";
        const string StrItemsPropertyName = "Items";

        /// <summary>
        /// Maps a service type to its instance. Each getter below calls it and caches the result,
        /// but a null result is not cached, so the lookup repeats on the next call.
        /// </summary>
        readonly Func<Type, object> serviceProvider;
        /// <summary>
        /// Set only after the broker type has been found, so a failed lookup is retried next time.
        /// </summary>
        Type asyncQuickInfoBrokerTypeCache;
        IComponentModel componentModel;
        IVsMonitorSelection monitorSelection;
        IVsTextManager textManager;
        IVsEditorAdaptersFactoryService adaptersFactoryService;

        public DefaultBlazorContextInfoProvider(Func<Type, object> serviceProvider) {
            this.serviceProvider = serviceProvider;
        }

        IComponentModel GetComponentModel() {
            if(componentModel != null)
                return componentModel;
            componentModel = serviceProvider(typeof(SComponentModel)) as IComponentModel;
            return componentModel;
        }

        IVsMonitorSelection GetMonitorSelection() {
            if(monitorSelection != null)
                return monitorSelection;
            monitorSelection = serviceProvider(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
            return monitorSelection;
        }

        IVsTextManager GetTextManager() {
            if(textManager != null)
                return textManager;
            textManager = serviceProvider(typeof(SVsTextManager)) as IVsTextManager;
            return textManager;
        }

        IVsEditorAdaptersFactoryService GetAdaptersFactoryService() {
            if(adaptersFactoryService != null)
                return adaptersFactoryService;
            IComponentModel componentModel = GetComponentModel();
            if(componentModel != null)
                adaptersFactoryService = componentModel.GetService<IVsEditorAdaptersFactoryService>();
            return adaptersFactoryService;
        }

        IVsWindowFrame GetActiveDocumentFrame() {
            IVsMonitorSelection monitorSelection = GetMonitorSelection();
            if(monitorSelection == null)
                return null;
            object value;
            // Asks the selection monitor for the frame of the active document.
            int hr = monitorSelection.GetCurrentElementValue((uint)VSConstants.VSSELELEMID.SEID_DocumentFrame, out value);
            if(!ErrorHandler.Succeeded(hr))
                return null;
            return value as IVsWindowFrame;
        }

        /// <summary>
        /// DocView may be the text view itself or a code window, and for a code window the primary
        /// view is used. Any other object gives null.
        /// </summary>
        IVsTextView GetVsTextView(IVsWindowFrame windowFrame) {
            if(windowFrame == null)
                return null;
            object value;
            int hr = windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out value);
            if(!ErrorHandler.Succeeded(hr))
                return null;
            IVsTextView vsTextView = value as IVsTextView;
            if(vsTextView != null)
                return vsTextView;
            IVsCodeWindow codeWindow = value as IVsCodeWindow;
            if(codeWindow != null) {
                hr = codeWindow.GetPrimaryView(out vsTextView);
                if(!ErrorHandler.Succeeded(hr))
                    return null;
            }
            return vsTextView;
        }

        IVsTextBuffer GetVsTextBuffer(IVsTextView vsTextView) {
            if(vsTextView == null)
                return null;
            IVsTextLines textBuffer;
            // Only an exact S_OK counts as success here, unlike the Succeeded checks elsewhere.
            if(vsTextView.GetBuffer(out textBuffer) == VSConstants.S_OK)
                return textBuffer;
            return null;
        }

        /// <summary>
        /// Needs an active document frame. If the frame gives no text view, the text manager's
        /// active view for any buffer is used; if that call fails, the later steps see a null view
        /// and null comes back. Otherwise the text manager's active view on the frame's buffer is
        /// preferred, and the frame's own view is the fallback.
        /// </summary>
        IVsTextView GetActiveVsTextView() {
            try {
                IVsWindowFrame windowFrame = GetActiveDocumentFrame();
                if(windowFrame == null)
                    return null;
                IVsTextManager textManager = GetTextManager();

                IVsTextView windowVsTextView = GetVsTextView(windowFrame);
                if(windowVsTextView == null) {
                    if(textManager == null)
                        return null;
                    IVsTextView activeView;
                    if(ErrorHandler.Succeeded(textManager.GetActiveView(0, null, out activeView)))
                        return activeView;
                }

                IVsTextBuffer vsTextBuffer = GetVsTextBuffer(windowVsTextView);
                if(vsTextBuffer == null)
                    return windowVsTextView;
                if(textManager == null)
                    return windowVsTextView;

                IVsTextView activeTextView;
                int resultCode = textManager.GetActiveView(0, vsTextBuffer, out activeTextView);
                if(ErrorHandler.Succeeded(resultCode))
                    return activeTextView;

                return windowVsTextView;
            }
            catch(Exception ex) {
                Log.SendException(ex);
                return null;
            }
        }

        IWpfTextView GetActiveWpfTextView() {
            IVsTextView vsTextView = GetActiveVsTextView();
            return GetWpfTextView(vsTextView);
        }

        /// <summary>
        /// Without the adapters service no editor view can be obtained, and null is returned.
        /// </summary>
        IWpfTextView GetWpfTextView(IVsTextView vsTextView) {
            if(vsTextView == null)
                return null;

            IVsEditorAdaptersFactoryService adaptersFactoryService = GetAdaptersFactoryService();
            if(adaptersFactoryService != null)
                return adaptersFactoryService.GetWpfTextView(vsTextView);

            return null;
        }

        /// <summary>
        /// Reads a property by name: public instance properties first, then non-public ones, so
        /// tooltip objects with internal properties still work. A missing property gives
        /// default(TValue). A value that cannot be cast to TValue also gives default(TValue), and
        /// the cast exception is logged.
        /// </summary>
        TValue GetPropertyValue<TValue>(object instance, string propertyName) {
            if(instance == null)
                return default(TValue);
            try {
                Type type = instance.GetType();
                PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if(property == null)
                    property = type.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Instance);
                if(property == null)
                    return default(TValue);
                return (TValue)property.GetValue(instance);
            }
            catch(Exception ex) {
                Log.SendException(ex);
                return default(TValue);
            }
        }

        /// <summary>
        /// Compares only the simple assembly name, so any version or culture matches.
        /// </summary>
        static bool CheckAssembly(Assembly assembly, string assemblyName) {
            AssemblyName name = assembly.GetName();
            if(name.Name != assemblyName)
                return false;
            return true;
        }

        /// <summary>
        /// First tries Type.GetType with an assembly-qualified name and keeps the result only if it
        /// came from the named assembly. Otherwise it scans the loaded assemblies and takes the
        /// type from the first one whose simple name matches. If that assembly lacks the type, the
        /// result is null and no other assembly is checked.
        /// </summary>
        static Type GetType(string assemblyName, string typeName) {
            if(string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(assemblyName))
                return null;
            string assemblyQualifiedTypeName = typeName + ", " + assemblyName;
            Type type = Type.GetType(assemblyQualifiedTypeName);
            if(type != null && !CheckAssembly(type.Assembly, assemblyName))
                type = null;
            if(type == null) {
                foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                    if(CheckAssembly(assembly, assemblyName)) {
                        type = assembly.GetType(typeName, false);
                        break;
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// Non-generic because the collections come from reflection. Returns the first element,
        /// which may itself be null, or null for an empty or null sequence.
        /// </summary>
        static object FirstOrDefault(IEnumerable items) {
            if(items == null)
                return null;
            object item = null;
            foreach(object value in items) {
                item = value;
                break;
            }
            return item;
        }

        /// <summary>
        /// A context qualifies when keyword 0 equals the HTML designer value and keyword 1 starts
        /// with "Dx". For example, "vs.htmldesigner.html" with "DxGrid" passes, while "DataGrid" as
        /// the second keyword does not.
        /// </summary>
        public bool IsPossibleDxBlazorContext(HelpContext context) {
            if(context == null)
                return false;
            if(!context.KeywordValueEquals(0, StrHtmlContext))
                return false;
            if(!context.KeywordValueStartsWith(1, StrDxPrefix))
                return false;
            return true;
        }

        public async Task<BlazorContextInfo> GetActiveTypeNameAsync() {
            try {
                IComponentModel componentModel = GetComponentModel();
                if(componentModel == null)
                    return null;
                IWpfTextView textView = GetActiveWpfTextView();
                if(textView == null)
                    return null;

                // The broker type comes from the cache when present; otherwise it is looked up by
                // name.
                Type asyncQuickInfoBrokerType = asyncQuickInfoBrokerTypeCache;
                if(asyncQuickInfoBrokerType == null)
                    asyncQuickInfoBrokerType = GetType(StrLanguageAssembly, StrIAsyncQuickInfoBrokerTypeName);
                if(asyncQuickInfoBrokerType == null)
                    return null;
                asyncQuickInfoBrokerTypeCache = asyncQuickInfoBrokerType;

                Type componentModelType = componentModel.GetType();
                // GetService is found on the component model's runtime type, closed over the
                // broker type, and invoked with no arguments to get the broker.
                MethodInfo getServiceMethod = componentModelType.GetMethod(StrGetServiceMethodName);
                if(getServiceMethod == null)
                    return null;
                MethodInfo getServiceGenericMethod = getServiceMethod.MakeGenericMethod(asyncQuickInfoBrokerType);
                if(getServiceGenericMethod == null)
                    return null;

                object quickInfoBroker = getServiceGenericMethod.Invoke(componentModel, new object[] { });
                if(quickInfoBroker == null)
                    return null;
                Type quickInfoBrokerType = quickInfoBroker.GetType();
                MethodInfo getQuickInfoItemsAsyncMethod = quickInfoBrokerType.GetMethod(StrGetQuickInfoItemsAsyncMethodName);
                if(getQuickInfoItemsAsyncMethod == null)
                    return null;

                // The caret's buffer position becomes a tracking point in the current snapshot,
                // which is passed as the query's second argument.
                var caretPosition = textView.Caret.Position.BufferPosition.Position;
                ITrackingPoint trackingPoint = textView.TextSnapshot.CreateTrackingPoint(caretPosition, PointTrackingMode.Positive);

                // The third argument is the cancellation token, and null is passed for it. The query
                // is awaited, so Result below is read without blocking the calling thread.
                object getQuickInfoItemsAsyncResult = getQuickInfoItemsAsyncMethod.Invoke(quickInfoBroker, new object[] { textView, trackingPoint, null });
                if(getQuickInfoItemsAsyncResult == null)
                    return null;
                await (Task)getQuickInfoItemsAsyncResult;
                Type getQuickInfoItemsAsyncResultType = getQuickInfoItemsAsyncResult.GetType();
                PropertyInfo resultProperty = getQuickInfoItemsAsyncResultType.GetProperty(StrResultPropertyName);
                if(resultProperty == null)
                    return null;
                object resultValue = resultProperty.GetValue(getQuickInfoItemsAsyncResult);
                if(resultValue == null)
                    return null;
                Type resultValueType = resultValue.GetType();
                PropertyInfo itemsProperty = resultValueType.GetProperty(StrItemsPropertyName);
                if(itemsProperty == null)
                    return null;

                // Only the first Quick Info item is used, and its TooltipData property is read by
                // reflection.
                IEnumerable items = itemsProperty.GetValue(resultValue) as IEnumerable;
                object item = FirstOrDefault(items);
                if(item == null)
                    return null;
                IEnumerable tooltips = GetPropertyValue<IEnumerable>(item, StrTooltipData);
                if(tooltips == null)
                    return null;
                object tooltip = FirstOrDefault(tooltips);
                if(tooltip == null)
                    return null;
                // The three values are read from the first tooltip, and a missing TypeName ends
                // the lookup.
                string typeName = GetPropertyValue<string>(tooltip, StrTypeName);
                string propReturnTypeName = GetPropertyValue<string>(tooltip, StrReturnTypeName);
                string propName = GetPropertyValue<string>(tooltip, StrPropName);
                if(string.IsNullOrEmpty(typeName))
                    return null;
                // With no property name, the value is treated as a component name. For example,
                // TypeName "DxGrid" gives IsTypeName true and TypeName "DxGrid".
                if(string.IsNullOrEmpty(propName)) {
                    return new BlazorContextInfo() {
                        TypeName = typeName,
                        IsTypeName = true
                    };
                }

                // For a property, ReturnTypeName and TypeName are joined by a space. For example,
                // "string", "DxGrid" and PropName "KeyFieldName" give TypeName "string DxGrid"
                // with PropName "KeyFieldName". An empty return type leaves just "DxGrid".
                string propTypeName = "";
                if(!string.IsNullOrEmpty(propReturnTypeName))
                    propTypeName += propReturnTypeName;
                if(!string.IsNullOrEmpty(typeName)) {
                    if(!string.IsNullOrEmpty(propTypeName))
                        propTypeName += " ";
                    propTypeName += typeName;
                }

                return new BlazorContextInfo() {
                    IsTypeName = false,
                    PropName = propName,
                    TypeName = propTypeName
                };
            }
            catch(Exception ex) {
                Log.SendException(ex);
                return null;
            }
        }
    }
}
