/*
 * Stores the per-user notifications switch as text through IClientNotificationStorage, whose
 * registry implementation reads and writes named values under one HKEY_CURRENT_USER key.
 * ClientNotificationService writes only bool.TrueString or bool.FalseString, and it reads the
 * value back with bool.TryParse.
 */
using System;
using Microsoft.Win32;

namespace DevExpress.Notifications {
    public interface IClientNotificationStorage {
        string GetValue(string name);
        void SetValue(string name, string value);
    }

    /// <summary>
    /// Keeps values per user under the Notifications key that the activity log switch lives in.
    /// </summary>
    public class RegistryClientNotificationStorage : IClientNotificationStorage {
        const string StrRegKey = @"HKEY_CURRENT_USER\SOFTWARE\DevExpress\Notifications";
        public string GetValue(string name) {
            // Registry.GetValue gives null both when the value is missing and when the key itself
            // doesn't exist.
            object regValue = Registry.GetValue(StrRegKey, name, null);
            if(regValue == null)
                return null;
            // A value of another registry type comes back as its ToString text; a DWORD 1, for
            // example, reads as "1".
            return regValue.ToString();
        }
        public void SetValue(string name, string value) {
            // Registry.SetValue creates the key when it is missing and stores the string as a
            // string value.
            Registry.SetValue(StrRegKey, name, value);
        }
    }

    /// <summary>
    /// A missing or unparsable value means notifications are enabled.
    /// </summary>
    public static class ClientNotificationService {
        const string StrNotificationsDisabled = "NotificationsDisabled";
        public static bool CheckNotificationsAreDisabled(IClientNotificationStorage storage) {
            bool disabled;
            // bool.TryParse ignores case and surrounding white space, so "true" or " TRUE "
            // disable notifications. "1", an empty text or null fail to parse and leave them
            // enabled.
            if(bool.TryParse(storage.GetValue(StrNotificationsDisabled), out disabled))
                return disabled;
            return false;
        }
        public static void EnableNotifications(IClientNotificationStorage storage) {
            storage.SetValue(StrNotificationsDisabled, bool.FalseString);
        }
        public static void DisableNotifications(IClientNotificationStorage storage) {
            storage.SetValue(StrNotificationsDisabled, bool.TrueString);
        }
    }
}
