/*
 * Declares the key kinds, and a contract for writing a key into a Wzc config passed by reference.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    using Wzc = Wzc.Interop.Wzc;

    public enum KeyType
    {
        Wep,
        WpaPsk
    }

    public interface INetworkKey
    {
        void Apply(ref Wzc.WlanConfig config);
    }
}
