/*
 * Holds a WEP key as raw bytes, together with its key slot 0–3. The constructor checks the length,
 * and Apply passes a copy of the bytes to WlanConfig.SetWepKey.
 */
using System;

using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Hitchhiker;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    public class WepHexKey : INetworkKey
    {
        private byte[] _key;
        private int _keyIndex;

        public WepHexKey(int keyIndex, byte[] key)
        {
            if (keyIndex < 0 || keyIndex > 3)
            {
                throw new ArgumentException("keyIndex must between 0 and 3", "keyIndex");
            }

            if (key.Length != 5 && key.Length != 13)
            {
                throw new ArgumentException("Length of key must either 5 (40-bit) or 13 (104-bit)", "key");
            }

            // The array is stored without copying, so later changes the caller makes to it also
            // change this key.
            _key = key;
            _keyIndex = keyIndex;
        }

        public byte[] GetKey() 
        {
            // The clone keeps callers of GetKey from changing the stored bytes.
            return (byte[])_key.Clone();
        }

        public int KeyIndex
        {
            get { return _keyIndex; }
        }

        public void Apply(ref Wzc.Interop.Wzc.WlanConfig config)
        {
            Wzc.Interop.Wzc.WlanConfig.SetWepKey(config, KeyIndex, GetKey());
        }
    }
}
