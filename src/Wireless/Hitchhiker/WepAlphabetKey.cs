/*
 * Holds a WEP key given as text, together with its key slot. The constructor validates both, and
 * Apply hands them to WlanConfig.SetWepKey for a wireless configuration.
 */
using System;

using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Hitchhiker;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    public class WepAlphabetKey : INetworkKey
    {
        private string _key;
        private int _keyIndex;

        public WepAlphabetKey(int keyIndex, string key)
        {
            if (keyIndex < 0 || keyIndex > 3)
            {
                throw new ArgumentException("keyIndex must between 0 and 3", "keyIndex");
            }

            // Five characters give a 40-bit key (5 × 8) and thirteen give a 104-bit key (13 × 8).
            // A null key throws NullReferenceException here instead.
            if (key.Length != 5 && key.Length != 13)
            {
                throw new ArgumentException("Length of key must either 5 (40-bit) or 13 (104-bit)", "key");
            }

            _key = key;
            _keyIndex = keyIndex;
        }

        public string Key
        {
            get { return _key; }
        }

        public int KeyIndex
        {
            get { return _keyIndex; }
        }

        public void Apply(ref Wzc.Interop.Wzc.WlanConfig config)
        {
            Wzc.Interop.Wzc.WlanConfig.SetWepKey(config, KeyIndex, Key);
        }
    }
}
