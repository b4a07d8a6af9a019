/*
 * Four ordered priority levels, whose values rise from Ignore at 0 to High at 3.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    using Microsoft.WindowsCE.Forms;
    using Wzc = Wzc.Interop.Wzc;

    public enum Priority
    {
        Ignore = 0,
        Low = 1,
        Normal = 2,
        High = 3
    }
}
