// Stand-in for Rk2Reg of the maker's TELDANEX.Raku2.Mobile.Utility (not in this repository):
// only the member Rk2MSmart calls. Reads HKCU (under Mono: ~/.mono/registry/CurrentUser).
using System.Collections.Generic;
using Microsoft.Win32;

namespace TELDANEX.Raku2.Mobile.Utility.common
{
    public static class Rk2Reg
    {
        // The named values of HKCU\subKey (null for a value that is not set), or null when the key is missing.
        public static Dictionary<string, object> getUserRegKeyValue(string subKey, List<string> names)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return null;
                }
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (string name in names)
                {
                    values[name] = key.GetValue(name);
                }
                return values;
            }
        }
    }
}
