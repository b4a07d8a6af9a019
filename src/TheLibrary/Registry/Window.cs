/*
 * Declares P/Invoke entry points for the registry functions in coredll.dll. The class holds no
 * state and cannot be instantiated; it only contains these internal extern methods.
 */
using System;
using System.Runtime.InteropServices;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.TheLibrary.Registry
{
    [Obsolete]
    public sealed class Window
    {
        /// <summary>
        /// SetLastError lets callers read the Win32 error after a call. Each function also returns
        /// its status code as a uint, which is 0 on success.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern uint RegOpenKeyEx(IntPtr hKey, string lpSubKey, uint ulOptions, IntPtr samDesired, IntPtr phkResult);
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern uint RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, out RegistryType lpType, IntPtr lpData, ref uint lpcbData);
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern uint RegCloseKey(IntPtr hKey);
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern uint RegSetValueEx(IntPtr hKey, string lpValueName, uint Reserved, RegistryType dwType, IntPtr lpData, uint cbData);
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern uint RegDeleteValue(IntPtr hKey, string lpValueName);
        /// <summary>
        /// EntryPoint binds the managed name RegCreateKey to the native RegCreateKeyEx. phkResult
        /// must point to memory that receives the new handle.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
        internal static extern uint RegCreateKey(IntPtr hKey, string lpSubKey, uint Reserved, string lpClass, RegistryOption dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, IntPtr phkResult, out uint lpdwDisposition);

        private Window() { }
    }
}
