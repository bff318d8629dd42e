using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TelviTec.FusionView.Utilities;

namespace ConfigureICVRs
{
    //
    // class DeviceDiscovery encapsulates inquiries to cameras and processs responses from them.
    //
    class DeviceDiscovery
    {
        // The next four constants are included for clarity vs their Microsoft-defined values.
        //
        private const int ERROR_BAD_NET_NAME = 67;
        /// <summary>
        /// SendARP returns a Win32 error code, and zero means success; these values are named so
        /// that codes written to the log can be matched against them.
        /// </summary>
        private const int ERROR_GEN_FAILURE = 31;
        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        // SendARP returns the MAC address associated with an IP address.
        //
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        /// <summary>
        /// Raised once for every response that either discoverer reports, which can include repeats
        /// of the same IP and MAC pair.
        /// </summary>
        public delegate void CameraDiscoveredDelegate(string ip, string mac);  // Delegate to notify of camera object discovered.
        public event CameraDiscoveredDelegate EventCameraDiscovered;

        private delegate void SimpleDelegate();

        // a Discovery object encapsulates all the listeners that collectively are needed to find different kinds of cameras.
        // Current kinds of cameras are CYVITIX and Psia.
        //
        private DiscoverCyvitix _discoverCyvitix;
        private DiscoverPsia _discoverPsia;

        /// <summary>
        /// Shared logger instance, so entries from discovery, ARP lookups and IP changes all go to
        /// one place.
        /// </summary>
        private Logger _log = Logger.GetInstance();

        // IpToMac associates a collection of MAC addresses with an IP address
        private Dictionary<string, List<string>> _ipToMac = new Dictionary<string, List<string>>();
        public Dictionary<string, List<string>> IpToMac
        {
            get { return _ipToMac; }
        }

        // A simple Hash set of all the discovered MAC addresses.
        //
        private Dictionary<string, int> _mac = new Dictionary<string, int>();

        // Associates the local IP with the subnet mask in UInt32 so as to use NetworkUtils equality/intersection code.
        private Dictionary<uint, uint> _localIpToMask = new Dictionary<uint, uint>();

        // A logical status of the discovery process combining Cyvitix and Psia results.
        //
        public enum Status
        {
            Init,
            PortInUse,	            // Exception occurred due to failure to open listener port.
            ExceptionOccurred,      // Exception occurred for a different reason: invalid arg, thread state, etc.
            FailedToCreateListener, // Exception occurred due to failure to create the listener.
            OK
        }

        public Status DiscoveryStatus
        {
            // compute the current Discovery Status.

            get
            {
                // When both discoverers agree, that value is returned, including the case where
                // both are OK.
                if (_discoverCyvitix.DiscoveryStatus == _discoverPsia.DiscoveryStatus)
                    return _discoverPsia.DiscoveryStatus;

                // at least one of the discoverers failed
                if (_discoverCyvitix.DiscoveryStatus == Status.OK)   // so we can assume Psia's status is an error status
                    return _discoverPsia.DiscoveryStatus;

                // Reached only when neither status is OK and the two differ; this branch is
                // skipped, so the mixed-error case returns Psia's status.
                if (_discoverPsia.DiscoveryStatus == Status.OK)  // so we can assume Cyvitix's status is an error status
                    return _discoverCyvitix.DiscoveryStatus;

                // Both discoverers failed. Arbitrarily return Psia's status.
                return _discoverPsia.DiscoveryStatus;
            }

            // propagate the status change to all Discovery objects.

            set
            {
                // Both children are given the same value, so reading the status right after a set
                // returns that value.
                _discoverCyvitix.DiscoveryStatus = value;
                _discoverPsia.DiscoveryStatus = value;
            }
        }

        // Obtain error and other (e.g. config file parse) messages from the child discover objects.

