/*
 * Registers a Visual Studio menu command with id 0x4010 in the GuidList.guidCmdSet group and sends
 * each run of it to DXHelpCommandHandler.TryShowDXHelp, logging whether help was shown. Initialize
 * must be called with the package's service provider before the command exists: it builds the
 * instance kept in Instance, and that instance's constructor adds the command. Exceptions from
 * adding the command or from running the handler are logged and not rethrown.
 */
using DevExpress.Diagnostics;
using EnvDTE;
using EnvDTE80;
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using DevExpress.Menu.Package;
namespace DevExpress.HelpAssist {
    sealed class DXHelpServiceShowCommand {
        public const int CommandId = 0x4010;

        readonly object serviceProvider;
        private DXHelpServiceShowCommand(object serviceProvider) {
            if(serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            this.serviceProvider = serviceProvider;
            // The provider must implement IAsyncServiceProvider or the cast throws. The lookup
            // blocks on the task's Result, and when the service is not an OleMenuCommandService no
            // command is added.
            OleMenuCommandService commandService = ((IAsyncServiceProvider)serviceProvider).GetServiceAsync(typeof(IMenuCommandService)).Result as OleMenuCommandService;
            if(commandService != null) {
                CommandID menuCommandID = new CommandID(GuidList.guidCmdSet, CommandId);
                OleMenuCommand menuItem = new OleMenuCommand(ShowHelpCommandHandler, menuCommandID);
                menuItem.ParametersDescription = "HelpKeyword";
                try {
                    commandService.AddCommand(menuItem);
                }
                catch(Exception ex) {
                    Log.SendException(ex);
                }
            }
        }

        void ShowHelpCommandHandler(object sender, EventArgs e) {
            try {
                string keyword = null;
                OleMenuCmdEventArgs eventArgs = e as OleMenuCmdEventArgs;
                if(eventArgs != null) {
                    // With no argument, or a non-string one, keyword stays null and TryShowDXHelp
                    // receives null.
                    keyword = eventArgs.InValue as string;
                }
                Log.SendInfo("DXHelpServiceShowCommand");
                bool result = DXHelpCommandHandler.TryShowDXHelp(keyword);
                if(!result) {
                    Log.SendInfo("Can not show help");
                    return;
                }
                    
                Log.SendInfo("Help shown");
            }
            catch(Exception ex) {
                Log.SendException(ex);
            }
        }
        /// <summary>
        /// Each call replaces Instance with a new object that registers the command again.
        /// </summary>
        public static void Initialize(object serviceProvider) {
            Instance = new DXHelpServiceShowCommand(serviceProvider);
        }
        public static DXHelpServiceShowCommand Instance {
            get;
            private set;
        }
    }
}
