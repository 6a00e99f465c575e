using System;
using Microsoft.Win32;

namespace DevExpress.Notifications {
    public interface IRegistryService {
        bool TryGetLocalMachineStringValue(string key, string name, out string value);
    }

    /// <summary>
    /// The key is a full registry path that starts with its hive, for example
    /// "HKEY_CURRENT_USER\SOFTWARE\...". A missing key or value gives false.
    /// </summary>
    public class RegistryServiceImpl : IRegistryService {
        public bool TryGetLocalMachineStringValue(string key, string name, out string value) {
            value = null;
            try {
                object regValue = Registry.GetValue(key, name, null);
                if(regValue == null)
                    return false;
                value = regValue.ToString();
                return true;
            }
            catch(Exception) {
                return false;
            }
        }
    }
}