        public string Message
        {
            get
            {
                // Returns an empty string when neither child has a message; the PSIA part starts
                // on a new line even when it is the only part.
                string temp = "";

                if (!string.IsNullOrEmpty(_discoverCyvitix.Message))
                {
                    temp += "TelviTec Discovery: ";
                    temp += _discoverCyvitix.Message;
                }

                if (!string.IsNullOrEmpty(_discoverPsia.Message))
                {
                    temp += "\nPSIA Discovery: ";
                    temp += _discoverPsia.Message;
                }

                return temp;
            }
        }

        // typically just sets Form1 MyForm for syncronous processing.
        // Initially I did not this, but want to call:
        //		Form1.InvokeRequired()
        //		Form1.UpdateDisplay() or other methods to show status etc.
        //
        private Form1 _myForm = null;
        public Form1 MyForm
        {
            get { return _myForm; }
            set { _myForm = value; }
        }

        // Provide the IP of our first Local network interface for default display.
        //
        private uint _firstLocalIP = 0;
        /// <summary>
        /// Formats zero when no usable interface was found.
        /// </summary>
        public string FirstLocalIP
        {
            get
            {
                return NetworkUtils.FormatUintIP(_firstLocalIP);
            }
        }

        // Provide the Subnet Mask of our first Local network interface for default display.
        //
        public string FirstLocalMask
        {
            get
            {
                // Returns an empty string when no local IP was found, because the key zero is
                // never added to the map.
                if (_localIpToMask.ContainsKey(_firstLocalIP))
                    return NetworkUtils.FormatUintIP(_localIpToMask[_firstLocalIP]);

                return "";
            }
        }

        // Provide all the local IPs and Masks on their respective network cards for use in
        //  help messages.
        //
        public string AllLocalIPsAndMasksForDisplay
        {
            get
            {
                string temp = "";
                foreach (uint ipAsUint in _localIpToMask.Keys)
                {
                    uint maskAsUint = _localIpToMask[ipAsUint];
                    temp += "\r\n" + NetworkUtils.FormatUintIP(ipAsUint) + " / " + NetworkUtils.FormatUintIP(maskAsUint);
                }

                return temp;
            }
        }

        public DeviceDiscovery()
        {
            NetworkUtils.LogAllInterfaces();

            // Local IPs must be collected before the discoverers are built, because each one
            // receives the first IP and the IP-to-mask map.
            getGoodLocalIPs();
            // Construction still continues with IP zero so that the form can report the failure.
            if (_firstLocalIP == 0)
                _log.Write("Failed to obtain Local IP and Mask");

            // Set UP the Discovery Service for CYVITIX
            //
            _discoverCyvitix = new DiscoverCyvitix(_firstLocalIP, _localIpToMask);
            _discoverCyvitix.EventCyvitixCameraDiscovered += on_EventCameraDiscovered;

            // Instantiate the Discovery Service for Psia
            //
            _discoverPsia = new DiscoverPsia(_firstLocalIP, _localIpToMask);
            _discoverPsia.EventPsiaCameraDiscovered += on_EventCameraDiscovered;
        }

        // Set up to listen first, then send discovery requests
        //
        public void StartDiscovery()
        {
            // Results from the previous run are cleared so that counts and conflict flags reflect
            // only this run.
            _ipToMac.Clear();
            _mac.Clear();

            _discoverCyvitix.StartDiscovery();
            
            _discoverPsia.StartDiscovery();

        }

        public void StopDiscovery()
        {
            _discoverCyvitix.StopDiscovery();

            _discoverPsia.StopDiscovery();
            
            // use the value of DiscoveryStatus to tell
            // whether the discoverers are done exiting.
            //
            for (int i = 0; i < 15; i++)
            {
                // Waits up to 15 seconds, polling once a second, for the status to leave Init.
                // After that it moves on regardless.
                DeviceDiscovery.Status status = this.DiscoveryStatus;

                if (status != DeviceDiscovery.Status.Init)
                    break;

                Thread.Sleep(1000);
            }


			// Call MyForm so it can test its InvokeRequired and setup its display
			//
			_myForm.Invoke(new SimpleDelegate(_myForm.PrepareTable));
        }

