/*
 * A dialog that lists the extended threads in a snapshot from ExtendedThreadManager.GetThreads.
 * Stop interrupts the selected thread, and Stop All interrupts every thread in the list. After
 * each action the list is rebuilt from a fresh snapshot. The manager removes a thread from its
 * list only when that thread raises Stopped, so an interrupted thread can still appear after a
 * refresh.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Threading;

namespace Quanonor.PocketPC.TheLibrary.Threading
{
	/// <summary>
	/// Shows a form for threads.
	/// </summary>
	public class ThreadManagerForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label activeThreadsLabel;
		private System.Windows.Forms.ListBox threadListBox;
		private System.Windows.Forms.Button refreshButton;
		private System.Windows.Forms.Button stopButton;
		private System.Windows.Forms.Button stopAllButton;

		public ThreadManagerForm()
		{
			// The controls must exist before RefreshList fills the list box and sets the Stop All
			// button.
			InitializeComponent();

			RefreshList();
		}

		private void refreshButton_Click(object sender, System.EventArgs e)
		{
			RefreshList();
		}

		private void RefreshList()
		{
			threadListBox.Items.Clear();

			foreach (ExtendedThread thread in ExtendedThreadManager.GetThreads())
				threadListBox.Items.Add(new ThreadListBoxItem(thread));

			// Stop All is enabled only when at least one thread is listed.
			stopAllButton.Enabled = (threadListBox.Items.Count > 0);
		}

		private ExtendedThread SelectedThread
		{
			get
			{
				if (threadListBox.SelectedItem != null)
					return ((ThreadListBoxItem)threadListBox.SelectedItem).Thread;
				else
					return null;
			}
		}

		private void stopButton_Click(object sender, System.EventArgs e)
		{
			ExtendedThread thread = SelectedThread;

			if (thread != null)
				thread.Interrupt();

			RefreshList();
		}

		private void stopAllButton_Click(object sender, System.EventArgs e)
		{
			// This iterates the items on display, not a new snapshot, so a thread started since
			// the last refresh is not interrupted.
			foreach (ThreadListBoxItem item in threadListBox.Items)
				item.Thread.Interrupt();

			RefreshList();
		}

		/// <summary>
		/// Wraps a thread so the list box shows its Name through ToString while keeping a reference
		/// to the thread for the stop buttons.
		/// </summary>
		private class ThreadListBoxItem
		{
			private ExtendedThread _thread;

			public ThreadListBoxItem(ExtendedThread thread)
			{
				_thread = thread;
			}

			public ExtendedThread Thread
			{
				get { return _thread; }
			}

			public override string ToString()
			{
				return Thread.Name;
			}
		}

		private void threadListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Stop is enabled only while a thread is selected.
			stopButton.Enabled = !(SelectedThread == null);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.activeThreadsLabel = new System.Windows.Forms.Label();
			this.threadListBox = new System.Windows.Forms.ListBox();
			this.refreshButton = new System.Windows.Forms.Button();
			this.stopButton = new System.Windows.Forms.Button();
			this.stopAllButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// activeThreadsLabel
			// 
			this.activeThreadsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.activeThreadsLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.activeThreadsLabel.Location = new System.Drawing.Point(8, 8);
			this.activeThreadsLabel.Name = "activeThreadsLabel";
			this.activeThreadsLabel.Size = new System.Drawing.Size(100, 20);
			this.activeThreadsLabel.Text = "Active Threads";
			// 
			// threadListBox
			// 
			this.threadListBox.Location = new System.Drawing.Point(8, 32);
			this.threadListBox.Name = "threadListBox";
			this.threadListBox.Size = new System.Drawing.Size(224, 100);
			this.threadListBox.TabIndex = 0;
			this.threadListBox.SelectedIndexChanged += new System.EventHandler(this.threadListBox_SelectedIndexChanged);
			// 
			// refreshButton
			// 
			this.refreshButton.Location = new System.Drawing.Point(8, 152);
			this.refreshButton.Name = "refreshButton";
			this.refreshButton.Size = new System.Drawing.Size(72, 20);
			this.refreshButton.TabIndex = 1;
			this.refreshButton.Text = "&Refresh";
			this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
			// 
			// stopButton
			// 
			this.stopButton.Location = new System.Drawing.Point(88, 152);
			this.stopButton.Name = "stopButton";
			this.stopButton.Size = new System.Drawing.Size(64, 20);
			this.stopButton.TabIndex = 2;
			this.stopButton.Text = "&Stop";
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			// 
			// stopAllButton
			// 
			this.stopAllButton.Location = new System.Drawing.Point(160, 152);
			this.stopAllButton.Name = "stopAllButton";
			this.stopAllButton.Size = new System.Drawing.Size(72, 20);
			this.stopAllButton.TabIndex = 3;
			this.stopAllButton.Text = "S&top All";
			this.stopAllButton.Click += new System.EventHandler(this.stopAllButton_Click);
			// 
			// ThreadManagerForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.stopAllButton);
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.refreshButton);
			this.Controls.Add(this.threadListBox);
			this.Controls.Add(this.activeThreadsLabel);
			this.Name = "ThreadManagerForm";
			this.Text = "Active Threads";
			this.ResumeLayout(false);

		}
		#endregion

		#region Dispose

		/// <summary>
		/// Disposes the designer container if there is one, then lets the base form release its
		/// controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
	}
}
