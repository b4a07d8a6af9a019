/*
 * Loads bitmaps from an assembly's embedded resources on first request and caches them by resource
 * name, so later lookups return the same instance. The manager owns every cached bitmap: Dispose
 * disposes and clears them all, after which the next lookup loads afresh.
 */
namespace Quanonor.PocketPC.TheLibrary.Windows.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;

    public class BitmapResourceManager : IDisposable
    {
        private Assembly _assembly;

        /// <summary>
        /// The parameterless constructor uses the assembly that called it, so resources come from
        /// the caller's assembly rather than this library's.
        /// </summary>
        public BitmapResourceManager() : this(Assembly.GetCallingAssembly())
        {

        }

        #region Default Resource Information

        private Dictionary<string, Bitmap> _bitmaps = new Dictionary<string, Bitmap>();

        #endregion

        public BitmapResourceManager(Assembly assembly)
        {
            _assembly = assembly;
        }

        #region IDisposable Members

        ~BitmapResourceManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer leaves the bitmaps alone, since callers may still be using them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Bitmap bitmap in _bitmaps.Values)
                {
                    bitmap.Dispose();
                }
                _bitmaps.Clear();
            }
        }

        #endregion

        public Bitmap this[string resourceName]
        {
            get
            {
                Bitmap bitmap;
                if (!_bitmaps.TryGetValue(resourceName, out bitmap))
                {
                    return LoadBitmap(resourceName);
                }

                return bitmap;
            }
        }

        private Bitmap LoadBitmap(string resourceName)
        {
            Stream stream = _assembly.GetManifestResourceStream(resourceName);

            try
            {
                Bitmap bitmap = new Bitmap(stream);
                // Add is reached only on a cache miss, so the key is not already present.
                _bitmaps.Add(resourceName, bitmap);

                return bitmap;
            }
            finally
            {
                // The stream is closed whether or not the Bitmap constructor succeeds; on failure
                // nothing is cached.
                stream.Close();
            }
        }
    }
}