        // get the number of camera objects we actually found.
        //
        public int GetCameraCount()
        {
            // Counts distinct MACs, not IPs, so a MAC seen at two IPs counts once.
            return _mac.Count;
        }

        // create a list of all the IP addresses in _ipToMac and their MAC addresses
        // for use in the new table in FormAdmin.
        //
        public List<IpMacData> GetIpMacDataList()
        {
            List<IpMacData> data = new List<IpMacData>();

            foreach (string ip in _ipToMac.Keys)
            {
                List<string> theMacs = _ipToMac[ip];

                bool ipConflict = false;
                // An IP is a conflict only when more than one distinct MAC answered for it; every
                // row for that IP then carries the flag.
                if (theMacs.Count > 1)
                    ipConflict = true;

                foreach (string mac in theMacs)
                {
                    IpMacData ipmd = new IpMacData();
                    ipmd.Ip = ip;
                    ipmd.Mac = mac;
                    ipmd.Conflict = ipConflict;
                    
					data.Add(ipmd);
                }
            }

            return data;
        }

        // IP occupancy is true when an ARP call returns a MAC for a given IP.
        //
        public bool IsIpOccupied(string ip)
        {
            string mac = CallARPtoFindMac(ip);

            // Any SendARP failure, or an IP that does not parse, counts as unoccupied.
            return (mac != "");
        }

        // use ARP to obtain a MAC given and IP address.
        //
        public string CallARPtoFindMac(string ip)
        {
            string returnMac = "";

            uint DestIpAddress = NetworkUtils.GetUintIP(ip);

            _log.Write("CallARPtoFindMac: IP: " + NetworkUtils.FormatUintIP(DestIpAddress));

            // GetUintIP returning zero is treated as a parse failure, so no ARP request is sent.
            if (DestIpAddress != 0)
            {
                UInt32 PhyAddrLen = 6;  // MAC address length
                byte[] pMacAddr = new byte[PhyAddrLen];

                DestIpAddress = Util.Reendian(DestIpAddress);
                int result = SendARP((int)DestIpAddress, 0, pMacAddr, ref PhyAddrLen);

                if (result != 0)
                {
                    _log.Write("SendArp returned " + result);
                }
                else
                {
                    returnMac = NetworkUtils.MakeMac(pMacAddr);
                }
            }

            return returnMac;
        }

        // broadcast a request to add an IP address to the camera with a given MAC address
        //
        public bool AddIpAddress(string mac, string newIP)
        {
            _log.Write("AddIpAddress: MAC: " + mac + ", new IP: " + newIP);

            // Dashes are removed so the MAC matches the dash-free form produced by the later ARP
            // comparison.
            mac = mac.Trim().Replace("-", "");
            _discoverCyvitix.BroadcastAddIpAddress(mac, newIP);

            // Polls ARP once a second for up to 10 seconds while the camera applies the new
            // address.
            for (int i = 0; i < 10; ++i)
            {
                Thread.Sleep(1000);

                if (IsIpOccupied(newIP)) 
                {
                    break;
                }
            }

            // A fresh lookup decides the result, so a timeout and a success are both checked the
            // same way.
            string foundMac = CallARPtoFindMac(newIP);

            if (foundMac == "")
            {
                _log.WriteError("AddIpAddress: Failed to add IP Address " + newIP + " to MAC " + Util.FormatMac(mac));
                MessageBox.Show(_myForm, "Failed to add IP Address " + newIP + " to MAC " + Util.FormatMac(mac));

                return false;
            }

            foundMac = foundMac.Replace("-", "");
            // The comparison is case-sensitive, so the caller's MAC must use the same letter case
            // as MakeMac produces.
            if (foundMac != mac)
            {
                _log.WriteError("AddIpAddress: IP Address " + newIP + " is now occupied by MAC " + Util.FormatMac(foundMac));
                MessageBox.Show(_myForm, "IP Address " + newIP + " is now occupied by MAC " + Util.FormatMac(foundMac) + " and not by MAC " + Util.FormatMac(mac));

                return false;
            }

            _log.Write("AddIpAddress: success.");

            return true;
        }

