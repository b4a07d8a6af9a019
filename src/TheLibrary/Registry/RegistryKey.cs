/*
 * Wraps a native registry key handle and reads and writes its values through P/Invoke calls on
 * Window, turning each native error code into an exception. Each open or created subkey becomes a
 * new RegistryKey that owns its own handle. Dispose or the finalizer closes the handle and sets it
 * to zero, and every public operation checks for that zero first. Value reads start with a
 * 1024-byte buffer and retry with the size the registry reports. Values are mapped to and from
 * byte[], numbers, string and string[].
 */
using Quanonor.PocketPC.TheLibrary.Memory;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
namespace Quanonor.PocketPC.TheLibrary.Registry {
  [Obsolete]
  public  class RegistryKey :IDisposable {
    /// <summary>
    /// Native key handle. IntPtr.Zero means it has been closed.
    /// </summary>
    private IntPtr _handle;

    internal RegistryKey(IntPtr handle) {
      _handle = handle;
    }

    ~RegistryKey() {
      Dispose(false);
    }


    #region IDisposable members
    public void Dispose() {
      Dispose(true);
    }

    protected virtual void Dispose(bool disposing) {
      DestroyHandle();
    }

    /// <summary>
    /// Zeroing the handle after RegCloseKey makes a second Dispose, or the finalizer running after
    /// Dispose, a no-op rather than a second close.
    /// </summary>
    private void DestroyHandle() {
      if (_handle != IntPtr.Zero) {
        Window.RegCloseKey(_handle);
        _handle = IntPtr.Zero;
      }
    }
    #endregion

    #region Public members
    public IntPtr Handle {
      get {
        return _handle;
      }
    }

    public RegistryKey OpenSubKey(string name) {
      CheckDisposed();
      // A 4-byte fixed block gets the new key handle written into it by RegOpenKeyEx, and the
      // handle is then read back as a 32-bit integer.
      using (LocalHandle handle = new LocalHandle(AllocFlags.Fixed, 4)) {
        uint result = Window.RegOpenKeyEx(Handle, name, 0U, IntPtr.Zero, handle.Pointer);
        if ((result != Win32Error.Success)) {
          throw Win32Error.CreateNativeException();
        } else {
          return new RegistryKey(new IntPtr(Marshal.ReadInt32(handle.Pointer)));
        }
      }
    }

    public RegistryKey CreateSubKey(string subkey) {
      CheckDisposed();
      using (LocalHandle handle = new LocalHandle(AllocFlags.Fixed, 4)) {
        uint disposition;
        // REG_OPTION_RESERVED and null class or security arguments leave the defaults in place.
        // The disposition, whether the key was created or already existed, is not used.
        if (Window.RegCreateKey(Handle, subkey, 0, null, RegistryOption.REG_OPTION_RESERVED, IntPtr.Zero, IntPtr.Zero, handle.Pointer, out disposition) !=
            Win32Error.Success) {
          throw Win32Error.CreateNativeException();
        } else {
          return new RegistryKey(new IntPtr(Marshal.ReadInt32(handle.Pointer)));
        }
      }
    }

    public object GetValue(string name) {
      CheckDisposed();
      // The first read uses a 1024-byte buffer. The private overload grows it when the value is
      // larger.
      return GetValue(name, 1024U);
    }

    public void SetValue(string name, object value) {
      CheckDisposed();
      byte[] data;
      RegistryType type;

      if (value is byte[]) {
        data = (byte[])value;
        type = RegistryType.REG_BINARY;
      } else if (value is long) {
        long l = (long)value;
        // The round trip checks the range. For example, -1 becomes 0xFFFFFFFF, which is not equal
        // to -1, and 0x100000000 becomes 0. Both throw, so only 0 to 0xFFFFFFFF are stored.
        uint u = (uint)l;
        if (u != l) {
          throw new OverflowException("value must between 0 to 0xFFFFFFFF");
        }
        data = BitConverter.GetBytes(u);
        type = RegistryType.REG_DWORD;
      } else if (value is int) {
        data = BitConverter.GetBytes((uint)(int)value);
        type = RegistryType.REG_DWORD;
      } else if (value is uint) {
        data = BitConverter.GetBytes((uint)value);
        type = RegistryType.REG_DWORD;
      } else if (value is string) {
        data = Encoding.Unicode.GetBytes((string)value);
        type = RegistryType.REG_SZ;
      } else if (value is string[]) {
        data = FromMultiString((string[])value);
        type = RegistryType.REG_MULTI_SZ;
      } else if (value == null) {
        data = new byte[0];
        type = RegistryType.REG_NONE;
      } else {
        throw new ArgumentException("Unknown value type");
      }

      using (LocalHandle dataPtr = new LocalHandle(AllocFlags.Fixed, data)) {
        uint result = Window.RegSetValueEx(Handle, name, 0, type,
                                           dataPtr.Pointer, (uint)dataPtr.Size);
        if (result != Win32Error.Success) {
          throw Win32Error.CreateNativeException();
        }
      }

    }

