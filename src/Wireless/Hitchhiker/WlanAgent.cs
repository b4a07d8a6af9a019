/*
 * Tracks one wireless access point and tests whether a connection through it reaches a target web
 * server, as a chain of states. Log entries from the WZC message queue monitor drive the
 * association and authentication states. The handling of each success state in SetState then
 * starts the next step: DHCP polling, DNS lookup, TCP connect, HTTP request send, response receive
 * and evaluation. Each step is guarded by an abort timer held in the single _timer field.
 * Asynchronous callbacks carry a test sequence number and drop their result when it is stale or
 * the state has moved on. GetScore combines the per-access-point counters in AgentSettings with
 * signal strength and global settings, so CompareTo can rank agents.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211;
using IO = System.IO;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Holds the configuration, persisted settings and current test state for one access point.
    /// Instances order by GetScore. Dispose unsubscribes from the WZC monitor and destroys any
    /// armed abort timer.
    /// </summary>
    public class WlanAgent : IComparable, IDisposable
    {
        #region Constructor/Destructor
        /// <summary>
        /// Only config is checked for null. wzcMessageQueueMonitor must be non-null because the
        /// constructor subscribes to it right away. ipAddressMonitor is used later, when
        /// association, DHCP renewal or polling start. _config is stored before LoadSettings
        /// because the settings file is chosen from Config.Ssid and Config.MacAddress.
        /// </summary>
        public WlanAgent(
            WlanConfig config,
            IIPAddressMonitor ipAddressMonitor,
            IWzcMessageQueueMonitor wzcMessageQueueMonitor,
            bool haveKey,
            bool isWzcManaged)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            _haveKey = haveKey;
            _isWzcManaged = isWzcManaged;
            _config = config;

            _ipAddressMonitor = ipAddressMonitor;
            _wzcMessageQueueMonitor = wzcMessageQueueMonitor;

            // Restore the settings
            LoadSettings();

            // Handle WZC log entries!
            HookWzcServiceLogEntry();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns the score difference, so an ascending sort puts the lowest-scoring agent first
        /// and the best candidate last. For example, scores 1070 and 70 give 1000, meaning this
        /// agent ranks after the other. Scores are recomputed on each call from time-based windows,
        /// so they can change between two comparisons.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is WlanAgent)
            {
                return (this.GetScore() - ((WlanAgent)obj).GetScore());
            }
            else
            {
                throw new ArgumentException("obj must be of type WlanAgent");
            }
        }
        /// <summary>
        /// Idle has no handling in SetState, but StateChanged is still raised. The one-shot abort
        /// callbacks check the state and change nothing once it is Idle.
        /// </summary>
        public void Reset()
        {
            SetState(AgentState.Idle);
        }
        /// <summary>
        /// Entering Preparing calls ConfigureNetworkProfile and arms the preparation abort timer.
        /// </summary>
        public void Prepare()
        {
            SetState(AgentState.Preparing);
        }
        /// <summary>
        /// Marks this agent as boosted for GlobalSettings.Default.BoostPriorityInterval from now.
        /// IsBoost then adds 5000 to GetScore, which is more than all other bonuses combined (at
        /// most 5 + 10 + 40 + 3000 = 3055).
        /// </summary>
        public void BoostPriority()
        {
            _lastBoost = DateTime.Now;
        }
        #endregion
        #region Public Properties
        public bool IsDisposed
        {

            get
            {
                return _isDisposed;
            }
        }
        #endregion
        #region Non-Public Methods
        /// <summary>
        /// Subscribes WzcMessageQueueMonitor_WzcLogEntryRead, so WZC log entries drive this agent's
        /// association and authentication states until Dispose unhooks it.
        /// </summary>
        private void HookWzcServiceLogEntry()
        {
            _wzcMessageQueueMonitor.WzcLogEntryRead += new WzcLogEntryReadEventHandler(WzcMessageQueueMonitor_WzcLogEntryRead);
        }

        /// <summary>
        /// Removal with a fresh delegate instance works because delegates compare equal when their
        /// target and method match.
        /// </summary>
        private void UnhookWzcServiceLogEntry()
        {
            _wzcMessageQueueMonitor.WzcLogEntryRead -= new WzcLogEntryReadEventHandler(WzcMessageQueueMonitor_WzcLogEntryRead);
        }

        /// <summary>
        /// Load the settings from the settings file, if it does not exists, create a new settings file
        /// </summary>
        public void LoadSettings()
        {
            // Settings are keyed by SSID plus the MAC address as uppercase hex without separators.
            // BitConverter.ToString gives "0A-FF" for the bytes {0x0A, 0xFF}, and removing the
            // dashes gives "0AFF". Calling this again replaces the AgentSettings instance with
            // whatever CreateOrLoadFromFile returns.
            _settings = AgentSettings.CreateOrLoadFromFile(
                Config.Ssid,
                BitConverter.ToString(Config.MacAddress).Replace("-", String.Empty));
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Runs Dispose(false) only if Dispose was never called, because Dispose suppresses
        /// finalization.
        /// </summary>
        ~WlanAgent()
        {
            Dispose(false);
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            Dispose(true);
        }

        /// <summary>
        /// The _isDisposed flag makes the cleanup run once; later calls only repeat
        /// GC.SuppressFinalize. The disposing and finalizer paths do the same work: they stamp
        /// LastSeen, unsubscribe from the WZC monitor and destroy the abort timer. Timer and socket
        /// callbacks that check IsDisposed stop there once the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Set before the cleanup, so a second call, or a callback checking IsDisposed,
                // already sees the agent as disposed while the cleanup runs.
                _isDisposed = true;

                // Update those ones that should not be actualized
                // because the agent is still active
                //
                Settings.LastSeen = DateTime.Now;

                UnhookWzcServiceLogEntry();
                DestroyTimer();
            }

            GC.SuppressFinalize(this);
        }
        #endregion
        #region Events
        /// <summary>
        /// Raised on every SetState, and also when HaveKey or IsWzcManaged change. Handlers can run
        /// on timer, socket-callback or WZC log-entry threads, because all of these call SetState.
        /// </summary>
        public event EventHandler StateChanged;
        /// <summary>
        /// Counters follow every state set, not only distinct transitions. The HaveKey and
        /// IsWzcManaged setters raise StateChanged with an unchanged State and count nothing.
        /// FailedPreparation and SkippedAssociation are not counted as failures.
        /// </summary>
        protected virtual void OnStateChanged(EventArgs args)
        {
            switch (State)
            {
                #region Increment NumberOfFailedConnections
                case AgentState.FailedAssociation:
                case AgentState.FailedAuthentication:
                case AgentState.FailedContactDhcp:
                case AgentState.FailedContactDns:
                case AgentState.FailedConnectWebServer:
                case AgentState.FailedSendRequestToWebServer:
                case AgentState.FailedReceiveResponseFromWebServer:
                    Settings.NumberOfFailedConnections++;
                    break;
                #endregion
                #region Increment NumberOfSuccessfulConnections
                case AgentState.SuccessfulRedirectedConnection:
                case AgentState.SuccessfulDirectConnection:
                    // BeginUpdate and EndUpdate bracket the counter increment and the LastConnect
                    // stamp as one update to Settings.
                    Settings.BeginUpdate();
                    Settings.NumberOfSuccessfulConnections++;
                    Settings.LastConnect = DateTime.Now;
                    Settings.EndUpdate();
                    break;
                #endregion
            }

            // This runs before SetState handles the new state, so handlers see each state before
            // its next stage starts. The nested SetState calls that follow raise the event again
            // for every later stage.
            if (StateChanged != null)
            {
                StateChanged(this, args);
            }
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Assigning a different config refreshes LastActive, which keeps IsActive true. Assigning
        /// the current config changes nothing.
        /// </summary>
        public WlanConfig Config
        {
            get
            {
                return _config;
            }
            set
            {
                if (_config != value)
                {
                    // If the new config reports WepDisabled or Open while the old one reported
                    // something else, the old privacy or authentication mode is written into the
                    // new object. So protection once seen is kept: old Privacy WEP with new
                    // WepDisabled stays WEP. A new config that reports protection replaces the old
                    // values.
                    if (_config != null && value != null)
                    {
                        if (value.Privacy == WepStatus.WepDisabled && _config.Privacy != value.Privacy)
                        {
                            value.Privacy = _config.Privacy;
                        }

                        if (value.AuthenticationMode == AuthenticationMode.Open && _config.AuthenticationMode != value.AuthenticationMode)
                        {
                            value.AuthenticationMode = _config.AuthenticationMode;
                        } // if
                    } // if

                    _config = value;
                    _lastActive = DateTime.Now;
                }
            }
        }
        /// <summary>
        /// ProtectionState also reads this flag when the first byte of the config's key material is
        /// zero.
        /// </summary>
        public bool HaveKey
        {
            get
            {
                return _haveKey;
            }
            set
            {
                if (_haveKey != value)
                {
                    _haveKey = value;
                    if (StateChanged != null)
                    {
                        StateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// _lastBoost starts at DateTime.MinValue, so IsBoost is false until BoostPriority is
        /// called.
        /// </summary>
        public bool IsBoost
        {
            get
            {
                return (DateTime.Now - _lastBoost) < GlobalSettings.Default.BoostPriorityInterval;
            }
        }
        /// <summary>
        /// Broader than the failure counter in OnStateChanged. FailedPreparation and
        /// SkippedAssociation count here too. So do three or more preparation failures since the
        /// last Associating state, and a redirected connection when
        /// TreatRedirectedConnectionAsFailure is on. GetScore subtracts 50 for it.
        /// </summary>
        public bool IsFailed
        {
            get
            {
                switch (State)
                {
                    case AgentState.FailedPreparation:
                    case AgentState.SkippedAssociation:
                    case AgentState.FailedAssociation:
                    case AgentState.FailedAuthentication:

                    case AgentState.FailedContactDhcp:
                    case AgentState.FailedContactDns:
                    case AgentState.FailedConnectWebServer:
                    case AgentState.FailedSendRequestToWebServer:
                    case AgentState.FailedReceiveResponseFromWebServer:
                        return true;
                    default:
                        if (NumberOfPreparationFailure >= 3)
                        {
                            return true;
                        } // if
                        if (GlobalSettings.Default.TreatRedirectedConnectionAsFailure && State == AgentState.SuccessfulRedirectedConnection)
                        {
                            return true;
                        } // if
                        break;
                } // switch

                return false;
            }
        }

        /// <summary>
        /// Compares Config.Ssid ordinally and case-sensitively against the trusted list. With an
        /// empty list no SSID is allowed, which matters only when AllowTrustedNetworksOnly is on.
        /// </summary>
        public bool IsAllowed
        {
            get
            {
                foreach (string ssid in GlobalSettings.Default.TrustedNetworks)
                {
                    if (ssid == Config.Ssid)
                    {
                        return true;
                    } // if
                }
                return false;
            }
        }

        /// <summary>
        /// True when either the per-access-point settings flag is set or the SSID is in the global
        /// ignored list. GetScore subtracts 1000 for it.
        /// </summary>
        public bool IsIgnored
        {
            get
            {
                return IsIgnoredByBssid || IsIgnoredBySsid;
            }
        }
        /// <summary>
        /// Read from this agent's AgentSettings, which are keyed by SSID and MAC address, so the
        /// flag covers this one access point only.
        /// </summary>
        public bool IsIgnoredByBssid
        {
            get
            {
                return Settings.IsIgnored;
            }
        }
        /// <summary>
        /// Uses the same ordinal comparison as IsAllowed, so every agent with a listed SSID is
        /// ignored, whatever its MAC address.
        /// </summary>
        public bool IsIgnoredBySsid
        {
            get
            {
                String ssid = Config.Ssid;

                foreach (string ignoreSsid in GlobalSettings.Default.IgnoredSsids)
                {
                    if (ignoreSsid == ssid)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool IsWzcManaged
        {
            get
            {
                return _isWzcManaged;
            }
            set
            {
                if (_isWzcManaged != value)
                {
                    _isWzcManaged = value;
                    if (StateChanged != null)
                    {
                        StateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// LastConnect is stamped on each successful connection, and when WZC turns to another SSID
        /// after a success. Within WasConnectedInterval of that stamp, GetScore adds 1000.
        /// </summary>
        public bool WasConnected
        {
            get
            {
                return (DateTime.Now - Settings.LastConnect) < GlobalSettings.Default.WasConnectedInterval;
            }
        }
        /// <summary>
        /// Returns Unprotected when privacy is disabled. Otherwise a non-zero first byte of
        /// KeyMaterial counts as a configured key; failing that, HaveKey decides. NoKey costs 1000
        /// in GetScore. KeyMaterial needs at least one element whenever privacy is on.
        /// </summary>
        public ProtectionState ProtectionState
        {
            get
            {
                if (Config.Privacy == WepStatus.WepDisabled)
                {
                    return ProtectionState.Unprotected;
                }
                else
                {
                    if (Config.KeyMaterial[0] != 0)
                    {
                        return ProtectionState.HaveKey;
                    }
                    else
                    {
                        if (_haveKey)
                        {
                            return ProtectionState.HaveKey;
                        }
                        else
                        {
                            return ProtectionState.NoKey;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// LastActive is set at construction and refreshed only when a different Config is
        /// assigned. An agent that gets no new Config for RemoveVanishedAgentInterval therefore
        /// becomes inactive.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return (DateTime.Now - LastActive) < GlobalSettings.Default.RemoveVanishedAgentInterval;
            }
        }
        /// <summary>
        /// True from SuccessfulAssociation onward, including failures of the later stages, since
        /// SetState starts those stages only after association succeeded. False before association,
        /// on association or authentication failure, and when skipped. A redirected result depends
        /// on TreatRedirectedConnectionAsFailure. Any state not listed throws
        /// InvalidOperationException.
        /// </summary>
        public bool IsAssociated
        {
            get
            {
                switch (State)
                {
                    case AgentState.Associating:
                    case AgentState.Authenticating:
                        return false;

                    case AgentState.ContactingDhcp:
                    case AgentState.ContactingDns:
                    case AgentState.ConnectingWebServer:
                    case AgentState.SendingRequestToWebServer:
                    case AgentState.ReceivingResponseFromWebServer:
                        return true;
                    
                    case AgentState.FailedAssociation:
                    case AgentState.FailedAuthentication:
                        return false;

                    case AgentState.FailedContactDhcp:
                    case AgentState.FailedContactDns:
                    case AgentState.FailedConnectWebServer:
                    case AgentState.FailedSendRequestToWebServer:
                    case AgentState.FailedReceiveResponseFromWebServer:
                        return true;

                    case AgentState.FailedPreparation:
                        return false;

                    case AgentState.Idle:
                    case AgentState.Preparing:
                        return false;

                    case AgentState.SkippedAssociation:
                        return false;

                    case AgentState.SuccessfulAssociation:
                    case AgentState.SuccessfulAuthentication:

                    case AgentState.SuccessfulContactDhcp:
                    case AgentState.SuccessfulContactDns:
                    case AgentState.SuccessfulConnectWebServer:
                    case AgentState.SuccessfulSendRequestToWebServer:
                    case AgentState.SuccessfulReceiveResponseFromWebServer:

                    case AgentState.SuccessfulDirectConnection:
                        return true;

                    case AgentState.SuccessfulRedirectedConnection:
                        if (GlobalSettings.Default.TreatRedirectedConnectionAsFailure)
                        {
                            return false;
                        } // if
                        else
                        {
                            return true;
                        } // if

                    default:
                        throw new InvalidOperationException(
                            String.Format("Unknown agent state ({0})", State));
                }
            }
        }
        /// <summary>
        /// True while a test is under way: from Preparing through every in-progress and
        /// intermediate success stage, and for a direct connection. False when Idle and for every
        /// failure or skip. GetScore adds 1000 for it. The WZC handler sends a connecting agent
        /// back to Idle when WZC works on another SSID.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                switch (State)
                {
                    case AgentState.Associating:
                    case AgentState.Authenticating:

                    case AgentState.ContactingDhcp:
                    case AgentState.ContactingDns:
                    case AgentState.ConnectingWebServer:
                    case AgentState.SendingRequestToWebServer:
                    case AgentState.ReceivingResponseFromWebServer:
                        return true;

                    case AgentState.FailedAssociation:
                    case AgentState.FailedAuthentication:

                    case AgentState.FailedContactDhcp:
                    case AgentState.FailedContactDns:
                    case AgentState.FailedConnectWebServer:
                    case AgentState.FailedSendRequestToWebServer:
                    case AgentState.FailedReceiveResponseFromWebServer:
                        return false;

                    case AgentState.FailedPreparation:
                        return false;
                    
                    case AgentState.Idle:
                        return false;
                    case AgentState.Preparing:
                        return true;

                    case AgentState.SkippedAssociation:
                        return false;


                    case AgentState.SuccessfulAssociation:
                    case AgentState.SuccessfulAuthentication:

                    case AgentState.SuccessfulContactDhcp:
                    case AgentState.SuccessfulContactDns:
                    case AgentState.SuccessfulConnectWebServer:
                    case AgentState.SuccessfulSendRequestToWebServer:
                    case AgentState.SuccessfulReceiveResponseFromWebServer:
                        return true;

                    case AgentState.SuccessfulDirectConnection:
                        return true;

                    case AgentState.SuccessfulRedirectedConnection:
                        if (GlobalSettings.Default.TreatRedirectedConnectionAsFailure)
                        {
                            return false;
                        } // if
                        else
                        {
                            return true;
                        } // if

                    default:
                        throw new InvalidOperationException(
                            String.Format("Unknown agent state ({0})", State));
                }
            }
        }
        /// <summary>
        /// Only the two final outcomes count, and a redirected connection counts only while
        /// TreatRedirectedConnectionAsFailure is off. GetScore adds 1000. The WZC handler uses this
        /// to ignore repeated authentication successes after a finished test.
        /// </summary>
        public bool IsSucceed
        {
            get
            {
                if (State == AgentState.SuccessfulDirectConnection ||
                    (State == AgentState.SuccessfulRedirectedConnection && GlobalSettings.Default.TreatRedirectedConnectionAsFailure == false))
                {
                    return true;
                }

                return false;
            }
        }
        public DateTime LastActive
        {
            get
            {
                return _lastActive;
            }
        }
        /// <summary>
        /// _lastFailure is stamped by every Failed state handled in SetState, and by a redirected
        /// result treated as a failure. For two seconds after that, GetScore subtracts a further
        /// 50.
        /// </summary>
        public bool IsFailedRecently
        {
            get
            {
                return (DateTime.Now - _lastFailure) < TimeSpan.FromSeconds(2);
            }
        }
        /// <summary>
        /// Counts FailedPreparation entries since the last Associating state. IsFailed treats 3 or
        /// more as failed.
        /// </summary>
        public int NumberOfPreparationFailure
        {
            get
            {
                return _numberOfPreparationFailure;
            }
        }
        public AgentSettings Settings
        {
            get
            {
                return _settings;
            }
        }
        public AgentState State
        {
            get
            {
                return _state;
            }
        }
        #endregion
        #region Non-Public Methods
        /// <summary>
        /// Starts at 50 and adds the 0 to 5 signal meter, up to 10 for the success ratio, and 20 or
        /// 40 for Normal or High priority. Large fixed bonuses and penalties follow, so status
        /// outweighs signal. Example: meter 4, 10 successes and 2 failures, Normal priority and no
        /// flags give 50 + 4 + 7 + 20 = 81.
        /// </summary>
        public int GetScore()
        {
            int score = 50;

            score += GetMeter();

            // The ratio bonus applies only when successes outnumber failures, and x maps the
            // success share from 0.5..1 onto 0..1. For 10 and 2: 0.833, then 0.333, then 0.667,
            // giving 7. For 5 and 3: 0.625, then 0.25, giving 2.5, which Math.Round rounds to the
            // even 2.
            if (Settings.NumberOfSuccessfulConnections > Settings.NumberOfFailedConnections)
            {
                float x;
                x = (float)Settings.NumberOfSuccessfulConnections /
                    (Settings.NumberOfSuccessfulConnections + Settings.NumberOfFailedConnections);
                x -= 0.5f; x *= 2;
                x = Math.Min(1.0f, Math.Max(0.0f, x));

                score += (int)Math.Round(x * 10);
            }

            // Priorities other than High and Normal add nothing.
            switch (Settings.Priority)
            {
                case Priority.High:
                    score += 40;
                    break;
                case Priority.Normal:
                    score += 20;
                    break;
            } // switch

            if (IsBoost)
            {
                score += 5000;
            }

            if (WasConnected)
            {
                score += 1000;
            }

            if (IsConnecting)
            {
                score += 1000;
            }

            if (IsSucceed)
            {
                score += 1000;
            }

            // Penalties stack. For example, an ignored, weak access point without a key loses 3000
            // when IgnoreWeakAccessPoint is on.
            if (ProtectionState == ProtectionState.NoKey)
            {
                score -= 1000;
            }

            if (IsFailed)
            {
                score -= 50;
            }

            if (IsFailedRecently)
            {
                score -= 50;
            }

            if (IsIgnored)
            {
                score -= 1000;
            }

            if (GlobalSettings.Default.IgnoreWeakAccessPoint && IsWeak)
            {
                score -= 1000;
            }

            if (GlobalSettings.Default.TreatRedirectedConnectionAsFailure && State == AgentState.SuccessfulRedirectedConnection)
            {
                score -= 1000;
            }

            // With AllowTrustedNetworksOnly on, an untrusted agent always ends negative. 100000 is
            // subtracted, and if the result is still positive the score is forced to -100000.
            if (GlobalSettings.Default.AllowTrustedNetworksOnly && !IsAllowed)
            {
                score -= 100000;
                if (score > 0)
                {
                    score = -100000;
                } // if
            }

            return score;
        }

        /// <summary>
        /// Meter 0 or 1, that is, an RSSI below -81.
        /// </summary>
        public bool IsWeak
        {
            get
            {
                return GetMeter() <= 1;
            }
        }

        /// <summary>
        /// Maps the RSSI onto 0..5, and each bound is exclusive. For example, -75 is not below -81
        /// but is below -71, giving 2. Exactly -67 is not below -67, so it falls through to 4.
        /// </summary>
        public int GetMeter()
        {
            int meter;

            if (Config.Rssi < -90)
            {
                meter = 0;
            }
            else if (Config.Rssi < -81)
            {
                meter = 1;
            }
            else if (Config.Rssi < -71)
            {
                meter = 2;
            }
            else if (Config.Rssi < -67)
            {
                meter = 3;
            }
            else if (Config.Rssi < -57)
            {
                meter = 4;
            }
            else
            {
                meter = 5;
            }

            return meter;
        }

        /// <summary>
        /// Logs, stores the state and raises StateChanged, then runs the handling for the new
        /// state. Failure states stamp _lastFailure. In-progress states arm their abort timer.
        /// Success states stop the timer and start the next stage, which calls SetState again. A
        /// chain of successes therefore runs nested on the calling thread until an asynchronous
        /// step begins.
        /// </summary>
        private void SetState(AgentState value)
        {
            Logger.WriteLine("WlanAgent[ \"{0}\" ].SetState = \"{1}\"",
                Config.Ssid, value);

            // Written before OnStateChanged, so the counters and the handlers there see the new
            // value.
            _state = value;
            OnStateChanged(EventArgs.Empty);

            // Process state
            switch (State)
            {
                case AgentState.Preparing:
                    ConfigureNetworkProfile();
                    InitializePreparationAbortTimer();
                    break;

                case AgentState.FailedPreparation:
                    ++_numberOfPreparationFailure;
                    _lastFailure = DateTime.Now;
                    DestroyTimer();
                    break;

                // A new association resets the preparation-failure count, asks the IP monitor to
                // release the current address, and arms the association abort timer. A
                // Win32Exception from the release is ignored, and association goes on.
                case AgentState.Associating:
                    _numberOfPreparationFailure = 0;
                    DestroyTimer();

                    try
                    {
                        _ipAddressMonitor.Release();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                    } // catch

                    InitializeAssociatingAbortTimer();
                    break;

                case AgentState.FailedAssociation:
                    DestroyTimer();
                    _lastFailure = DateTime.Now;
                    break;

                // Reached from an authentication success entry in the WZC handler. With DHCP on,
                // ContactDhcp flushes ARP, renews the address and starts the 500 ms poll.
                case AgentState.SuccessfulAssociation:
                case AgentState.SuccessfulAuthentication:
                    DestroyTimer();
                    // With DHCP off, the DHCP step is skipped and the test goes on with DNS.
                    if (Settings.EnableDhcp)
                    {
                        ContactDhcp();
                    } // if
                    else
                    {
                        ConnectDns();
                    }
                    break;

                // On a WM2003SE device, the 500 ms DHCP poll is armed here instead of the
                // authentication abort timer. A private or public address seen while still
                // Authenticating then leads straight to SuccessfulContactDhcp and DNS. An
                // automatic address or the DHCP timeout gives FailedAuthentication.
                case AgentState.Authenticating:
                    DestroyTimer();

                    if (Device.GetDeviceType() == DeviceType.WM2003SE)
                    {
                        InitializeContactDhcpAbortTimer();
                    } // if
                    else
                    {
                        InitializeAuthenticatingAbortTimer();
                    }
                    break;

                case AgentState.FailedAuthentication:
                    DestroyTimer();
                    _lastFailure = DateTime.Now;
                    break;

                case AgentState.ContactingDhcp:
                    InitializeContactDhcpAbortTimer();
                    break;

                case AgentState.FailedContactDhcp:
                    DestroyTimer();
                    _lastFailure = DateTime.Now;
                    break;

                case AgentState.SuccessfulContactDhcp:
                    DestroyTimer();
                    ConnectDns();
                    break;

                case AgentState.ContactingDns:
                    InitializeConnectDnsAbortTimer();
                    break;

                case AgentState.FailedContactDns:
                    DestroyTimer();
                    _lastFailure = DateTime.Now;
                    break;

                case AgentState.SuccessfulContactDns:
                    DestroyTimer();
                    ConnectWebServer();
                    break;

                case AgentState.ConnectingWebServer:
                    InitializeConnectWebServerAbortTimer();
                    break;

                case AgentState.FailedConnectWebServer:
                    _lastFailure = DateTime.Now;
                    break;

                case AgentState.SuccessfulConnectWebServer:
                    DestroyTimer();
                    SendRequestToWebServer();
                    break;

                case AgentState.SendingRequestToWebServer:
                    InitializeSendRequestToWebServerAbortTimer();
                    break;

                case AgentState.FailedSendRequestToWebServer:
                    _lastFailure = DateTime.Now;
                    break;

                case AgentState.SuccessfulSendRequestToWebServer:
                    DestroyTimer();
                    ReceiveResponseFromWebServer();
                    break;

                case AgentState.ReceivingResponseFromWebServer:
                    InitializeReceiveResponseFromWebServerAbortTimer();
                    break;

                case AgentState.FailedReceiveResponseFromWebServer:
                    _lastFailure = DateTime.Now;
                    break;

                // EvaluateWebResponse reads the received bytes and sets the final Direct or
                // Redirected state.
                case AgentState.SuccessfulReceiveResponseFromWebServer:
                    DestroyTimer();
                    EvaluateWebResponse();
                    break;

                // A redirected result is stamped as a recent failure only when the global setting
                // treats it as one. OnStateChanged has already counted it as a successful
                // connection either way.
                case AgentState.SuccessfulRedirectedConnection:
                    if (GlobalSettings.Default.TreatRedirectedConnectionAsFailure)
                    {
                        _lastFailure = DateTime.Now;
                    } // if
                    break;

                case AgentState.SkippedAssociation:
                case AgentState.SuccessfulDirectConnection:
                    break;
            }
        }

        private void DestroyTimer()
        {
            // Taken out of the field in one step, so two threads never dispose the same timer or
            // drop a newer one.
            Timer timer = Interlocked.Exchange(ref _timer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        /// <summary>
        /// Each Initialize...AbortTimer method first disposes whatever timer is in _timer, because
        /// only one abort timer exists at a time. It then arms a one-shot timer for its configured
        /// interval.
        /// </summary>
        private void InitializeAssociatingAbortTimer()
        {
            DestroyTimer();
            _timer = new Timer(
                new TimerCallback(AssociatingAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortAssociationInterval,
                NoPeriodicSignaling);
        }

        /// <summary>
        /// Fires once. It changes state only if association is still in progress, so a log entry
        /// that moved the state on in the meantime takes precedence.
        /// </summary>
        private void AssociatingAbortTimerCallback(Object state)
        {
            DestroyTimer();
            if (IsDisposed) return;

            if (State == AgentState.Associating)
            {
                SetState(AgentState.FailedAssociation);
            }
        }

        private void InitializeAuthenticatingAbortTimer()
        {
            DestroyTimer();
            _timer = new Timer(
                new TimerCallback(AuthenticatingAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortAuthenticationInterval,
                NoPeriodicSignaling);
        }

        private void AuthenticatingAbortTimerCallback(Object state)
        {
            DestroyTimer();
            if (IsDisposed) return;

            if (State == AgentState.Authenticating)
            {
                SetState(AgentState.FailedAuthentication);
            }
        }

        private void InitializePreparationAbortTimer()
        {
            DestroyTimer();
            _timer = new Timer(
                new TimerCallback(PreparationAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortPreparationInterval,
                NoPeriodicSignaling);
        }

        /// <summary>
        /// Only disposes the timer; the state stays Preparing.
        /// </summary>
        private void PreparationAbortTimerCallback(Object state)
        {
            DestroyTimer();

            // Let WZC turn off obviously failed, e.g., network not in range
        }

        /// <summary>
        /// Compares byte by byte; arrays of different length never match. Neither argument may be
        /// null.
        /// </summary>
        private static bool IsBssidEquals(byte[] bssid1, byte[] bssid2)
        {
            if (bssid1.Length != bssid2.Length)
            {
                return false;
            } // if

            for (int i = 0; i < bssid1.Length; i++)
            {
                if (bssid1[i] != bssid2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks only at the first three bytes, so a BSSID whose first three bytes are zero counts
        /// as empty. The array needs at least three elements.
        /// </summary>
        private static bool IsEmptyBssid(byte[] bssid)
        {
            for (int i = 0; i < 3; i++)
            {
                if (bssid[i] != 0)
                {
                    return false;
                } // if
            }
            return true;
        }

        /// <summary>
        /// Handles every WZC log entry while the agent is not disposed. Entries for another,
        /// non-empty SSID end or interrupt this agent's test. Entries for this SSID are matched
        /// against Config.MacAddress. If they name a different BSSID with the same SSID, the agent
        /// goes to SkippedAssociation.
        /// </summary>
        public void WzcMessageQueueMonitor_WzcLogEntryRead(Object sender, WzcLogEntryReadEventArgs args)
        {
            if (IsDisposed) return;

            bool sameSsid = args.LogEntry.Ssid == Config.Ssid;
            bool emptyBssid = IsEmptyBssid(args.LogEntry.Bssid);
            bool sameBssid = IsBssidEquals(args.LogEntry.Bssid, Config.MacAddress);

            if (sameSsid == false)
            {
                // Entries with a null or empty SSID name no network and are ignored. For other
                // SSIDs, a succeeded agent stamps LastConnect and a connecting one drops back to
                // Idle.
                if (args.LogEntry.Ssid != null && args.LogEntry.Ssid.Length > 0)
                {
                    if (IsSucceed) Settings.LastConnect = DateTime.Now;
                    if (IsConnecting) SetState(AgentState.Idle);
                } // if
                return;
            }

            Logger.WriteLine("WlanAgent[ \"{0}\" ].OnWzcLogEntryRead( LogID=\"{1}\", CurrentState=\"{2}\" )",
                Config.Ssid, args.LogEntry.LogID, State);

            switch (args.LogEntry.LogID)
            {
                #region Associate
                case LogID.Associate:
                    // An Associate entry seen during authentication does not pull the state back
                    // to Associating.
                    if (State != AgentState.Authenticating)
                    {
                        SetState(AgentState.Associating);
                    }
                    break;

                // A disassociation failure with an empty BSSID names no access point, so it is
                // taken as this agent's failure too.
                case LogID.DisassociateFailure:
                    if (emptyBssid || sameBssid)
                    {
                        SetState(AgentState.FailedAssociation);
                    }
                    break;
                #endregion
                #region Authenticate
                case LogID.AuthenticateWep:
                case LogID.AuthenticateOpen:
                    if (sameBssid)
                    {
                        SetState(AgentState.Authenticating);
                    } // if
                    else
                    {
                        SetState(AgentState.SkippedAssociation);
                    }
                    break;

                // Once the test has succeeded, repeated success entries are ignored, so the
                // finished result is kept. Otherwise the chain restarts from
                // SuccessfulAssociation, and the new sequence numbers make the pending callbacks
                // of any earlier round drop their results.
                case LogID.AuthenticateSuccessOpen:
                case LogID.AuthenticateSuccessWep:
                    if (sameBssid)
                    {
                        if (IsSucceed == false)
                        {
                            SetState(AgentState.SuccessfulAssociation);
                        }
                    } // if
                    else
                    {
                        SetState(AgentState.SkippedAssociation);
                    }
                    break;
                #endregion
                #region AuthenticateFailure
                case LogID.DisassociateAssocFailure:
                    if (sameBssid)
                    {
                        SetState(AgentState.FailedAuthentication);
                    } // if
                    break;
                #endregion
            } // switch
        }
        #endregion

        #region ContactDhcp
        /// <summary>
        /// Unlike the other abort timers, this one is periodic: its first tick comes after 500 ms
        /// and it repeats every 500 ms. _dhcpTimerStartTime records when polling began, so the
        /// callback can apply AbortDhcpInterval itself; with a 10-second interval that is about 20
        /// ticks.
        /// </summary>
        private void InitializeContactDhcpAbortTimer()
        {
            DestroyTimer();

            _dhcpTimerStartTime = DateTime.Now;
            _timer = new Timer(
                new TimerCallback(ContactDhcpAbortTimerCallback),
                null,
                500, 500);
        }

        /// <summary>
        /// The last address read by the DHCP poll; null until the first poll.
        /// </summary>
        private string _ipAddress;
        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
        }

        /// <summary>
        /// Stays Unknown until the first DHCP poll copies the monitor's scope.
        /// </summary>
        private IPAddressScope _ipAddressScope = IPAddressScope.Unknown;
        public IPAddressScope IPAddressScope
        {
            get
            {
                return _ipAddressScope;
            }
        }

        /// <summary>
        /// Each tick copies the monitor's current address and scope. Private or public scope is
        /// success and is saved in Settings; Auto scope fails at once. Any other scope keeps
        /// polling until AbortDhcpInterval has passed since polling began. The success state and
        /// both failure states dispose the timer in SetState.
        /// </summary>
        private void ContactDhcpAbortTimerCallback(Object state)
        {
            // Ticks that arrive after the state has moved on return without reading the monitor.
            if (State != AgentState.ContactingDhcp &&
                State != AgentState.Authenticating)
            {
                return;
            }

            _ipAddress = _ipAddressMonitor.IPAddress;
            _ipAddressScope = _ipAddressMonitor.IPAddressScope;

            bool failed = false;
            switch (_ipAddressMonitor.IPAddressScope)
            {
                case IPAddressScope.Auto:
                    failed = true;
                    break;

                case IPAddressScope.Private:
                case IPAddressScope.Public:
                    Settings.LastIPAddress = _ipAddress;
                    Settings.LastIPAddressScope = _ipAddressScope;
                    SetState(AgentState.SuccessfulContactDhcp);
                    break;

                default:
                    if ((DateTime.Now - _dhcpTimerStartTime) >= GlobalSettings.Default.AbortDhcpInterval)
                    {
                        failed = true;
                        DestroyTimer();
                    }
                    break;
            }

            // A failure while still Authenticating, which happens only on the WM2003SE path, is
            // reported as an authentication failure rather than a DHCP one.
            if (failed)
            {
                if (State == AgentState.Authenticating)
                {
                    SetState(AgentState.FailedAuthentication);
                }
                else
                {
                    SetState(AgentState.FailedContactDhcp);
                }
            } // if
        }

        /// <summary>
        /// Flushes ARP and renews the address before entering ContactingDhcp. An exception from
        /// either step skips polling and fails the DHCP stage at once.
        /// </summary>
        private void ContactDhcp()
        {
            try
            {
                _ipAddressMonitor.FlushArp();
            } catch (Exception)
            {
                SetState(AgentState.FailedContactDhcp);
                return;
            }

            try
            {
                _ipAddressMonitor.Renew(3);
            }
            catch (Exception)
            {
                SetState(AgentState.FailedContactDhcp);
                return;
            }

            SetState(AgentState.ContactingDhcp);
        }
        #endregion
        #region ContactDns
        private void InitializeConnectDnsAbortTimer()
        {
            DestroyTimer();
             
            _timer = new Timer(
                new TimerCallback(ConnectDnsAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortConnectDnsInterval,
                NoPeriodicSignaling);
        }

        /// <summary>
        /// After a timeout the state is no longer ContactingDns, so EndGetHostEntry drops a DNS
        /// answer that arrives later.
        /// </summary>
        private void ConnectDnsAbortTimerCallback(Object state)
        {
            DestroyTimer();
            if (State == AgentState.SuccessfulContactDns || IsDisposed)
            {
                return;
            }

            if (State == AgentState.ContactingDns)
            {
                SetState(AgentState.FailedContactDns);
            }
        }

        /// <summary>
        /// The result of the current DNS lookup; null while a lookup is pending or after it failed.
        /// </summary>
        private IPEndPoint _webServerEndPoint;

        /// <summary>
        /// Bumps the sequence number before starting, so an older lookup that completes later is
        /// seen as stale, and clears the endpoint. The state is set before BeginGetHostEntry, so
        /// the abort timer is already armed. A synchronous exception then moves to
        /// FailedContactDns, which disposes that timer.
        /// </summary>
        private void ConnectDns()
        {
            ++_currentTestSequenceNumber;
            _webServerEndPoint = null;

            SetState(AgentState.ContactingDns);

            try
            {
                // The host comes from TargetWebServerUri. The sequence number travels as
                // AsyncState for the staleness check in EndGetHostEntry.
                Dns.BeginGetHostEntry(
                    GlobalSettings.Default.TargetWebServerUri.Host,
                    new AsyncCallback(EndGetHostEntry),
                    _currentTestSequenceNumber);
            }
            catch (SocketException localException)
            {
                Logger.WriteLine("WlanAgent[ \"{0}\" ].EndGetHostEntry() encountered exception: {1}",
                    Config.Ssid, localException.Message);

                SetState(AgentState.FailedContactDns);
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedContactDns);
            }
        }

        /// <summary>
        /// The result is kept only if the state is still ContactingDns, the AsyncState sequence
        /// number is current and the agent is not disposed. The first address returned, on port 80,
        /// becomes the web server endpoint. SuccessfulContactDns then starts the TCP connect.
        /// </summary>
        private void EndGetHostEntry(IAsyncResult ar)
        {
            IPHostEntry localResult;
            try
            {
                localResult = Dns.EndGetHostEntry(ar);
            }
            catch (SocketException localException)
            {
                Logger.WriteLine("WlanAgent[ \"{0}\" ].EndGetHostEntry() encountered exception: {1}",
                    Config.Ssid, localException.Message);

                SetState(AgentState.FailedContactDns);
                return;
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedContactDns);
                return;
            }

            if (State != AgentState.ContactingDns ||
                _currentTestSequenceNumber != (int)ar.AsyncState ||
                IsDisposed
                )
            {
                return;
            }

            _webServerEndPoint = new IPEndPoint(localResult.AddressList[0], 80);
            SetState(AgentState.SuccessfulContactDns);
        }
        #endregion
        #region ConnectWebServer
        private void InitializeConnectWebServerAbortTimer()
        {
            DestroyTimer();
             
            _timer = new Timer(
                new TimerCallback(ConnectWebServerAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortConnectWebServerInterval,
                NoPeriodicSignaling);
        }

        private void ConnectWebServerAbortTimerCallback(Object state)
        {
            DestroyTimer();
            if (State == AgentState.SuccessfulConnectWebServer || IsDisposed)
            {
                return;
            }

            if (State == AgentState.ConnectingWebServer)
            {
                SetState(AgentState.FailedConnectWebServer);
            }
        }

        public System.Net.IPEndPoint WebServerEndPoint
        {
            get
            {
                return _webServerEndPoint;
            }
        }

        /// <summary>
        /// Clears _webServerSocket, so later stages use only a socket connected in this round, then
        /// starts the connect under a new sequence number.
        /// </summary>
        private void ConnectWebServer()
        {
            ++_currentTestSequenceNumber;
            _webServerSocket = null;

            SetState(AgentState.ConnectingWebServer);
            BeginConnect(_webServerEndPoint);
        }


        /// <summary>
        /// Creates a new IPv4 TCP socket for each attempt. The socket travels with the sequence
        /// number in AsyncState, so EndConnect can close it on a stale result.
        /// </summary>
        private void BeginConnect(IPEndPoint ep)
        {
            try
            {
                Socket s = new Socket(
                    AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp);
                s.BeginConnect(ep, new AsyncCallback(EndConnect), new object[] { s, _currentTestSequenceNumber });
            }
            catch (SocketException)
            {
                SetState(AgentState.FailedConnectWebServer);
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedConnectWebServer);
            }
        }

        /// <summary>
        /// A socket from a superseded attempt, or one reached after the state moved on, is closed
        /// rather than stored. Only a current result becomes _webServerSocket and moves on to
        /// sending the request.
        /// </summary>
        private void EndConnect(IAsyncResult ar)
        {
            Socket s = (Socket)((object[])ar.AsyncState)[0];
            try
            {
                s.EndConnect(ar);
            }
            catch (SocketException)
            {
                s.Close();
                SetState(AgentState.FailedConnectWebServer);
                return;
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedConnectWebServer);
                return;
            }

            int sequenceNo = (int)((object[])ar.AsyncState)[1];
            if (State != AgentState.ConnectingWebServer || 
                sequenceNo != _currentTestSequenceNumber ||
                IsDisposed
                )
            {
                s.Close();
                return;
            }

            _webServerSocket = s;
            SetState(AgentState.SuccessfulConnectWebServer);
        }
        #endregion
        #region SendRequestToWebServer
        private void InitializeSendRequestToWebServerAbortTimer()
        {
            DestroyTimer();
             
            _timer = new Timer(
                new TimerCallback(SendRequestToWebServerAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortSendRequestToWebServerInterval,
                NoPeriodicSignaling);
        }

        /// <summary>
        /// On timeout the socket is closed, which ends a pending send with an exception; errors
        /// from the close are ignored. The failure state is set here only if sending is still in
        /// progress.
        /// </summary>
        private void SendRequestToWebServerAbortTimerCallback(Object state)
        {
            DestroyTimer();
            if (State == AgentState.SuccessfulSendRequestToWebServer || IsDisposed)
            {
                return;
            }

            try
            {
                _webServerSocket.Close();
            } catch(ObjectDisposedException)
            { } catch (SocketException)
            { }

            if (State == AgentState.SendingRequestToWebServer)
            {
                SetState(AgentState.FailedSendRequestToWebServer);
            }
        }

        private void SendRequestToWebServer()
        {
            ++_currentTestSequenceNumber;

            SetState(AgentState.SendingRequestToWebServer);
            BeginSendWebRequest(
                _webServerSocket,
                Encoding.ASCII.GetBytes(WebRequestString),
                0);
        }

        /// <summary>
        /// Builds an HTTP/1.0 GET for the target URI's path, with Host and User-Agent headers and a
        /// blank line that ends the header block. Lines end with a bare line feed. Invariant
        /// culture keeps the formatting independent of device settings.
        /// </summary>
        private string WebRequestString
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture,
                    "GET {0} HTTP/1.0\n" +
                    "Host: {1}\n" +
                    "User-Agent: {2}\n" +
                    "\n",
                    GlobalSettings.Default.TargetWebServerUri.AbsolutePath,
                    GlobalSettings.Default.TargetWebServerUri.Host,
                    GlobalSettings.Default.UserAgent);
            }
        }

        /// <summary>
        /// Sends the bytes from offset bytesSent to the end of the buffer. The buffer, the progress
        /// and the sequence number ride in AsyncState, so EndSendWebRequest can continue where a
        /// partial send stopped.
        /// </summary>
        private void BeginSendWebRequest(Socket s, byte[] data, int bytesSent)
        {
            try
            {
                s.BeginSend(
                    data, bytesSent, data.Length - bytesSent,
                    SocketFlags.None,
                    new AsyncCallback(EndSendWebRequest),
                    new object[] { s, data, bytesSent, _currentTestSequenceNumber });
            }
            catch (SocketException)
            {
                SetState(AgentState.FailedSendRequestToWebServer);
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedSendRequestToWebServer);
            }
        }

        /// <summary>
        /// Adds the bytes sent in this round and, while the request is incomplete, sends the
        /// remainder. For example, a 60-byte request with 40 bytes sent goes on at offset 40 for 20
        /// bytes. A completed send moves to SuccessfulSendRequestToWebServer, which starts
        /// receiving.
        /// </summary>
        private void EndSendWebRequest(IAsyncResult ar)
        {
            Socket s = (Socket)((object[])ar.AsyncState)[0];

            byte[] data = (byte[])((object[])ar.AsyncState)[1];
            int bytesSent = (int)((object[])ar.AsyncState)[2];

            try
            {
                bytesSent += s.EndSend(ar);
            }
            catch (SocketException)
            {
                SetState(AgentState.FailedSendRequestToWebServer);
                return;
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedSendRequestToWebServer);
                return;
            }

            int sequenceNo = (int)((object[])ar.AsyncState)[3];
            if (State != AgentState.SendingRequestToWebServer ||
                sequenceNo != _currentTestSequenceNumber ||
                IsDisposed
                )
            {
                return;
            }

            if (bytesSent < data.Length)
            {
                BeginSendWebRequest(s, data, bytesSent);
            }
            else
            {
                SetState(AgentState.SuccessfulSendRequestToWebServer);
            }
        }
        #endregion
        #region ReceiveResponseFromWebServer
        private void InitializeReceiveResponseFromWebServerAbortTimer()
        {
            DestroyTimer();
             
            _timer = new Timer(
                new TimerCallback(ReceiveResponseFromWebServerAbortTimerCallback),
                null,
                GlobalSettings.Default.AbortReceiveResponseFromWebServerInterval,
                NoPeriodicSignaling);
        }

        /// <summary>
        /// Closing the socket on timeout ends a pending receive. EndReceiveWebResponse then sees
        /// the state already failed and leaves it as it is.
        /// </summary>
        private void ReceiveResponseFromWebServerAbortTimerCallback(Object state)
        {
            DestroyTimer();
            if (State == AgentState.SuccessfulReceiveResponseFromWebServer || IsDisposed)
            {
                return;
            }

            try
            {
                _webServerSocket.Close();
            }
            catch (ObjectDisposedException)
            { }
            catch (SocketException)
            { }

            if (State == AgentState.ReceivingResponseFromWebServer)
            {
                SetState(AgentState.FailedReceiveResponseFromWebServer);
            }
        }

        /// <summary>
        /// Set only when a receive completes for the current round, and cleared at the start of
        /// each receive stage.
        /// </summary>
        private byte[] _webResponse;
        
        /// <summary>
        /// Only the first 512 bytes of the response are read, so EndReceiveWebResponse stops once
        /// the buffer is full. Any header past 512 bytes is not seen by EvaluateWebResponse.
        /// </summary>
        private void ReceiveResponseFromWebServer()
        {
            ++_currentTestSequenceNumber;
            _webResponse = null;

            SetState(AgentState.ReceivingResponseFromWebServer);
            BeginReceiveWebResponse(
                _webServerSocket, 
                new byte[512], 0);
        }

        private void BeginReceiveWebResponse(Socket s, byte[] data, int bytesReceived)
        {
            try
            {
                s.BeginReceive(
                    data, bytesReceived, data.Length - bytesReceived,
                    SocketFlags.None,
                    new AsyncCallback(EndReceiveWebResponse),
                    new object[] { s, data, bytesReceived, _currentTestSequenceNumber });
            }
            catch (SocketException)
            {
                SetState(AgentState.FailedReceiveResponseFromWebServer);
            }
            catch (ObjectDisposedException)
            {
                SetState(AgentState.FailedReceiveResponseFromWebServer);
            }
        }

        /// <summary>
        /// Keeps reading until the buffer is full or the server closes the connection with a
        /// zero-byte read. For example, reads of 300 and then 212 bytes fill the 512-byte buffer
        /// and stop. The socket is then shut down and closed, and the whole buffer, including
        /// unused zero bytes, becomes _webResponse.
        /// </summary>
        private void EndReceiveWebResponse(IAsyncResult ar)
        {
            Socket s = (Socket)((object[])ar.AsyncState)[0];

            byte[] data = (byte[])((object[])ar.AsyncState)[1];
            int bytesReceived = (int)((object[])ar.AsyncState)[2];

            int n;
            try
            {
                n = s.EndReceive(ar);
            }
            catch (SocketException)
            {
                // The receive abort timer closes the socket and sets the failure itself.
                if (State == AgentState.ReceivingResponseFromWebServer)
                    SetState(AgentState.FailedReceiveResponseFromWebServer);
                return;
            }
            catch (ObjectDisposedException)
            {
                if (State == AgentState.ReceivingResponseFromWebServer)
                    SetState(AgentState.FailedReceiveResponseFromWebServer);
                return;
            }

            int sequenceNo = (int)((object[])ar.AsyncState)[3];
            if (State != AgentState.ReceivingResponseFromWebServer ||
                sequenceNo != _currentTestSequenceNumber ||
                IsDisposed
                )
            {
                return;
            }

            if (n != 0)
            {
                bytesReceived += n;
                if (bytesReceived < data.Length)
                {
                    BeginReceiveWebResponse(s, data, bytesReceived);
                    return;
                }
            }

            try
            {
                s.Shutdown(SocketShutdown.Both);
            }
            finally
            {
                // XXX: to prevent exception thrown in embedded visual C++ sockets
                try
                {
                    // Poll's timeout is in microseconds, so this waits at most 250 microseconds
                    // for pending data before the socket is closed.
                    s.Poll(250, SelectMode.SelectRead);
                }
                finally
                {
                    s.Close();
                }
            }

            _webResponse = data;
            SetState(AgentState.SuccessfulReceiveResponseFromWebServer);
        }

        private void EvaluateWebResponse()
        {
            // ASCII decoding turns any byte above 127 into '?', which leaves the ASCII prefixes
            // compared below unchanged.
            StringReader sr = new StringReader(Encoding.ASCII.GetString(_webResponse, 0, _webResponse.Length));

            try
            {
                string line;

                line = sr.ReadLine();
                // Only a status line that begins exactly with "HTTP/1.0 2" or "HTTP/1.1 2" counts
                // as a direct answer. Any other status goes on to the header scan.
                if (line.StartsWith("HTTP/1.0 2") || line.StartsWith("HTTP/1.1 2"))
                {
                    SetState(AgentState.SuccessfulDirectConnection);
                }
                else
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        // The first Location header decides, and the header name is matched
                        // case-sensitively. If its host matches any entry in
                        // AcceptableRedirectedDomainsRegex, the connection counts as direct.
                        // Otherwise, or when there is no Location header, it counts as redirected.
                        // "Location: " is 10 characters, hence Substring(10). A relative address
                        // counts from the target web server; one that does not parse matches no
                        // domain.
                        if (line.StartsWith("Location: "))
                        {
                            Uri uri;
                            if (!Uri.TryCreate(GlobalSettings.Default.TargetWebServerUri, line.Substring(10), out uri))
                            {
                                SetState(AgentState.SuccessfulRedirectedConnection);
                                return;
                            }
                            foreach (string regexString in GlobalSettings.Default.AcceptableRedirectedDomainsRegex)
                            {
                                // A new Regex is built for each pattern on every evaluation. A
                                // pattern matches anywhere in the host unless it is anchored:
                                // "example" matches both "example.com" and "notexample.org".
                                Regex regex = new Regex(regexString);
                                if (regex.IsMatch(uri.Host))
                                {
                                    SetState(AgentState.SuccessfulDirectConnection);
                                    return;
                                }
                            }

                            SetState(AgentState.SuccessfulRedirectedConnection);
                            return;
                        }
                    }
                    SetState(AgentState.SuccessfulRedirectedConnection);
                }
            }
            finally
            {
                sr.Close();
            }
        }
        #endregion
        #region configure network profile
        private void ConfigureNetworkProfile()
        {
        }

        /// <summary>
        /// Sets a final connected state directly, without running the DHCP, DNS or web steps. The
        /// state still goes through OnStateChanged, so it is counted as a successful connection and
        /// LastConnect is stamped.
        /// </summary>
        public void RoamTo(AgentState state)
        { 
            if (state != AgentState.SuccessfulDirectConnection &&
                state != AgentState.SuccessfulRedirectedConnection)
            {
                throw new ArgumentException("Only SuccessfulDirectConnection or SuccessfulRedirectedConnection is supported", "state");
            }

            SetState(state);
        }
        #endregion
        #region internals
        /// <summary>
        /// A period of -1 milliseconds tells System.Threading.Timer not to repeat, so each abort
        /// timer using it fires once.
        /// </summary>
        private static readonly TimeSpan NoPeriodicSignaling = TimeSpan.FromMilliseconds(-1);
        #endregion
        #region fields
        /// <summary>
        /// Initialised at construction, so a new agent counts as active for
        /// RemoveVanishedAgentInterval even before any Config is assigned.
        /// </summary>
        private DateTime _lastActive = DateTime.Now;
        /// <summary>
        /// DateTime.MinValue in both fields keeps IsBoost and IsFailedRecently false until
        /// BoostPriority or a failure state sets them.
        /// </summary>
        private DateTime _lastBoost = DateTime.MinValue;
        private DateTime _lastFailure = DateTime.MinValue;
        
        private bool _isDisposed;

        private WlanConfig _config;
        /// <summary>
        /// Incremented at the start of each asynchronous stage and carried in every asynchronous
        /// call's state. A callback holding a different number belongs to an earlier round and is
        /// ignored.
        /// </summary>
        private int _currentTestSequenceNumber;
        private bool _haveKey;
        private bool _isWzcManaged;
        private int _numberOfPreparationFailure;
        private AgentSettings _settings;
        private AgentState _state;

        private IIPAddressMonitor _ipAddressMonitor;
        private IWzcMessageQueueMonitor _wzcMessageQueueMonitor;

        /// <summary>
        /// The single abort-timer slot. DestroyTimer empties it atomically, and each Initialize
        /// method replaces it after destroying the previous timer.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Polling start for the DHCP timeout; set each time the DHCP poll is armed.
        /// </summary>
        private DateTime _dhcpTimerStartTime;
        /// <summary>
        /// Set by EndConnect only for a current connection and used by the send and receive stages.
        /// It is closed by EndReceiveWebResponse or by the send and receive abort timers.
        /// </summary>
        private Socket _webServerSocket;
        #endregion
    }
}