        // is Routable determines whether the connect made to an IP does not timeout.
        // When a camera has a new IP, we can test to see if it responds due to the IP we just gave it
        // with the Set command prior to calling IsIpOccupied.
        //
        public bool IsRoutable(string ipString, bool useHTTPS, string portString)
        {
            uint ip = NetworkUtils.GetUintIP(ipString);

            // The check is made per local interface, so TestConnection may run once for each
            // interface until one succeeds.
            foreach (uint LocalIP in _localIpToMask.Keys)
            {
                uint mask = _localIpToMask[LocalIP];

                if (NetworkUtils.AreIpAddressesInSubnetMask(LocalIP, ip, mask))
                    return (true);

                // Even If we have no local ip in its subnet we might still be able to talk to it, so test.
                //
                if (NetworkUtils.TestConnection(ipString, useHTTPS, portString))
                    return (true);
            }

            return false;
        }

        // get all the Obsolete IPs for a given MAC to help the user decide whether to keep trying IPs
        // 
        public List<string> GetObsoleteIPsForMac(string theMac, List<string> oldIPs)
        {
            theMac = theMac.Replace("-", "");

            List<string> obsoleteIPs = new List<string>();
			string foundMac;

            foreach (string ip in oldIPs)
            {
                foundMac = CallARPtoFindMac(ip);

                // An ARP failure returns an empty string, which also differs from theMac, so
                // unreachable IPs count as obsolete.
                if (foundMac != theMac)
                {
                    obsoleteIPs.Add(ip);
                }
            }

            return obsoleteIPs;
        }

        // Open a URL to the camera and append the IP and network mask that
        // identifies the appropriate network interface
        // to get there for caching in FVServices.
        //
        public void OpenCamera(string mac, string remoteIpString, bool useHTTPS, string remotePortString)
        {
            _log.Write("OpenCamera: MAC: " + mac + ", IP: " + remoteIpString);

            string URL = "";
            uint remoteIP = NetworkUtils.GetUintIP(remoteIpString);
            uint localIP = findLocalIpRoutableToGivenIP(remoteIP, useHTTPS, remotePortString);

            // Zero means no local interface matched by subnet and no connection test succeeded.
            if (localIP == 0)
            {
                _log.WriteError("OpenCamera: failed to rout from any of local IPs to " + remoteIpString);
                return;
            }

            uint localMask = _localIpToMask[localIP];
            mac = mac.Replace("-", "");

            // Must be FormConfig with IP and subnet Mask string use in FVServices.
            //
            string protocol = "http://";
            if (useHTTPS)
                protocol = "https://";

            URL = protocol + remoteIpString;
            if (!String.IsNullOrEmpty(remotePortString))
                URL += ":" + remotePortString;

            // The mask of the chosen local interface is passed as sn, so the page can cache which
            // interface reaches the camera.
            URL += "/?p=com.telvitec.fusion.camerawebapi.ui.pages.SettingsConfigurationPage&ip=";
            URL += remoteIpString;
            URL += "&sn=" + NetworkUtils.FormatUintIP(localMask);
            _log.Write("OpenCamera: now will open URL: " + URL);

            System.Diagnostics.Process ModifyCameraConfiguration = new System.Diagnostics.Process();
            // With UseShellExecute set, the URL opens in the default browser.
            ModifyCameraConfiguration.StartInfo.FileName = URL;
            ModifyCameraConfiguration.StartInfo.UseShellExecute = true;
            ModifyCameraConfiguration.Start();
        }

