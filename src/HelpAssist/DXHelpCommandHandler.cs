/*
 * Intercepts Visual Studio's F1 command and opens online help in a browser in its place. Start
 * makes the instance the shared Instance and uses reflection to attach the static
 * CommandEventsBeforeExecute to the DTE BeforeExecute event. That handler forwards to Instance,
 * which filters for F1 and sets cancelDefault only when help was shown. HandleF1HelpCommand checks
 * the DTE object and the online-help setting, builds a HelpContext, can add a DXHelpKeyword
 * attribute, and passes the context to ShowHelp. ShowHelp either resolves a URL at once, or, for a
 * possible Dx Blazor context, hands off to a background task that asks the Blazor provider first.
 */
using System;
using System.Reflection;
using DevExpress.Diagnostics;
using DevExpress.Diagnostics.Events;
using EnvDTE;
using EnvDTE80;

namespace DevExpress.HelpAssist {
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using DevExpress.HelpAssist.TypeResolution;
    using DevExpress.Notifications;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    internal class DXHelpCommandHandler {
        /// <summary>
        /// F1 is identified by this command set together with the F1Help command id in
        /// IsF1HelpCommand. Both must match.
        /// </summary>
        const string StandardCommandSet97 = "{5EFC7975-14BC-11CF-9B2B-00AA00573819}";

        /// <summary>
        /// Name of the attribute that carries an explicit help keyword. AddDXHelpKeyword attaches
        /// it to the context, so it goes along to GetHelpUrl.
        /// </summary>
        const string StrDXHelpKeyword = "DXHelpKeyword";

        /// <summary>
        /// The single active handler. The static event handler and TryShowDXHelp reach an instance
        /// only through this field.
        /// </summary>
        static DXHelpCommandHandler mInstance;
        /// <summary>
        /// Kept so that the same events object is the target for both AddEventHandler and
        /// RemoveEventHandler.
        /// </summary>
        CommandEvents commandEvents;

        DTE2 GetApplicationObject() {
            IEnvDTEProvider dteProvider = DteProvider;
            if(dteProvider == null)
                return null;
            return dteProvider.GetDTEObject();
        }

        void LogException(Exception ex) {
            Log.SendException(ex);
        }

        void StartCommandEvents() {
            DTE2 dte = GetApplicationObject();
            if(dte == null || dte.Events == null)
                return;
            commandEvents = dte.Events.CommandEvents["{00000000-0000-0000-0000-000000000000}", 0];
            // The subscription is found by handler name through reflection. Renaming
            // CommandEventsBeforeExecute, or making it public or non-static, makes GetMethod
            // return null, and creating the delegate then fails.
            if(commandEvents != null)
                SubscribeDteEvent("CommandEventsBeforeExecute", typeof(_dispCommandEvents_Event), "BeforeExecute");
        }

        void StopCommandEvents() {
            if(commandEvents != null) {
                // A new delegate to the same static method compares equal to the one that was
                // added, so the removal finds the subscription.
                UnsubscribeDteEvent("CommandEventsBeforeExecute", typeof(_dispCommandEvents_Event), "BeforeExecute");
                commandEvents = null;
            }
        }

        bool UseOnlineHelp(DTE2 dte) {
            return OnlineHelpCheck.CanUseOnlineHelp(dte);
        }

        /// <summary>
        /// Static so that the reflected delegate needs no target. After Stop, Instance is null and
        /// command events are ignored.
        /// </summary>
        static void CommandEventsBeforeExecute(string guid, int id, object customIn, object customOut, ref bool cancelDefault) {
            Instance?.ehCommandEventsBeforeExecute(guid, id, customIn, customOut, ref cancelDefault);
        }

        void ehCommandEventsBeforeExecute(string guid, int id, object customIn, object customOut, ref bool cancelDefault) {
            // Every command that raises BeforeExecute passes through here. Non-F1 commands return
            // at once and keep their default behavior.
            if(!IsF1HelpCommand(guid, id))
                return;
            // Only a handled help request suppresses Visual Studio's own F1 help. When this
            // returns false, the built-in help runs as usual.
            if(HandleF1HelpCommand())
                cancelDefault = true;
        }

        bool IsF1HelpCommand(string guid, int id) {
            return guid == StandardCommandSet97 && id == (int)VSConstants.VSStd97CmdID.F1Help;
        }

        /// <summary>
        /// Turns the DTE context attributes into a HelpContext. If ServiceProvider is an
        /// IServiceProvider and VsServices reports that it updated the language context, the same
        /// attributes object is loaded again so the result reflects that update. Any failure is
        /// logged and an empty HelpContext is returned instead of null, so ShowHelp still runs with
        /// it.
        /// </summary>
        HelpContext GetHelpContext(DTE2 dte) {
            try {
                ContextAttributes attributes = dte.ContextAttributes;
                HelpContext context = HelpContextLoader.Load(attributes);
                IServiceProvider serviceProvider = ServiceProvider as IServiceProvider;
                if(serviceProvider != null) {
                    VsServices vsServices = new VsServices(serviceProvider);
                    if(vsServices.TryUpdateVsLanguageContext())
                        context = HelpContextLoader.Load(attributes);
                }
                return context;
            }
            catch(Exception ex) {
                LogException(ex);
                return new HelpContext();
            }
        }

        string GetHelpUrl(DTE2 dte, HelpContext context) {
            return HelpUrlProvider.GetHelpUrl(dte, context);
        }

        bool IsPossibleDxBlazorContext(HelpContext context) {
            if(BlazorContext == null)
                return false;
            return BlazorContext.IsPossibleDxBlazorContext(context);
        }

        /// <summary>
        /// Turns provider data into a help keyword. For a component name, the single parsed type
        /// name gives the metadata name. For a property, TypeName holds the return type and the
        /// declaring type joined by a space; the last parsed name is kept and PropName is added
        /// after a dot. For example, "string DxGrid" with PropName "KeyFieldName" yields the last
        /// name's metadata name plus ".KeyFieldName". Parse failures are logged and return null.
        /// </summary>
        string GetBlazorHelpKeyword(BlazorContextInfo blazorContextInfo) {
            if(blazorContextInfo == null || string.IsNullOrEmpty(blazorContextInfo.TypeName))
                return null;

            if(blazorContextInfo.IsTypeName) {
                string typeName = blazorContextInfo.TypeName;
                TypeName parsedTypeName = null;
                if(!TypeName.TryParse(typeName, out parsedTypeName)) {
                    Log.SendInfo("Can not parse type name: " + typeName);
                    return null;
                }
                return parsedTypeName.GetMetaDataName();
            }
            else {
                string typeName = blazorContextInfo.TypeName;
                IEnumerable<TypeName> parsedTypeNames;
                if(!TypeName.TryParseNames(typeName, out parsedTypeNames)) {
                    Log.SendInfo("Can not parse type name: " + typeName);
                    return null;
                }

                TypeName parsedPropTypeName = parsedTypeNames.LastOrDefault();
                if(parsedPropTypeName == null)
                    return null;

                string helpKeyword = parsedPropTypeName.GetMetaDataName();
                if(!string.IsNullOrEmpty(blazorContextInfo.PropName))
                    helpKeyword += "." + blazorContextInfo.PropName;
                return helpKeyword;
            }
        }

        /// <summary>
        /// Runs on a worker thread so the Quick Info query does not hold up the command.
        /// The caller has already cancelled the default F1 before the result is known.
        /// </summary>
        void StartBrowserAsyncForDxBlazorContext(DTE2 dte, HelpContext context) {
            // With no provider, no task is started, yet ShowHelp still reports success.
            if(BlazorContext == null)
                return;

            Task.Run(async () => {
                try {
                    // Checked again inside the task because the property can change between
                    // scheduling and running.
                    if(BlazorContext == null)
                        return;

                    BlazorContextInfo blazorContextInfo = await this.BlazorContext.GetActiveTypeNameAsync();
                    if(blazorContextInfo == null)
                        return;

                    string helpKeyword = GetBlazorHelpKeyword(blazorContextInfo);
                    if(string.IsNullOrEmpty(helpKeyword)) {
                        Log.SendInfo("Can not determine help url");
                        return;
                    }

                    // The keyword is added to the caller's own context object on the worker
                    // thread, before the URL is resolved from it.
                    this.AddDXHelpKeyword(context, helpKeyword);
                    string url = this.GetHelpUrl(dte, context);
                    if(string.IsNullOrEmpty(url)) {
                        Log.SendInfo("Can not determine help url");
                        return;
                    }
                    Log.SendInfo("Help url: {0}", url);
                    if(this.BrowserStart != null)
                        this.BrowserStart.Start(url);
                }
                catch(Exception ex) {
                    // Exceptions are caught inside the task because nothing awaits it.
                    Log.SendException(ex);
                }
            });
        }

        /// <summary>
        /// Returns true when help is shown or is about to be shown, and that makes the caller
        /// cancel the default F1. The Blazor branch returns true without waiting for its task. A
        /// null context returns false.
        /// </summary>
        bool ShowHelp(HelpContext context) {
            if(context == null)
                return false;

            try {
                DTE2 dte = GetApplicationObject();
                if(IsPossibleDxBlazorContext(context)) {
                    StartBrowserAsyncForDxBlazorContext(dte, context);
                    return true;
                }
                else {
                    string url = this.GetHelpUrl(dte, context);
                    if(string.IsNullOrEmpty(url)) {
                        Log.SendInfo("Can not determine help url");
                        return false;
                    }

                    // Usage is tracked only after a URL has been found, just before the browser
                    // starts.
                    EventTracker.Send("HandleF1Help");

                    Log.SendInfo("Help url: {0}", url);
                    // A missing BrowserStart still counts as shown, so the default F1 is cancelled
                    // and no browser opens.
                    if(BrowserStart != null)
                        BrowserStart.Start(url);
                    return true;
                }
            }
            catch(Exception ex) {
                LogException(ex);
            }
            return false;
        }

        internal CommandEvents GetCommandEvents() {
            return commandEvents;
        }

        /// <summary>
        /// Changes and returns the context that was passed in. A null context or an empty keyword
        /// returns it untouched, so callers can always assign the result.
        /// </summary>
        internal HelpContext AddDXHelpKeyword(HelpContext context, string helpKeyword) {
            if(context == null || string.IsNullOrEmpty(helpKeyword))
                return context;

            HelpContextAttribute dxHelpKeyword = new HelpContextAttribute();
            dxHelpKeyword.Name = StrDXHelpKeyword;
            dxHelpKeyword.AddValues(new string[] { helpKeyword });
            context.AddAttribute(dxHelpKeyword);

            return context;
        }

        internal bool HandleF1HelpCommand() {
            return HandleF1HelpCommand(null);
        }

        /// <summary>
        /// Order matters here. With no DTE, or with online help off, it returns false so Visual
        /// Studio's own help runs. Only after those checks is the context built, the keyword added
        /// and ShowHelp called. Any exception is logged and treated as not handled.
        /// </summary>
        internal bool HandleF1HelpCommand(string helpKeyword) {
            try {
                Log.SendInfo("Processing help command");

                DTE2 dte = GetApplicationObject();
                if(dte == null) {
                    Log.SendInfo("Can not obtain dte object");
                    return false;
                }

                bool useOnlineHelp = UseOnlineHelp(dte);
                if(!useOnlineHelp) {
                    Log.SendInfo("Online help is not enabled");
                    return false;
                }

                HelpContext context = GetHelpContext(dte);
                if(!string.IsNullOrEmpty(helpKeyword))
                    context = AddDXHelpKeyword(context, helpKeyword);

                if(ShowHelp(context)) {
                    Log.SendInfo("Help command was processed");
                    return true;
                }
            }
            catch(Exception ex) {
                LogException(ex);
            }
            return false;
        }

        public static void InitializeCommands(object serviceProvider) {
            DXHelpServiceShowCommand.Initialize(serviceProvider);
        }
        
        /// <summary>
        /// Shows help for a given keyword on request. Returns false when no handler has been
        /// started.
        /// </summary>
        public static bool TryShowDXHelp(string helpKeyword) {
            if(Instance == null)
                return false;
            return Instance.HandleF1HelpCommand(helpKeyword);
        }

        /// <summary>
        /// Collaborators are set before Start. DteProvider, BrowserStart and BlazorContext may be
        /// null and are checked. HelpUrlProvider and OnlineHelpCheck are called without a check,
        /// inside try blocks that log any failure.
        /// </summary>
        public IEnvDTEProvider DteProvider { get; set; }
        public IHelpUrlProvider HelpUrlProvider { get; set; }
        public IBrowserStart BrowserStart { get; set; }
        public IVSOnlineHelpCheck OnlineHelpCheck { get; set; }
        public IBlazorContextInfoProvider BlazorContext { get; set; }
        /// <summary>
        /// Used only when it implements IServiceProvider, to refresh the language context in
        /// GetHelpContext.
        /// </summary>
        public object ServiceProvider { get; set; }

        public static DXHelpCommandHandler Instance {
            get { return mInstance; }
        }

        /// <summary>
        /// A handler started earlier is stopped first, so its event subscription is removed before
        /// this one subscribes.
        /// </summary>
        public void Start() {
            if(mInstance != null)
                mInstance.Stop();
            mInstance = this;
            StartCommandEvents();
        }

        /// <summary>
        /// Unsubscribes this handler's events and clears the shared Instance, whichever handler is
        /// current.
        /// </summary>
        public void Stop() {
            if(mInstance == null)
                return;
            StopCommandEvents();
            mInstance = null;
        }

        /// <summary>
        /// Binds the named static non-public method of this type to the event's delegate type and
        /// attaches it to commandEvents.
        /// </summary>
        void SubscribeDteEvent(string eventHandlerName, Type eventOwnerType, string eventName) {
            MethodInfo eventHandlerInfo = this.GetType().GetMethod(eventHandlerName, BindingFlags.Static | BindingFlags.NonPublic);
            System.Reflection.EventInfo eventInfo = eventOwnerType.GetEvent(eventName);
            Delegate eventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventHandlerInfo);
            eventInfo.AddEventHandler(commandEvents, eventHandler);
        }

        void UnsubscribeDteEvent(string eventHandlerName, Type eventOwnerType, string eventName) {
            MethodInfo eventHandlerInfo = this.GetType().GetMethod(eventHandlerName, BindingFlags.Static | BindingFlags.NonPublic);
            System.Reflection.EventInfo eventInfo = eventOwnerType.GetEvent(eventName);
            Delegate eventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, eventHandlerInfo);
            eventInfo.RemoveEventHandler(commandEvents, eventHandler);
        }
    }
}
