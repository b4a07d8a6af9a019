/*
 * Runs a subclass's ThreadStart body on a dedicated Thread and tracks its lifecycle in a locked
 * state field: Running when the body begins, Interrupting when Interrupt is called, Terminated
 * when it ends. Interruption is cooperative: Interrupt only sets a flag, which the body sees
 * through IsInterrupted or through the static Sleep. That Sleep works in 200 ms slices and throws
 * ThreadInterruptedException once the flag is set. A manual-reset event is signalled when the body
 * finishes or the object is disposed, which releases callers blocked in Join.
 */
using System;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace Quanonor.PocketPC.TheLibrary.Threading
{
	/// <summary>
	/// Base for a worker thread that runs ThreadStart once on its own thread. Start registers the
	/// instance so CurrentThread and the static Sleep can find it from inside the running code; an
	/// instance never started is not held by the manager.
	/// </summary>
	public abstract class ExtendedThread: IDisposable
	{
		private bool _disposed;
		private bool _isInterrupted;

		private string _name;
		private ExtendedThreadState _state;
		private readonly object _stateSyncRoot = new object();

		private Thread _thread;
		private ThreadPriority _threadPriority;
		private readonly object _threadSyncRoot = new object();

		/// <summary>
		/// Being manual-reset, the event stays signalled, so every Join after the body ends returns
		/// at once.
		/// </summary>
		private ManualResetEvent _threadJoinEvent;
		private readonly object _threadJoinEventSyncRoot;

		protected abstract void ThreadStart();

		#region Constructors, Destructors and Disposer

		protected ExtendedThread(string name)
		{
			// Member Initialization
			this._disposed = false;
			this._isInterrupted = false;

			this._name = name;
			this._thread = null;
            // Created unsignalled so Join blocks until OnStopped or Dispose sets it.
            this._threadJoinEvent = new ManualResetEvent(false);
            this._threadJoinEventSyncRoot = new object();

			this._threadSyncRoot = new object();
		}

		~ExtendedThread()
		{
			this.Dispose(false);
		}		

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Sets the interrupt flag and signals the event before closing it, so Join callers are
		/// released; it does not wait for the body to finish. The _disposed flag makes later calls
		/// skip the cleanup.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!this._disposed)
			{
				this._disposed = true;
				this.Interrupt();
				try
				{
					this._threadJoinEvent.Set();
					this._threadJoinEvent.Close();
				}
				catch(ObjectDisposedException)
				{
					// Ignore exception if already closed
				}
				this._threadJoinEvent = null;
			}
			if(disposing)
				GC.SuppressFinalize(this);
		}

		#endregion Constructors, Destructors and Disposer

		#region Event: Stopped

		public event EventHandler Stopped;

		protected virtual void OnStopped(EventArgs args)
		{
			// Dispose may already have closed or nulled the event when the body ends later; those
			// exceptions are swallowed so Stopped still fires, on the worker thread.
			try
			{
				this._threadJoinEvent.Set();
			}
			catch(ObjectDisposedException)
			{
				//swallow throws if object disposed
			}
			catch(NullReferenceException)
			{
				//swallow throws if object disposed
			}
			if(this.Stopped != null)
				this.Stopped(this, args);
		}
		#endregion Event: Stopped

		#region Properties

		public string Name
        {
			get { return this._name; }
		}

		public ExtendedThreadState State
        {
			get
            {
                lock (this._stateSyncRoot)
                    return this._state;
			}
		}

		protected internal Thread Thread
        {
			get
            {
                lock (this._threadSyncRoot)
                    return this._thread;
			}
		}

		public ThreadPriority ThreadPriority
        {
			get { return this._threadPriority; }
			// A value set before Start is stored and applied by Start; after Start it changes the
			// running thread directly.
			set
            {
                lock (this._threadSyncRoot)
                {
                    this._threadPriority = value;
                    if (this._thread != null)
                        this._thread.Priority = this._threadPriority;
                }
			}
		}

		private void SetState(ExtendedThreadState value)
        {
            lock (this._stateSyncRoot)
                this._state = value;
		}

		#endregion Properties

		#region Wait Routines

		public void Join()
		{
			this._threadJoinEvent.WaitOne();
		}

		#endregion Wait Routines

		#region Interrupt

		/// <summary>
		/// The underlying Thread is not touched; the body stops only if it checks IsInterrupted or
		/// calls the static Sleep.
		/// </summary>
		public void Interrupt()
        {
            lock (this._threadSyncRoot)
                this._isInterrupted = true;
            this.SetState(ExtendedThreadState.Interrupting);
		}

        protected virtual bool IsInterrupted
        {
            get
            {
                lock (this._threadSyncRoot)
                    return this._isInterrupted;
            }
        }

		#endregion Interrupt

		#region Start

		private void BaseThreadStart()
        {
			this.SetState(ExtendedThreadState.Running);
			// The finally block sets Terminated and raises Stopped even when the body throws; the
			// exception still propagates on the worker thread.
			try
            {
				this.ThreadStart();
			}
			finally
            {
				this.SetState(ExtendedThreadState.Terminated);
				this.OnStopped(EventArgs.Empty);
			}
		}

		public void Start()
        {
            lock (this._threadSyncRoot)
            {
                // Later calls do nothing once _thread is set. Registration comes before the thread
                // starts, so CurrentThread resolves from the body's first line.
                if (this._thread == null)
                {
                    // Register
                    ExtendedThreadManager.RegisterThread(this);
                    this._thread = new Thread(new ThreadStart(this.BaseThreadStart));
                    this._thread.Priority = this._threadPriority;
                    this._thread.Start();
                }
            }
		}
		#endregion Start

		#region Sleep

		private static readonly TimeSpan WakeInterval = TimeSpan.FromMilliseconds(200);

		private void CoreSleep(TimeSpan timeout)
		{
			this.CoreSleep((int) timeout.TotalMilliseconds);
		}

		private void CoreSleep(int millisecondsTimeout)
		{
			// A zero timeout checks the flag once and then just yields.
			if(millisecondsTimeout == 0)
			{
				if(this.IsInterrupted)
					throw new ThreadInterruptedException();
				Thread.Sleep(0);
			}
			else
			{
                StopWatch timer = new StopWatch();
				while(true)
				{
					if(this.IsInterrupted)
						throw new ThreadInterruptedException();
					// An infinite timeout sleeps in slices until interrupted.
					int delta = (millisecondsTimeout == Timeout.Infinite) ? (int) WakeInterval.TotalMilliseconds : millisecondsTimeout - (int) timer.Current.TotalMilliseconds;
					if(delta <= 0)
						break;
					Thread.Sleep(Math.Min((int) WakeInterval.TotalMilliseconds, delta));
				}
			}
		}

		public static void Sleep(TimeSpan timeout)
		{
			// The cast truncates fractional milliseconds.
			ExtendedThread.Sleep((int) timeout.TotalMilliseconds);
		}

		public static void Sleep(int millisecondsTimeout)
		{
			ExtendedThread thread = ExtendedThread.CurrentThread;
			// A calling thread that is not a registered ExtendedThread gets a plain Thread.Sleep
			// with no interrupt checking.
			if(thread != null)
				thread.CoreSleep(millisecondsTimeout);
			else
				Thread.Sleep(millisecondsTimeout);
		}
		#endregion Sleep

		#region Reference

		public static ExtendedThread CurrentThread
        {
			get { return ExtendedThreadManager.GetExtendedThread(Thread.CurrentThread); }
		}

		#endregion Reference
	}
}
