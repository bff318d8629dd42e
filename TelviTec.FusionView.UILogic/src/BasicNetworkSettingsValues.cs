/*
 * Collects the basic network settings of one or more devices into one instance and compares an
 * edited copy against it. InitFromSettings fills an instance from one device's settings, turning
 * the yes/no texts into bool? and the authentication name into a number. IntesectWith folds a
 * second instance into this one, so a value that differs between them becomes unknown.
 * CalculateChanges on the edited copy sets the Changed flags against the shared values, and
 * HaveChanged is true when any flag is set.
 */
using TelviTec.FusionView.Resources;
using TelviTec.WebServiceProxy;

namespace TelviTec.FusionView.UILogic
{
    /// <summary>
    /// The basic network values of one or more devices as the maintenance page edits them. A value
    /// that the devices don't share is null (yes/no values), "" (text) or -1 (Authentication);
    /// CalculateChanges marks each value that differs from the shared one. As the edit page reads
    /// its controls, UseStaticIP stays false while DHCP is chosen, and Authentication -1 while
    /// neither Basic nor Digest is.
    /// </summary>
    public class BasicNetworkSettingsValues
    {
        /// <summary>
        /// A new instance starts with UseStaticIP false, Authentication -1 and every other value
        /// null; CalculateChanges compares against exactly these when it is given no original.
        /// </summary>
        public bool? UseStaticIP = false;
        public string IPAddress;
        public string SubnetMask;
        public string DefaultRouter;
        public bool? UseDHCPForDNS;
        public string PrimaryDns;
        public string SecondaryDns;
        public string HostName;
        public string WebPort;
        public string HttpPort;
        public string HttpsPort;
        public string RtspPort;
        public string ControlPort;
        public string AudioPort;
        public bool? HttpsEnabled;
        public int Authentication = -1;

        /// <summary>
        /// HaveChanged ORs together the flags that CalculateChanges sets; no flag exists for
        /// HttpPort or HttpsPort.
        /// </summary>
        public bool UseStaticIPChanged;
        public bool IPAddressChanged;
        public bool SubnetMaskChanged;
        public bool DefaultRouterChanged;
        public bool UseDHCPForDNSChanged;
        public bool PrimaryDnsChanged;
        public bool SecondaryDnsChanged;
        public bool HostNameChanged;
        public bool WebPortChanged;
        public bool RtspPortChanged;
        public bool ControlPortChanged;
        public bool AudioPortChanged;
        public bool HttpsEnabledChanged;
        public bool AuthenticationChanged;

        public bool HaveChanged
        {
            get
            {
                return UseStaticIPChanged || IPAddressChanged || SubnetMaskChanged || DefaultRouterChanged ||
                    UseDHCPForDNSChanged || PrimaryDnsChanged || SecondaryDnsChanged || HostNameChanged ||
                    WebPortChanged || RtspPortChanged || ControlPortChanged || AudioPortChanged ||
                    HttpsEnabledChanged || AuthenticationChanged;
            }
        }

        public void InitFromSettings(MaintenanceBasicNetworkSettings settings)
        {
            // yesNo returns null for any text other than the localized Yes or No, so a missing or
            // unexpected value reads as not shared.
            UseStaticIP = yesNo(settings.UseStaticIP);
            IPAddress = settings.IPAddress;
            SubnetMask = settings.SubnetMask;
            DefaultRouter = settings.DefaultRouter;
            UseDHCPForDNS = yesNo(settings.UseDHCPForDNS);
            PrimaryDns = settings.PrimaryDns;
            SecondaryDns = settings.SecondaryDns;
            HostName = settings.HostName;
            WebPort = settings.WebPort;
            HttpPort = settings.HttpPort;
            HttpsPort = settings.HttpsPort;
            RtspPort = settings.RtspPort;
            ControlPort = settings.ControlPort;
            AudioPort = settings.AudioPort;
            HttpsEnabled = yesNo(settings.HttpsEnabled);
            // Any text other than the localized Digest gives 0, so a freshly read instance never
            // holds -1; only IntesectWith produces it.
            Authentication = settings.Authentication == UIText.Get("Digest") ? 1 : 0;
        }

        /// <summary>
        /// Keeps only what this and other share; camera names the device other was read from.
        /// </summary>
        public void IntesectWith(BasicNetworkSettingsValues other, UICamera camera)
        {
            // Lifted comparison on bool?: true against null counts as different, so an unknown
            // value stays null whichever device comes next; null against null keeps null.
            if (UseStaticIP != other.UseStaticIP) UseStaticIP = null;
            if (UseDHCPForDNS != other.UseDHCPForDNS) UseDHCPForDNS = null;
            if (HttpsEnabled != other.HttpsEnabled) HttpsEnabled = null;
            if (Authentication != other.Authentication) Authentication = -1;
            IPAddress = common(IPAddress, other.IPAddress);
            SubnetMask = common(SubnetMask, other.SubnetMask);
            DefaultRouter = common(DefaultRouter, other.DefaultRouter);
            PrimaryDns = common(PrimaryDns, other.PrimaryDns);
            SecondaryDns = common(SecondaryDns, other.SecondaryDns);
            HostName = common(HostName, other.HostName);
            WebPort = common(WebPort, other.WebPort);
            HttpPort = common(HttpPort, other.HttpPort);
            HttpsPort = common(HttpsPort, other.HttpsPort);
            RtspPort = common(RtspPort, other.RtspPort);
            ControlPort = common(ControlPort, other.ControlPort);
            AudioPort = common(AudioPort, other.AudioPort);
        }

        /// <summary>
        /// Marks each value of this (the edited one) that differs from original.
        /// </summary>
        public void CalculateChanges(BasicNetworkSettingsValues original)
        {
            // With no original, the comparison is against the defaults. An edited "" address
            // differs from the default null and is marked changed. UseStaticIP false matches the
            // default false and is not marked.
            if (original == null)
            {
                original = new BasicNetworkSettingsValues();
            }
            // Lifted != on bool?: null against false is a change, so settling a mixed value counts
            // even when it matches one device.
            UseStaticIPChanged = UseStaticIP != original.UseStaticIP;
            // String != compares the contents, not the references; null and "" differ.
            IPAddressChanged = IPAddress != original.IPAddress;
            SubnetMaskChanged = SubnetMask != original.SubnetMask;
            DefaultRouterChanged = DefaultRouter != original.DefaultRouter;
            UseDHCPForDNSChanged = UseDHCPForDNS != original.UseDHCPForDNS;
            PrimaryDnsChanged = PrimaryDns != original.PrimaryDns;
            SecondaryDnsChanged = SecondaryDns != original.SecondaryDns;
            HostNameChanged = HostName != original.HostName;
            WebPortChanged = WebPort != original.WebPort;
            RtspPortChanged = RtspPort != original.RtspPort;
            ControlPortChanged = ControlPort != original.ControlPort;
            AudioPortChanged = AudioPort != original.AudioPort;
            HttpsEnabledChanged = HttpsEnabled != original.HttpsEnabled;
            AuthenticationChanged = Authentication != original.Authentication;
        }

        internal static bool? yesNo(string text)
        {
            // Compared with the localized words, so the settings text must be in the same language
            // as UIText.
            if (text == UIText.Get("Yes"))
                return true;
            if (text == UIText.Get("No"))
                return false;
            return null;
        }

        internal static string common(string mine, string theirs)
        {
            // When both values are null, null is kept rather than "", so two devices without the
            // value still compare equal later.
            return mine == theirs ? mine : "";
        }
    }
}