        // Iteratively obtain network IP and subnet mask pairs for use in determining routability.
        //
        private void getGoodLocalIPs()
        {
            _localIpToMask.Clear();
            _firstLocalIP = 0;

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkCard in adapters)
            {
                // Only interfaces that are up and not loopback are used, and only IPv4 addresses
                // that have a mask.
                if ((networkCard.OperationalStatus == OperationalStatus.Up) &&
                     (networkCard.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    foreach (UnicastIPAddressInformation info in networkCard.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                            !IPAddress.IsLoopback(info.Address) &&
                            info.IPv4Mask != null)
                        {
                            byte[] b = info.Address.GetAddressBytes();
                            uint localIP = NetworkUtils.GetUintIP(b);

                            b = info.IPv4Mask.GetAddressBytes();
                            uint localMask = NetworkUtils.GetUintIP(b);

                            // The map is keyed by IP, so a duplicate address on a second adapter
                            // overwrites the earlier mask.
                            _localIpToMask[localIP] = localMask;

                            // The first qualifying address in adapter enumeration order becomes
                            // the default shown on the form.
                            if (_firstLocalIP == 0)
                            {
                                _firstLocalIP = localIP;
                            }
                        }
                    }
                }
            }
        }

        // add ip with mac to the dictionaries.
        //
        private void addIpMacData(string ip, string mac)
        {
            // _mac is used as a set, so the value 1 has no meaning beyond marking the MAC as
            // present.
            _mac[mac] = 1;

            if (_ipToMac.ContainsKey(ip))
            {
                // Whenever the test for a partial response is valid
                // we grab whatever list we have for the given IP and
                // add it if the MAC is not already in the list.
                //
                List<string> theMacs = _ipToMac[ip];

                // Repeated responses from the same camera do not add a second entry, so a
                // duplicate MAC at one IP does not raise a false conflict.
                if (!theMacs.Contains(mac))
                {
                    theMacs.Add(mac);
                    _ipToMac[ip] = theMacs;
                }
            }
            else
            {
                List<string> theMacs = new List<string>();
                theMacs.Add(mac);
                _ipToMac.Add(ip, theMacs);
            }
        }

        // We need to FIRST choose which of our net interface IPs we will try to use because we need to know
        // the net mask to give the camera, and 
        // SECOND do a rout to it as each camera cards usually has 2 IPs and only one for them will work and
        // sometimes multiple net interfaces are okay, but you can't know which will work based the results
        // of static methods like GetHostByName() or Dns.GetHost (or ping.)
        //
        // You must rerun the SAME rout commands that will give you the same results whether it works or
        // not (so you always get an answer) AND by testing browser connection for raw route information,
        // determine which of our local routes will work when we stuff an IP into the camera. 
        //
        private uint findLocalIpRoutableToGivenIP(uint remoteIP, bool useHTTPS, string remotePortString)
        {
            // A local IP that shares the subnet is preferred; otherwise the first local IP in the map
            // that passes the connection test is returned. Its mask is then used in the URL.
            foreach (uint LocalIP in _localIpToMask.Keys)
            {
                uint mask = _localIpToMask[LocalIP];

                if (NetworkUtils.AreIpAddressesInSubnetMask(LocalIP, remoteIP, mask))
                    return (LocalIP);
            }

            foreach (uint LocalIP in _localIpToMask.Keys)
            {
                // Even If we have no local ip in its subnet we might still be able to talk to it, so test.
                //
                string remoteIpString = NetworkUtils.FormatUintIP(remoteIP);

                if (NetworkUtils.TestConnection(remoteIpString, useHTTPS, remotePortString))
                    return (LocalIP);
            }

            return (0);
        }

        /// <summary>
        /// The maps are updated before subscribers are notified, so handlers already see the new
        /// entry.
        /// </summary>
        private void on_EventCameraDiscovered(string ip, string mac)
        {
            addIpMacData(ip, mac);

            if (EventCameraDiscovered != null)
                EventCameraDiscovered(ip, mac);
        }
    }

    //
    // end class DeviceDiscovery
    //
}
