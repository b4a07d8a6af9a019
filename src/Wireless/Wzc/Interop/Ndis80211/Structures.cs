namespace Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211
{
}
