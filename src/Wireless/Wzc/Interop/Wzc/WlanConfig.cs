using System;
using System.Security.Cryptography;
using System.Text;

using Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211;

namespace Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc
{
	/// <summary>
	/// One WZC_WLAN_CONFIG entry (32-bit device layout), as WZC lists visible and preferred networks.
	/// </summary>
	public class WlanConfig
	{
		#region WZC_WLAN_CONFIG layout
		internal const int Size = 196;
		private const int CtlFlagsOffset = 4;
		private const int MacAddressOffset = 8;
		private const int SsidOffset = 16;
		private const int MaxSsidLength = 32;
		private const int PrivacyOffset = 52;
		private const int RssiOffset = 56;
		private const int KeyIndexOffset = 108;
		private const int KeyLengthOffset = 112;
		private const int KeyMaterialOffset = 116;
		private const int KeyMaterialLength = 32;
		private const int AuthenticationModeOffset = 148;
		#endregion

		private byte[] _data;

		internal WlanConfig(byte[] data, int index)
		{
			_data = new byte[Size];
			Buffer.BlockCopy(data, index, _data, 0, Size);
		}

		internal byte[] GetBytes()
		{
			return (byte[])_data.Clone();
		}

		#region Properties
		public string Ssid
		{
			get
			{
				int length = Math.Min(BitConverter.ToInt32(_data, SsidOffset), MaxSsidLength);
				return Encoding.UTF8.GetString(_data, SsidOffset + 4, length);
			}
		}

		public byte[] MacAddress
		{
			get { return GetRange(MacAddressOffset, 6); }
		}

		public int Rssi
		{
			get { return BitConverter.ToInt32(_data, RssiOffset); }
		}

		public WepStatus Privacy
		{
			get { return (WepStatus)BitConverter.ToUInt32(_data, PrivacyOffset); }
			set { SetUInt32(PrivacyOffset, (uint)value); }
		}

		public AuthenticationMode AuthenticationMode
		{
			get { return (AuthenticationMode)BitConverter.ToUInt32(_data, AuthenticationModeOffset); }
			set { SetUInt32(AuthenticationModeOffset, (uint)value); }
		}

		/// <summary>
		/// A copy of the 32 bytes of key material; a first byte of zero means no key.
		/// </summary>
		public byte[] KeyMaterial
		{
			get { return GetRange(KeyMaterialOffset, KeyMaterialLength); }
		}

		internal WlanConfigControlFlags ControlFlags
		{
			get { return (WlanConfigControlFlags)BitConverter.ToUInt32(_data, CtlFlagsOffset); }
			set { SetUInt32(CtlFlagsOffset, (uint)value); }
		}
		#endregion

		#region Keys
		/// <summary>
		/// Sets a WEP key of 5 or 13 characters into key slot index (0 to 3).
		/// </summary>
		public static void SetWepKey(WlanConfig config, int index, string key)
		{
			config.SetKey(index, Encoding.ASCII.GetBytes(key), WlanConfigControlFlags.WepKeyPresent);
			config.Privacy = WepStatus.WepEnabled;
		}

		/// <summary>
		/// Sets a WEP key of 5 or 13 bytes (entered as hex digits) into key slot index (0 to 3).
		/// </summary>
		public static void SetWepKey(WlanConfig config, int index, byte[] key)
		{
			config.SetKey(index, key, WlanConfigControlFlags.WepKeyPresent | WlanConfigControlFlags.WepKeyHexFormat);
			config.Privacy = WepStatus.WepEnabled;
		}

		/// <summary>
		/// Sets the 256-bit pre-shared key that IEEE 802.11i derives from the passphrase and the SSID.
		/// </summary>
		public static void SetWpaPsk(ref WlanConfig config, string passphrase)
		{
			config.SetKey(0, Pbkdf2(Encoding.ASCII.GetBytes(passphrase), Encoding.UTF8.GetBytes(config.Ssid), 4096, 32),
				WlanConfigControlFlags.WepKeyPresent);
			config.Privacy = WepStatus.Encryption2Enabled;
			config.AuthenticationMode = AuthenticationMode.WpaPsk;
		}

		/// <summary>
		/// Takes over the key of another entry (the same network as WZC stored it).
		/// </summary>
		internal void CopyKeyFrom(WlanConfig other)
		{
			Buffer.BlockCopy(other._data, KeyIndexOffset, _data, KeyIndexOffset, KeyMaterialOffset + KeyMaterialLength - KeyIndexOffset);
			ControlFlags = (ControlFlags & ~KeyFlags) | (other.ControlFlags & KeyFlags);
		}

		private const WlanConfigControlFlags KeyFlags = WlanConfigControlFlags.WepKeyPresent |
			WlanConfigControlFlags.WepKeyHexFormat | WlanConfigControlFlags.WepKey40BitLength;

		private void SetKey(int index, byte[] key, WlanConfigControlFlags flags)
		{
			if (key.Length == 5)
				flags |= WlanConfigControlFlags.WepKey40BitLength;

			Array.Clear(_data, KeyMaterialOffset, KeyMaterialLength);
			Buffer.BlockCopy(key, 0, _data, KeyMaterialOffset, key.Length);
			SetUInt32(KeyIndexOffset, (uint)index);
			SetUInt32(KeyLengthOffset, (uint)key.Length);
			ControlFlags = (ControlFlags & ~KeyFlags) | flags;
		}

		/// <summary>
		/// PBKDF2 with HMAC-SHA1 (RFC 2898); Rfc2898DeriveBytes refuses salts (SSIDs) under 8 bytes.
		/// </summary>
		private static byte[] Pbkdf2(byte[] password, byte[] salt, int iterations, int length)
		{
			byte[] result = new byte[length];
			using (HMACSHA1 hmac = new HMACSHA1(password))
			{
				for (int block = 1, offset = 0; offset < length; block++, offset += 20)
				{
					byte[] input = new byte[salt.Length + 4];
					salt.CopyTo(input, 0);
					input[salt.Length + 3] = (byte)block;
					byte[] u = hmac.ComputeHash(input);
					byte[] t = (byte[])u.Clone();
					for (int i = 1; i < iterations; i++)
					{
						u = hmac.ComputeHash(u);
						for (int j = 0; j < t.Length; j++)
							t[j] ^= u[j];
					}
					Buffer.BlockCopy(t, 0, result, offset, Math.Min(20, length - offset));
				}
			}
			return result;
		}
		#endregion

		private byte[] GetRange(int offset, int count)
		{
			byte[] value = new byte[count];
			Buffer.BlockCopy(_data, offset, value, 0, count);
			return value;
		}

		private void SetUInt32(int offset, uint value)
		{
			BitConverter.GetBytes(value).CopyTo(_data, offset);
		}
	}
}
