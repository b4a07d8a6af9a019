/*
 * Runs one short demonstration per area of the library, in a fixed order from Main: message queues
 * and local memory, registry values, power and processes, a serial port, threads with the thread
 * manager dialog, and assorted helpers. Each step prints console lines saying what it did or read
 * back. The sections share no state. Only the thread section depends on running early, because its
 * timer takes the first open form to be the manager dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Diagnostics;
using Quanonor.PocketPC.TheLibrary.IO;
using Quanonor.PocketPC.TheLibrary.Memory;
using Quanonor.PocketPC.TheLibrary.Messaging;
using Quanonor.PocketPC.TheLibrary.Threading;
using Quanonor.PocketPC.TheLibrary.Windows;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Registry = Quanonor.PocketPC.TheLibrary.Registry.Registry;
using RegistryKey = Quanonor.PocketPC.TheLibrary.Registry.RegistryKey;
using Message = Quanonor.PocketPC.TheLibrary.Messaging.Message;
using PowerState = Quanonor.PocketPC.TheLibrary.Diagnostics.PowerState;

#pragma warning disable 612, 618 // the library marks its registry, process and serial classes obsolete

namespace LibraryExample
{
	/// <summary>
	/// Uses each call group of the library once, on the device stand-in, and prints what it did.
	/// </summary>
	internal class Program
	{
		/// <summary>
		/// Counts up about ten times a second until interrupted. The library's
		/// ThreadInterruptedException, caught below, is the only way out of the loop, so Interrupt
		/// followed by Join ends the thread.
		/// </summary>
		private class CountingThread : ExtendedThread
		{
			private int _count;

			public CountingThread(string name) : base(name)
			{
			}

			public int Count
			{
				get { return _count; }
			}

			protected override void ThreadStart()
			{
				try
				{
					while (true)
					{
						_count++;
						// Sleep is where Interrupt takes effect; with increments at 0, 100 and 200
						// ms, a 300 ms run ends with Count near 3.
						Sleep(100);
					}
				}
				catch (Quanonor.PocketPC.TheLibrary.ThreadInterruptedException)
				{
				}
			}
		}

		private class ExampleForm : Form
		{
			/// <summary>
			/// Feeds a left-button single press at client point (x, y) into the form's mouse-down
			/// handling, without real touch input.
			/// </summary>
			public void Press(int x, int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}

		[STAThread]
		private static void Main()
		{
			MessageQueues();
			RegistryValues();
			PowerAndProcesses();
			SerialPort();
			Threads();
			Helpers();
		}

		private static MessageQueue OpenQueue(bool readAccess)
		{
			// Both ends open the queue by the same name, so reader and writer share one queue;
			// only the access flag differs.
			return new MessageQueue("LibraryExample", new MessageQueueOptions(MessageQueueFlags.None, 8, 64, readAccess));
		}

		private static void MessageQueues()
		{
			using (MessageQueue reader = OpenQueue(true))
			using (MessageQueue writer = OpenQueue(false))
			{
				// A zero timeout makes the write return at once rather than wait for room in the
				// queue.
				writer.WriteMessage(new Message(Encoding.UTF8.GetBytes("hello"), MessageQueueFlags.None), TimeSpan.Zero, MessageQueueFlags.None);
				MessageQueueInfo info = reader.GetInfo();
				Console.WriteLine("Queue: {0} message waiting, {1} reader, {2} writer", info.CurrentMessages, info.NumberOfReaders, info.NumberOfWriters);
				Console.WriteLine("Queue: read \"{0}\"", Encoding.UTF8.GetString(reader.ReadMessage(TimeSpan.FromSeconds(1)).GetBytes()));
				try
				{
					// The queue is empty by now, so this read waits 100 ms and ends in the
					// Win32Exception handled below.
					reader.ReadMessage(TimeSpan.FromMilliseconds(100));
				}
				catch (Win32Exception e)
				{
					Console.WriteLine("Queue: the next read timed out (error {0})", e.NativeErrorCode);
				}
			}
			// The text is six UTF-16 characters including the terminating zero, so 12 bytes go
			// into fixed local memory.
			using (LocalHandle memory = new LocalHandle(AllocFlags.Fixed, Encoding.Unicode.GetBytes("local\0")))
			{
				Console.WriteLine("LocalHandle: {0} bytes at 0x{1:X8} hold \"{2}\"", memory.Size, memory.Pointer.ToInt64(), memory.GetString(Encoding.Unicode));
			}
		}

		private static void RegistryValues()
		{
			// CreateSubKey also opens an existing key, so reruns overwrite the four values: an
			// integer, a string, a string array and a byte array.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\LibraryExample"))
			{
				key.SetValue("Count", 42);
				key.SetValue("Name", "Hitchhiker");
				key.SetValue("Names", new string[] { "one", "two" });
				key.SetValue("Bytes", new byte[] { 1, 2, 3 });
			}
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\LibraryExample"))
			{
				// The arrays come back as object and are cast to their stored types; the bytes
				// print as 01-02-03 and the names as one,two.
				Console.WriteLine("Registry: read back Count={0} Name={1} Names={2} Bytes={3}", key.GetValue("Count"), key.GetValue("Name"),
					string.Join(",", (string[])key.GetValue("Names")), BitConverter.ToString((byte[])key.GetValue("Bytes")));
				key.DeleteValue("Bytes");
				try
				{
					// The deletion line prints only if reading the deleted value throws
					// ArgumentException.
					key.GetValue("Bytes");
				}
				catch (ArgumentException)
				{
					Console.WriteLine("Registry: Bytes deleted");
				}
			}
		}

		private static void PowerAndProcesses()
		{
			Power.SystemIdleTimerReset();
			// BKL1: is held at D0 only for the lifetime of this using block.
			using (PowerRequirement backlight = new PowerRequirement("BKL1:", PowerState.D0, PowerRequirementFlags.Name))
			{
				Console.WriteLine("Power: idle timer reset, BKL1: held at D0 by requirement 0x{0:X}", backlight.Handle.ToInt64());
			}
			Process process = new Process();
			process.StartInfo = new ProcessStartInfo("echo", "Process: hello from the started process");
			process.Start();
			Console.WriteLine("Process: started echo, process id {0}", process.Id);
			// The pause gives the started process time to run before the next section prints.
			System.Threading.Thread.Sleep(200);
		}

		private static void SerialPort()
		{
			Console.WriteLine("Serial: ports {0}", string.Join(" ", ComPortStream.GetAvailableComPorts()));
			using (ComPortStream port = new ComPortStream("COM1:", 9600))
			{
				byte[] buffer = Encoding.ASCII.GetBytes("loopback");
				// Eight ASCII bytes go out; the read takes up to 64 bytes back, and only the count
				// it returns is decoded.
				port.Write(buffer, 0, buffer.Length);
				buffer = new byte[64];
				int count = port.Read(buffer, 0, buffer.Length);
				Console.WriteLine("Serial: wrote \"loopback\" to {0}, read back \"{1}\"", port.ComPort, Encoding.ASCII.GetString(buffer, 0, count));
			}
		}

		/// <summary>
		/// The dialog is closed by a timer, after it has listed the live threads and stopped them all.
		/// </summary>
		private static void Threads()
		{
			CountingThread worker = new CountingThread("Worker");
			CountingThread listed = new CountingThread("Listed");
			worker.Start();
			listed.Start();
			ExtendedThread.Sleep(300);
			// Interrupt wakes the worker from Sleep, and Join waits until ThreadStart has
			// returned, so Count and State are final when printed; the listed thread keeps running
			// for the dialog.
			worker.Interrupt();
			worker.Join();
			Console.WriteLine("Thread: {0} counted to {1}, was interrupted and is {2}", worker.Name, worker.Count, worker.State);

			// A Windows Forms timer ticks on the thread running the modal dialog's message loop,
			// so it can reach the dialog while ShowDialog blocks.
			Timer timer = new Timer();
			timer.Interval = 500;
			timer.Tick += delegate
			{
				// Disposing the timer in its first tick makes the handler run once.
				timer.Dispose();
				Form dialog = Application.OpenForms[0];
				// Only the dialog's direct children are visited; the list box is found by type and
				// the button by caption, where & marks the mnemonic.
				foreach (Control control in dialog.Controls)
				{
					if (control is ListBox)
						foreach (object item in ((ListBox)control).Items)
							Console.WriteLine("Dialog: lists {0}", item);
					if (control.Text == "S&top All")
						((Button)control).PerformClick();
				}
				// Closing the dialog lets ShowDialog below return.
				dialog.Close();
			};
			timer.Start();
			ExtendedThreadManager.ShowDialog();
			// Stop All has been clicked by now, so Join waits for the listed thread to finish.
			listed.Join();
			Console.WriteLine("Dialog: Stop All stopped {0}, now {1}", listed.Name, listed.State);
			worker.Dispose();
			listed.Dispose();
		}

		private static void Helpers()
		{
			StopWatch watch = new StopWatch();
			Console.Write("StringHelper:\r\n" + StringHelper.ToString(Encoding.ASCII.GetBytes("Hitchhiker 42!")));
			// Lower-case names in a comma list; in FileAccess, Read combined with Write equals
			// ReadWrite.
			Console.WriteLine("ExtendedEnum: \"read, write\" is {0}", ExtendedEnum.Parse(typeof(FileAccess), "read, write", true));
			// All five bytes are passed, with the zero byte at index 2.
			Console.WriteLine("Net.Helper: \"{0}\"", Quanonor.PocketPC.TheLibrary.Net.Helper.GetNullTerminatedString(Encoding.ASCII, Encoding.ASCII.GetBytes("AB\0CD"), 0, 5));

			DirectoryInfo directory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "LibraryExample/a/b"));
			Quanonor.PocketPC.TheLibrary.IO.Helper.CreateDirectoryRecursive(directory);
			Console.WriteLine("IO.Helper: {0} exists: {1}", directory.FullName, Directory.Exists(directory.FullName));

			using (BitmapResourceManager bitmaps = new BitmapResourceManager())
			{
				Bitmap dot = bitmaps["LibraryExample.Dot.bmp"];
				// The second lookup of the same name is compared by reference, so true means the
				// manager handed back the same Bitmap object.
				Console.WriteLine("BitmapResourceManager: {0}x{1} bitmap, cached: {2}", dot.Width, dot.Height, object.ReferenceEquals(dot, bitmaps["LibraryExample.Dot.bmp"]));
			}
			using (ExampleForm form = new ExampleForm())
			{
				LinkButton link = new LinkButton();
				link.Text = "Link";
				// The link spans x 10 to 70 and y 10 to 30, so the press at (20, 15) after Show
				// lands inside it.
				link.Bounds = new Rectangle(10, 10, 60, 20);
				link.Click += delegate { Console.WriteLine("LinkButton: clicked"); };
				form.Controls.Add(link);
				form.Show();
				form.Press(20, 15);
			}
			Console.WriteLine("StopWatch: the helpers took {0} ms", watch.Current.TotalMilliseconds);
		}
	}
}