    public void DeleteValue(string name) {
      DeleteValue(name, true);
    }

    public void DeleteValue(string name, bool throwOnMissingValue) {
      CheckDisposed();

      if (Window.RegDeleteValue(Handle, name) !=
        Win32Error.Success) {
        // With throwOnMissingValue false, every failure code is ignored, not only the code for a
        // missing value.
        if (throwOnMissingValue)
          throw Win32Error.CreateNativeException();
      }
    }
    #endregion

    #region Private methods
    private void CheckDisposed() {
      if (Handle == IntPtr.Zero)
        throw new ObjectDisposedException("RegistryKey");
    }

    private object GetValue(string name, uint count) {
      using (LocalHandle dataPtr = new LocalHandle(AllocFlags.Fixed, (int)count)) {
        RegistryType type;
        // On return, count holds the byte length of the value. After MoreData, it holds the size
        // that is needed.
        uint result = Window.RegQueryValueEx(Handle, name, IntPtr.Zero,
            out type, dataPtr.Pointer, ref count);
        switch (result) {
          case Win32Error.Success:
            switch (type) {
              case RegistryType.REG_NONE:
                return null;
              case RegistryType.REG_SZ:
              case RegistryType.REG_EXPAND_SZ:
                return dataPtr.GetString(Encoding.Unicode);
              case RegistryType.REG_BINARY:
                // Only count bytes are returned, because the buffer may be larger than the value.
                return dataPtr.GetBytes(0, (int)count);
              case RegistryType.REG_DWORD:
                byte[] bytes = dataPtr.GetBytes();
                // DWORDs come back as long, which matches what SetValue accepts for the full
                // unsigned range.
                return (long)BitConverter.ToUInt32(bytes, 0);
              case RegistryType.REG_MULTI_SZ:
                return ToMultiString(dataPtr.GetBytes());
              default:
                throw new InvalidOperationException("Unknown RegistryType");
            }
          case Win32Error.FileNotFound:
            throw new ArgumentException();
          case Win32Error.MoreData:
            // Retries with the required size that RegQueryValueEx just reported in count.
            return this.GetValue(name, count);
          default:
            throw Win32Error.CreateNativeException();
        }
      }
    }

    /// <summary>
    /// Splits at each '\0' and stops at two zeros in a row. For example, "a\0b\0\0" gives "a" at
    /// i=1 and "b" at i=3, then breaks at i=4.
    /// </summary>
    private string[] ToMultiString(byte[] data) {
      List<string> strings = new List<string>();
      int start = 0;
      string s = Encoding.Unicode.GetString(data, 0, data.Length);

      bool hasTwoZeros = false;
      for (int i = 0; i < s.Length; i++) {
        if (s[i] == '\0') {
          if (hasTwoZeros) {
            break;
          }
          hasTwoZeros = true;
          if (i + 1 >= s.Length)
            break;
          strings.Add(s.Substring(start, i - start));
          start = i + 1;
        } else {
          hasTwoZeros = false;
        }
      }

      return strings.ToArray();
    }

    private byte[] FromMultiString(String[] value) {
      List<byte[]> buffers = new List<byte[]>();
      int count = 0;

      // convert all strings to unicode
      foreach (string s in value) {
        // Each entry is UTF-16 with its own terminator. For example, ["a","b"] gives 4 bytes each,
        // and the final terminator adds 2, making 10.
        byte[] buffer = Encoding.Unicode.GetBytes(s + '\0');
        buffers.Add(buffer);
        count += buffer.Length;
      }
      // add tailing '\0'
      buffers.Add(Encoding.Unicode.GetBytes("\0"));
      count += 2;

      byte[] output = new byte[count];
      int offset = 0;

      // copy buffer
      foreach (byte[] buffer in buffers) {
        buffer.CopyTo(output, offset);
        offset += buffer.Length;
      }

      return output;
    }

    #endregion
  }
}
