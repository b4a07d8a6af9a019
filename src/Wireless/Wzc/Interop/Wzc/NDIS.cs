using System;
using System.Net.NetworkInformation;

using Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211;

namespace Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc
{
	#region Enumerations
	/// <summary>
	/// PocketPC device type.
	/// </summary>
	public enum DeviceType
	{
		/// <summary>
		/// Values are explicit, so reordering members leaves the stored numbers unchanged.
		/// </summary>
		Undetermined	= 0,
		PPC2002			= 1,
		WM2003			= 2,
		WM2003SE		= 3,
		WM5				= 4,
		Unknown			= 5,
	}

	#region INTF_ENTRY field flags
	/// <summary>
	/// Capabilities field flags.
	/// </summary>
	/// <remarks>
	/// See WZCDLG.h: INTF_CAPABILITIES.
	/// </remarks>
	[Flags]
	public enum InterfaceCapabilities : uint
	{
		/// <summary>
		/// The low eight bits form one multi-bit field rather than a single flag; mask with this
		/// value before reading or comparing it.
		/// </summary>
		MaxCipherMask	= 0x000000FF,
		Ssn				= 0x00000100,
	}

	/// <summary>
	/// Control field flags.
	/// </summary>
	/// <remarks>
	/// See WZCDLG.h: INTF_CONTROL and WZC_CONTROL_INFO.
	/// The context in which this enumeration is used will decide how to interpret the flags.
	/// </remarks>
	[Flags]
	public enum InterfaceControl : uint
	{
		/// <summary>
		/// Taken from InterfaceFlags so both masks stay 0x7; Ibss, Infrastructure and AutoUnknown
		/// are values inside this mask, not bits.
		/// </summary>
		ConfigurationModeMask = InterfaceFlags.ConfigurationModeMask, 
		Enabled               = 0x00008000,              
		Fallback              = 0x00004000,  
		OidSupport            = 0x00002000,                    
		Volatile              = 0x00001000,  
		Policy                = 0x00000800,                    
		OneXSupport           = 0x00001000,
		/// <summary>
		/// Ibss is 0, so HasFlag(Ibss) is always true; test (value &amp; ConfigurationModeMask) ==
		/// Ibss instead.
		/// </summary>
		Ibss                  = 0x00000000, 
		Infrastructure        = 0x00000001,
		AutoUnknown           = 0x00000002,
	}

	/// <summary>
	/// Interface entry control flags.
	/// </summary>
	/// <remarks>
	/// WZCDLG.h: INTF_ENTRY_FLAGS.
	/// </remarks>
	[Flags]
	public enum InterfaceFlags : uint
	{
		/// <summary>
		/// The low 16 bits (AllFlags) carry control flags, while the bits from Description upward
		/// select which fields an operation covers.
		/// </summary>
		All							= 0xFFFFFFFF,
		AllFlags					= 0x0000FFFF,
		ConfigurationModeMask		= 0x00000007, 
		Enabled						= 0x00008000,              
		Fallback					= 0x00004000,  
		OidSupport					= 0x00002000,                    
		Volatile					= 0x00001000,  
		Policy						= 0x00000800,                    
		Description					= 0x00010000,  
		NdisMedia					= 0x00020000,                    
		PreferredList				= 0x00040000,                    
		Capabilities				= 0x00080000,                    
		/// <summary>
		/// AllOids covers every bit from Handle (0x00100000) through LoadDefaultWepKey and the top
		/// bit.
		/// </summary>
		AllOids						= 0xFFF00000,                    
		Handle						= 0x00100000,  
		InfrastructureMode			= 0x00200000,                    
		AuthenticationMode			= 0x00400000,                    
		WepStatus					= 0x00800000,  
		Ssid						= 0x01000000,  
		Bssid						= 0x02000000,  
		BssidList					= 0x04000000,                    
		ListScan					= 0x08000000,  
		AddWepKey					= 0x10000000,  
		RemoveWepKey				= 0x20000000,                    
		LoadDefaultWepKey			= 0x40000000, 
	}
	#endregion

