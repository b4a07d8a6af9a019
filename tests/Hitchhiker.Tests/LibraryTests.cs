/*
 * Runs the support library against the real device, one behaviour per test. Most tests check a
 * normal result and also the exception or native error code for bad input. Named resources such as
 * the queue, the registry key and files under PutAsideFixture.OwnFolder are reused from run to
 * run, so each test either overwrites them or deletes them first. Timing-dependent checks poll
 * through MainFormTests.WaitFor instead of sleeping for a fixed time.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Diagnostics;
using Quanonor.PocketPC.TheLibrary.IO;
using Quanonor.PocketPC.TheLibrary.Messaging;
using Quanonor.PocketPC.TheLibrary.Threading;
using Quanonor.PocketPC.TheLibrary.Windows;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Xunit;
using Registry = Quanonor.PocketPC.TheLibrary.Registry.Registry;
using RegistryKey = Quanonor.PocketPC.TheLibrary.Registry.RegistryKey;

#pragma warning disable 612, 618 // the library marks its registry, process and serial classes obsolete

namespace Hitchhiker.Tests
{
    [Collection("Device")]
    public class LibraryTests
    {
        /// <summary>
        /// Sleeps in 50 ms steps until it is interrupted. The library's ThreadInterruptedException
        /// is swallowed, so ThreadStart returns normally.
        /// </summary>
        private class SleepingThread : ExtendedThread
        {
            public SleepingThread() : base("Sleeping") { }

            protected override void ThreadStart()
            {
                try
                {
                    while (true)
                    {
                        Sleep(50);
                    }
                }
                catch (Quanonor.PocketPC.TheLibrary.ThreadInterruptedException)
                {
                }
            }
        }

        /// <summary>
        /// The reader and the writer open the same named queue, and readAccess decides which end
        /// each handle is. The 16 is the maximum message size that the tests below check.
        /// </summary>
        private static MessageQueue OpenQueue(bool readAccess)
        {
            return new MessageQueue("LibraryTests", new MessageQueueOptions(MessageQueueFlags.None, 4, 16, readAccess));
        }

        [Fact]
        public void MessageWrittenIsReadBackThenTheEmptyQueueTimesOut()
        {
            using (MessageQueue reader = OpenQueue(true))
            using (MessageQueue writer = OpenQueue(false))
            {
                // The reader is opened first, so the writer finds the queue already there.
                Assert.True(writer.AlreadyExists);
                // A zero timeout means the write does not wait. The Alert flag is expected back on
                // the message that is read.
                writer.WriteMessage(new Message(new byte[] { 1, 2, 3 }, MessageQueueFlags.None), TimeSpan.Zero, MessageQueueFlags.Alert);
                MessageQueueInfo info = reader.GetInfo();
                // Expected: one message waiting, a 16-byte limit, one reader and one writer.
                Assert.Equal(new long[] { 1, 16, 1, 1 }, new long[] { info.CurrentMessages, info.MaxMessageSize, info.NumberOfReaders, info.NumberOfWriters });

                Message message = reader.ReadMessage(TimeSpan.FromSeconds(1));
                Assert.Equal(new byte[] { 1, 2, 3 }, message.GetBytes());
                Assert.Equal(MessageQueueFlags.Alert, message.Flags);
                // The queue is empty now, so a 50 ms read fails with the Timeout error.
                Win32Exception timeout = Assert.Throws<Win32Exception>(delegate { reader.ReadMessage(TimeSpan.FromMilliseconds(50)); });
                Assert.Equal((int)Win32Error.Timeout, timeout.NativeErrorCode);
            }
        }

        [Fact]
        public void MessageLargerThanTheQueueAllowsIsRefused()
        {
            using (MessageQueue reader = OpenQueue(true))
            using (MessageQueue writer = OpenQueue(false))
            {
                // Seventeen bytes is one more than the 16-byte limit, so the write is refused with
                // InsufficientBuffer.
                Win32Exception refused = Assert.Throws<Win32Exception>(delegate { writer.WriteMessage(new Message(new byte[17], MessageQueueFlags.None), TimeSpan.Zero, MessageQueueFlags.None); });
                Assert.Equal((int)Win32Error.InsufficientBuffer, refused.NativeErrorCode);
            }
        }

        [Fact]
        public void RegistryValuesReadBackUntilDeleted()
        {
            // The key is created or reopened and never deleted, so an earlier run's values are
            // simply overwritten.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\LibraryTests"))
            {
                key.SetValue("Dword", uint.MaxValue);
                key.SetValue("String", "text");
                key.SetValue("Multi", new string[] { "a", "bc" });
                key.SetValue("Binary", new byte[] { 0, 7, 255 });
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\LibraryTests"))
            {
                // A DWORD reads back as a long, so uint.MaxValue comes back as 4294967295, not -1.
                Assert.Equal((long)uint.MaxValue, key.GetValue("Dword"));
                Assert.Equal("text", key.GetValue("String"));
                Assert.Equal(new string[] { "a", "bc" }, (string[])key.GetValue("Multi"));
                Assert.Equal(new byte[] { 0, 7, 255 }, (byte[])key.GetValue("Binary"));
                key.DeleteValue("Binary");
                // Once the value is deleted, reading it throws ArgumentException and deleting it
                // again throws Win32Exception. A missing key also throws when opened.
                Assert.Throws<ArgumentException>(delegate { key.GetValue("Binary"); });
                Assert.Throws<Win32Exception>(delegate { key.DeleteValue("Binary"); });
            }
            Assert.Throws<Win32Exception>(delegate { Registry.LocalMachine.OpenSubKey(@"Software\NoSuchKey"); });
        }

        [Fact]
        public void StartedProcessRunsAndAMissingProgramFails()
        {
            string file = Path.Combine(PutAsideFixture.OwnFolder, "LibraryTests.started");
            // The file is deleted first, so its existence proves that this run's process created
            // it.
            File.Delete(file);
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo("touch", file);
            process.Start();
            MainFormTests.WaitFor(delegate { return File.Exists(file); });

            // The same Process object is reused with new start info. A program that does not exist
            // fails with FileNotFound.
            process.StartInfo = new ProcessStartInfo("no-such-program");
            Win32Exception missing = Assert.Throws<Win32Exception>(delegate { process.Start(); });
            Assert.Equal((int)Win32Error.FileNotFound, missing.NativeErrorCode);
        }

        [Fact]
        public void PowerRequirementNeedsTheDeviceName()
        {
            Power.SystemIdleTimerReset();
            using (PowerRequirement requirement = new PowerRequirement("BKL1:", PowerState.D0, PowerRequirementFlags.Name))
            {
                Assert.NotEqual(IntPtr.Zero, requirement.Handle);
            }
            // The same request with Force instead of Name is refused with InvalidParameter.
            Win32Exception refused = Assert.Throws<Win32Exception>(delegate { new PowerRequirement("BKL1:", PowerState.D0, PowerRequirementFlags.Force); });
            Assert.Equal((int)Win32Error.InvalidParameter, refused.NativeErrorCode);
        }

        [Fact]
        public void Com1ReadsBackWhatIsWritten()
        {
            // COM1 must be the only port the device reports.
            Assert.Equal(new string[] { "COM1:" }, ComPortStream.GetAvailableComPorts());
            using (ComPortStream port = new ComPortStream("COM1:", 115200))
            {
                byte[] sent = Encoding.ASCII.GetBytes("ping");
                byte[] received = new byte[16];
                port.Write(sent, 0, sent.Length);
                // The four bytes written come back as four bytes read. A second read with nothing
                // pending returns 0 instead of waiting.
                Assert.Equal(4, port.Read(received, 0, received.Length));
                Assert.Equal(sent, received.Take(4));
                Assert.Equal(0, port.Read(received, 0, received.Length));

                // More than the port's 4096-byte buffer holds: the lost bytes are an error.
                port.Write(new byte[4097], 0, 4097);
                Assert.Throws<IOException>(delegate { port.ClearCommError(); });
            }
            // A baud rate the port does not support is refused when the stream is created.
            Assert.Throws<ArgumentException>(delegate { new ComPortStream("COM1:", 12345); });
        }

        [Fact]
        public void InterruptedThreadStopsAndLeavesTheManager()
        {
            using (SleepingThread thread = new SleepingThread())
            {
                thread.Start();
                // Start returns before the thread runs, so the test waits for Running before
                // checking that the manager lists the thread.
                MainFormTests.WaitFor(delegate { return thread.State == ExtendedThreadState.Running; });
                Assert.Contains(thread, ExtendedThreadManager.GetThreads());

                thread.Interrupt();
                thread.Join();
                // The manager can drop the thread after Join returns, so the test polls until the
                // thread is gone.
                MainFormTests.WaitFor(delegate { return !ExtendedThreadManager.GetThreads().Contains(thread); });
                Assert.Equal(ExtendedThreadState.Terminated, thread.State);
            }
        }

        private class TapForm : System.Windows.Forms.Form
        {
            /// <summary>
            /// Raises the form's MouseDown directly at the given client point, in place of a stylus
            /// tap.
            /// </summary>
            public void Tap(int x, int y)
            {
                OnMouseDown(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0));
            }
        }

        [Fact]
        public void LinkClicksOnlyWhileShown()
        {
            using (TapForm form = new TapForm())
            {
                int clicks = 0;
                LinkButton link = new LinkButton();
                link.Bounds = new Rectangle(10, 10, 60, 20);
                link.Click += delegate { clicks++; };
                form.Controls.Add(link);
                form.Show();
                // The point (20, 15) lies inside the link's bounds, 10 to 70 across and 10 to 30
                // down. So the first tap must count and the tap after hiding must not.
                form.Tap(20, 15);
                link.Visible = false;
                form.Tap(20, 15);
                Assert.Equal(1, clicks);
            }
        }

        /// <summary>
        /// NoInlining keeps the BitmapResourceManager inside this call, so nothing reaches it once
        /// the call returns and the test forces a collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Bitmap LoadFromAManagerLeftBehind()
        {
            return new BitmapResourceManager(typeof(LibraryTests).Assembly)["Hitchhiker.Tests.Dot.bmp"];
        }

        [Fact]
        public void BitmapOutlivesAManagerLeftBehind()
        {
            Bitmap dot = LoadFromAManagerLeftBehind();
            // Collecting and running finalizers would release whatever the manager owned. Reading
            // a pixel afterwards shows that the bitmap still works on its own.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(dot.GetPixel(0, 0), dot.GetPixel(0, 0));
        }

        [Fact]
        public void HelpersDumpParseAndCreate()
        {
            // Three bytes fill only part of a dump line. The missing hex columns become spaces, a
            // '-' separates the two halves, and the text column shows the zero byte as '.'.
            Assert.Equal("41 42 00 " + new string(' ', 12) + "  -" + new string(' ', 24) + "   AB.\r\n", StringHelper.ToString(new byte[] { 0x41, 0x42, 0 }));
            // Names are comma-separated and, because ignoreCase is true, match in any case, so
            // Read and Write combine to ReadWrite. Execute is not a FileAccess name, so that parse
            // fails with ArgumentException.
            Assert.Equal(FileAccess.ReadWrite, ExtendedEnum.Parse(typeof(FileAccess), "read, WRITE", true));
            Assert.Throws<ArgumentException>(delegate { ExtendedEnum.Parse(typeof(FileAccess), "Read, Execute", false); });

            // A random folder name means the nested a/b folders cannot exist beforehand, so the
            // helper has to create every level.
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(PutAsideFixture.OwnFolder, Path.GetRandomFileName() + "/a/b"));
            Quanonor.PocketPC.TheLibrary.IO.Helper.CreateDirectoryRecursive(directory);
            Assert.True(directory.Exists);
        }
    }
}
