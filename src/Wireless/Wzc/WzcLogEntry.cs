using System;
using System.Text;

using Quanonor.PocketPC.TheLibrary.Messaging;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;

namespace Quanonor.PocketPC.Wireless.Wzc
{
	/// <summary>
	/// One record of the WZC log: the log ID, then the SSID (length and 32 bytes), then the BSSID
	/// (6 bytes and 2 of padding).
	/// </summary>
	public class WzcLogEntry : Message
	{
		internal const int Size = 48;

		private LogID _logID;
		private string _ssid;
		private byte[] _bssid = new byte[6];

		public WzcLogEntry(byte[] data, MessageQueueFlags flags)
			: base(data, flags)
		{
			_logID = (LogID)BitConverter.ToUInt32(data, 0);
			_ssid = Encoding.UTF8.GetString(data, 8, Math.Min(BitConverter.ToInt32(data, 4), 32));
			Buffer.BlockCopy(data, 40, _bssid, 0, _bssid.Length);
		}

		public LogID LogID
		{
			get { return _logID; }
		}

		public string Ssid
		{
			get { return _ssid; }
		}

		public byte[] Bssid
		{
			get { return (byte[])_bssid.Clone(); }
		}
	}
}
