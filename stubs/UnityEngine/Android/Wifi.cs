// Stands in for android.net.wifi.WifiManager with its ScanResult, WifiInfo, WifiConfiguration (and java.util.BitSet),
// and the java.util.List of scan results. The networks in reach are the lines of PHONE_ROOT/wifi.txt,
// `ssid|capabilities|level|password|current` (README "The phone"); the phone starts joined to the one marked current.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.AndroidJava
{
    [JavaClass("android.net.wifi.WifiManager")]
    internal class WifiManager
    {
        const int WIFI_STATE_DISABLED = 1, WIFI_STATE_ENABLED = 3;
        bool enabled = true;
        List<ScanResult> inReach;
        readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();
        int currentId = -1;

        public WifiManager()
        {
            inReach = ReadNetworks(out ScanResult joined);
            if (joined != null)
                currentId = addNetwork(new WifiConfiguration { SSID = "\"" + joined.SSID + "\"" });
        }

        static List<ScanResult> ReadNetworks(out ScanResult joined)
        {
            List<ScanResult> networks = new List<ScanResult>();
            joined = null;
            string file = Path.Combine(Phone.Root, "wifi.txt");
            if (!File.Exists(file)) return networks;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('|');
                if (f.Length < 4 || line.StartsWith("#")) continue;
                ScanResult network = new ScanResult { SSID = f[0], capabilities = f[1], level = int.Parse(f[2]), password = f[3] };
                networks.Add(network);
                if (f.Length > 4 && f[4].Trim() == "current") joined = network;
            }
            return networks;
        }

        public int getWifiState()
        {
            return enabled ? WIFI_STATE_ENABLED : WIFI_STATE_DISABLED;
        }

        public bool isWifiEnabled()
        {
            return enabled;
        }

        public bool setWifiEnabled(bool on)
        {
            // Takes effect at once; on Android the state first passes through WIFI_STATE_DISABLING
            // or ENABLING, which getWifiState here never reports.
            enabled = on;
            if (!on) currentId = -1;
            return true;
        }

        public bool startScan()
        {
            // Reads the results at once; Android scans in the background and announces them with
            // the SCAN_RESULTS_AVAILABLE_ACTION broadcast.
            if (enabled) Refresh();
            return enabled;
        }

        // Reads the networks in reach again; the current one gone out of reach (its line left wifi.txt: the camera
        // turned off) drops the phone, as Android does.
        void Refresh()
        {
            inReach = ReadNetworks(out _);
            WifiConfiguration current = configured.Find(c => c.networkId == currentId);
            if (current != null && !inReach.Exists(n => "\"" + n.SSID + "\"" == current.SSID))
            {
                Debug.Log("Wi-Fi: lost " + current.SSID);
                currentId = -1;
            }
        }

        public JavaList getScanResults()
        {
            return new JavaList(enabled ? inReach : new List<ScanResult>());
        }

        // Android's bars: -100 dBm and below is 0, -55 and above is the top one, linear between.
        public static int calculateSignalLevel(int rssi, int numLevels)
        {
            if (rssi <= -100) return 0;
            if (rssi >= -55) return numLevels - 1;
            return (rssi + 100) * (numLevels - 1) / 45;
        }

        public WifiInfo getConnectionInfo()
        {
            Refresh();
            WifiConfiguration current = configured.Find(c => c.networkId == currentId);
            return new WifiInfo(current == null ? "<unknown ssid>" : current.SSID, currentId);
        }

        public int addNetwork(WifiConfiguration config)
        {
            // Ids are list positions 0, 1, 2 and so on, and nothing is refused; Android's
            // addNetwork returns -1 when it fails.
            config.networkId = configured.Count;
            configured.Add(config);
            return config.networkId;
        }

        // Joins when the network is in reach and open, or the configuration holds its password.
        public bool enableNetwork(int netId, bool attemptConnect)
        {
            WifiConfiguration config = configured.Find(c => c.networkId == netId);
            if (config == null) return false;
            if (!attemptConnect) return true;
            string ssid = config.SSID.Trim('"');
            ScanResult network = inReach.Find(n => n.SSID == ssid);
            bool open = network != null && !network.capabilities.Contains("WEP") && !network.capabilities.Contains("WPA");
            if (network != null && (open || config.preSharedKey == "\"" + network.password + "\""))
            {
                currentId = netId;
                Debug.Log("Wi-Fi: joined " + ssid);
            }
            else
            {
                Debug.Log("Wi-Fi: could not join " + ssid + (network == null ? ": not in reach" : ": authentication failed"));
            }
            return true;
        }

        public bool disableNetwork(int netId)
        {
            if (netId == currentId) currentId = -1;
            return configured.Exists(c => c.networkId == netId);
        }

        public bool disconnect()
        {
            currentId = -1;
            return true;
        }
    }

    [JavaClass("android.net.wifi.ScanResult")]
    internal class ScanResult
    {
        public string SSID, capabilities;
        public int level;
        /// <summary>
        /// Not in Android's ScanResult: the password from wifi.txt that enableNetwork compares with
        /// a configuration's preSharedKey.
        /// </summary>
        internal string password;
    }

    [JavaClass("android.net.wifi.WifiInfo")]
    internal class WifiInfo
    {
        readonly string ssid;
        readonly int networkId;

        public WifiInfo(string ssid, int networkId)
        {
            this.ssid = ssid;
            this.networkId = networkId;
        }

        public string getSSID()
        {
            return ssid;
        }

        public int getNetworkId()
        {
            return networkId;
        }
    }

    // The game fills it through Set<T>.
#pragma warning disable CS0649
    [JavaClass("android.net.wifi.WifiConfiguration")]
    internal class WifiConfiguration
    {
        public string SSID, preSharedKey;
        public bool hiddenSSID;
        public int networkId = -1, status;
        public BitSet allowedAuthAlgorithms = new BitSet(), allowedGroupCiphers = new BitSet(),
            allowedKeyManagement = new BitSet(), allowedPairwiseCiphers = new BitSet(), allowedProtocols = new BitSet();
    }
#pragma warning restore CS0649

    [JavaClass("java.util.BitSet")]
    internal class BitSet
    {
        ulong bits;

        public void clear()
        {
            bits = 0;
        }

        public void set(int index)
        {
            // Holds 64 bits: C# masks the shift count, so index 64 sets bit 0 and -1 sets bit 63,
            // where Java's BitSet grows or throws.
            bits |= 1UL << index;
        }
    }

    [JavaClass("java.util.List")]
    internal class JavaList
    {
        readonly IList items;

        public JavaList(IList items)
        {
            this.items = items;
        }

        public int size()
        {
            return items.Count;
        }

        public object get(int index)
        {
            return items[index];
        }
    }
}
