/*
 * Stores the app's settings as strings in MAUI Preferences, title-cases text, and reads the
 * device's local IPv4 address and host name. SMServices pairs a key constant and a default with
 * each property, whose getter returns the stored value or that default and whose setter writes
 * straight through. Nothing is cached, so every read goes back to Preferences. Conversions and
 * SonicDeviceInfo are separate stateless helpers, and the network helpers return an empty string
 * when they fail instead of throwing.
 */
using System;
using Microsoft.Maui.Storage;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SelteDex.Utilities
{
    /// <summary>
    /// Each setting is stored under its own key, so a key must stay unique and unchanged; renaming
    /// one leaves the saved value behind and makes the getter fall back to its default.
    /// </summary>
    public static class SMServices
    {
        private const string SMURLSettingKey = "sm_url";
        /// <summary>
        /// With no saved URL the getter returns an empty string, so callers have to test for empty
        /// before using it.
        /// </summary>
        private static readonly string SMURLSettingDefault = string.Empty;

        public static string SMURL
        {
            get
            {
                return Preferences.Default.Get(SMURLSettingKey, SMURLSettingDefault);
            }
            set
            {

                Preferences.Default.Set(SMURLSettingKey, value);
            }
        }

        private const string GeneralSettingsKey = "sm_generalsettings";
        private static readonly string GeneralSettingsDefault = string.Empty;

        public static string GeneralSettings
        {
            get
            {
                return Preferences.Default.Get(GeneralSettingsKey, GeneralSettingsDefault);
            }
            set
            {
                Preferences.Default.Set(GeneralSettingsKey, value);
            }
        }

         
        private const string SMUSEPICSettingKey = "sm_usepic";
        /// <summary>
        /// Flag-like settings are stored as text with a default of "False", so callers compare or
        /// parse the string rather than reading a bool.
        /// </summary>
        private static readonly string SMUSEPICSettingDefault = "False";

        public static string SMUSEPIC
        {
            get
            {
                return Preferences.Default.Get(SMUSEPICSettingKey, SMUSEPICSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMUSEPICSettingKey, value);
            }
        }

        private const string SMLastSyncSettingKey = "sm_lastsync";
        private static readonly string SMLastSyncSettingDefault = string.Empty;

        public static string SMLASTSYNC
        {
            get
            {
                return Preferences.Default.Get(SMLastSyncSettingKey, SMLastSyncSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMLastSyncSettingKey, value);
            }
        }

        private const string SMOfflineModeSettingKey = "sm_offlinemodeenabled";
        private static readonly string SMOfflineModeSettingDefault = "False";

        public static string SMOFFLINEMODEENABLED
        {
            get
            {
                return Preferences.Default.Get(SMOfflineModeSettingKey, SMOfflineModeSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMOfflineModeSettingKey, value);
            }
        }
         

        private const string SMMenuModeSettingKey = "sm_menumode";
        /// <summary>
        /// With no saved choice the menu mode reads as "tile".
        /// </summary>
        private static readonly string SMMenuModeSettingKeyDefault = "tile";

        public static string SMMENUMODE
        {
            get
            {
                return Preferences.Default.Get(SMMenuModeSettingKey, SMMenuModeSettingKeyDefault);
            }
            set
            {
                Preferences.Default.Set(SMMenuModeSettingKey, value);
            }
        }

        private const string SMDeptChangeSettingKey = "sm_deptchange";
        private static readonly string SMDeptChangeSettingDefault = "False";

        public static string SMDEPTCHANGE
        {
            get
            {
                return Preferences.Default.Get(SMDeptChangeSettingKey, SMDeptChangeSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMDeptChangeSettingKey, value);
            }
        }


        private const string SMAccrualSummarySettingKey = "sm_accrualsummary";
        private static readonly string SMAccrualSummarySettingDefault = "False";

        public static string SMACCRUALSUMMARY
        {
            get
            {
                return Preferences.Default.Get(SMAccrualSummarySettingKey, SMAccrualSummarySettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMAccrualSummarySettingKey, value);
            }
        }



        private const string SMThemeSettingKey = "sm_theme";
        /// <summary>
        /// With no saved theme the getter returns "Light".
        /// </summary>
        private static readonly string SMThemeSettingDefault = "Light";

        public static string SMTHEME
        {
            get
            {
                return Preferences.Default.Get(SMThemeSettingKey, SMThemeSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMThemeSettingKey, value);
            }
        }


        private const string SMForgotPasswordSettingKey = "sm_forgotpassword";
        private static readonly string SMForgotPasswordSettingDefault = "False";

        public static string SMFORGOTPASSWORD
        {
            get
            {
                return Preferences.Default.Get(SMForgotPasswordSettingKey, SMForgotPasswordSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMForgotPasswordSettingKey, value);
            }
        }

        private const string SMRequeryResourceSettingKey = "sm_requeryresource";
        private static readonly string SMRequeryResourceSettingDefault = "False";

        public static string SMREQUERYRESOURCE
        {
            get
            {
                return Preferences.Default.Get(SMRequeryResourceSettingKey, SMRequeryResourceSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMRequeryResourceSettingKey, value);
            }
        }

        private const string SMRequeryRateSettingKey = "sm_requeryrate";
        private static readonly string SMRequeryRateSettingDefault = "False";

        public static string SMREQUERYRATE
        {
            get
            {
                return Preferences.Default.Get(SMRequeryRateSettingKey, SMRequeryRateSettingDefault);
            }
            set
            {
                Preferences.Default.Set(SMRequeryRateSettingKey, value);
            }
        }

    }


    public static class Conversions
    {
        /// <summary>
        /// Lowercases the whole string, splits it only on single spaces and uppercases the first
        /// character of each piece. For example "hELLO  wORLD" splits into "hello", "" and "world"
        /// and comes back as "Hello  World". Other separators do not start a new word, so
        /// "jean-luc" becomes "Jean-luc". A null argument throws at ToLower.
        /// </summary>
        public static string ToTitleCase(string str)
        {

            string[] stringParts = str.ToLower().Split(' ');
            string retStr = "";

            // The flag puts a space before every piece except the first, which keeps the original
            // spacing, including runs of spaces and leading or trailing ones.
            bool first = true;
            foreach (string part in stringParts)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    retStr += " ";
                }

                // Empty pieces come from adjacent, leading or trailing spaces; skipping them
                // avoids Substring(0, 1) throwing on a zero-length string.
                if (part.Length > 0)
                {
                    retStr += part.Substring(0, 1).ToUpper();
                    retStr += part.Substring(1, part.Length - 1);
                }
            }

            return retStr;
        }
    }
  


    public static class SonicDeviceInfo
    {
        public static string GetLocalIPAddress()
        {
            string localIPAddress = string.Empty;
            try
            {
                IPAddress[] addresslist = Dns.GetHostAddresses(Dns.GetHostName());

                if (addresslist != null && addresslist.Length > 1)
                {
                    localIPAddress = addresslist[1].ToString();
                }

                // Holds the best fallback so far across all interfaces. A DNS-eligible address
                // that is not from DHCP outranks one that is not DNS-eligible, and within each
                // tier the first one found is kept.
                UnicastIPAddressInformation mostSuitableIp = null;

                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var network in networkInterfaces)
                {
                    // Only interfaces that are up and have at least one gateway address are
                    // considered, so disconnected adapters and interfaces with no gateway are
                    // skipped.
                    if (network.OperationalStatus != OperationalStatus.Up)
                        continue;

                    var properties = network.GetIPProperties();

                    if (properties.GatewayAddresses.Count == 0)
                        continue;

                    foreach (var address in properties.UnicastAddresses)
                    {
                        // Only IPv4 addresses are taken; IPv6 entries on the same interface are
                        // ignored.
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;

                        if (IPAddress.IsLoopback(address.Address))
                            continue;

                        if (!address.IsDnsEligible)
                        {
                            // A non-DNS-eligible address is the lowest tier: it is kept only if
                            // nothing has been chosen yet.
                            if (mostSuitableIp == null)
                                mostSuitableIp = address;
                            continue;
                        }

                        // The best IP is the IP got from DHCP server
                        if (address.PrefixOrigin != PrefixOrigin.Dhcp)
                        {
                            // This replaces a lower-tier pick but never an earlier DNS-eligible
                            // one, so the first eligible non-DHCP address stays.
                            if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
                                mostSuitableIp = address;
                            continue;
                        }

                        // The first DNS-eligible, DHCP-assigned IPv4 address ends both loops at
                        // once and is returned without checking the remaining interfaces.
                        return address.Address.ToString();
                    }
                }

                // Reached only when no DHCP address qualified; with no candidate of any tier the
                // result is an empty string.
                localIPAddress = mostSuitableIp != null
                    ? mostSuitableIp.Address.ToString()
                    : "";
            }
            catch (Exception ex)
            {
                // Any exception from DNS lookup or interface enumeration gives an empty string, so
                // callers see failure and "no address" the same way.
                localIPAddress = "";
            }

            return localIPAddress;
        }

        /// <summary>
        /// Returns the name from Dns.GetHostName, or an empty string if that call throws or yields
        /// null.
        /// </summary>
        public static string GetLocalHostName()
        {
            string HostName = string.Empty;
            try
            {
                string hostName = Dns.GetHostName();

                if (hostName != null)
                {
                    HostName = hostName;
                }

            }
            catch (Exception ex)
            {
                HostName = "";
            }

            return HostName;
        }


    }

}
