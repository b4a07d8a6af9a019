/*
 * Declares what an IP address monitor offers: events for a change of address or of address scope,
 * read-only views of the current scope, the address and the full address list, and calls to
 * release, renew and flush ARP. Release and Renew each come with and without a retry count.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    using System;
    using System.Net;

    /// <summary>
    /// The numbers differ from IPAddressType, where Unknown is 0 and Public is 3, so convert
    /// between the two enums by name, not by casting.
    /// </summary>
    public enum IPAddressScope
    {
        Auto = 0,
        Private = 1,
        Public = 2,
        Unknown = 3
    }

    public enum IPAddressType
    {
        Unknown,
        Auto,
        Private,
        Public
    }

    public interface IIPAddressMonitor
    {
        event EventHandler IPAddressScopeChanged;
        event EventHandler IPAddressChanged;

        IPAddressScope IPAddressScope
        {
            get;
        }

        string IPAddress
        {
            get;
        }

        string[] IPAddresses
        {
            get;
        }
        
        void Release(int numberOfRetries);
        void Release();

        void Renew(int numberOfRetries);
        void Renew();

        void FlushArp();
    }
}
