namespace Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211
{
	/// <summary>
	/// Wireless network mode (Ad-Hoc/Infrastructure).
	/// </summary>
	public enum InfrastructureMode : uint
	{
		/// <summary>
		/// Ad-Hoc mode.
		/// </summary>
		Ibss,
		/// <summary>
		/// Infrastructure mode.
		/// </summary>
		Infrastructure,
		/// <summary>
		/// Auto mode.
		/// </summary>
		AutoUnknown,
	}

	/// <summary>
	/// The wireless network type (802.11 flavour). 
	/// </summary>
	/// <remarks>
	/// Operating frequency.
	/// </remarks>
	public enum NetworkType : uint
	{
		/// <summary>
		/// Frequency Hopping, 802.11 (obsolete).
		/// </summary>
		FrequencyHopping,
		/// <summary>
		/// Direct Sequencing, 802.11b.
		/// </summary>
		DirectSequencing,
		/// <summary>
		/// Orthogonal Frequency Division Multiplexing, 802.11a.
		/// </summary>
		Ofdm5Ghz,
		/// <summary>
		/// Orthogonal Frequency Division Multiplexing, 802.11g.
		/// </summary>
		Ofdm24Ghz,
	}

	/// <summary>
	/// 802.11 authentication mode.
	/// </summary>
	/// <remarks>
	/// OID_802_11_AUTHENTICATION_MODE
	/// </remarks>
	public enum AuthenticationMode : uint
	{
		Open,
		Shared,
		AutoSwitch,
		Wpa,
		WpaPsk,
		WpaNone,
		Wpa2,
		Wpa2Psk,
	}

	/// <summary>
	/// AcceptAll is 0, so testing it with HasFlag or a bitwise AND never tells the two members
	/// apart; compare with equality.
	/// </summary>
	public enum PrivacyFilter : uint
	{
		/// <summary>
		/// Accept all.
		/// </summary>
		AcceptAll	= 0,
		/// <summary>
		/// FIlter 8021_WEP packets.
		/// </summary>
		Filter8021xWep
	}
	
	/// <remarks>
	/// OID_802_11_WEP_STATUS
	/// </remarks>
	public enum WepStatus : uint
	{
		/// <summary>
		/// Each EncryptionN alias shares the value of the Wep member above it, so WepEnabled and
		/// Encryption1Enabled compare equal and are both 0.
		/// </summary>
		WepEnabled,
		Encryption1Enabled = WepEnabled,
		WepDisabled,
		EncryptionDisabled = WepDisabled,
		WepKeyAbsent,
		Encryption1KeyAbsent = WepKeyAbsent,
		WepNotSupported,
		EncryptionNotSupported = WepNotSupported,
		/// <summary>
		/// Values keep counting from WepNotSupported (3), so this is 4; reordering members changes
		/// every value after it.
		/// </summary>
		Encryption2Enabled,
		Encryption2KeyAbsent,
		Encryption3Enabled,
		Encryption3KeyAbsent,
	}
}
