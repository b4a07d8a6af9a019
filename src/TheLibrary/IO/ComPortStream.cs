/*
 * Opens a serial port by name as a Stream. The constructor checks the baud rate first, then opens
 * the port and sets its baud rate and timeouts; any setup failure closes the handle again before
 * the exception escapes. Reads and writes go straight to ReadFile and WriteFile on the shared
 * handle, and Close releases it. A handle of IntPtr.Zero marks a stream that is closed or never
 * opened. A static method lists the COM port names the device enumerator reports.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.TheLibrary.IO
{
    [Obsolete]
    public class ComPortStream : Stream
    {

        #region Fields
        private String comPort;
        private DcbBaudRate baudRate;
        /// <summary>
        /// Zero means no open port; Close relies on this to detect a second call.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        #endregion


        #region Constructor
        public ComPortStream(String comPort, int baudRate)
        {
            // Only the standard rates listed here map to a DcbBaudRate value. Any other value,
            // such as 250000, throws before the port is opened, so no handle is created.
            switch (baudRate)
            {
                case 110:
                    this.baudRate = DcbBaudRate.Cbr110;
                    break;
                case 300:
                    this.baudRate = DcbBaudRate.Cbr300;
                    break;
                case 600:
                    this.baudRate = DcbBaudRate.Cbr600;
                    break;
                case 1200:
                    this.baudRate = DcbBaudRate.Cbr1200;
                    break;
                case 2400:
                    this.baudRate = DcbBaudRate.Cbr2400;
                    break;
                case 4800:
                    this.baudRate = DcbBaudRate.Cbr4800;
                    break;
                case 9600:
                    this.baudRate = DcbBaudRate.Cbr9600;
                    break;
                case 14400:
                    this.baudRate = DcbBaudRate.Cbr14400;
                    break;
                case 19200:
                    this.baudRate = DcbBaudRate.Cbr19200;
                    break;
                case 38400:
                    this.baudRate = DcbBaudRate.Cbr38400;
                    break;
                case 56000:
                    this.baudRate = DcbBaudRate.Cbr56000;
                    break;
                case 57600:
                    this.baudRate = DcbBaudRate.Cbr57600;
                    break;
                case 115200:
                    this.baudRate = DcbBaudRate.Cbr115200;
                    break;
                case 128000:
                    this.baudRate = DcbBaudRate.Cbr128000;
                    break;
                case 256000:
                    this.baudRate = DcbBaudRate.Cbr256000;
                    break;
                default:
                    throw new ArgumentException("invalid baudrate");
            }

            this.comPort = comPort;

            // comPort must be assigned first because CreateFile reads the field.
            CreateFile();
        }
        #endregion


        #region Properties
        public String ComPort
        {
            get { return comPort; }
        }
        #endregion


        #region Private methods
        private void CreateFile()
        {
            // Asks for read and write access with share mode 0, so no other handle can open the
            // port while this one holds it, and opens only an existing device.
            handle = NativeMethods.CreateFile(comPort, NativeMethods.GenericRead | NativeMethods.GenericWrite, 0, IntPtr.Zero, NativeMethods.OpenExisting, NativeMethods.FileAttributeNormal, IntPtr.Zero);

            if (handle == NativeMethods.InvalidHandleValue)
            {
                throw Win32Error.CreateNativeException();
            }

            // A port that cannot be set up is closed again, so it is not left locked.
            try
            {
                SetBaudRate();
                SetTimeouts();
            }
            catch
            {
                NativeMethods.CloseHandle(handle);
                handle = IntPtr.Zero;
                throw;
            }
        }

        /// <summary>
        /// Reads the port's current DCB, changes only the baud rate and writes it back, so the
        /// other settings in the block keep the values the device reported.
        /// </summary>
        private unsafe void SetBaudRate()
        {
            byte[] block = new Dcb().ToArray();

            // Pinning keeps the array from moving while the native call writes through the
            // pointer.
            fixed (byte* p = &block[0])
            {
                if (NativeMethods.GetCommState(handle, p) == false)
                {
                    throw Win32Error.CreateNativeException();
                }
            }

            Dcb dcb = Dcb.FromBinary(block);
            dcb.BaudRate = baudRate;
            block = dcb.ToArray();


            fixed (byte* p = &block[0])
            {
                if (NativeMethods.SetCommState(handle, p) == false)
                {
                    throw Win32Error.CreateNativeException();
                }
            }
        }

        /// <summary>
        /// Uses the same read, modify and write pattern as SetBaudRate, but replaces all five
        /// timeout values.
        /// </summary>
        private unsafe void SetTimeouts()
        {
            byte[] block = new CommTimeouts().ToArray();

            fixed (byte* p = &block[0])
            {
                if (NativeMethods.GetCommTimeouts(handle, p) == false)
                {
                    throw Win32Error.CreateNativeException();
                }
            }

            CommTimeouts ct = CommTimeouts.FromBinary(block);


            // A MAXDWORD interval with both read totals at zero makes ReadFile return at once with
            // whatever bytes have already arrived, possibly none.
            ct.ReadIntervalTimeout = NativeMethods.MaxDWord;
            ct.ReadTotalTimeoutMultiplier = 0;
            ct.ReadTotalTimeoutConstant = 0;
            // The write limit is 10 ms per byte plus 1000 ms, so a 100-byte WriteFile may take up
            // to 10 × 100 + 1000 = 2000 ms before it returns short.
            ct.WriteTotalTimeoutMultiplier = 10;
            ct.WriteTotalTimeoutConstant = 1000;

            block = ct.ToArray();

            fixed (byte* p = &block[0])
            {
                if (NativeMethods.SetCommTimeouts(handle, p) == false)
                {
                    throw Win32Error.CreateNativeException();
                }
            }
        }

        /// <summary>
        /// Write calls this when a write makes no progress, so that a port error ends the retry
        /// loop instead of spinning.
        /// </summary>
        public void ClearCommError()
        {
            // The 40-byte buffer receives the port status, which is discarded. A failed call
            // throws, and so does any error bit the port reports.
            using (LocalHandle lh = new LocalHandle(AllocFlags.Fixed, 40))
            {
                uint dwErrors;

                if (NativeMethods.ClearCommError(handle, out dwErrors, lh.Pointer) == false)
                {
                    throw Win32Error.CreateNativeException();
                }

                if (dwErrors != 0)
                {
                    throw new IOException(String.Format("Communication error 0x{0:X}", dwErrors));
                }
            }
        }
        #endregion


        #region Overrides - Stream
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With the timeouts above, this can return 0 when no data is waiting, so callers must not
        /// treat 0 as end of stream. Pinning &amp;buffer[offset] needs offset to be a valid index.
        /// </summary>
        public override unsafe int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead;

            fixed (byte* p = &buffer[offset])
            {
                if (NativeMethods.ReadFile(handle, p, count, out bytesRead, IntPtr.Zero) == false)
                {
                    throw Win32Error.CreateNativeException();
                }

            }
            return bytesRead;
        }

        /// <summary>
        /// Loops until all count bytes are written, resuming each pass at offset plus bytesWritten.
        /// If count is 100 and the first WriteFile writes 60, the second pass sends the remaining
        /// 40 from offset + 60. A count of 0 writes nothing.
        /// </summary>
        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            int bytesWritten = 0;

            while (bytesWritten < count)
            {
                int total;

                fixed (byte* p = &buffer[offset + bytesWritten])
                {
                    if (NativeMethods.WriteFile(handle, p, count - bytesWritten, out total, IntPtr.Zero) == false)
                    {
                        throw Win32Error.CreateNativeException();
                    }
                }

                // A zero-byte pass means the write timed out. If the port reports no error, the
                // loop simply tries again.
                if (total == 0)
                {
                    // If the port is closed on the other end we can inf.
                    // loop here so check if it is closed.
                    this.ClearCommError();
                }

                bytesWritten += total;
            }
        }

        /// <summary>
        /// Nothing is buffered here, because every Write hands its data straight to WriteFile.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            // The base Close runs first. A second call then finds the handle already zero and
            // throws ObjectDisposedException.
            base.Close();
            if (this.handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException("COMPortStream");
            }
            NativeMethods.CloseHandle(this.handle);
            this.handle = IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Tries up to five times, starting with a 1024-byte buffer. It returns an empty array when
        /// there are no devices or no attempt succeeds.
        /// </summary>
        public static unsafe string[] GetAvailableComPorts()
        {
            byte[] data = new byte[1024];
            int size = data.Length;

            for (int i = 0; i < 5; i++)
            {
                uint error;
                fixed (byte* p1 = &data[0])
                {
                    // The native call can update size, which the next attempt uses to allocate a
                    // larger buffer.
                    error = NativeMethods.EnumDevices(p1, &size);
                }

                // Make sure the buffer is large enough
                if (error == Win32Error.InsufficientBuffer || error == Win32Error.MoreData)
                {
                    data = new byte[size];
                    continue;
                }

                // No more devices to enumerate
                if (error == Win32Error.NoMoreDevices)
                {
                    return new string[] { };
                }

                // Only InvalidParameter throws. Any other unrecognized code retries with the same
                // buffer until the five attempts run out.
                if (error == Win32Error.InvalidParameter)
                {
                    throw Win32Error.CreateNativeException();
                }

                // Find the end of the device names
                if (error == Win32Error.Success)
                {
                    // Counts consecutive zero bytes and resets the count on any nonzero byte. The
                    // first run of four sets end just past it; if no run is found, end stays 0 and
                    // the decoded list is empty.
                    int count = 0;
                    int end = 0;

                    for (int j = 0; j < data.Length; ++j)
                    {
                        if (data[j] == 0)   
                        {
                            ++count;
                            if (count == 4)
                            {
                                end = j + 1;
                                break;
                            }
                        }
                        else 
                        {
                            count = 0;
                        }
                    }


                    // The names are UTF-16 strings separated by null characters. Splitting on
                    // char.MinValue and keeping only entries that start with "COM" drops the empty
                    // pieces and all other devices.
                    string names = Encoding.Unicode.GetString(data, 0, end);

                    List<string> coms = new List<string>();

                    foreach (string s in names.Split(char.MinValue))
                    {
                        // Only return comm ports
                        if (s.StartsWith("COM"))
                        {
                            coms.Add(s);
                        }
                    }

                    // This is a string sort, not a numeric one, so "COM10" comes before "COM2".
                    coms.Sort();

                    return coms.ToArray();
                }
            }

            return new string[] { };
        }
    }
}