	#region Extended logging
	/// <summary>
	/// Wireless Zero Configuration service event log IDs.
	/// </summary>
	public enum LogID : uint
	{
		/// <summary>
		/// This equals uint.MaxValue, so it sits well outside the 1 to 21 sequence of the other
		/// IDs.
		/// </summary>
		Started = 0xffffffff,
		Associating = 1,					//	LOGID_ASSOCIATING
		FailedAssociation = 2,				//	LOGID_FAILED_ASSOCIATION
		SuccessfulAssociation = 3,			//	LOGID_SUCCESSFUL_ASSOCIATION
		CloseEAPolSession = 4,				//	LOGID_CLOSE_EAPOL_SESSION
		Authenticating = 5,					//	LOGID_AUTHENTICATING
		Authenticated = 6,					//	LOGID_AUTHENTICATED
		CancelAuthentication = 7,			//	LOGID_CANCEL_AUTHENTICATION
		FailedAuthenticationNoRetry = 8,	//	LOGID_FAILED_AUTHENTICATION_NO_RETRY
		FailedAuthenticationWillRetry = 9,	//	LOGID_FAILED_AUTHENTICATION_WILL_RETRY
		PreferredListExhausted = 10,		//	LOGID_PREFERREDLIST_EXHAUSTED
		Reauthenticating = 11,				//	LOGID_REAUTHENTICATING
		VisibleNetwork = 12,				//	LOGID_VISIBLE_NETWORK
		AssociatedNo8021x = 21,				//	LOGID_ASSOCIATED_NO_8021X
		AssociatedRequires8021x = 13,		//	LOGID_ASSOCIATED_REQUIRES_8021X
		Associate = 14,
		DisassociateFailure = 15,
		AuthenticateOpen = 16,
		AuthenticateWep = 17,
		AuthenticateSuccessOpen = 18,
		AuthenticateSuccessWep = 19,
		DisassociateAssocFailure = 20,
	}
	#endregion

	#region Wireless Zero Configuration specific flags
	/// <summary>
	/// EAP authentication control flags.
	/// </summary>
	/// <remarks>
	/// WZCDLG.h: INTF_EAPCTRLFLAGS
	/// </remarks>
	[Flags]
	public enum EapFlags : uint
	{
		/// <summary>
		/// Several members here are 0 and mean only that a bit is clear, so ToString may report any
		/// of those names for a zero value.
		/// </summary>
		Disabled						= 0x00000000,                    
		Enabled							= 0x80000000,                    
		MachineAuthenticationEnabled	= 0x40000000,                    
		MachineAuthenticationDisabled	= 0x00000000,                    
		GuestAuthenticationEnabled		= 0x20000000,                    
		GuestAuthenticationDisabled		= 0x00000000,                    
		Default							= 0x80000000,                    
		DefaultMachineAuthenticationState	= 0x40000000,                
		DefaultGuestAuthenticationState	= 0x00000000,                    
		/// <summary>
		/// Equals Enabled | MachineAuthenticationEnabled, 0x80000000 | 0x40000000 = 0xC0000000.
		/// </summary>
		DefaultEapState					= 0xC0000000,   
	}

	/// <summary>
	/// EAP authentication types.
	/// </summary>
	/// <remarks>
	/// WZCDLG.h: INTF_ENABLEDEAPTYPE
	/// </remarks>
	public enum EapType : uint
	{
		/// <summary>
		/// Username \ Password.
		/// </summary>
		Md5     = 4,
		/// <summary>
		/// Certificates.
		/// </summary>
		Tls     = 13,
		/// <summary>
		/// Protected EAP.
		/// </summary>
		Peap    = 25,            //	EAPTYPE_PEAP
		MSChapV2    = 26,
		/// <summary>
		/// Default is an alias whose value is 13, so it compares equal to Tls.
		/// </summary>
		Default = Tls,
	}

	/// <summary>
	/// OR'ed values of WZC_WLAN_CONFIG.dwCtlFlags
	/// </summary>
	[Flags]
	public enum WlanConfigControlFlags : uint
	{
		WepKeyPresent					= 0x00000001,					// WZCCTL_WEPK_PRESENT
		WepKeyHexFormat					= 0x00000002,                   // WZCCTL_WEPK_XFORMAT
		Volatile						= 0x00000004,                   // WZCCTL_VOLATILE
		Policy							= 0x00000008,                   // WZCCTL_POLICY
		OneXEnabled						= 0x00000010,                   // WZCCTL_ONEX_ENABLED
		/// <summary>
		/// When this bit is clear, the key length is taken as 104 bits.
		/// </summary>
		WepKey40BitLength				= 0x00008000,                   // =40bit, else assume 104bit
	}
	#endregion
	#endregion
}
