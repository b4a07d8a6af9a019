/*
 * Wraps a native message queue handle: the constructor creates or opens the queue by name and
 * options and records whether it already existed, reads and writes go through the handle, and
 * disposal closes it. Reads size their buffer from queue info fetched on the first read and cached
 * after that. Subclasses can change how the size is found or how bytes become a Message.
 */
using System;
using System.Runtime.InteropServices;
namespace Quanonor.PocketPC.TheLibrary.Messaging
{
    public class MessageQueue : IDisposable
    {
        private bool _alreadyExists;
        private IntPtr _handle;
        private MessageQueueInfo _info;
        private bool _isDisposed;
        private string _name;
        private MessageQueueOptions _options;
        public MessageQueue(string name, MessageQueueOptions options)
        {
            _name = name;
            _options = options;
            Create();
        }
        ~MessageQueue()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before the handle is closed, so a second Dispose, or the finalizer
            // after Dispose, does nothing.
            if (_isDisposed)
                return;
            _isDisposed = true;
            if (_handle != IntPtr.Zero)
            {
                NativeMethods.CloseMessageQueue(Handle);
                _handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        public bool AlreadyExists
        {
            get
            {
                return _alreadyExists;
            }
        }
        public IntPtr Handle
        {
            get
            {
                return _handle;
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public MessageQueueOptions Options
        {
            get
            {
                return _options;
            }
        }

        public MessageQueueInfo GetInfo()
        {
            return NativeMethods.GetMessageQueueInfo(Handle);
        }
        private void Create()
        {
            _handle = NativeMethods.CreateMessageQueue(Name, Options);
            // The error is read right after the native call so no later call can replace it; only
            // AlreadyExists is recorded, and any other code is ignored here.
            int lastWin32Error = Marshal.GetLastWin32Error();
            if (lastWin32Error == Win32Error.AlreadyExists)
            {
                _alreadyExists = true;
            }
        }
        public virtual Message ReadMessage(TimeSpan timeout, bool alertMessage)
        {
            MessageQueueFlags flag = alertMessage ? MessageQueueFlags.Alert : MessageQueueFlags.None;
            // The flag is passed by ref, so the message is built with whatever value it holds
            // after the call, not necessarily the one requested.
            byte[] data = NativeMethods.ReadMessageQueue(Handle, GetMaxMessageSize(), timeout, ref flag);
            return CreateMessage(data, flag);
        }
        public virtual Message ReadMessage(TimeSpan timeout)
        {
            return ReadMessage(timeout, false);
        }
        protected virtual int GetMaxMessageSize()
        {
            // Info is fetched once per instance, so a later change to the queue's maximum size is
            // not seen.
            if (_info == null)
            {
                _info = GetInfo();
            }
            return (int)_info.MaxMessageSize;
        }
        protected virtual Message CreateMessage(byte[] data, MessageQueueFlags flags)
        {
            return new Message(data, flags);
        }
        public virtual void WriteMessage(Message message, TimeSpan timeout, MessageQueueFlags flags)
        {
            NativeMethods.WriteMessageQueue(Handle, message.GetBytes(), timeout, flags);
        }
    }
}
