/*
 * Sends diagnostic messages and exceptions to the Visual Studio activity log through
 * IVsActivityLog. Initialize creates one shared listener and stores the log and source on it
 * through Start. It registers that listener with Log only when the registry value
 * CanUseActivityXml reads "1". SendMessage maps the level to an activity-log entry type, formats
 * the text and writes it, and SendException writes an exception chain as error entries through
 * SendMessage. Both do nothing until Start has set a log and a source, and both swallow any
 * failure so that logging raises no errors of its own.
 */
using System;
using DevExpress.Notifications;

namespace DevExpress.Diagnostics {
    using Microsoft.VisualStudio.Shell.Interop;

    public class VisulStudioActivityLog : ILogListener {
        const string StrLogSource = "DevExpressMenu";
        const string StrRegKey = @"HKEY_CURRENT_USER\SOFTWARE\DevExpress\Notifications";
        const string StrKeyName = "CanUseActivityXml";
        static VisulStudioActivityLog vsActivityLogListener;
        IVsActivityLog log;
        string source;
        /// <summary>
        /// Info, Warning and Error map to the matching entry types, and any other level is written
        /// as information.
        /// </summary>
        __ACTIVITYLOG_ENTRYTYPE GetActivityLogEntryType(LogLevel level) {
            switch(level) {
                case LogLevel.Info:
                    return __ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION;
                case LogLevel.Error:
                    return __ACTIVITYLOG_ENTRYTYPE.ALE_ERROR;
                case LogLevel.Warning:
                    return __ACTIVITYLOG_ENTRYTYPE.ALE_WARNING;
                default:
                    return __ACTIVITYLOG_ENTRYTYPE.ALE_INFORMATION;
            }
        }
        public void Start(IVsActivityLog log, string source) {
            this.log = log;
            this.source = source;
        }
        public static void Initialize(IVsActivityLog log) {
            Initialize(log, StrLogSource);
        }
        public static void Initialize(IVsActivityLog log, string source) {
            // The listener is created only once. A second call returns here even when the first
            // call skipped registration because the registry value was not "1".
            if(vsActivityLogListener != null)
                return;
            if(string.IsNullOrEmpty(source))
                source = StrLogSource;
            vsActivityLogListener = new VisulStudioActivityLog();
            vsActivityLogListener.Start(log, source);
            IRegistryService registryService = new RegistryServiceImpl();
            string value;
            if(registryService.TryGetLocalMachineStringValue(StrRegKey, StrKeyName, out value) && value == "1")
                Log.AddLogListener(vsActivityLogListener);
        }
        public void SendMessage(LogLevel level, string message, params object[] args) {
            if(log == null || source == null)
                return;
            try {
                uint entryType = (uint)GetActivityLogEntryType(level);
                // The message is a composite format string. A null message, or a placeholder with
                // no matching argument, throws here and the empty catch drops that entry.
                string messageWithArgs = string.Format(message, args);
                log.LogEntry(entryType, source, messageWithArgs);
            }
            catch(Exception) { }
        }
        public void SendException(Exception exception) {
            if(log == null || source == null)
                return;
            try {
                // Each exception level gives three error entries (message, source, stack trace),
                // and then the recursion walks down InnerException. The message is passed as a
                // format string, so text with braces can be lost for that one entry only, because
                // SendMessage catches each call separately.
                SendMessage(LogLevel.Error, exception.Message);
                SendMessage(LogLevel.Error, exception.Source);
                SendMessage(LogLevel.Error, exception.StackTrace);
                if(exception.InnerException != null)
                    SendException(exception.InnerException);
            }
            catch(Exception) { }
        }
    }
}
