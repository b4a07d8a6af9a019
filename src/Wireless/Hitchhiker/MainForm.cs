/*
 * Drives the main window: on load it sets up the WZC service, the address monitor and the
 * notification views, then scans on a timer. Each scan keeps one list row and WlanAgent per
 * visible network, drops inactive agents and asks ConnectBestAgent whether to start a connection.
 * Agent state changes arrive on any thread and are posted to the UI thread, where they drive the
 * connected notification and another ConnectBestAgent pass. The menu handlers act on the selected
 * row's agent or open settings dialogs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Diagnostics;
using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;
using Quanonor.PocketPC.Wireless.Hitchhiker.Notifications;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	/// <summary>
	/// The main window: one WlanAgent and one list row per access point WZC sees, ranked by score.
	/// The best usable agent is connected by itself; the menu acts on the selected row.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// Null when loading stopped early; Dispose checks it before touching the monitors, which
		/// are created only after it is set.
		/// </summary>
		private WzcService _wzcService;
		private IPAddressMonitor _ipAddressMonitor;
		private WzcMessageQueueMonitor _wzcMessageQueueMonitor;
		private IConnectedNotificationView _connectedView;
		/// <summary>
		/// The agent the connected box was last shown for, so one success shows it once.
		/// </summary>
		private WlanAgent _connectedAgent;

		private IContainer components;
		private ListView listView;
		private ImageList imageList;
		private Timer scanTimer;
		private MainMenu mainMenu;

		public MainForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The disclaimer and the WLAN adapter come first; disagreeing or cancelling the wait for
		/// an adapter closes the window once it has loaded, which ends the program.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (GlobalSettings.Default.ShowDisclaimer)
			{
				using (DisclaimerForm disclaimerForm = new DisclaimerForm())
				{
					if (disclaimerForm.ShowDialog() != DialogResult.Yes)
					{
						// Close is posted rather than called, so it runs after OnLoad has
						// returned.
						BeginInvoke(new MethodInvoker(Close));
						return;
					}
					// The checkbox choice is stored only when the user agreed.
					GlobalSettings.Default.ShowDisclaimer = disclaimerForm.NextTimeShowDisclaimer;
				}
			}

			try
			{
				// When this throws InvalidOperationException, the retry form is shown and its
				// WzcService is used instead.
				_wzcService = WzcService.CreateDefaultWzcService();
			}
			catch (InvalidOperationException)
			{
				using (RetryWlanForm retryWlanForm = new RetryWlanForm())
				{
					if (retryWlanForm.ShowDialog() != DialogResult.OK)
					{
						BeginInvoke(new MethodInvoker(Close));
						return;
					}
					_wzcService = retryWlanForm.WzcService;
				}
			}
			GlobalSettings.Default.LastAdapterName = _wzcService.AdapterName;

			_ipAddressMonitor = new IPAddressMonitor(_wzcService.AdapterName);
			_wzcMessageQueueMonitor = new WzcMessageQueueMonitor();

			LaunchApplicationNotificationView launchView = new LaunchApplicationNotificationView();
			launchView.Owner = this;
			ConnectedNotificationView connectedView = new ConnectedNotificationView();
			connectedView.Owner = this;
			// The connected view gets the launch view; only the connected view is kept in a field.
			connectedView.LaunchApplicationView = launchView;
			_connectedView = connectedView;

			// The TimeSpan's milliseconds become the timer period, and the immediate Scan fills
			// the list without waiting for the first tick.
			scanTimer.Interval = (int)GlobalSettings.Default.ScanInterval.TotalMilliseconds;
			scanTimer.Enabled = true;
			Scan();
		}

		/// <summary>
		/// Closing the window ends the program: the agents are disposed, then WZC and the monitors.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing components stops the scan timer first, so no Scan runs while the
				// agents are torn down.
				components.Dispose();
				foreach (WlanAgentListViewItem item in listView.Items)
				{
					// Unsubscribing before Dispose keeps a state change raised during disposal
					// from being posted to the closing form.
					item.Agent.StateChanged -= new EventHandler(Agent_StateChanged);
					item.Agent.Dispose();
				}
				if (_wzcService != null)
				{
					// The agents are already gone, so the monitors they were given can go too.
					_wzcMessageQueueMonitor.Dispose();
					_ipAddressMonitor.Dispose();
					_wzcService.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Scan and connect
		/// <summary>
		/// One agent per SSID and BSSID: a known one gets the new config, a new one is made with
		/// haveKey and isWzcManaged from WZC's preferred list, and agents no longer active go.
		/// </summary>
		private void Scan()
		{
			_wzcService.Refresh();
			WlanConfig[] preferred = _wzcService.GetPreferredNetworks();

			foreach (WlanConfig config in _wzcService.GetVisibleNetworks())
			{
				WlanAgentListViewItem item = FindItem(config);
				if (item == null)
				{
					// Preferred networks match on SSID alone, so every BSSID of a preferred SSID
					// counts as preferred; the result fills both haveKey and isWzcManaged.
					bool isPreferred = Array.Exists(preferred, delegate(WlanConfig p) { return p.Ssid == config.Ssid; });
					WlanAgent agent = new WlanAgent(config, _ipAddressMonitor, _wzcMessageQueueMonitor, isPreferred, isPreferred);
					agent.StateChanged += new EventHandler(Agent_StateChanged);
					item = new WlanAgentListViewItem(agent, config.Ssid, config.MacAddress);
					listView.Items.Add(item);
				}
				else
				{
					// A known row keeps its agent and settings; only the agent's config is
					// replaced.
					item.Agent.Config = config;
				}
				item.Sort();
			}

			// Runs backwards so removing a row does not shift rows not yet visited.
			for (int i = listView.Items.Count - 1; i >= 0; i--)
			{
				WlanAgentListViewItem item = (WlanAgentListViewItem)listView.Items[i];
				WlanAgent agent = item.Agent;
				if (!agent.IsActive)
				{
					agent.StateChanged -= new EventHandler(Agent_StateChanged);
					agent.Dispose();
					item.Remove();
				}
			}

			ConnectBestAgent();
		}

		private WlanAgentListViewItem FindItem(WlanConfig config)
		{
			foreach (WlanAgentListViewItem item in listView.Items)
			{
				// MACs are compared as BitConverter text such as 00-1A-2B-3C-4D-5E, which compares
				// the byte arrays by content.
				if (item.Config.Ssid == config.Ssid &&
					BitConverter.ToString(item.MacAddress) == BitConverter.ToString(config.MacAddress))
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// While no agent is connecting or connected, the highest scoring usable agent is connected.
		/// While one connects, the backlight is kept on.
		/// </summary>
		private void ConnectBestAgent()
		{
			WlanAgent best = null;
			foreach (WlanAgentListViewItem item in listView.Items)
			{
				WlanAgent agent = item.Agent;
				// Any connecting agent, succeeded or not, ends the search, so no second connection
				// starts; the idle timer is reset only before success.
				if (agent.IsConnecting)
				{
					if (!agent.IsSucceed && GlobalSettings.Default.KeepBacklightOnWhileConnecting)
					{
						Power.SystemIdleTimerReset();
					}
					return;
				}
				// Strict greater-than keeps the first of equal scores in list order.
				if (IsUsable(agent) && (best == null || agent.GetScore() > best.GetScore()))
				{
					best = agent;
				}
			}

			// AutoConnectOnStartup is checked on every pass, not only the first.
			if (best != null && GlobalSettings.Default.AutoConnectOnStartup)
			{
				Connect(best);
			}
		}

		private static bool IsUsable(WlanAgent agent)
		{
			return !agent.IsFailed && !agent.IsIgnored &&
				!(GlobalSettings.Default.AllowTrustedNetworksOnly && !agent.IsAllowed) &&
				!(GlobalSettings.Default.IgnoreWeakAccessPoint && agent.IsWeak) &&
				agent.ProtectionState != ProtectionState.NoKey;
		}

		private void Connect(WlanAgent agent)
		{
			// Prepare runs before WZC is given the config.
			agent.Prepare();
			_wzcService.Connect(agent.Config);
			if (GlobalSettings.Default.KeepBacklightOnWhileConnecting)
			{
				Power.SystemIdleTimerReset();
			}
		}

		/// <summary>
		/// Raised on any thread; handled on the UI thread after the agent's state change is done.
		/// </summary>
		private void Agent_StateChanged(object sender, EventArgs e)
		{
			// BeginInvoke returns at once, so the raising thread never waits on the UI thread.
			BeginInvoke(new EventHandler(OnAgentStateChanged), new object[] { sender, e });
		}

		private void OnAgentStateChanged(object sender, EventArgs e)
		{
			WlanAgent agent = (WlanAgent)sender;
			// The call was queued, so Scan or Dispose may have disposed the agent meanwhile.
			if (agent.IsDisposed)
			{
				return;
			}

			// The box and warning show once per success: _connectedAgent blocks repeats until that
			// agent stops succeeding and is cleared below.
			if (agent.IsSucceed && agent != _connectedAgent)
			{
				_connectedAgent = agent;
				if (GlobalSettings.Default.ShowConnectedBox)
				{
					_connectedView.Agent = agent;
					_connectedView.Show();
				}
				if (agent.ProtectionState == ProtectionState.Unprotected && GlobalSettings.Default.ShowWarningDialogBox)
				{
					WarningForm warningForm = new WarningForm();
					warningForm.Owner = this;
					warningForm.Show();
				}
			}
			else if (agent == _connectedAgent && !agent.IsSucceed)
			{
				_connectedAgent = null;
			}

			// An ended or failed connection lets the next best agent be tried now rather than at
			// the next scan.
			ConnectBestAgent();
		}

		private void scanTimer_Tick(object sender, EventArgs e)
		{
			Scan();
		}
		#endregion

		#region Menu
		private WlanAgent SelectedAgent
		{
			get
			{
				// With nothing selected the row-based menu handlers do nothing; otherwise the
				// first selected row is used.
				if (listView.SelectedItems.Count == 0)
				{
					return null;
				}
				return ((WlanAgentListViewItem)listView.SelectedItems[0]).Agent;
			}
		}

		private void connectMenuItem_Click(object sender, EventArgs e)
		{
			WlanAgent agent = SelectedAgent;
			if (agent != null)
			{
				// A manual choice has its priority boosted before connecting.
				agent.BoostPriority();
				Connect(agent);
			}
		}

		private void setKeyMenuItem_Click(object sender, EventArgs e)
		{
			WlanAgent agent = SelectedAgent;
			if (agent == null)
			{
				return;
			}
			using (SetKeyForm setKeyForm = new SetKeyForm())
			{
				setKeyForm.Agent = agent;
				if (setKeyForm.ShowDialog() == DialogResult.OK)
				{
					WlanConfig config = agent.Config;
					// The key goes into a local config that reaches WZC only when PersistToWzc is
					// set, while HaveKey is set either way.
					setKeyForm.GetNetworkKey().Apply(ref config);
					if (setKeyForm.PersistToWzc)
					{
						_wzcService.AddPreferredNetwork(config);
					}
					agent.HaveKey = true;
				}
			}
		}

		private void ignoreMenuItem_Click(object sender, EventArgs e)
		{
			WlanAgent agent = SelectedAgent;
			if (agent != null)
			{
				// The value always differs, so the setter calls OnModified.
				agent.Settings.IsIgnored = !agent.Settings.IsIgnored;
			}
		}

		private void priorityMenuItem_Click(object sender, EventArgs e)
		{
			WlanAgent agent = SelectedAgent;
			if (agent != null)
			{
				// The Tag holds the Priority placed on each submenu item when the menu is built.
				agent.Settings.Priority = (Priority)((MenuItem)sender).Tag;
			}
		}

		private void setIPMenuItem_Click(object sender, EventArgs e)
		{
			using (SetIPForm setIPForm = new SetIPForm())
			{
				// Without a WLAN adapter the form closes, and so disposes itself, as it is made.
				if (!setIPForm.IsDisposed)
				{
					setIPForm.ShowDialog();
				}
			}
		}

		private void allowedNetworksMenuItem_Click(object sender, EventArgs e)
		{
			using (PublicNetworkForm publicNetworkForm = new PublicNetworkForm())
			{
				publicNetworkForm.ShowDialog();
			}
		}

		private void disclaimerMenuItem_Click(object sender, EventArgs e)
		{
			using (DisclaimerForm disclaimerForm = new DisclaimerForm())
			{
				disclaimerForm.NoAsk = true;
				// The current setting is passed in, and the box's value is stored back however the
				// dialog closes.
				disclaimerForm.NextTimeShowDisclaimer = GlobalSettings.Default.ShowDisclaimer;
				disclaimerForm.ShowDialog();
				GlobalSettings.Default.ShowDisclaimer = disclaimerForm.NextTimeShowDisclaimer;
			}
		}

		private void aboutMenuItem_Click(object sender, EventArgs e)
		{
			using (AboutForm aboutForm = new AboutForm())
			{
				aboutForm.ShowDialog();
			}
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion

		/// <summary>
		/// The list icons WlanAgentListViewItem sets (indices 0 to 29) share one placeholder image.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			this.components = new Container();
			this.listView = new ListView();
			this.imageList = new ImageList(this.components);
			this.scanTimer = new Timer(this.components);
			this.mainMenu = new MainMenu(this.components);
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageSize = new Size(16, 16);
			Image placeholder = (Image)resources.GetObject("resource");
			for (int i = 0; i < 30; i++)
			{
				this.imageList.Images.Add(placeholder);
			}
			// 
			// listView
			// 
			this.listView.Columns.Add("SSID", 130, HorizontalAlignment.Left);
			this.listView.Columns.Add("Status", 100, HorizontalAlignment.Left);
			this.listView.Dock = DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.SmallImageList = this.imageList;
			this.listView.View = View.Details;
			// 
			// scanTimer
			// 
			this.scanTimer.Tick += new EventHandler(this.scanTimer_Tick);
			// 
			// mainMenu
			// 
			MenuItem priorityMenuItem = new MenuItem("Priority");
			foreach (Priority priority in new Priority[] { Priority.High, Priority.Normal, Priority.Low })
			{
				MenuItem menuItem = new MenuItem(priority.ToString(), new EventHandler(this.priorityMenuItem_Click));
				menuItem.Tag = priority;
				priorityMenuItem.MenuItems.Add(menuItem);
			}
			this.mainMenu.MenuItems.Add(new MenuItem("Connect", new EventHandler(this.connectMenuItem_Click)));
			this.mainMenu.MenuItems.Add(new MenuItem("Menu", new MenuItem[] {
				new MenuItem("Set Key...", new EventHandler(this.setKeyMenuItem_Click)),
				new MenuItem("Ignore", new EventHandler(this.ignoreMenuItem_Click)),
				priorityMenuItem,
				new MenuItem("-"),
				new MenuItem("Set IP...", new EventHandler(this.setIPMenuItem_Click)),
				new MenuItem("Allowed Networks...", new EventHandler(this.allowedNetworksMenuItem_Click)),
				new MenuItem("-"),
				new MenuItem("Disclaimer", new EventHandler(this.disclaimerMenuItem_Click)),
				new MenuItem("About", new EventHandler(this.aboutMenuItem_Click)),
				new MenuItem("Exit", new EventHandler(this.exitMenuItem_Click)) }));
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(240, 294);
			this.Controls.Add(this.listView);
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Hitchhiker";
			this.ResumeLayout(false);
		}
	}
}
