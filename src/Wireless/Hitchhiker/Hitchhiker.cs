/*
 * Starts the application with MainForm and defines the list row that shows one wireless access
 * point, identified by SSID and MAC address, together with the WlanAgent that probes it. A row
 * reacts to three sources: its agent's StateChanged, its agent's Settings.Modified, and
 * GlobalSettings.Default.Modified. The agent events arrive through proxies that Invoke onto the
 * list's thread. Each reaction recomputes the status text and icon in ResetImage, raises Updated
 * and re-sorts the row. The agent can be null while loading and can be swapped later, and SetAgent
 * moves the subscriptions so only the current agent drives the row.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Quanonor.PocketPC;
using Quanonor.PocketPC.Wireless;
using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Hitchhiker.UI;

using Microsoft.WindowsCE.Forms;

using System.Security;
using System.Security.Principal;
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Holds only Main; the private constructor keeps it from being instantiated.
    /// </summary>
    public sealed class EntryPoint
    {
        private EntryPoint()
        {
        }

        ///<summary>
        /// Entry point for the application.
        ///</summary>
        private static void Main(string[] args)
        {
            // Runs the message loop on this thread until MainForm closes.
            Application.Run(new MainForm());
        }
        
    }
}

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Column 0 (Text) holds the SSID and column 1 the status; the constructor creates both, so
    /// SetStatus can always index SubItems[1].
    /// </summary>
    internal class WlanAgentListViewItem : ListViewItem
    {
        /// <summary>
        /// Holds the array passed in, not a copy; Sort reads its first 6 bytes for tie-breaks.
        /// </summary>
        private byte[] _macAddress;
        public WlanAgentListViewItem(WlanAgent agent, string ssid, byte[] macAddress)
            : base(new string[] { ssid, (agent == null) ? "Loading" : string.Empty })
        {
            // Every item subscribes to the shared settings until it is removed with Remove.
            GlobalSettings.Default.Modified += new EventHandler(GlobalSettings_Modified);

            _macAddress = macAddress;
            // Set through the property so the agent's events are hooked. The item has no ListView
            // yet, so this runs on the caller's thread.
            Agent = agent;
            ResetImage();
        }

        public byte[] MacAddress
        {
            get { return _macAddress; }
        }

        /// <summary>
        /// Leaves the list and the shared settings. Sort moves rows through the list's collection,
        /// so they stay subscribed.
        /// </summary>
        public override void Remove()
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // detaches the handler added in the constructor.
            GlobalSettings.Default.Modified -= new EventHandler(GlobalSettings_Modified);
            base.Remove();
        }

        public event EventHandler Updated;

        /// <summary>
        /// Listeners hear of the change before the row moves. Sort does nothing while the item is
        /// outside a list.
        /// </summary>
        protected virtual void OnUpdated(EventArgs args)
        {
            if (Updated != null)
                Updated(this, args);
            
            // sort after update
            Sort();
        }

        // Summary:
        // Ensures list is ordered by score
        public void Sort()
        {
            // Selection is captured before any Remove or Insert so it can be reapplied to the
            // moved row.
            bool wasSelected = Selected;

            ListView listView = this.ListView;
            if (listView == null) return;
            // Rows are compared in display order, and this row is placed just before the first row
            // it outranks. The return right after a move keeps the foreach from running on over
            // the changed collection.
            foreach (WlanAgentListViewItem otherItem in listView.Items)
            {
                if (otherItem == this) continue;

                // An item without an agent scores 0 and has a null Config, so the tie-break below
                // uses the SSID and MAC address the item was made with.
                int thisScore = (Agent != null) ? Agent.GetScore() : 0;
                int otherScore = (otherItem.Agent != null) ? otherItem.Agent.GetScore() : 0;

                // A higher score ranks first; for example, 7 against 4 gives diff 3 and puts this
                // row ahead.
                int diff = thisScore - otherScore;

                bool shouldInsertBefore = false;
                if (diff > 0)
                    shouldInsertBefore = true;
                else if (diff == 0)
                {
                    // A positive comparison puts this row first, so SSIDs with equal scores run in
                    // descending order: "Zeta" precedes "Alpha".
                    int ssidCompare = string.Compare(this.Text, otherItem.Text);
                    if (ssidCompare > 0)
                        shouldInsertBefore = true;
                    else if (ssidCompare == 0)
                    {
                        // On equal SSID the first MAC byte that differs decides: a lower byte on
                        // this side puts it first. The MAC arrays must hold at least 6 bytes.
                        for (int i = 0; i < 6; i++)
                        {
                            if (this.MacAddress[i] < otherItem.MacAddress[i])
                            {
                                shouldInsertBefore = true;
                                break;
                            }
                            if (this.MacAddress[i] > otherItem.MacAddress[i])
                                break;
                        }
                    }
                }


                if (shouldInsertBefore)
                {
                    // If this row already sits directly above otherItem, nothing moves. Insert
                    // uses otherItem's index read after the Remove, so the row lands just before
                    // it.
                    if (this.Index + 1 != otherItem.Index)
                    {
                        listView.Items.Remove(this);
                        listView.Items.Insert(otherItem.Index, this);

                        Selected = wasSelected;
                    }
                    return;
                }
            }

            // No row ranks below this one, or it is alone in the list, so it goes to the end; this
            // runs even when it is already last.
            listView.Items.Remove(this);
            listView.Items.Add(this);
            Selected = wasSelected;

        }


        /// <summary>
        /// Picks the idle icon. With no agent, or with a protection state or priority not listed,
        /// the current ImageIndex stays. Ignored agents, and weak ones when IgnoreWeakAccessPoint
        /// is on, share index 27 ahead of any key check. Disallowed agents get no icon of their
        /// own, so a row reading "Disallowed" still carries the key or priority icon.
        /// </summary>
        private void SetIdleImage()
        {
            if (Agent != null)
            {
                if (Agent.IsIgnored)
                {
                  ImageIndex = 27;
                }
                else if (GlobalSettings.Default.IgnoreWeakAccessPoint && Agent.IsWeak)
                {
                  ImageIndex = 27;
                }
                else
                {
                    switch (Agent.ProtectionState)
                    {
                      case ProtectionState.HaveKey:
                        ImageIndex = 29;
                        break;
                      case ProtectionState.Unprotected:
                        switch (Agent.Settings.Priority)
                        {
                          case Priority.High:
                            ImageIndex = 25;
                            break;
                          case Priority.Normal:
                            ImageIndex = 0;
                            break;
                          case Priority.Low:
                            ImageIndex = 26;
                            break;
                        }
                        break;
                      case ProtectionState.NoKey:
                        ImageIndex = 1;
                        break;
                    }
                }
            }
        }

        private void SetPreparingImage()
        {
            ImageIndex = 28;
        }

        /// <summary>
        /// Several steps reuse another step's icon: failed preparation, skipped association and
        /// failed authentication show 6, and authenticating shows 2. The DNS steps show the
        /// web-server connect icons 12 and 16, and receiving shows the sending icons 17 and 21.
        /// </summary>
        private void SetFailedPreparationImage()
        {
            SetFailedAssociationImage();
        }

        public void SetAssociatingImage()
        {
            ImageIndex = 2;
        }

        public void SetSkippedAssociationImage()
        {
            SetFailedAssociationImage();
        }

        public void SetFailedAssociationImage()
        {
            ImageIndex = 6;
        }

        public void SetAuthenticatingImage()
        {
            SetAssociatingImage();
        }

        public void SetFailedAuthenticationImage()
        {
            SetFailedAssociationImage();
        }

        public void SetContactingDhcpImage()
        {
            ImageIndex = 7;
        }

        public void SetFailedContactDhcpImage()
        {
            ImageIndex = 11;
        }

        public void SetContactingDnsImage()
        {
            SetConnectingWebServerImage();
        }

        public void SetFailedContactDnsImage()
        {
            SetFailedConnectWebServerImage();
        }

        public void SetConnectingWebServerImage()
        {
          ImageIndex = 12;
        }

        public void SetFailedConnectWebServerImage()
        {
            ImageIndex = 16;
        }

        public void SetSendingRequestToWebServerImage()
        {
            ImageIndex = 17;
        }

        public void SetFailedSendRequestToWebServerImage()
        {
            ImageIndex = 21;
        }

        public void SetReceivingResponseFromWebServerImage()
        {
            SetSendingRequestToWebServerImage();
        }

        public void SetFailedReceiveResponseFromWebServerImage()
        {
            SetFailedSendRequestToWebServerImage();
        }

        public void SetSuccessfulDirectConnectionImage()
        {
          ImageIndex = 22;
        }

        public void SetSuccessfulRedirectedConnectionImage()
        {
          ImageIndex = 23;
        }

        private WlanAgent _agent;

        public WlanAgent Agent
        {
            get { return _agent; }
            set
            {
              // Off the list's thread, the change runs on that thread through a synchronous Invoke
              // and the setter returns. Outside a list, it is applied on the calling thread.
              if (this.ListView != null && this.ListView.InvokeRequired)
              {
                ListView.Invoke(new ThreadStart(() => SetAgent(value)));
                return;
              }
              SetAgent(value);
            }
        }

        private void SetAgent(WlanAgent value)
        {
          // Assigning the same agent again does nothing, which keeps handlers from being added
          // twice. The old agent's handlers come off first so it no longer updates this row.
          if (_agent != value)
          {
            if (_agent != null)
            {
              _agent.StateChanged -= new EventHandler(Agent_StateChanged_Proxy);
              _agent.Settings.Modified -= new EventHandler(Settings_Modified_Proxy);
            }
            _agent = value;
            if (_agent != null)
            {
              _agent.StateChanged += new EventHandler(Agent_StateChanged_Proxy);
              _agent.Settings.Modified += new EventHandler(Settings_Modified_Proxy);
            }
            ResetImage();
          }
        }

        /// <summary>
        /// Null when no agent is attached, as during loading.
        /// </summary>
        public WlanConfig Config
        {
            get
            {
                if (Agent == null)
                    return null;

                return Agent.Config;
            }
        }
        
        /// <summary>
        /// Agent events may be raised off the UI thread, so Invoke runs the handler on the list's
        /// thread and waits for it. An item that is not in a list drops the event, and a disposed
        /// list is ignored through the caught ObjectDisposedException.
        /// </summary>
        private void Agent_StateChanged_Proxy(object sender, EventArgs e)
        {
            if (base.ListView != null)
            {
                try
                {
                    base.ListView.Invoke(new EventHandler(Agent_StateChanged), new object[] { sender, e });   
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void Agent_StateChanged(object sender, EventArgs e)
        {
            ResetImage();
            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// A change to a global option such as AllowTrustedNetworksOnly or IgnoreWeakAccessPoint
        /// can alter status, icon and order, so all three are refreshed.
        /// </summary>
        private void GlobalSettings_Modified(object sender, EventArgs e)
        {
            ResetImage();
            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Same marshalling as Agent_StateChanged_Proxy, for changes to the agent's settings.
        /// </summary>
        private void Settings_Modified_Proxy(object sender, EventArgs e)
        {
            if (base.ListView != null)
            {
                try
                {
                    base.ListView.Invoke(new EventHandler(Settings_Modified), new object[] { sender, e });
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void Settings_Modified(object sender, EventArgs e)
        {
            ResetImage();
            OnUpdated(EventArgs.Empty);
        }

        private void SetStatus(string value)
        {
            this.SubItems[1].Text = value;
        }

        /// <summary>
        /// Maps the agent's state to status text and icon. With no agent nothing changes, so a row
        /// built without one keeps "Loading".
        /// </summary>
        private void ResetImage()
        {
            if (Agent != null)
            {
                switch (Agent.State)
                {
                    case AgentState.Idle:
                        // Idle status is chosen in this order: disallowed (only under
                        // AllowTrustedNetworksOnly), ignored, missing key, weak (only under
                        // IgnoreWeakAccessPoint), then available. For example, an ignored network
                        // with no key reads "Ignored".
                        if (GlobalSettings.Default.AllowTrustedNetworksOnly && Agent.IsAllowed == false)
                            SetStatus("Disallowed");
                        else if (Agent.IsIgnored)
                            SetStatus("Ignored");
                        else if (Agent.ProtectionState == ProtectionState.NoKey)
                        {
                            // The key name follows the authentication mode: Open or Shared means
                            // WEP, WpaPsk means WPA, and any other mode gets a generic message.
                            if ((Agent.Config.AuthenticationMode == Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211.AuthenticationMode.Open) ||
                                (Agent.Config.AuthenticationMode == Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211.AuthenticationMode.Shared))
                            {
                                SetStatus("No WEP Key");
                            }
                            else if (Agent.Config.AuthenticationMode == Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211.AuthenticationMode.WpaPsk)
                            {
                                SetStatus("No WPA Key");
                            }
                            else
                            {
                                SetStatus("No Key");
                            }
                        }
                        else if (GlobalSettings.Default.IgnoreWeakAccessPoint && Agent.IsWeak)
                            SetStatus("Weak");
                        else
                        SetStatus("Available");

                        SetIdleImage();
                        break;
                    case AgentState.Preparing:
                        SetStatus("Configuring");
                        SetPreparingImage();
                        break;
                    case AgentState.FailedPreparation:
                        SetStatus("Failed");
                        SetFailedPreparationImage();
                        break;
                    case AgentState.Associating:
                        SetStatus("Associating");
                        SetAssociatingImage();
                        break;
                    case AgentState.SkippedAssociation:
                        SetStatus("Skipped");
                        SetSkippedAssociationImage();
                        break;
                    case AgentState.FailedAssociation:
                        SetStatus("Failed");
                        SetFailedAssociationImage();
                        break;
                    // These success states, and the later ones up to the last two, keep the
                    // previous step's icon. The ones with an empty case also keep the previous
                    // status until the next step begins.
                    case AgentState.SuccessfulAssociation:
                        SetStatus("Associated");
                        break;
                    case AgentState.Authenticating:
                        SetStatus("Authenticating");
                        SetAuthenticatingImage();
                        break;
                    case AgentState.FailedAuthentication:
                        SetStatus("Failed");
                        SetFailedAuthenticationImage();
                        break;
                    case AgentState.SuccessfulAuthentication:
                        SetStatus("Authenticated");
                        break;
                    case AgentState.ContactingDhcp:
                        SetStatus("Renew IP");
                        SetContactingDhcpImage();
                        break;
                    case AgentState.FailedContactDhcp:
                        SetStatus("Failed");
                        SetFailedContactDhcpImage();
                        break;
                    case AgentState.SuccessfulContactDhcp:
                        break;
                    case AgentState.ContactingDns:
                        SetStatus("Resolving");
                        SetContactingDnsImage();
                        break;
                    case AgentState.FailedContactDns:
                        SetStatus("Failed");
                        SetFailedContactDnsImage();
                        break;
                    case AgentState.SuccessfulContactDns:
                        break;
                    case AgentState.ConnectingWebServer:
                        SetStatus("Connecting");
                        SetConnectingWebServerImage();
                        break;
                    case AgentState.FailedConnectWebServer:
                        SetStatus("Failed");
                        SetFailedConnectWebServerImage();
                        break;
                    case AgentState.SuccessfulConnectWebServer:
                        break;
                    case AgentState.SendingRequestToWebServer:
                        SetStatus("Sending");
                        SetSendingRequestToWebServerImage();
                        break;
                    case AgentState.FailedSendRequestToWebServer:
                        SetStatus("Failed");
                        SetFailedSendRequestToWebServerImage();
                        break;
                    case AgentState.SuccessfulSendRequestToWebServer:
                        break;
                    case AgentState.ReceivingResponseFromWebServer:
                        SetStatus("Receiving");
                        SetReceivingResponseFromWebServerImage();
                        break;
                    case AgentState.FailedReceiveResponseFromWebServer:
                        SetStatus("Failed");
                        SetFailedReceiveResponseFromWebServerImage();
                        break;
                    case AgentState.SuccessfulReceiveResponseFromWebServer:
                        break;
                    case AgentState.SuccessfulDirectConnection:
                        SetStatus("Successful");
                        SetSuccessfulDirectConnectionImage();
                        break;
                    case AgentState.SuccessfulRedirectedConnection:
                        SetStatus("Redirected");
                        SetSuccessfulRedirectedConnectionImage();
                        break;
                }
            }
        }
    }
}
