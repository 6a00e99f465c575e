/*
 * Adds a checkable menu command that turns notifications on or off, keeping the choice in registry
 * storage through ClientNotificationService. The disabled state is read once in Start and then
 * kept in a field. Each click flips the field, writes the new state and refreshes the check mark,
 * so the check mark shows that notifications are enabled.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DevExpress.Notifications.VSPackage {
    class NotificationsMenuItem {
        object serviceProvider;
        bool notificationsDisabled;
        MenuCommand notificationsMenuCommand;
        public NotificationsMenuItem(object serviceProvider) {
            this.serviceProvider = serviceProvider;
        }
        IClientNotificationStorage GetRegistryStorage() {
            return new RegistryClientNotificationStorage();
        }
        bool NotificationsAreDisabled() {
            var storage = GetRegistryStorage();
            return ClientNotificationService.CheckNotificationsAreDisabled(storage);
        }
        void EnableNotifications() {
            Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "EnableNotifications");
            var storage = GetRegistryStorage();
            ClientNotificationService.EnableNotifications(storage);
        }
        void DisableNotifications() {
            Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "DisableNotifications");
            var storage = GetRegistryStorage();
            ClientNotificationService.DisableNotifications(storage);
        }
        /// <summary>
        /// The command is shown and enabled only when the host reports version 12.0 or later;
        /// otherwise it is registered hidden and disabled.
        /// </summary>
        MenuCommand CreateMenuCommand() {
            bool commandSupported = VSVersion.SupportsUserNotifications(serviceProvider);
            Guid commandSet = new Guid(Menu.Package.GuidList.guidCmdSetString);
            CommandID menuCommandID = new CommandID(commandSet, (int)Menu.Package.PackageConstants.cmdidNotifications);
            MenuCommand command = new MenuCommand(new EventHandler(ehToggleNotifications), menuCommandID);
            command.Visible = commandSupported;
            command.Enabled = commandSupported;
            return command;
        }
        /// <summary>
        /// The provider must implement IAsyncServiceProvider, or the cast throws, and the service
        /// request is waited on by blocking on Result. Without an OleMenuCommandService nothing is
        /// registered, and the toggle handler never runs.
        /// </summary>
        void AddNotificationsCommand() {
            notificationsDisabled = NotificationsAreDisabled();
            OleMenuCommandService mcs = ((Microsoft.VisualStudio.Shell.IAsyncServiceProvider)serviceProvider).GetServiceAsync(typeof(IMenuCommandService)).Result as OleMenuCommandService;
            if(mcs == null)
                return;
            notificationsMenuCommand = CreateMenuCommand();
            if(notificationsMenuCommand == null)
                return;
            mcs.AddCommand(notificationsMenuCommand);
            UpdateNotificationsMenuCommand();
        }
        void UpdateNotificationsMenuCommand() {
            if(notificationsDisabled) {
                Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "Notifications are disabled");
            }
            else {
                Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "Notifications are enabled");
            }
            // Checked means enabled, the inverse of the stored flag.
            notificationsMenuCommand.Checked = !notificationsDisabled;
        }
        /// <summary>
        /// The field is flipped before writing, so the write stores the state just chosen rather
        /// than a fresh registry read.
        /// </summary>
        void ToggleNotificationsState() {
            notificationsDisabled = !notificationsDisabled;
            if(notificationsDisabled) {
                DisableNotifications();
            }
            else {
                EnableNotifications();
            }
            UpdateNotificationsMenuCommand();
        }
        void ehToggleNotifications(object sender, EventArgs args) {
            ToggleNotificationsState();
        }
        public void Start() {
            Diagnostics.Log.SendMessage(Diagnostics.LogLevel.Info, "Adding notifications menu item");
            AddNotificationsCommand();
        }
        /// <summary>
        /// Only the provider reference is dropped; the command stays registered with the command
        /// service.
        /// </summary>
        public void Stop() {
            serviceProvider = null;
        }
    }
}
