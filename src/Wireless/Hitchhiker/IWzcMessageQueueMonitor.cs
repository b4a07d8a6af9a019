/*
 * Declares the handler signature and the event through which a monitor reports each Wzc log entry
 * it reads.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    public delegate void WzcLogEntryReadEventHandler(
        object sender,
        WzcLogEntryReadEventArgs args);
    
    public interface IWzcMessageQueueMonitor
    {
        event WzcLogEntryReadEventHandler WzcLogEntryRead;
    }
}
