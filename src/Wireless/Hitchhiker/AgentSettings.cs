/*
 * Holds one access point's preferences and connection history and finds its XML file from the SSID
 * and BSSID. CreateOrLoadFromFile reads the file through the library serializer when it exists,
 * otherwise starts from the field defaults, then gives the instance its path and turns on
 * AutoSave. Every serialized property follows one pattern: compare, store, then call OnModified,
 * so assigning an equal value raises nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Quanonor.PocketPC.TheLibrary.Xml.Serialization;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Settings and history of one access point, saved with the library serializer in a file of
    /// its own under GlobalSettings.BasePath. Setters call OnModified only when the value changes.
    /// </summary>
    [XmlType()]
    public class AgentSettings : BaseSettings
    {
        #region file related
        /// <summary>
        /// The file is named after the SSID and the BSSID in hex, e.g. "CafeNet_001A2B3C4D5E.config".
        /// Characters other than letters and digits in the SSID become '_'. The loaded instance
        /// saves itself on every change.
        /// </summary>
        public static AgentSettings CreateOrLoadFromFile(string ssid, string bssidHex)
        {
            // E.g. SSID "Cafe Net!" with BSSID 001A2B3C4D5E gives Cafe_Net__001A2B3C4D5E.config;
            // SSIDs that map to the same text and share a BSSID share one file.
            StringBuilder name = new StringBuilder();
            foreach (char c in ssid)
            {
                name.Append(Char.IsLetterOrDigit(c) ? c : '_');
            }
            string fullPath = Path.Combine(GlobalSettings.BasePath, String.Format("{0}_{1}.config", name, bssidHex));

            AgentSettings r;
            if (File.Exists(fullPath))
            {
                // A file that is not well-formed ends in XmlException and falls back to defaults;
                // exceptions from parsing a value, such as FormatException, are not caught here
                // and reach the caller.
                XmlReader reader = new XmlTextReader(fullPath);
                try
                {
                    XmlSerializer s = new XmlSerializer();
                    r = (AgentSettings)s.Deserialize(reader, typeof(AgentSettings));
                }
                catch (XmlException)
                {
                    r = new AgentSettings();
                }
                finally
                {
                    // Closes the reader on every path, including when Deserialize throws.
                    reader.Close();
                }
            }
            else
            {
                r = new AgentSettings();
            }
            // Path and AutoSave are set only after loading, so the setter calls Deserialize makes
            // while filling the object all happen before AutoSave is on.
            r.SetFullPath(fullPath);
            r.AutoSave = true;
            return r;
        }
        #endregion

        [XmlElement()]
        public Priority Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                if (_priority != value)
                {
                    _priority = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public bool IsIgnored
        {
            get
            {
                return _isIgnored;
            }
            set
            {
                if (_isIgnored != value)
                {
                    _isIgnored = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public bool EnableDhcp
        {
            get
            {
                return _enableDhcp;
            }
            set
            {
                if (_enableDhcp != value)
                {
                    _enableDhcp = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        #region history
        [XmlElement()]
        public int NumberOfSuccessfulConnections
        {
            get
            {
                return _numberOfSuccessfulConnections;
            }
            set
            {
                if (_numberOfSuccessfulConnections != value)
                {
                    _numberOfSuccessfulConnections = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public int NumberOfFailedConnections
        {
            get
            {
                return _numberOfFailedConnections;
            }
            set
            {
                if (_numberOfFailedConnections != value)
                {
                    _numberOfFailedConnections = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public DateTime LastConnect
        {
            get
            {
                return _lastConnect;
            }
            set
            {
                // DateTime equality compares ticks only, so a value differing just in Kind counts
                // as unchanged and is not stored.
                if (_lastConnect != value)
                {
                    _lastConnect = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public DateTime LastSeen
        {
            get
            {
                return _lastSeen;
            }
            set
            {
                if (_lastSeen != value)
                {
                    _lastSeen = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public string LastIPAddress
        {
            get
            {
                return _lastIPAddress;
            }
            set
            {
                // Strings compare by content; null and empty differ, and a null value is skipped
                // by Serialize, so a load leaves the default in place.
                if (_lastIPAddress != value)
                {
                    _lastIPAddress = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }

        [XmlElement()]
        public IPAddressScope LastIPAddressScope
        {
            get
            {
                return _lastIPAddressScope;
            }
            set
            {
                if (_lastIPAddressScope != value)
                {
                    _lastIPAddressScope = value;
                    OnModified(EventArgs.Empty);
                }
            }
        }
        #endregion history

        #region fields
        /// <summary>
        /// These initializers give a new instance its values, and a load keeps them for elements
        /// missing from the file.
        /// </summary>
        private Priority _priority = Priority.Normal;
        private bool _isIgnored = false;
        private bool _enableDhcp = true;
        private int _numberOfSuccessfulConnections;
        private int _numberOfFailedConnections;
        /// <summary>
        /// DateTime.MinValue is written as 0001-01-01T00:00:00 and read back as the same
        /// unspecified value.
        /// </summary>
        private DateTime _lastConnect = DateTime.MinValue;
        private DateTime _lastSeen = DateTime.MinValue;
        /// <summary>
        /// The empty string is written as an empty element and read back as empty.
        /// </summary>
        private string _lastIPAddress = string.Empty;
        private IPAddressScope _lastIPAddressScope = IPAddressScope.Unknown;
        #endregion
    }
}
