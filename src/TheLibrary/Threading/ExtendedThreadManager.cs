using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Quanonor.PocketPC.TheLibrary.Threading
{
    /// <summary>
    /// Manages the list of extended threads currently active.
    /// </summary>
    public sealed class ExtendedThreadManager
    {
        /// <summary>
        /// Every access goes through _threadsSyncRoot, since threads register and stop on different
        /// threads.
        /// </summary>
        private static List<ExtendedThread> _threads = new List<ExtendedThread>();
        private static object _threadsSyncRoot = new object();

        private ExtendedThreadManager()
        {
        }

        /// <summary>
        /// Registers a thread with the thread manager so it can keep track
        /// of its status.
        /// </summary>
        /// <param name="thread"></param>
        internal static void RegisterThread(ExtendedThread thread)
        {
            lock (_threadsSyncRoot)
            {
                _threads.Add(thread);
            }

            // The Stopped handler removes the thread again, so the list holds only threads that
            // have not stopped.
            thread.Stopped += new EventHandler(Thread_Stopped);
        }

        /// <summary>
        /// Gets an array of extended threads currently running.
        /// </summary>
        /// <returns></returns>
        public static ExtendedThread[] GetThreads()
        {
            ExtendedThread[] ret;

            lock (_threadsSyncRoot)
            {
                // Returns a copy, so callers can iterate over it while threads stop and leave the
                // list.
                ret = _threads.ToArray();
            }

            return ret;
        }

        /// <summary>
        /// Thread stopped - update our list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Thread_Stopped(object sender, EventArgs e)
        {
            ExtendedThread thread = (ExtendedThread)sender;

            lock (_threadsSyncRoot)
            {
                _threads.Remove(thread);
            }
        }

        /// <summary>
        /// Show the thread manager dialog.
        /// </summary>
        public static void ShowDialog()
        {
            Form dialog = new ThreadManagerForm();
            dialog.ShowDialog();
            // The form is disposed once the modal dialog closes.
            dialog.Dispose();
        }

        /// <summary>
        /// Try to get the extended thread from a regular thread.
        /// </summary>
        /// <returns>Null if the regular thread does not correspond to
        /// the extended thread.</returns>
        public static ExtendedThread GetExtendedThread(Thread thread)
        {
            lock (_threadsSyncRoot)
            {
                foreach (ExtendedThread et in _threads)
                {
                    if (et.Thread == thread)
                        return et;
                }
            }

            // A thread that was never registered here gives null.
            return null;
        }

        public static void KillAllThreads()
        {
            lock (_threadsSyncRoot)
            {
                // The lock is held through every Interrupt, so no other thread can register or
                // remove entries during the pass.
                foreach (ExtendedThread et in _threads)
                {
                    et.Interrupt();
                }
            }
        }
    }
}
