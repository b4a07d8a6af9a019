using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Memory;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;

namespace Quanonor.PocketPC.Wireless.Wzc
{
	/// <summary>
	/// Access to one wireless adapter through the Wireless Zero Configuration service (wzcsapi).
	/// </summary>
	public class WzcService : IDisposable
	{
		#region INTF_ENTRY layout (32-bit device)
		private const int IntfEntrySize = 88;
		private const int BssidListOffset = 56;
		private const int PreferredListOffset = 64;
		private const int ConfigListHeaderSize = 8;
		#endregion

		#region wzcsapi.dll
		[DllImport("wzcsapi.dll", CharSet = CharSet.Unicode)]
		private static extern uint WZCEnumInterfaces(string serverAddress, IntPtr interfaces);

		[DllImport("wzcsapi.dll", CharSet = CharSet.Unicode)]
		private static extern uint WZCQueryInterface(string serverAddress, InterfaceFlags inFlags, IntPtr entry, out InterfaceFlags outFlags);

		[DllImport("wzcsapi.dll", CharSet = CharSet.Unicode)]
		private static extern uint WZCSetInterface(string serverAddress, InterfaceFlags inFlags, IntPtr entry, out InterfaceFlags outFlags);

		[DllImport("wzcsapi.dll", CharSet = CharSet.Unicode)]
		private static extern uint WZCRefreshInterface(string serverAddress, InterfaceFlags inFlags, IntPtr entry, out InterfaceFlags outFlags);

		[DllImport("wzcsapi.dll")]
		private static extern void WZCDeleteIntfObj(IntPtr entry);
		#endregion

		private string _adapterName;
		private LocalHandle _guid;

		#region Initialization and Cleanup
		/// <summary>
		/// The service of the first wireless adapter; InvalidOperationException when there is none.
		/// </summary>
		public static WzcService CreateDefaultWzcService()
		{
			string[] names = EnumInterfaceGuids();
			if (names.Length == 0)
				throw new InvalidOperationException("No wireless adapter is available");

			return new WzcService(names[0]);
		}

		public WzcService(string adapterName)
		{
			_adapterName = adapterName;
			_guid = new LocalHandle(AllocFlags.Fixed, Encoding.Unicode.GetBytes(adapterName + "\0"));
		}

		public void Dispose()
		{
			_guid.Dispose();
		}
		#endregion

		public string AdapterName
		{
			get { return _adapterName; }
		}

		/// <summary>
		/// The names of the adapters WZC manages.
		/// </summary>
		public static string[] EnumInterfaceGuids()
		{
			using (LocalHandle handle = new LocalHandle(AllocFlags.Fixed, new byte[8]))
			{
				CheckResult(WZCEnumInterfaces(null, handle.Pointer));
				using (InterfaceKeyTable table = new InterfaceKeyTable(handle))
				{
					return table.GetInterfaceKeyEntries();
				}
			}
		}

		/// <summary>
		/// Asks the adapter to scan.
		/// </summary>
		public void Refresh()
		{
			using (LocalHandle entry = CreateEntry())
			{
				InterfaceFlags outFlags;
				CheckResult(WZCRefreshInterface(null, InterfaceFlags.ListScan, entry.Pointer, out outFlags));
			}
		}

		public WlanConfig[] GetVisibleNetworks()
		{
			return (WlanConfig[])Query(InterfaceFlags.BssidList, BssidListOffset).ToArray(typeof(WlanConfig));
		}

		public WlanConfig[] GetPreferredNetworks()
		{
			return (WlanConfig[])Query(InterfaceFlags.PreferredList, PreferredListOffset).ToArray(typeof(WlanConfig));
		}

