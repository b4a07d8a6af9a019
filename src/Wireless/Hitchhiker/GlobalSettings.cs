/*
 * Holds the application's persisted settings and reads and writes them as XML through one shared
 * XmlSerializer. Default loads the settings once, from Hitchhiker2.config under BasePath.
 * CreateOrLoadFromFile reads that file if it exists. Otherwise it copies values from
 * OldGlobalSettings, or it starts from the field defaults. In every case it then sets the path,
 * turns on AutoSave, stamps Version 1 and saves. Every setter reports changes through OnModified.
 * Each TimeSpan is ignored by the serializer and is stored instead through an int millisecond twin
 * named with a leading underscore. The array getters hand out copies.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	[XmlType(Namespace = "http://www.quanonor.example/Schema/Hitchhiker/GlobalSettings/Version1")]
	public class GlobalSettings : BaseSettings
	{
		private static GlobalSettings    _default;
		/// <summary>
		/// Built on first use, then reused by every load and save.
		/// </summary>
		private static XmlSerializer     _serializer;

		/// <summary>
		/// These initializers are the defaults for a new instance. Deserialize also builds through
		/// the default constructor, so any element missing from a loaded file keeps its default
		/// here.
		/// </summary>
		private bool         _showDisclaimer                             = true;
		private bool         _autoConnectOnStartup                       = true;
		private TimeSpan     _abortAssociationInterval                   = TimeSpan.FromSeconds( 8 );
		private TimeSpan     _abortAuthenticationInterval                = TimeSpan.FromSeconds( 5 );
		private TimeSpan     _abortDhcpInterval                          = TimeSpan.FromSeconds( 15 );
		private TimeSpan     _abortPreparationInterval                   = TimeSpan.FromSeconds( 10 );
		private TimeSpan     _abortConnectDnsInterval                    = TimeSpan.FromSeconds( 12 );
		private TimeSpan     _abortConnectWebServerInterval              = TimeSpan.FromSeconds( 8 );
		private TimeSpan     _abortSendRequestToWebServerInterval        = TimeSpan.FromSeconds( 8 );
		private TimeSpan     _abortReceiveResponseFromWebServerInterval  = TimeSpan.FromSeconds( 8 );
		private TimeSpan     _boostPriorityInterval                      = TimeSpan.FromSeconds( 5 );
		private TimeSpan     _wasConnectedInterval                       = TimeSpan.FromSeconds( 5 );
		private TimeSpan     _removeVanishedAgentInterval                = TimeSpan.FromSeconds( 5 );
		private TimeSpan     _scanInterval                               = TimeSpan.FromSeconds( 5 );
		private string[]     _acceptableRedirectedDomainsRegex           = new string[] { @"\A([\w-]+\.)*(?i:google)\.\w+" };
		private bool         _ignoreWeakAccessPoint                      = true;
		private Uri          _targetWebServerUri                         = new Uri( "http://www.google.com/pda" );
		private bool         _treatRedirectedConnectionAsFailure         = true;
		private bool         _showConnectedBox                           = true;
		private bool         _showWarningDialogBox                       = true;
		private string[]     _ignoreSsids                                = new string[0];
		private bool         _keepBacklightWhileConnecting               = true;
		private string       _lastAdapterName                            = string.Empty;
		private string[]     _trustedNetworks                            = new string[0];
		private string       _userAgent                                  = "Mozilla/4.0 (compatible; MSIE 4.01; Windows CE; PPC; 240x320)";
		/// <summary>
		/// Left at 0 by construction; CreateOrLoadFromFile raises it to 1 before the first save.
		/// </summary>
		private int          _version;
		private bool         _controlWirelessLanPower                    = false;
		private bool         _allowTrustedNetworksOnly                   = false;

		/// <summary>
		/// A fixed absolute device path; every settings file and its directory are resolved beneath
		/// it.
		/// </summary>
		public static string BasePath
		{
			get
			{
				return( @"\My Documents\Hitchhiker" );
			}
		}

		/// <summary>
		/// The first read loads or creates the file and also writes it back, so the config file
		/// exists on disk after this getter returns.
		/// </summary>
		public static GlobalSettings Default
		{
			get
			{
				if( _default == null )
				{
					_default = CreateOrLoadFromFile( "Hitchhiker2.config" );
				}

				return( _default );
			}
		}

		private static XmlSerializer Serializer
		{
			get
			{
				if( _serializer == null )
				{
					_serializer = new XmlSerializer( typeof( GlobalSettings ) );
				}

				return( _serializer );
			}
		}

		/// <summary>
		/// fileName is combined with BasePath; a rooted fileName makes Path.Combine ignore
		/// BasePath. The directory is created before the file check, so a first run leaves an empty
		/// folder ready for the Save at the end.
		/// </summary>
		public static GlobalSettings CreateOrLoadFromFile( string fileName )
		{
			string    fileFullPath        = Path.Combine( BasePath, fileName );
			string    fileDirectory       = Path.GetDirectoryName( fileFullPath );

			if( !Directory.Exists( fileDirectory ) )
			{
				Directory.CreateDirectory( fileDirectory );
			}

			GlobalSettings    result;

			if( File.Exists( fileFullPath ) )
			{
				using( System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader( fileFullPath ) )
				{
					// Clearing the resolver means DTDs or external references named in the file
					// are not fetched while reading.
					reader.XmlResolver = null;

					// Only InvalidOperationException is handled here; I/O errors from opening or
					// reading the file propagate out of this method.
					try
					{
						// The stopwatch only feeds the timing line written to Logger.
						Quanonor.PocketPC.TheLibrary.StopWatch    watch   = new Quanonor.PocketPC.TheLibrary.StopWatch();

						result = (GlobalSettings) Serializer.Deserialize( reader );

						Logger.WriteLine( "Built-in serializer took {0:F2} seconds to complete", watch.Current.TotalSeconds );
					}
					catch( InvalidOperationException )
					{
						// Malformed XML, which Deserialize reports as an InvalidOperationException,
						// silently falls back to defaults. The Save below then overwrites the
						// unreadable file with them.
						result = new GlobalSettings();
					}
				}
			}
			else
			{
				// Reached only when the new file is absent. The Save below then creates it, so
				// migration from the old settings runs just once. The old settings stay where they
				// are.
				if( OldGlobalSettings.Exists )
				{
					OldGlobalSettings    old = OldGlobalSettings.Default;

					result = new GlobalSettings();

					// Copies every setting except Version. These setters run before SetFullPath
					// and AutoSave, on an instance that has no path yet.
					result.AbortAssociationInterval                     = old.AbortAssociationInterval;
					result.AbortAuthenticationInterval                  = old.AbortAuthenticationInterval;
					result.AbortConnectDnsInterval                      = old.AbortConnectDnsInterval;
					result.AbortConnectWebServerInterval                = old.AbortConnectWebServerInterval;
					result.AbortDhcpInterval                            = old.AbortDhcpInterval;
					result.AbortPreparationInterval                     = old.AbortPreparationInterval;
					result.AbortReceiveResponseFromWebServerInterval    = old.AbortReceiveResponseFromWebServerInterval;
					result.AbortSendRequestToWebServerInterval          = old.AbortSendRequestToWebServerInterval;
					result.AcceptableRedirectedDomainsRegex             = old.AcceptableRedirectedDomainsRegex;
					result.AllowTrustedNetworksOnly                     = old.AllowTrustedNetworksOnly;
					result.AutoConnectOnStartup                         = old.AutoConnectOnStartup;
					result.BoostPriorityInterval                        = old.BoostPriorityInterval;
					result.ControlWirelessLanPower                      = old.ControlWirelessLanPower;
					result.IgnoredSsids                                 = old.IgnoredSsids;
					result.IgnoreWeakAccessPoint                        = old.IgnoreWeakAccessPoint;
					result.KeepBacklightOnWhileConnecting               = old.KeepBacklightOnWhileConnecting;
					result.LastAdapterName                              = old.LastAdapterName;
					result.RemoveVanishedAgentInterval                  = old.RemoveVanishedAgentInterval;
					result.ScanInterval                                 = old.ScanInterval;
					result.ShowConnectedBox                             = old.ShowConnectedBox;
					result.ShowDisclaimer                               = old.ShowDisclaimer;
					result.ShowWarningDialogBox                         = old.ShowWarningDialogBox;
					result.TargetWebServerUri                           = old.TargetWebServerUri;
					result.TreatRedirectedConnectionAsFailure           = old.TreatRedirectedConnectionAsFailure;
					result.TrustedNetworks                              = old.TrustedNetworks;
					result.UserAgent                                    = old.UserAgent;
					result.WasConnectedInterval                         = old.WasConnectedInterval;
				}
				else
				{
					result = new GlobalSettings();
				}
			}

			// Must come before Save, which throws while FullPath is empty.
			result.SetFullPath( fileFullPath );
			result.AutoSave = true;

			// A loaded file already at 1 raises no change here; a fresh or migrated instance goes
			// from 0 to 1 and raises OnModified.
			result.Version = 1;

			// Always rewrites the file, even right after a clean load. This fills in defaults for
			// missing elements and replaces an unreadable file.
			result.Save();

			return( result );
		}

		/// <summary>
		/// Requires FullPath; it writes indented UTF-8 XML of every serialized property and
		/// recreates the directory if it has been removed.
		/// </summary>
		public override void Save()
		{
			if( FullPath.Length == 0 )
			{
				throw ( new InvalidOperationException( "FullPath property must be set" ) );
			}

			string    directory   = Path.GetDirectoryName( FullPath );

			if( !Directory.Exists( directory ) )
			{
				Directory.CreateDirectory( directory );
			}

			// FileMode.Create truncates an existing file. FileShare.ReadWrite lets other handles
			// open it during the write.
			using( FileStream fileStream = new FileStream( FullPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite ) )
			using( System.Xml.XmlTextWriter textWriter = new System.Xml.XmlTextWriter( fileStream, Encoding.UTF8 ) )
			{
				textWriter.Formatting = System.Xml.Formatting.Indented;

				Serializer.Serialize( textWriter, this );
			}

			// Reached only after Serialize returns; if writing throws, the instance stays marked
			// as modified.
			MarkAsUnmodified();
		}

		/// <summary>
		/// Compares the agent's SSID with each trusted entry by exact, case-sensitive string
		/// equality, over a copy of the list. An empty list returns false.
		/// </summary>
		public bool IsTrusted( WlanAgent agent )
		{
			if( agent == null )
			{
				throw ( new ArgumentNullException( "agent" ) );
			}

			foreach( string ssid in TrustedNetworks )
			{
				if( ssid == agent.Config.Ssid )
				{
					return( true );
				}
			}

			return( false );
		}

		/// <summary>
		/// Builds a new array of the old entries plus the agent's SSID and assigns it, so
		/// OnModified is raised once. No duplicate check is made: adding "cafe" to ["home","cafe"]
		/// gives ["home","cafe","cafe"].
		/// </summary>
		public void AddToTrustedNetworks( WlanAgent agent )
		{
			if( agent == null )
			{
				throw ( new ArgumentNullException( "agent" ) );
			}

			List<string>  list        = new List<string>();

			if( TrustedNetworks != null )
			{
				list.AddRange( TrustedNetworks );
			}

			list.Add( agent.Config.Ssid );

			TrustedNetworks = list.ToArray();
		}

		[XmlElement
		]
		public int Version
		{
			get
			{
				return( _version );
			}
			set
			{
				if( _version != value )
				{
					_version = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement
		]
		public string TargetWebServer
		{
			get
			{
				return( TargetWebServerUri.ToString() );
			}
			set
			{
				if( value.IndexOf( "://" ) < 0 )
				{
					value  =  "http://" + value;
				}

				TargetWebServerUri  =  new Uri( value );
			}
		}

		/// <summary>
		/// Not serialized itself; only the TargetWebServer string reaches the file.
		/// </summary>
		[XmlIgnore
		]
		public Uri TargetWebServerUri
		{
			get
			{
				return( _targetWebServerUri );
			}
			set
			{
				if( _targetWebServerUri != value )
				{
					_targetWebServerUri = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// The getter returns a clone, so editing the returned array changes nothing until it is
		/// assigned back. The setter stores the given array by reference and raises OnModified even
		/// when the contents are equal.
		/// </summary>
		[XmlArray(),
		 XmlArrayItem( "Domain", typeof( string ) )
		]
		public string[] AcceptableRedirectedDomainsRegex
		{
			get
			{
				return( (string[]) _acceptableRedirectedDomainsRegex.Clone() );
			}
			set
			{
				_acceptableRedirectedDomainsRegex = value;

				OnModified( EventArgs.Empty );
			}
		}

		/// <summary>
		/// The value written to the AbortAssociationInterval element. The cast drops fractional
		/// milliseconds, so 8 seconds is stored as 8000 and read back through
		/// TimeSpan.FromMilliseconds.
		/// </summary>
		[XmlElement( "AbortAssociationInterval"
		)]
		public int _AbortAssociationInterval
		{
			get
			{
				return( (int) AbortAssociationInterval.TotalMilliseconds );
			}
			set
			{
				AbortAssociationInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		/// <summary>
		/// Raises OnModified only when the value actually changes; assigning the current value is a
		/// no-op.
		/// </summary>
		[XmlIgnore
		]
		public TimeSpan AbortAssociationInterval
		{
			get
			{
				return( _abortAssociationInterval );
			}
			set
			{
				if( _abortAssociationInterval != value )
				{
					_abortAssociationInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin that carries AbortAuthenticationInterval in and out of XML, e.g. 5
		/// seconds ↔ 5000.
		/// </summary>
		[XmlElement( "AbortAuthenticationInterval"
		)]
		public int _AbortAuthenticationInterval
		{
			get
			{
				return( (int) AbortAuthenticationInterval.TotalMilliseconds );
			}
			set
			{
				AbortAuthenticationInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortAuthenticationInterval
		{
			get
			{
				return( _abortAuthenticationInterval );
			}
			set
			{
				if( _abortAuthenticationInterval != value )
				{
					_abortAuthenticationInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for AbortDhcpInterval; the default of 15 seconds is written as 15000.
		/// </summary>
		[XmlElement( "AbortDhcpInterval"
		)]
		public int _AbortDhcpInterval
		{
			get
			{
				return( (int) AbortDhcpInterval.TotalMilliseconds );
			}
			set
			{
				AbortDhcpInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortDhcpInterval
		{
			get
			{
				return( _abortDhcpInterval );
			}
			set
			{
				if( _abortDhcpInterval != value )
				{
					_abortDhcpInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for AbortPreparationInterval; writing it from XML goes through the
		/// TimeSpan setter and its change check.
		/// </summary>
		[XmlElement( "AbortPreparationInterval"
		)]
		public int _AbortPreparationInterval
		{
			get
			{
				return( (int) AbortPreparationInterval.TotalMilliseconds );
			}
			set
			{
				AbortPreparationInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortPreparationInterval
		{
			get
			{
				return( _abortPreparationInterval );
			}
			set
			{
				if( _abortPreparationInterval != value )
				{
					_abortPreparationInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Element and property share a name, so renaming either one changes the XML that is read
		/// and written.
		/// </summary>
		[XmlElement( "TreatRedirectedConnectionAsFailure"
		)]
		public bool TreatRedirectedConnectionAsFailure
		{
			get
			{
				return( _treatRedirectedConnectionAsFailure );
			}
			set
			{
				if( _treatRedirectedConnectionAsFailure != value )
				{
					_treatRedirectedConnectionAsFailure = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement( "IgnoreWeakAccessPoint"
		)]
		public bool IgnoreWeakAccessPoint
		{
			get
			{
				return( _ignoreWeakAccessPoint );
			}
			set
			{
				if( _ignoreWeakAccessPoint != value )
				{
					_ignoreWeakAccessPoint = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for RemoveVanishedAgentInterval, written as 5000 by default.
		/// </summary>
		[XmlElement( "RemoveVanishedAgentInterval"
		)]
		public int _RemoveVanishedAgentInterval
		{
			get
			{
				return( (int) RemoveVanishedAgentInterval.TotalMilliseconds );
			}
			set
			{
				RemoveVanishedAgentInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan RemoveVanishedAgentInterval
		{
			get
			{
				return( _removeVanishedAgentInterval );
			}
			set
			{
				if( _removeVanishedAgentInterval != value )
				{
					_removeVanishedAgentInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for ScanInterval; fractional milliseconds set in code are lost on the
		/// next save.
		/// </summary>
		[XmlElement( "ScanInterval"
		)]
		public int _ScanInterval
		{
			get
			{
				return( (int) ScanInterval.TotalMilliseconds );
			}
			set
			{
				ScanInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan ScanInterval
		{
			get
			{
				return( _scanInterval );
			}
			set
			{
				if( _scanInterval != value )
				{
					_scanInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement( "ShowDisclaimer"
		)]
		public bool ShowDisclaimer
		{
			get
			{
				return( _showDisclaimer );
			}
			set
			{
				if( _showDisclaimer != value )
				{
					_showDisclaimer = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement( "AutoConnectOnStartup"
		)]
		public bool AutoConnectOnStartup
		{
			get
			{
				return( _autoConnectOnStartup );
			}
			set
			{
				if( _autoConnectOnStartup != value )
				{
					_autoConnectOnStartup = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement( "ShowConnectedBox"
		)]
		public bool ShowConnectedBox
		{
			get
			{
				return( _showConnectedBox );
			}
			set
			{
				if( _showConnectedBox != value )
				{
					_showConnectedBox = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement( "ShowWarningDialogBox"
		)]
		public bool ShowWarningDialogBox
		{
			get
			{
				return( _showWarningDialogBox );
			}
			set
			{
				if( _showWarningDialogBox != value )
				{
					_showWarningDialogBox = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Stored under the element IgnoredSsids, with each entry written as an Ssid item. As with
		/// the other arrays, reads return a copy.
		/// </summary>
		[XmlArray(),
		 XmlArrayItem( "Ssid", typeof( string ) )
		]
		public string[] IgnoredSsids
		{
			get
			{
				return( (string[]) _ignoreSsids.Clone() );
			}
			set
			{
				_ignoreSsids = value;

				OnModified( EventArgs.Empty );
			}
		}

		[XmlElement( "KeepBacklightOnWhileConnecting"
		)]
		public bool KeepBacklightOnWhileConnecting
		{
			get
			{
				return( _keepBacklightWhileConnecting );
			}
			set
			{
				if( _keepBacklightWhileConnecting != value )
				{
					_keepBacklightWhileConnecting = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for AbortConnectDnsInterval, 12000 by default.
		/// </summary>
		[XmlElement( "AbortConnectDnsInterval"
		)]
		public int _AbortConnectDnsInterval
		{
			get
			{
				return( (int) AbortConnectDnsInterval.TotalMilliseconds );
			}
			set
			{
				AbortConnectDnsInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortConnectDnsInterval
		{
			get
			{
				return( _abortConnectDnsInterval );
			}
			set
			{
				if( _abortConnectDnsInterval != value )
				{
					_abortConnectDnsInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for AbortConnectWebServerInterval.
		/// </summary>
		[XmlElement( "AbortConnectWebServerInterval"
		)]
		public int _AbortConnectWebServerInterval
		{
			get
			{
				return( (int) AbortConnectWebServerInterval.TotalMilliseconds );
			}
			set
			{
				AbortConnectWebServerInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortConnectWebServerInterval
		{
			get
			{
				return( _abortConnectWebServerInterval );
			}
			set
			{
				if( _abortConnectWebServerInterval != value )
				{
					_abortConnectWebServerInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for AbortSendRequestToWebServerInterval.
		/// </summary>
		[XmlElement( "AbortSendRequestToWebServerInterval"
		)]
		public int _AbortSendRequestToWebServerInterval
		{
			get
			{
				return( (int) AbortSendRequestToWebServerInterval.TotalMilliseconds );
			}
			set
			{
				AbortSendRequestToWebServerInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortSendRequestToWebServerInterval
		{
			get
			{
				return( _abortSendRequestToWebServerInterval );
			}
			set
			{
				if( _abortSendRequestToWebServerInterval != value )
				{
					_abortSendRequestToWebServerInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for AbortReceiveResponseFromWebServerInterval.
		/// </summary>
		[XmlElement( "AbortReceiveResponseFromWebServerInterval"
		)]
		public int _AbortReceiveResponseFromWebServerInterval
		{
			get
			{
				return( (int) AbortReceiveResponseFromWebServerInterval.TotalMilliseconds );
			}
			set
			{
				AbortReceiveResponseFromWebServerInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan AbortReceiveResponseFromWebServerInterval
		{
			get
			{
				return( _abortReceiveResponseFromWebServerInterval );
			}
			set
			{
				if( _abortReceiveResponseFromWebServerInterval != value )
				{
					_abortReceiveResponseFromWebServerInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// With no explicit name, the element takes the property name. Migration copies this value
		/// from the old settings.
		/// </summary>
		[XmlElement
		]
		public string LastAdapterName
		{
			get
			{
				return( _lastAdapterName );
			}
			set
			{
				if( _lastAdapterName != value )
				{
					_lastAdapterName = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		[XmlElement( "ControlWirelessLanPower"
		)]
		public bool ControlWirelessLanPower
		{
			get
			{
				return( _controlWirelessLanPower );
			}
			set
			{
				if( _controlWirelessLanPower != value )
				{
					_controlWirelessLanPower = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Millisecond twin for BoostPriorityInterval, 5000 by default.
		/// </summary>
		[XmlElement( "BoostPriorityInterval" )
		]
		public int _BoostPriorityInterval
		{
			get
			{
				return( (int) BoostPriorityInterval.TotalMilliseconds );
			}
			set
			{
				BoostPriorityInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan BoostPriorityInterval
		{
			get
			{
				return( _boostPriorityInterval );
			}
			set
			{
				if( _boostPriorityInterval != value )
				{
					_boostPriorityInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Persisted under AllowedNetworks, not under the property name; IsTrusted and
		/// AddToTrustedNetworks read and replace this list.
		/// </summary>
		[XmlArray( "AllowedNetworks"
		),
		 XmlArrayItem( "Ssid", typeof( string ) )
		]
		public string[] TrustedNetworks
		{
			get
			{
				return( (string[]) _trustedNetworks.Clone() );
			}
			set
			{
				_trustedNetworks = value;

				OnModified( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Persisted as EnableAllowedNetworks; changing that attribute name would stop existing
		/// files from supplying this value.
		/// </summary>
		[XmlElement( "EnableAllowedNetworks"
		)]
		public bool AllowTrustedNetworksOnly
		{
			get
			{
				return( _allowTrustedNetworksOnly );
			}
			set
			{
				if( _allowTrustedNetworksOnly != value )
				{
					_allowTrustedNetworksOnly = value;

					OnModified( EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Compared as a plain string, so only a different value raises OnModified.
		/// </summary>
		[XmlElement
		]
		public string UserAgent
		{
			get
			{
				return( _userAgent );
			}	
			set
			{
				if( _userAgent != value )
				{
					_userAgent = value;

					OnModified( EventArgs.Empty );
				}				
			}
		}

		/// <summary>
		/// Millisecond twin for WasConnectedInterval, 5000 by default.
		/// </summary>
		[XmlElement( "WasConnectedInterval"
		)]
		public int _WasConnectedInterval
		{
			get
			{
				return( (int) WasConnectedInterval.TotalMilliseconds );
			}
			set
			{
				WasConnectedInterval = TimeSpan.FromMilliseconds( value );
			}
		}

		[XmlIgnore
		]
		public TimeSpan WasConnectedInterval
		{
			get
			{
				return( _wasConnectedInterval );
			}
			set
			{
				if( _wasConnectedInterval != value )
				{
					_wasConnectedInterval = value;

					OnModified( EventArgs.Empty );
				}
			}
		}
	}
}
