/*
 * Holds one adapter's TCP/IP settings as raw integers and string arrays, loads them from the
 * registry through GetCurrent and writes them back through Configure. A read fills each field from
 * its registry value or from the matching default. A write deletes any value that is null or
 * equals its default, so only overrides stay stored. Address lists are handled as multi-strings on
 * WM5 devices and as single strings otherwise, and the device type is checked on each read and
 * write. The public properties convert the raw units to bool and TimeSpan for XML serialization.
 */
using System;
using System.Data;
using Microsoft.Win32;
using Quanonor.PocketPC.TheLibrary.Xml.Serialization;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
  /// <summary>
  /// TCP/IP settings of one adapter, read from and written to
  /// HKLM\Comm\&lt;adapter&gt;\Parms\TCPIP, with integers kept in their raw registry units.
  /// </summary>
  [XmlType]
  public class NetworkProfile
  {
    /// <summary>
    /// Each default is used three ways: as the field initializer, as the fallback on read and as
    /// the delete threshold on write, so changing one changes all three.
    /// </summary>
    public const int DefaultAutoConfigure = 1;
    /// <summary>
    /// Measured in seconds, so 300 is five minutes.
    /// </summary>
    public const int DefaultAutoInterval = 300;
    /// <summary>
    /// A new profile holds copies of these array defaults, so changing one of its elements leaves
    /// the defaults as they are.
    /// </summary>
    public static string[] DefaultAutoIP = new string[] { String.Empty };
    public static string[] DefaultAutoMask = new string[] { "255.255.0.0" };
    public static string[] DefaultAutoSubnet = new string[] { "169.254.0.0" };
    /// <summary>
    /// The delay and timeout defaults are in milliseconds, as the TimeSpan properties read them;
    /// for example, 3000 is a three-second DNS timeout.
    /// </summary>
    public const int DefaultDhcpGlobalInitDelayInterval = 0;
    public const int DefaultDhcpInitDelayInterval = 0;
    public const int DefaultDhcpMaxRetry = 2;
    public const int DefaultDhcpRetryDialogue = 2;
    public const string DefaultDomain = "";
    public const int DefaultDnsTimeOut = 3000;
    public const int DefaultEnableDhcp = 1;
    public const int DefaultWinsBroadcastTimeOut = 500;
    public const int DefaultWinsTimeOut = 2000;

    /// <summary>
    /// The initializers give a profile that has not been loaded its defaults; LoadFromRegistry then
    /// overwrites every one of these fields.
    /// </summary>
    int _autoConfigure = DefaultAutoConfigure;
    int _autoInterval = DefaultAutoInterval;
    string[] _autoIP = (string[])NetworkProfile.DefaultAutoIP.Clone();
    string[] _autoMask = (string[])NetworkProfile.DefaultAutoMask.Clone();
    string[] _autoSubnet = (string[])NetworkProfile.DefaultAutoSubnet.Clone();
    /// <summary>
    /// The five address lists that have no default start as null, and a null list deletes its
    /// registry value on write.
    /// </summary>
    string[] _defaultGateway;
    int _dhcpGlobalInitDelayInterval = DefaultDhcpGlobalInitDelayInterval;
    int _dhcpInitDelayInterval = DefaultDhcpInitDelayInterval;
    int _dhcpMaxRetry = DefaultDhcpMaxRetry;
    int _dhcpRetryDialogue = DefaultDhcpRetryDialogue;
    string[] _dns;
    string _domain = NetworkProfile.DefaultDomain;
    int _dnsTimeOut = DefaultDnsTimeOut;
    int _enableDhcp = DefaultEnableDhcp;
    string[] _ipAddress;
    string[] _subnetMask;
    string[] _wins;
    int _winsBroadcastTimeOut = DefaultWinsBroadcastTimeOut;
    int _winsTimeOut = DefaultWinsTimeOut;

    public NetworkProfile()
    {
    }

    /// <summary>
    /// GetCurrent calls this immediately after construction.
    /// </summary>
    void LoadFromRegistry(string adapterName)
    {
      // OpenSubKey returns null when the adapter key does not exist, and the first GetValue then
      // throws.
      using (RegistryKey parameters = Registry.LocalMachine.OpenSubKey(String.Format(System.Globalization.CultureInfo.InvariantCulture, @"Comm\{0}\Parms\TCPIP", adapterName)))
      {
        // Each cast assumes the stored value has the expected registry type; a value of another
        // type throws InvalidCastException.
        _autoConfigure = (int)parameters.GetValue("AutoCfg", DefaultAutoConfigure);
        _autoInterval = (int)parameters.GetValue("AutoInterval", DefaultAutoInterval);
        _dhcpGlobalInitDelayInterval = (int)parameters.GetValue("DhcpGlobalInitDelayInterval", DefaultDhcpGlobalInitDelayInterval);
        _dhcpInitDelayInterval = (int)parameters.GetValue("DhcpInitDelayInterval", DefaultDhcpInitDelayInterval);
        _dhcpMaxRetry = (int)parameters.GetValue("DhcpMaxRetry", DefaultDhcpMaxRetry);
        _dhcpRetryDialogue = (int)parameters.GetValue("DhcpRetryDialogue", DefaultDhcpRetryDialogue);
        _domain = (string)parameters.GetValue("Domain", DefaultDomain);
        _dnsTimeOut = (int)parameters.GetValue("DNSTimeOut", DefaultDnsTimeOut);
        _enableDhcp = (int)parameters.GetValue("EnableDhcp", DefaultEnableDhcp);
        _winsBroadcastTimeOut = (int)parameters.GetValue("WinsBroadcastTimeOut", DefaultWinsBroadcastTimeOut);
        _winsTimeOut = (int)parameters.GetValue("WinsTimeOut", DefaultWinsTimeOut);

        // WM5 devices are read as multi-string values; other devices store one plain string per
        // name, which is wrapped into a one-element array.
        if (Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc.Device.GetDeviceType() == Wireless.Wzc.Interop.Wzc.DeviceType.WM5)
        {
          // GetValue returns the supplied default when the name is absent, so the field then
          // refers to the static default array itself rather than a clone; a null default leaves
          // the field null.
          _autoIP = (string[])parameters.GetValue("AutoIP", DefaultAutoIP);
          _autoMask = (string[])parameters.GetValue("AutoMask", DefaultAutoMask);
          _autoSubnet = (string[])parameters.GetValue("AutoSubnet", DefaultAutoSubnet);
          _defaultGateway = (string[])parameters.GetValue("DefaultGateway", null);
          _dns = (string[])parameters.GetValue("DNS", null);
          _ipAddress = (string[])parameters.GetValue("IPAddress", null);
          _subnetMask = (string[])parameters.GetValue("SubnetMask", null);
          _wins = (string[])parameters.GetValue("WINS", null);
        }
        else
        {
          _autoIP = GetStringValueForWM2003(parameters, "AutoIP", DefaultAutoIP);
          _autoMask = GetStringValueForWM2003(parameters, "AutoMask", DefaultAutoMask);
          _autoSubnet = GetStringValueForWM2003(parameters, "AutoSubnet", DefaultAutoSubnet);
          _defaultGateway = GetStringValueForWM2003(parameters, "DefaultGateway", null);
          _dns = GetStringValueForWM2003(parameters, "DNS", null);
          _ipAddress = GetStringValueForWM2003(parameters, "IPAddress", null);
          _subnetMask = GetStringValueForWM2003(parameters, "SubnetMask", null);
          _wins = GetStringValueForWM2003(parameters, "WINS", null);
        }
      }
    }

    /// <summary>
    /// Builds a new instance on each call. An exception from LoadFromRegistry propagates, and no
    /// partly loaded profile is returned.
    /// </summary>
    public static NetworkProfile GetCurrent(string adapterName)
    {
      NetworkProfile profile = new NetworkProfile();

      profile.LoadFromRegistry(adapterName);

      return profile;
    }

    /// <summary>
    /// Returns the default when the value is absent, otherwise the single string wrapped in a
    /// one-element array.
    /// </summary>
    public static string[] GetStringValueForWM2003(RegistryKey key, string name, string[] defaultValue)
    {
      // The cast throws InvalidCastException if the name holds a multi-string rather than a plain
      // string.
      string text = (string)key.GetValue(name);

      if (text == null)
      {
        return defaultValue;
      }

      return new string[] { text };
    }

    /// <summary>
    /// A null value, or one equal to its default, is deleted rather than written, so the registry
    /// holds only overrides; deleting a missing value does not throw.
    /// </summary>
    static void SetRegistryValue(RegistryKey key, string name, object value, object defaultValue)
    {
      // String arrays are compared item by item.
      if (
          (value == null) ||
          value.Equals(defaultValue) ||
          (value is string[] && Helper.IsDifferent((string[])value, defaultValue as string[]) == false)
      )
      {
        // Worked example: _autoInterval boxed as 300 equals the boxed DefaultAutoInterval of 300,
        // so AutoInterval is removed, whereas 600 would go on to SetValue.
        key.DeleteValue(name, false);
      }
      else
      {
        // SetValue picks the registry kind from the runtime type: int becomes a DWORD, string a
        // string value and string[] a multi-string.
        key.SetValue(name, value);
      }
    }

    /// <summary>
    /// Only the first element is ever written; extra elements are dropped. The value is deleted
    /// when it is empty or null, or when it matches the default.
    /// </summary>
    static void SetRegistryStringValueForWM2003(RegistryKey key, string name, string[] value, string[] defaultValue)
    {
      if (
          (value == null || value.Length == 0 || value[0] == null)
      )
      {
        key.DeleteValue(name, false);
      }
      else if (value != null && value.Length != 0 && value[0] != null && Helper.IsDifferent(value, defaultValue) == false)
      {
        key.DeleteValue(name, false);
      }
      else
      {
        key.SetValue(name, value[0]);
      }
    }

    /// <summary>
    /// OpenSubKey returns null for a missing adapter key, and the first SetRegistryValue call then
    /// throws. The values are written in the same order LoadFromRegistry reads them.
    /// </summary>
    public void Configure(string adapterName)
    {
      // Unlike the read path, the key name is formatted with the current culture, and the key is
      // opened writable.
      using (RegistryKey parameters = Registry.LocalMachine.OpenSubKey(String.Format(@"Comm\{0}\Parms\TCPIP", adapterName), true))
      {
        SetRegistryValue(parameters, "AutoCfg", _autoConfigure, DefaultAutoConfigure);
        SetRegistryValue(parameters, "AutoInterval", _autoInterval, DefaultAutoInterval);
        SetRegistryValue(parameters, "DhcpGlobalInitDelayInterval", _dhcpGlobalInitDelayInterval, DefaultDhcpGlobalInitDelayInterval);
        SetRegistryValue(parameters, "DhcpInitDelayInterval", _dhcpInitDelayInterval, DefaultDhcpInitDelayInterval);
        SetRegistryValue(parameters, "DhcpMaxRetry", _dhcpMaxRetry, DefaultDhcpMaxRetry);
        SetRegistryValue(parameters, "DhcpRetryDialogue", _dhcpRetryDialogue, DefaultDhcpRetryDialogue);
        SetRegistryValue(parameters, "Domain", _domain, DefaultDomain);
        SetRegistryValue(parameters, "DNSTimeOut", _dnsTimeOut, DefaultDnsTimeOut);
        SetRegistryValue(parameters, "EnableDhcp", _enableDhcp, DefaultEnableDhcp);
        SetRegistryValue(parameters, "WinsBroadcastTimeOut", _winsBroadcastTimeOut, DefaultWinsBroadcastTimeOut);
        SetRegistryValue(parameters, "WinsTimeOut", _winsTimeOut, DefaultWinsTimeOut);

        // The storage format is chosen by the device running Configure, not by how the profile was
        // read.
        if (Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc.Device.GetDeviceType() == Wireless.Wzc.Interop.Wzc.DeviceType.WM5)
        {
          SetRegistryValue(parameters, "AutoIP", _autoIP, DefaultAutoIP);
          SetRegistryValue(parameters, "AutoMask", _autoMask, DefaultAutoMask);
          SetRegistryValue(parameters, "AutoSubnet", _autoSubnet, DefaultAutoSubnet);
          SetRegistryValue(parameters, "DefaultGateway", _defaultGateway, null);
          SetRegistryValue(parameters, "DNS", _dns, null);
          SetRegistryValue(parameters, "IPAddress", _ipAddress, null);
          SetRegistryValue(parameters, "SubnetMask", _subnetMask, null);
          SetRegistryValue(parameters, "WINS", _wins, null);
        }
        else
        {
          SetRegistryStringValueForWM2003(parameters, "AutoIP", _autoIP, DefaultAutoIP);
          SetRegistryStringValueForWM2003(parameters, "AutoMask", _autoMask, DefaultAutoMask);
          SetRegistryStringValueForWM2003(parameters, "AutoSubnet", _autoSubnet, DefaultAutoSubnet);
          SetRegistryStringValueForWM2003(parameters, "DefaultGateway", _defaultGateway, null);
          SetRegistryStringValueForWM2003(parameters, "DNS", _dns, null);
          SetRegistryStringValueForWM2003(parameters, "IPAddress", _ipAddress, null);
          SetRegistryStringValueForWM2003(parameters, "SubnetMask", _subnetMask, null);
          SetRegistryStringValueForWM2003(parameters, "WINS", _wins, null);
        }

        // Flush commits the changes to persistent storage before the key is closed.
        parameters.Flush();
      }
    }

    [XmlElement]
    public bool AutoConfigure
    {
      get
      {
        // Any non-zero registry value reads as true; writing stores exactly 1 or 0.
        return _autoConfigure != 0;
      }
      set
      {
        _autoConfigure = value ? 1 : 0;
      }
    }

    [XmlElement]
    public TimeSpan AutoInterval
    {
      get
      {
        // AutoInterval is stored in seconds; e.g. 300 maps to five minutes.
        return TimeSpan.FromSeconds(_autoInterval);
      }
      set
      {
        // Rounded to whole seconds; 90.6 seconds is stored as 91.
        _autoInterval = (int)Math.Round(value.TotalSeconds);
      }
    }

    /// <summary>
    /// The getter and setter pass the array reference itself, so a caller that edits the elements
    /// changes the profile directly.
    /// </summary>
    [XmlElement]
    public string[] AutoIP
    {
      get
      {
        return _autoIP;
      }
      set
      {
        _autoIP = value;
      }
    }

    [XmlElement]
    public string[] AutoMask
    {
      get
      {
        return _autoMask;
      }
      set
      {
        _autoMask = value;
      }
    }

    [XmlElement]
    public string[] AutoSubnet
    {
      get
      {
        return _autoSubnet;
      }
      set
      {
        _autoSubnet = value;
      }
    }

    /// <summary>
    /// A null gateway list removes DefaultGateway from the registry when Configure runs.
    /// </summary>
    [XmlElement]
    public string[] DefaultGateway
    {
      get
      {
        return _defaultGateway;
      }
      set
      {
        _defaultGateway = value;
      }
    }

    [XmlElement]
    public TimeSpan DhcpGlobalInitDelayInterval
    {
      get
      {
        // Stored in milliseconds and rounded on set; a span over about 24.8 days overflows the
        // int.
        return TimeSpan.FromMilliseconds(_dhcpGlobalInitDelayInterval);
      }
      set
      {
        _dhcpGlobalInitDelayInterval = (int)Math.Round(value.TotalMilliseconds);
      }
    }

    [XmlElement]
    public TimeSpan DhcpInitDelayInterval
    {
      get
      {
        return TimeSpan.FromMilliseconds(_dhcpInitDelayInterval);
      }
      set
      {
        _dhcpInitDelayInterval = (int)Math.Round(value.TotalMilliseconds);
      }
    }

    /// <summary>
    /// A raw retry count with no unit conversion; it is written only when it differs from 2.
    /// </summary>
    [XmlElement]
    public int DhcpMaxRetry
    {
      get
      {
        return _dhcpMaxRetry;
      }
      set
      {
        _dhcpMaxRetry = value;
      }
    }

    /// <summary>
    /// Backs the DhcpRetryDialogue registry value, and the raw integer is exposed unconverted.
    /// </summary>
    [XmlElement]
    public int DhcpRetryDialog
    {
      get
      {
        return _dhcpRetryDialogue;
      }
      set
      {
        _dhcpRetryDialogue = value;
      }
    }

    [XmlElement]
    public string[] Dns
    {
      get
      {
        return _dns;
      }
      set
      {
        _dns = value;
      }
    }

    /// <summary>
    /// Null, or a value equal to the default, removes Domain from the registry on write.
    /// </summary>
    [XmlElement]
    public string Domain
    {
      get
      {
        return _domain;
      }
      set
      {
        _domain = value;
      }
    }

    /// <summary>
    /// The default of 3000 ms reads as three seconds, and a span of 2.5 seconds is stored as 2500.
    /// </summary>
    [XmlElement]
    public TimeSpan DnsTimeOut
    {
      get
      {
        return TimeSpan.FromMilliseconds(_dnsTimeOut);
      }
      set
      {
        _dnsTimeOut = (int)Math.Round(value.TotalMilliseconds);
      }
    }

    /// <summary>
    /// True stores 1, which equals DefaultEnableDhcp, so enabling DHCP removes EnableDhcp from the
    /// registry on write, while false writes 0.
    /// </summary>
    [XmlElement]
    public bool EnableDhcp
    {
      get
      {
        return _enableDhcp != 0;
      }
      set
      {
        _enableDhcp = value ? 1 : 0;
      }
    }

    /// <summary>
    /// A null list removes IPAddress from the registry on write, the same as the other address
    /// lists without a default.
    /// </summary>
    [XmlElement]
    public string[] IPAddress
    {
      get
      {
        return _ipAddress;
      }
      set
      {
        _ipAddress = value;
      }
    }

    [XmlElement]
    public string[] SubnetMask
    {
      get
      {
        return _subnetMask;
      }
      set
      {
        _subnetMask = value;
      }
    }

    [XmlElement]
    public string[] Wins
    {
      get
      {
        return _wins;
      }
      set
      {
        _wins = value;
      }
    }

    /// <summary>
    /// The default is 500 ms, so a span of exactly half a second is removed from the registry on
    /// write.
    /// </summary>
    [XmlElement]
    public TimeSpan WinsBroadcastTimeOut
    {
      get
      {
        return TimeSpan.FromMilliseconds(_winsBroadcastTimeOut);
      }
      set
      {
        _winsBroadcastTimeOut = (int)Math.Round(value.TotalMilliseconds);
      }
    }

    /// <summary>
    /// The default is 2000 ms, so two seconds reads as the default and is not stored.
    /// </summary>
    [XmlElement]
    public TimeSpan WinsTimeOut
    {
      get
      {
        return TimeSpan.FromMilliseconds(_winsTimeOut);
      }
      set
      {
        _winsTimeOut = (int)Math.Round(value.TotalMilliseconds);
      }
    }
  }
}