		/// <summary>
		/// Puts the network first in the preferred list, which makes WZC connect to it. Without a key
		/// of its own it keeps the key WZC holds for that SSID.
		/// </summary>
		public void Connect(WlanConfig config)
		{
			ArrayList list = Query(InterfaceFlags.PreferredList, PreferredListOffset);
			int index = IndexOfSsid(list, config.Ssid);
			if (index >= 0)
			{
				if ((config.ControlFlags & WlanConfigControlFlags.WepKeyPresent) == 0)
					config.CopyKeyFrom((WlanConfig)list[index]);
				list.RemoveAt(index);
			}
			list.Insert(0, config);
			SetPreferredNetworks(list);
		}

		/// <summary>
		/// Adds the network with its key to the preferred list, or replaces the one of the same SSID.
		/// </summary>
		public void AddPreferredNetwork(WlanConfig config)
		{
			ArrayList list = Query(InterfaceFlags.PreferredList, PreferredListOffset);
			int index = IndexOfSsid(list, config.Ssid);
			if (index >= 0)
				list[index] = config;
			else
				list.Add(config);
			SetPreferredNetworks(list);
		}

		#region Implementation
		private static void CheckResult(uint result)
		{
			if (result != Win32Error.Success)
				throw new Win32Exception((int)result);
		}

		private static int IndexOfSsid(ArrayList list, string ssid)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (((WlanConfig)list[i]).Ssid == ssid)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// An INTF_ENTRY naming this adapter.
		/// </summary>
		private LocalHandle CreateEntry()
		{
			LocalHandle entry = new LocalHandle(AllocFlags.Fixed, new byte[IntfEntrySize]);
			Marshal.WriteInt32(entry.Pointer, 0, _guid.Pointer.ToInt32());
			return entry;
		}

		/// <summary>
		/// Reads the WZC_802_11_CONFIG_LIST that the RAW_DATA at listOffset of the INTF_ENTRY holds.
		/// </summary>
		private ArrayList Query(InterfaceFlags flags, int listOffset)
		{
			ArrayList configs = new ArrayList();
			using (LocalHandle entry = CreateEntry())
			{
				InterfaceFlags outFlags;
				CheckResult(WZCQueryInterface(null, flags, entry.Pointer, out outFlags));
				try
				{
					int length = Marshal.ReadInt32(entry.Pointer, listOffset);
					IntPtr data = new IntPtr(Marshal.ReadInt32(entry.Pointer, listOffset + 4));
					if ((outFlags & flags) == 0 || data == IntPtr.Zero || length < ConfigListHeaderSize)
						return configs;

					byte[] list = new byte[length];
					Marshal.Copy(data, list, 0, length);
					int count = BitConverter.ToInt32(list, 0);
					for (int i = 0; i < count; i++)
						configs.Add(new WlanConfig(list, ConfigListHeaderSize + i * WlanConfig.Size));
				}
				finally
				{
					// The adapter name stays ours: only what WZC allocated is freed.
					Marshal.WriteInt32(entry.Pointer, 0, 0);
					WZCDeleteIntfObj(entry.Pointer);
				}
			}
			return configs;
		}

		private void SetPreferredNetworks(ArrayList configs)
		{
			byte[] list = new byte[ConfigListHeaderSize + configs.Count * WlanConfig.Size];
			BitConverter.GetBytes(configs.Count).CopyTo(list, 0);
			for (int i = 0; i < configs.Count; i++)
				((WlanConfig)configs[i]).GetBytes().CopyTo(list, ConfigListHeaderSize + i * WlanConfig.Size);

			using (LocalHandle data = new LocalHandle(AllocFlags.Fixed, list))
			using (LocalHandle entry = CreateEntry())
			{
				Marshal.WriteInt32(entry.Pointer, PreferredListOffset, list.Length);
				Marshal.WriteInt32(entry.Pointer, PreferredListOffset + 4, data.Pointer.ToInt32());
				InterfaceFlags outFlags;
				CheckResult(WZCSetInterface(null, InterfaceFlags.PreferredList, entry.Pointer, out outFlags));
			}
		}
		#endregion
	}
}
