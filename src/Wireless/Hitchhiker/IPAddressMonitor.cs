/*
 * Tracks the addresses of one named adapter by reading the IP helper's adapter list at
 * construction and every half second on a thread-pool timer, raising events when the address list
 * or its scope changes. Poll is the single place that updates the index, addresses and scope,
 * under a lock. Release, Renew and FlushArp poll first to get the current adapter index, then call
 * the matching IP helper function. Property readers always see whole arrays, because Poll replaces
 * the array instead of changing it.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;

    using Quanonor.PocketPC.TheLibrary;
    using Quanonor.PocketPC.TheLibrary.Memory;

    /// <summary>
    /// Follows the address of the WLAN adapter through the IP helper, polling it with a timer.
    /// </summary>
    public class IPAddressMonitor : IIPAddressMonitor, IDisposable
    {
        #region IP helper
        /// <summary>
        /// Timer period in ms, used for the first delay and between polls; RetryInterval is the
        /// wait between release or renew tries.
        /// </summary>
        private const int PollInterval = 500;
        private const int RetryInterval = 300;

        // IP_ADAPTER_INFO and IP_ADAPTER_INDEX_MAP, 32-bit device layout.
        private const int AdapterNameOffset = 8;
        /// <summary>
        /// Offsets into one adapter record for its index and the head of its address list; the
        /// first four bytes of every record and every list entry hold the next pointer.
        /// </summary>
        private const int IndexOffset = 412;
        private const int IpAddressListOffset = 428;
        /// <summary>
        /// Within an address entry, the dotted address string follows the four-byte next pointer.
        /// </summary>
        private const int IpAddressStringOffset = 4;
        /// <summary>
        /// The index map is a four-byte index followed by 128 UTF-16 characters for the name, 260
        /// bytes in all.
        /// </summary>
        private const int IndexMapSize = 4 + 128 * 2;
        /// <summary>
        /// GetAdaptersInfo returns the overflow code when the buffer is too small and the no-data
        /// code when there are no adapters.
        /// </summary>
        private const uint ErrorBufferOverflow = 111;
        private const uint ErrorNoData = 232;

        [DllImport("iphlpapi.dll")]
        private static extern uint GetAdaptersInfo(IntPtr adapterInfo, ref int size);

        [DllImport("iphlpapi.dll")]
        private static extern uint IpReleaseAddress(byte[] adapterIndexMap);

        [DllImport("iphlpapi.dll")]
        private static extern uint IpRenewAddress(byte[] adapterIndexMap);

        [DllImport("iphlpapi.dll")]
        private static extern uint FlushIpNetTable(int index);
        #endregion

        public event EventHandler IPAddressScopeChanged;
        public event EventHandler IPAddressChanged;

        private string _adapterName;
        /// <summary>
        /// -1 until a poll finds the adapter, and set back to -1 by any successful poll that does
        /// not.
        /// </summary>
        private int _index = -1;
        private string[] _ipAddresses = new string[0];
        private IPAddressScope _ipAddressScope = IPAddressScope.Unknown;
        private object _lock = new object();
        private Timer _timer;

        public IPAddressMonitor(string adapterName)
        {
            _adapterName = adapterName;
            // The synchronous first poll fills the state before the constructor returns; later
            // polls run on thread-pool threads, so events can arrive on any thread.
            Poll(null);
            _timer = new Timer(new TimerCallback(Poll), null, PollInterval, PollInterval);
        }

        public void Dispose()
        {
            // Stops further polls; a poll already running may still finish and raise events.
            _timer.Dispose();
        }

        public IPAddressScope IPAddressScope
        {
            get { return _ipAddressScope; }
        }

        /// <summary>
        /// The first address of the adapter; null while it has none.
        /// </summary>
        public string IPAddress
        {
            get
            {
                // The array is copied to a local first, so a poll swapping it between the length
                // check and the indexing cannot split the read.
                string[] addresses = _ipAddresses;
                return addresses.Length > 0 ? addresses[0] : null;
            }
        }

        public string[] IPAddresses
        {
            // Returns a copy, so callers cannot change the monitored list.
            get { return (string[])_ipAddresses.Clone(); }
        }

        public void Release(int numberOfRetries)
        {
            Attempt(true, numberOfRetries);
        }

        public void Release()
        {
            Release(1);
        }

        public void Renew(int numberOfRetries)
        {
            Attempt(false, numberOfRetries);
        }

        public void Renew()
        {
            Renew(1);
        }

        public void FlushArp()
        {
            Poll(null);
            // The index comes from the poll just made; any failing result becomes a
            // Win32Exception.
            uint result = FlushIpNetTable(_index);
            if (result != Win32Error.Success)
                throw new Win32Exception((int)result);
        }

        #region Implementation
        private static IPAddressScope GetScope(string address)
        {
            if (address == null)
                return IPAddressScope.Unknown;

            byte[] bytes = System.Net.IPAddress.Parse(address).GetAddressBytes();
            // E.g. 169.254.x.x is Auto, 172.20.x.x is Private because 20 & 0xF0 is 16, and
            // 172.32.x.x is Public because 32 & 0xF0 is 32. Parse throws on text that is not an
            // address.
            if (bytes[0] == 169 && bytes[1] == 254)
                return IPAddressScope.Auto;
            if (bytes[0] == 10 || (bytes[0] == 172 && (bytes[1] & 0xF0) == 16) || (bytes[0] == 192 && bytes[1] == 168))
                return IPAddressScope.Private;
            return IPAddressScope.Public;
        }

        /// <summary>
        /// Releases or renews the lease, trying up to numberOfRetries times.
        /// </summary>
        private void Attempt(bool release, int numberOfRetries)
        {
            uint result = Win32Error.Success;
            // At least one try even for zero or negative counts; e.g. three tries that all fail
            // make three calls with two 300 ms waits, then throw with the last result.
            for (int i = 0; i < Math.Max(1, numberOfRetries); i++)
            {
                if (i > 0)
                    Thread.Sleep(RetryInterval);

                // Polling before each try picks up the adapter's current index, which the map must
                // carry.
                Poll(null);
                byte[] map = new byte[IndexMapSize];
                BitConverter.GetBytes(_index).CopyTo(map, 0);
                Encoding.Unicode.GetBytes(_adapterName).CopyTo(map, 4);
                result = release ? IpReleaseAddress(map) : IpRenewAddress(map);
                if (result == Win32Error.Success)
                    break;
            }
            // The closing poll picks up the address the release or renew produced and raises its
            // change events.
            Poll(null);
            if (result != Win32Error.Success)
                throw new Win32Exception((int)result);
        }

        /// <summary>
        /// Reads the adapter's index and addresses from GetAdaptersInfo and raises the events for
        /// what changed.
        /// </summary>
        private void Poll(object state)
        {
            bool addressChanged;
            bool scopeChanged;
            lock (_lock)
            {
                int index = -1;
                ArrayList addresses = new ArrayList();
                int size = 0;
                // Called with a null buffer and size zero, it only reports the size needed; any
                // other result leaves the list empty.
                uint result = GetAdaptersInfo(IntPtr.Zero, ref size);
                if (result == ErrorBufferOverflow)
                {
                    using (LocalHandle buffer = new LocalHandle(AllocFlags.Fixed, size))
                    {
                        result = GetAdaptersInfo(buffer.Pointer, ref size);
                        // Follows the records' next pointers until a null one, skipping adapters
                        // whose name differs.
                        for (IntPtr info = buffer.Pointer; result == Win32Error.Success && info != IntPtr.Zero;
                            info = new IntPtr(Marshal.ReadInt32(info)))
                        {
                            if (Marshal.PtrToStringAnsi(new IntPtr(info.ToInt32() + AdapterNameOffset)) != _adapterName)
                                continue;

                            index = Marshal.ReadInt32(info, IndexOffset);
                            for (IntPtr entry = new IntPtr(info.ToInt32() + IpAddressListOffset); entry != IntPtr.Zero;
                                entry = new IntPtr(Marshal.ReadInt32(entry)))
                            {
                                string address = Marshal.PtrToStringAnsi(new IntPtr(entry.ToInt32() + IpAddressStringOffset));
                                if (address != "0.0.0.0")
                                    addresses.Add(address);
                            }
                        }
                    }
                }
                // On any error other than no data, the previous state stays and no event is
                // raised; no data counts as an empty list.
                if (result != Win32Error.Success && result != ErrorNoData)
                    return;

                string[] ipAddresses = (string[])addresses.ToArray(typeof(string));
                IPAddressScope scope = GetScope(ipAddresses.Length > 0 ? ipAddresses[0] : null);
                addressChanged = String.Join(",", ipAddresses) != String.Join(",", _ipAddresses);
                scopeChanged = scope != _ipAddressScope;
                _index = index;
                _ipAddresses = ipAddresses;
                _ipAddressScope = scope;
            }

            // Events are raised after the lock is released, so handlers never hold it while they
            // run.
            if (addressChanged && IPAddressChanged != null)
                IPAddressChanged(this, EventArgs.Empty);
            if (scopeChanged && IPAddressScopeChanged != null)
                IPAddressScopeChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
