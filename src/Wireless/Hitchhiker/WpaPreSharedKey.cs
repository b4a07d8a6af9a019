/*
 * Holds a WPA pre-shared passphrase of 8 to 63 characters and writes it into a configuration
 * through WlanConfig.SetWpaPsk.
 */
using System;

using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Hitchhiker;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    public class WpaPreSharedKey : INetworkKey
    {
        private string _key;        

        public WpaPreSharedKey(string key)
        {
            // Both limits are inclusive: an 8-character key passes, while 7 or 64 characters
            // throw.
            if (key.Length < 8 || key.Length > 63)
            {
                throw new ArgumentException("Length of key must between 8 and 63", "key");
            }
            _key = key;            
        }

        public string Key
        {
            get { return _key; }
        }

        public void Apply(ref Wzc.Interop.Wzc.WlanConfig config)
        {
            Wzc.Interop.Wzc.WlanConfig.SetWpaPsk(ref config, Key); 
            
        }

    }
}
