/*
 * Names three protection states: no key, a key held, or unprotected.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    using Microsoft.WindowsCE.Forms;
    using Wzc = Wzc.Interop.Wzc;

    public enum ProtectionState
    {
        NoKey,
        HaveKey,
        Unprotected
    }
}
