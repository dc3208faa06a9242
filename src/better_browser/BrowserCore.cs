/*
 * Stores three browser toggles in platform preferences and builds a device fingerprint that can be
 * matched against a list fetched over the network. The fingerprint is a SHA-256 hex digest of
 * network hardware addresses and one fixed drive. CheckHWIDAsync compares a fingerprint string
 * with the values of a JSON object downloaded from ApiUrl.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace better_browser
{
    public static class BrowserSettings
    {
        private const string AdBlockKey = "adblock_enabled";
        private const string DarkModeKey = "dark_mode_enabled";
        private const string NoAdYoutubePreferenceKey = "no_ad_youtube_enabled";

        public static bool AdBlockEnabled
        {
            // Each get reads storage again, so a value set anywhere shows up on the next read. Ad
            // blocking defaults to on, while the other two toggles default to off.
            get => Preferences.Get(AdBlockKey, true);
            set => Preferences.Set(AdBlockKey, value);
        }

        public static bool DarkModeEnabled
        {
            get => Preferences.Get(DarkModeKey, false);
            set => Preferences.Set(DarkModeKey, value);
        }

        public static bool NoAdYoutubeEnabled
        {
            get => Preferences.Get(NoAdYoutubePreferenceKey, false);
            set => Preferences.Set(NoAdYoutubePreferenceKey, value);
        }
    }

    public static class HWID
    {
        private const string ApiUrl = "https://data.better-browser.example/api/data.json";

        public static string GetHWID()
        {
            try
            {
                var fingerprint = new System.Text.StringBuilder();

                // Only interfaces that are up and not loopback count. Sorting the addresses keeps
                // the string stable whatever order the system lists the adapters in.
                var networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                                  nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .Where(address => !string.IsNullOrEmpty(address))
                    .OrderBy(address => address);

                foreach (var address in networkInterfaces)
                {
                    fingerprint.Append(address);
                }

                // The name and total size of the first ready fixed drive are appended, so
                // replacing or resizing that drive changes the fingerprint.
                var primaryDrive = DriveInfo.GetDrives()
                    .FirstOrDefault(d => d.IsReady && d.DriveType == DriveType.Fixed);

                if (primaryDrive != null)
                {
                    fingerprint.Append(primaryDrive.Name);
                    fingerprint.Append(primaryDrive.TotalSize);
                }

                // Machine and user names are used only when no address and no drive was found.
                if (fingerprint.Length == 0)
                {
                    fingerprint.Append(Environment.MachineName);
                    fingerprint.Append(Environment.UserName);
                }

                using (var sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(fingerprint.ToString()));
                    // Gives the 32-byte hash as 64 lower-case hex characters.
                    return Convert.ToHexString(hashBytes).ToLower();
                }
            }
            catch
            {
                // Any exception ends here and returns a readable value that is not a hash.
                return "unknown_hwid_fallback_" + Environment.MachineName.ToLower();
            }
        }

        public static async System.Threading.Tasks.Task<bool> CheckHWIDAsync(string currentHwid)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);

                    // A network failure, the 10-second timeout, or a body that is not a
                    // string-to-string JSON object goes to the catch and yields false.
                    var response = await client.GetStringAsync(ApiUrl);

                    var data = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(response);

                    if (data != null)
                    {
                        // Only the values are compared, ignoring case, and keys play no part. A
                        // null result falls through to false.
                        return data.Values.Any(val => string.Equals(val, currentHwid, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
