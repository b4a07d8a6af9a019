namespace Quanonor.PocketPC.TheLibrary.Diagnostics
{
    /// <summary>
    /// Method for controlling power to the machine
    /// </summary>
    public sealed class Power
    {
        private Power()
        {
        }

        /// <summary>
        /// Reset the idle timer
        /// </summary>
        public static void SystemIdleTimerReset()
        {
            // Restarts the idle countdown. Long tasks call it repeatedly to keep the device from
            // idling.
            NativeMethods._systemIdleTimerReset();
        }
    }
}
