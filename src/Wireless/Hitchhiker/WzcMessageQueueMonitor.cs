/*
 * Turns each message from a PeerMessageQueue into a WzcLogEntryRead event that carries the same
 * log entry. The queue is created and subscribed together with the monitor, so entries arrive from
 * construction on, and Dispose releases the queue.
 */
using System;
using Quanonor.PocketPC.Wireless.Wzc;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Raises WzcLogEntryRead on the UI thread for every entry the PeerMessageQueue reads from the
    /// WZC log.
    /// </summary>
    public class WzcMessageQueueMonitor : IWzcMessageQueueMonitor, IDisposable
    {
        private PeerMessageQueue _peerMessageQueue = new PeerMessageQueue();

        public WzcMessageQueueMonitor()
        {
            _peerMessageQueue.MessageReceived += new EventHandler<MessageReceivedEventArgs>(PeerMessageQueue_MessageReceived);
        }

        public event WzcLogEntryReadEventHandler WzcLogEntryRead;

        private void PeerMessageQueue_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // With no subscriber the entry is dropped, not kept for later.
            if (WzcLogEntryRead != null)
            {
                WzcLogEntryRead(this, new WzcLogEntryReadEventArgs(e.LogEntry));
            }
        }

        public void Dispose()
        {
            _peerMessageQueue.Dispose();
        }
    }
}
