/*
 * Holds the program-wide settings as XML-serialized properties, and each scalar setter calls
 * OnModified only when the value actually changes, while the array setters call it on every
 * assignment. Default lazily builds one shared instance through CreateOrLoadFromFile. That method
 * makes sure the folder exists, deserializes the file, or falls back to a fresh instance whose
 * field initializers give the defaults. It then sets the base-class path and AutoSave, upgrades
 * old default values according to Version, and calls Save. IsTrusted and AddToTrustedNetworks read
 * and extend the trusted SSID list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Quanonor.PocketPC.TheLibrary.Xml.Serialization;
using Quanonor.PocketPC.TheLibrary;
#pragma warning disable 1591

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    [XmlType()]
    public class OldGlobalSettings : BaseSettings
    {
        /// <summary>
        /// Empty because the field initializers supply every default; CreateOrLoadFromFile uses
        /// this both when no file exists and when the file is not valid XML.
        /// </summary>
        public OldGlobalSettings()
        {
        }

        /// <summary>
        /// Records which upgrade steps in CreateOrLoadFromFile have run. A fresh instance starts at
        /// 0, so it goes through every step before being stamped 3.
        /// </summary>
        [XmlElement()]
        public int Version
        {
            get
            {
                return _version;
            }
            set
            {
                // Compare-then-assign: assigning the current value again raises no OnModified. The
                // scalar properties below follow the same pattern.
                if (_version != value)
                {
                    _version = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
        #region target web server

        [XmlElement()]
        public string TargetWebServer
        {
            get
            {
                return this.TargetWebServerUri.ToString();
            }
            set
            {
                if (value.IndexOf("://") < 0)
                {
                    value = "http://" + value;
                }
                this.TargetWebServerUri = new Uri(value);
            }
        }

        public Uri TargetWebServerUri
        {
            get
            {
                return _targetWebServerUri;
            }
            set
            {
                // Uri overloads != to compare by value, so assigning an equivalent Uri object does
                // not raise OnModified.
                if (_targetWebServerUri != value)
                {
                    _targetWebServerUri = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
        #endregion

        /// <summary>
        /// The getter hands out a Clone, so editing the returned array changes neither the settings
        /// nor raises OnModified; to change the list, assign a new array. The setter keeps the
        /// passed array itself, raises OnModified even for identical contents, and the stored array
        /// must stay non-null because the getter clones it.
        /// </summary>
        [XmlArray(), XmlArrayItem("Domain", typeof(string))]
        
        public string[] AcceptableRedirectedDomainsRegex
        {
            get
            {
                return (string[])_acceptableRedirectedDomainsRegex.Clone();
            }
            set
            {
                _acceptableRedirectedDomainsRegex = value;
                OnModified(EventArgs.Empty);
            }
        }

        #region abort interval

        [XmlElement()]
        public TimeSpan AbortAssociationInterval
        {
            get
            {
                return _abortAssociationInterval;
            }
            set
            {
                // TimeSpan comparison is by tick count, so 8 seconds assigned as 8000 milliseconds
                // counts as unchanged.
                if (_abortAssociationInterval != value)
                {
                    _abortAssociationInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public TimeSpan AbortAuthenticationInterval
        {
            get
            {
                return _abortAuthenticationInterval;
            }
            set
            {
                if (_abortAuthenticationInterval != value)
                {
                    _abortAuthenticationInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public TimeSpan AbortDhcpInterval
        {
            get
            {
                return _abortDhcpInterval;
            }
            set
            {
                if (_abortDhcpInterval != value)
                {
                    _abortDhcpInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
        [XmlElement()]
        public TimeSpan AbortPreparationInterval
        {
            get
            {
                return _abortPreparationInterval;
            }
            set
            {
                if (_abortPreparationInterval != value)
                {
                    _abortPreparationInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public bool TreatRedirectedConnectionAsFailure
        {
            get
            {
                return _treatRedirectedConnectionAsFailure;
            }
            set
            {
                if (_treatRedirectedConnectionAsFailure != value)
                {
                    _treatRedirectedConnectionAsFailure = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }


        [XmlElement()]
        public bool IgnoreWeakAccessPoint
        {
            get
            {
                return _ignoreWeakAccessPoint;
            }
            set
            {
                if (_ignoreWeakAccessPoint != value)
                {
                    _ignoreWeakAccessPoint = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }


        #endregion

        #region interval
        [XmlElement()]
        public TimeSpan RemoveVanishedAgentInterval
        {
            get
            {
                return _removeVanishedAgentInterval;
            }
            set
            {
                if (_removeVanishedAgentInterval != value)
                {
                    _removeVanishedAgentInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public TimeSpan ScanInterval
        {
            get
            {
                return _scanInterval;
            }
            set
            {
                if (_scanInterval != value)
                {
                    _scanInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #endregion

        #region showSomeDialogBox

        [XmlElement()]
        public bool ShowDisclaimer
        {
            get
            {
                return _showDisclaimer;
            }
            set
            {
                if (_showDisclaimer != value)
                {
                    _showDisclaimer = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public bool AutoConnectOnStartup
        {
            get
            {
                return _autoConnectOnStartup;
            }
            set
            {
                if (_autoConnectOnStartup != value)
                {
                    _autoConnectOnStartup = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }



        [XmlElement()]
        public bool ShowConnectedBox
        {
            get
            {
                return _showConnectedBox;
            }
            set
            {
                if (_showConnectedBox != value)
                {
                    _showConnectedBox = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }


        [XmlElement()]
        public bool ShowWarningDialogBox
        {
            get
            {
                return _showWarningDialogBox;
            }
            set
            {
                if (_showWarningDialogBox != value)
                {
                    _showWarningDialogBox = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #endregion showSomeDialogBox

        /// <summary>
        /// Same copy-on-read, store-as-given, always-notify behaviour as
        /// AcceptableRedirectedDomainsRegex; the file lists each entry as an "Ssid" element.
        /// </summary>
        [XmlArray(), XmlArrayItem("Ssid", typeof(string))]
        public string[] IgnoredSsids
        {
            get
            {
                return (string[])_ignoreSsids.Clone();
            }
            set
            {
                _ignoreSsids = value;
                OnModified(EventArgs.Empty);
            }
        }

        [XmlElement()]
        public bool KeepBacklightOnWhileConnecting
        {
            get
            {
                return _keepBacklightWhileConnecting;
            }
            set
            {
                if (_keepBacklightWhileConnecting != value)
                {
                    _keepBacklightWhileConnecting = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #region network speed setting

        [XmlElement()]
        public TimeSpan AbortConnectDnsInterval
        {
            get
            {
                return _abortConnectDnsInterval;
            }
            set
            {
                if (_abortConnectDnsInterval != value)
                {
                    _abortConnectDnsInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public TimeSpan AbortConnectWebServerInterval
        {
            get
            {
                return _abortConnectWebServerInterval;
            }
            set
            {
                if (_abortConnectWebServerInterval != value)
                {
                    _abortConnectWebServerInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public TimeSpan AbortSendRequestToWebServerInterval
        {
            get
            {
                return _abortSendRequestToWebServerInterval;
            }
            set
            {
                if (_abortSendRequestToWebServerInterval != value)
                {
                    _abortSendRequestToWebServerInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public TimeSpan AbortReceiveResponseFromWebServerInterval
        {
            get
            {
                return _abortReceiveResponseFromWebServerInterval;
            }
            set
            {
                if (_abortReceiveResponseFromWebServerInterval != value)
                {
                    _abortReceiveResponseFromWebServerInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #endregion network speed setting

        #region broadcast background event

        [XmlElement()]
        public string LastAdapterName
        {
            get
            {
                return _lastAdapterName;
            }
            set
            {
                // String != compares contents, so an equal but distinct string does not raise
                // OnModified.
                if (_lastAdapterName != value)
                {
                    _lastAdapterName = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
        #endregion broadcast background event

        #region wireless lan power control

        [XmlElement()]
        public bool ControlWirelessLanPower
        {
            get { return _controlWirelessLanPower; }
            set
            {
                if (_controlWirelessLanPower != value)
                {
                    _controlWirelessLanPower = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
        #endregion wireless lan power control

        #region boost priority 
        [XmlElement()]
        public TimeSpan BoostPriorityInterval
        {
            get
            {
                return _boostPriorityInterval;
            }
            set
            {
                if (_boostPriorityInterval != value)
                {
                    _boostPriorityInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #endregion boost priority

        #region trusted network
        /// <summary>
        /// The file uses the names "AllowedNetworks" and "Ssid", not the property name, so renaming
        /// the property leaves the file format as it is.
        /// </summary>
        [XmlArray("AllowedNetworks"), XmlArrayItem("Ssid", typeof(string))]
        public string[] TrustedNetworks
        {
            get
            {
                return (string[])_trustedNetworks.Clone();
            }
            set
            {
                _trustedNetworks = value;
                OnModified(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Stored under "EnableAllowedNetworks"; the property name does not appear in the file.
        /// </summary>
        [XmlElement("EnableAllowedNetworks")]
        public bool AllowTrustedNetworksOnly
        {
            get
            {
                return _allowTrustedNetworksOnly;
            }
            set
            {
                if (_allowTrustedNetworksOnly != value)
                {
                    _allowTrustedNetworksOnly = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #endregion trusted network

        [XmlElement()]
        public string UserAgent
        {
            get
            {
                return _userAgent;
            }
            set
            {
                if (_userAgent != value)
                {
                    _userAgent = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }


        [XmlElement()]
        public TimeSpan WasConnectedInterval
        {
            get
            {
                return _wasConnectedInterval;
            }
            set
            {
                if (_wasConnectedInterval != value)
                {
                    _wasConnectedInterval = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #region file related
        /// <summary>
        /// Combined with BasePath by Default and Exists; CreateOrLoadFromFile accepts other names
        /// too.
        /// </summary>
        private static readonly string FileName = "Hitchhiker.config";

        public static string BasePath
        {
            get
            {

                // Rooted path without a drive letter; Path.Combine appends the file name to it.
                return @"\My Documents\Hitchhiker";
            }
        }


        /// <summary>
        /// The first read does all the file work (it may create the folder, read, upgrade and
        /// save); later reads return the cached instance without touching the file.
        /// </summary>
        public static OldGlobalSettings Default
        {
            get
            {
                if (_default == null)
                {
                    _default = CreateOrLoadFromFile(FileName);
                }
                return _default;
            }
        }

        /// <summary>
        /// Only checks for the default file and creates nothing, unlike Default, which creates the
        /// folder.
        /// </summary>
        public static bool Exists
        {
            get
            {
                string path = Path.Combine(BasePath, FileName);
                return File.Exists(path);
            }
        }

        /// <summary>
        /// fileName is relative to BasePath; if it is rooted, Path.Combine returns it unchanged and
        /// BasePath is ignored.
        /// </summary>
        public static OldGlobalSettings CreateOrLoadFromFile(string fileName)
        {
            string fullPath = Path.Combine(BasePath, fileName);
            string dir = Path.GetDirectoryName(fullPath);
            // Created up front, so the later Save has a folder to write into even on first run.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            OldGlobalSettings r;
            if (File.Exists(fullPath))
            {
                XmlReader reader = new XmlTextReader(fullPath);
                try
                {
                    XmlSerializer s = new XmlSerializer();
                    // The cast assumes the file's root deserializes to this type.
                    r = (OldGlobalSettings)s.Deserialize(reader, typeof(OldGlobalSettings));
                }
                catch (XmlException)
                {
                    // Only malformed XML is absorbed and turned into defaults. Other exception
                    // types propagate, and the finally still closes the reader.
                    r = new OldGlobalSettings();
                }
                finally
                {
                    reader.Close();
                }

            }
            else
            {
                r = new OldGlobalSettings();
            }
            // Path and AutoSave are set before the upgrade steps, so the OnModified calls those
            // setters raise happen with AutoSave already on.
            r.SetFullPath(fullPath);
            r.AutoSave = true;
            #region update version

            // Each old version runs its own step and every later one, and then Version is set to
            // 3. A value is replaced only if it still equals the old default, so a value the user
            // changed is kept.
            if (r.Version == 0)
            {
                // Exact match on the old 5-second default. A fresh instance also holds 5 seconds
                // (see _removeVanishedAgentInterval), so a first run ends at 10 seconds.
                if (r.RemoveVanishedAgentInterval.TotalSeconds == 5)
                {
                    r.RemoveVanishedAgentInterval = TimeSpan.FromSeconds(10);
                }
            }
            if (r.Version <= 1)
            {
                // A fresh instance already has 12 seconds here, so this only changes loaded files
                // that still carry 8.
                if (r.AbortConnectDnsInterval.TotalSeconds == 8)
                {
                    r.AbortConnectDnsInterval = TimeSpan.FromSeconds(12);
                }
            }
            if (r.Version <= 2)
            {
                if (r.TargetWebServer == "http://www.google.com/")
                {
                    r.TargetWebServerUri = new Uri("http://www.google.com/pda");
                }
            }
            // Stamped last, so a later load with Version 3 skips all three steps.
            r.Version = 3;
            #endregion update version
            // Called on every path, including a brand-new instance and one rebuilt after an
            // XmlException.
            r.Save();
            return r;
        }
        #endregion
        /// <summary>
        /// check it is in trusted network
        /// </summary>
        public bool IsTrusted(WlanAgent agent)
        {
            // Exact, case-sensitive match of agent.Config.Ssid against each entry; an empty list
            // returns false. agent.Config must be non-null.
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            // The getter clones once for the loop, so the array cannot change during iteration.
            foreach (string candidate in TrustedNetworks)
            {
                if (candidate == agent.Config.Ssid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the agent's SSID to the allowed networks.
        /// </summary>
        public void AddToTrustedNetworks(WlanAgent agent)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }
            // Builds a copy of the current list plus the new SSID and assigns it once, so
            // OnModified fires once per call. There is no duplicate check: adding the same SSID
            // twice stores two entries, and IsTrusted still returns true.
            List<string> networkList = new List<string>();
            if (TrustedNetworks != null)
            {
                networkList.AddRange(TrustedNetworks);
            }
            networkList.Add(agent.Config.Ssid);
            TrustedNetworks = networkList.ToArray();
        }



        #region fields
        /// <summary>
        /// Cache behind Default; null until the first read.
        /// </summary>
        private static OldGlobalSettings _default;
        
        private int _version;

        private bool _showDisclaimer = true;
        private bool _autoConnectOnStartup = true;

        private TimeSpan _abortAssociationInterval = TimeSpan.FromSeconds(8);
        private TimeSpan _abortAuthenticationInterval = TimeSpan.FromSeconds(5);
        private TimeSpan _abortDhcpInterval = TimeSpan.FromSeconds(15);
        private TimeSpan _abortPreparationInterval = TimeSpan.FromSeconds(10);
        
        /// <summary>
        /// Already the value the Version 1 upgrade writes, so that step leaves a fresh instance
        /// alone.
        /// </summary>
        private TimeSpan _abortConnectDnsInterval = TimeSpan.FromSeconds(12);
        private TimeSpan _abortConnectWebServerInterval = TimeSpan.FromSeconds(8);
        private TimeSpan _abortSendRequestToWebServerInterval = TimeSpan.FromSeconds(8);
        private TimeSpan _abortReceiveResponseFromWebServerInterval = TimeSpan.FromSeconds(8);
        private TimeSpan _boostPriorityInterval = TimeSpan.FromSeconds(5);
        private TimeSpan _wasConnectedInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Equals the old value the Version 0 upgrade replaces, so a new instance leaves
        /// CreateOrLoadFromFile with 10 seconds, not 5.
        /// </summary>
        private TimeSpan _removeVanishedAgentInterval = TimeSpan.FromSeconds(5);
        

        private TimeSpan _scanInterval = TimeSpan.FromSeconds(5);



        /// <summary>
        /// Regular expression anchored only at the start (\A): zero or more dot-terminated labels,
        /// "google" in any letter case, then a dot and word characters. "mail.google.com" matches,
        /// and so does any text that merely begins that way.
        /// </summary>
        private string[] _acceptableRedirectedDomainsRegex = new string[] { @"\A([\w-]+\.)*(?i:google)\.\w+" };
        
        private bool _ignoreWeakAccessPoint = true;
        
        
        /// <summary>
        /// Same URI the Version 2 upgrade writes, so that step leaves a fresh instance alone.
        /// </summary>
        private Uri _targetWebServerUri = new Uri("http://www.google.com/pda");
        private bool _treatRedirectedConnectionAsFailure = true;
        private bool _showConnectedBox = true;
        private bool _showWarningDialogBox = true;
        /// <summary>
        /// Empty rather than null, so the cloning getter works on a fresh instance.
        /// </summary>
        private string[] _ignoreSsids = new string[] { };
        private bool _keepBacklightWhileConnecting = true;
        private string _lastAdapterName = string.Empty;
        private bool _controlWirelessLanPower = false;
        
        
        /// <summary>
        /// Empty rather than null for the same reason. It also means IsTrusted returns false for
        /// every agent until an SSID is added.
        /// </summary>
        private string[] _trustedNetworks = new string[] { };
        private bool _allowTrustedNetworksOnly = false;
        
        private string _userAgent = @"Mozilla/4.0 (compatible; MSIE 4.01; Windows CE; PPC; 240x320)";


        #endregion
    }
}
