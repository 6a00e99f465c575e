/*
 * Registers a Visual Studio package that loads in the background with or without a solution.
 * During async initialization it sets up logging, an assembly resolver, a notifications menu
 * toggle, an optional notification service, an event tracker and the help command handler. Each
 * piece is started in InitializeAsync and kept in a field, and Dispose stops them in turn. A
 * per-user registry value can switch the help handler off. The notification service starts only
 * when the host version and the installed products allow it.
 */
using System;
using System.Reflection;
using System.Resources;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.Runtime.InteropServices;

namespace DevExpress.Menu.Package {
    /// <summary>
    /// Constants for the package registration attributes and menu commands. cmdidNotifications,
    /// together with guidCmdSetString, forms the command ID that NotificationsMenuItem registers.
    /// </summary>
    class PackageConstants {
        public const string VisualStudioEdition = "Standard";
        public const string VersionString = "2.0";
        public const string ProductName = "DevExpress Menu";
        public const string CompanyName = "Contoso Tools Ltd.";
        public const int PLKResourceID = 1;
        public const string guidPkgString = "8b0d07e8-bd3d-4c9a-b065-5378b0bb7c7d";
        public const string guidCmdSetString = "415900F4-4739-4d93-A9C4-9BBA7C65ED3C";
        public const string guidVisibilityFlagString = "499EBC35-B9AF-4a25-8250-3957DDE92E9C";
        public const uint cmdidTest = 0x100;
        public const uint cmdidNotifications = 0x1295;
    }
    /// <summary>
    /// The auto-load entries cover no solution, an empty solution and an open solution, and each
    /// one asks for background loading.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\9.0")]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [ProvideLoadKey(PackageConstants.VisualStudioEdition, PackageConstants.VersionString, PackageConstants.ProductName, PackageConstants.CompanyName, (short)(PackageConstants.PLKResourceID))]
    [ProvideMenuResource(1000, PackageConstants.PLKResourceID)]
    [Guid(GuidList.guidPkgString)]
    [ProvideAutoLoad(UIContextGuids80.EmptySolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad)]
    public sealed class VSPackage : AsyncPackage {
        DevExpress.Notifications.VSPackage.NotificationsMenuItem notificationsMenuItem;
        DevExpress.Notifications.VSPackage.DXVSNotificationService dxvsNotificationService;
        PackageAssemblyResolver resolver;
        HelpAssist.DXHelpCommandHandler helpCommandHandler;
        /// <summary>
        /// The activity log is set up first so later steps can log. The resolver is started before
        /// anything that touches notification types so those assemblies are found beside the
        /// package. Any exception is logged, and base initialization still runs.
        /// </summary>
        protected override async System.Threading.Tasks.Task InitializeAsync(System.Threading.CancellationToken cancellationToken, IProgress<Microsoft.VisualStudio.Shell.ServiceProgressData> progress) {
            try {
                var activityLog = await this.GetServiceAsync(typeof(SVsActivityLog));
                Diagnostics.VisulStudioActivityLog.Initialize(activityLog as Microsoft.VisualStudio.Shell.Interop.IVsActivityLog);
                // The steps run in sequence inside one try. An exception from a step without its
                // own handler, such as the resolver, the menu item or the help handler, skips
                // every step after it.
                StartPackageAssemblyResolver();
                StartNotificationsMenuItem();
                if(CanStartNotificationService()) {
                    Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "NotificationService can be started");
                    StartNotificationService();
                }
                else {
                    Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "NotificationService is not allowed");
                }
                StartEventTracker();
                StartHelpCommandHandler();
            }
            catch(Exception e) {
                LogException(e);
            }
             await base.InitializeAsync(cancellationToken, progress);
        }
        /// <summary>
        /// Both conditions must hold: VSVersion must report version 12.0 or later for the host, and
        /// the product registry check must allow notifications for the installed version.
        /// </summary>
        bool CanStartNotificationService() {
            Notifications.IRegistryService registryService = new Notifications.RegistryServiceImpl();
            var products = new Notifications.DXProducts(registryService);
            return Notifications.VSPackage.VSVersion.SupportsUserNotifications(this)
                && products.CanShowNotificationsForInstalledVersion();
        }
        void LogException(Exception ex) {
            DevExpress.Diagnostics.Log.SendException(ex);
        }
        /// <summary>
        /// Failures are logged here so InitializeAsync goes on to the event tracker and help
        /// handler. If Start throws, the field stays set, so Dispose still calls Stop on it.
        /// </summary>
        void StartNotificationService() {
            try {
                dxvsNotificationService = new Notifications.VSPackage.DXVSNotificationService();
                dxvsNotificationService.Start(this);
            }
            catch(Exception e) {
                LogException(e);
            }
        }
        void StopNotificationService() {
            try {
                if(dxvsNotificationService != null) {
                    dxvsNotificationService.Stop();
                }
                dxvsNotificationService = null;
            }
            catch(Exception e) {
                LogException(e);
            }
        }
        /// <summary>
        /// The resolver searches the directory of this package's own assembly, so notification
        /// assemblies placed beside it can be loaded.
        /// </summary>
        void StartPackageAssemblyResolver() {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string location = System.IO.Path.GetDirectoryName(executingAssembly.Location);
            resolver = new NotificationsAssemblyResolver(location);
            resolver.Start();
        }
        void StopPackageAssemblyResolver() {
            if(resolver != null) {
                resolver.Stop();
                resolver = null;
            }
        }
        void StartNotificationsMenuItem() {
            notificationsMenuItem = new Notifications.VSPackage.NotificationsMenuItem(this);
            notificationsMenuItem.Start();
        }
        void StopNotificationsMenuItem() {
            if(notificationsMenuItem != null) {
                notificationsMenuItem.Stop();
                notificationsMenuItem = null;
            }
        }
        /// <summary>
        /// Log listeners are cleared last so the earlier stop calls can still log. The stop methods
        /// that hold a field set it to null, so a repeated call finds nothing to stop. Only the
        /// notification service and event tracker stops catch their own exceptions; an exception
        /// from any other stop ends the sequence at the catch below.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                try {
                    StopNotificationsMenuItem();
                    StopPackageAssemblyResolver();
                    StopNotificationService();
                    StopHelpCommandHandler();
                    StopEventTracker();
                    DevExpress.Diagnostics.Log.ClearLogListeners();
                }
                catch(Exception e) {
                    DevExpress.Diagnostics.Log.SendException(e);
                }
            }
            base.Dispose(disposing);
        }
        void StartEventTracker() {
            try {
                Diagnostics.Events.DefaultEventTracker.RegisterTracker();
            }
            catch(Exception e) {
                Diagnostics.Log.SendException(e);
            }
        }
        void StopEventTracker() {
            try {
                Diagnostics.Events.DefaultEventTracker.UnRegisterTracker();
            }
            catch(Exception e) {
                Diagnostics.Log.SendException(e);
            }
        }
        /// <summary>
        /// Reads the per-user DisableHelpHandler value; a missing key or a missing value gives
        /// null.
        /// </summary>
        string GetDisableHelpHandlerStr() {
            object regValue = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\DevExpress\\Help", "DisableHelpHandler", null);
            if(regValue == null)
                return null;
            return regValue.ToString();
        }
        /// <summary>
        /// Only text that bool.TryParse reads as true disables the handler: "True" or "true" does,
        /// while "1", "yes", an empty string or a missing value leave the handler enabled.
        /// </summary>
        bool GetDisableHelpHandlerBool() {
            string value = GetDisableHelpHandlerStr();
            if(string.IsNullOrEmpty(value))
                return false;

            bool boolResult;
            if(bool.TryParse(value, out boolResult))
                return boolResult;
            return false;
        }
        bool CanStartHelpCommandHandler() {
            bool disableHelpHandler = GetDisableHelpHandlerBool();
            if(disableHelpHandler)
                return false;
            return true;
        }
        /// <summary>
        /// InitializeCommands is called with the package before the handler exists. The handler
        /// then gets its default providers, this package as its service provider, and a Blazor
        /// context provider that reaches services through the package's GetService. Start comes
        /// last, after every property is set.
        /// </summary>
        internal void StartHelpCommandHandler() {
            if(!CanStartHelpCommandHandler()) {
                DevExpress.Diagnostics.Log.SendInfo("Help command handler is disabled in registry");
                return;
            }
            DevExpress.Diagnostics.Log.SendInfo("Help command handler is enabled");
            HelpAssist.DXHelpCommandHandler.InitializeCommands(this);
            helpCommandHandler = new HelpAssist.DXHelpCommandHandler() {
                DteProvider = new HelpAssist.DefaultEnvDTEProvider(),
                HelpUrlProvider = new HelpAssist.DefaultHelpUrlProvider(),
                BrowserStart = new HelpAssist.DefaultBrowserStart(),
                OnlineHelpCheck = new HelpAssist.DefaultOnlineHelpCheck(),
                ServiceProvider = this
            };
            Func<Type, object> getService = (serviceType) => {
                return this.GetService(serviceType);
            };
            helpCommandHandler.BlazorContext = new HelpAssist.DefaultBlazorContextInfoProvider(getService);
            helpCommandHandler.Start();
        }
        internal void StopHelpCommandHandler() {
            if(helpCommandHandler != null) {
                helpCommandHandler.Stop();
                helpCommandHandler = null;
            }
        }
        /// <summary>
        /// Returns null when the handler was disabled in the registry, was never started, or has
        /// been stopped.
        /// </summary>
        internal HelpAssist.DXHelpCommandHandler GetHelpCommandHandler() {
            return helpCommandHandler;
        }
    }
}
