/*
 * Base for settings objects that save themselves as indented UTF-8 XML at FullPath. Changes go
 * through OnModified, which sets the modified flag and, unless a BeginUpdate/EndUpdate batch is
 * open, saves when AutoSave is on and raises Modified. A successful Save clears the flag, so
 * IsModified stays true from a change until the next completed Save.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    public class BaseSettings
    {
        #region AutoSave

        bool _autoSave = false;

        [XmlIgnore]
        public bool AutoSave
        {
            get { return _autoSave; }
            // Any assignment, even false, writes pending changes at once, and Save throws if
            // FullPath is still empty.
            set 
            { 
                _autoSave = value;
                if (IsModified)
                    Save();
            }
        }
        #endregion

        public string FullPath { get { return _fullPath; } }

        string _fullPath = string.Empty;

        protected void SetFullPath(string value)
        {
            _fullPath = value;
        }

        public bool IsModified { get { return _isModified; } }

        bool _isModified = false;

        protected void MarkAsUnmodified()
        {
            _isModified = false;
        }

        protected bool IsUpdating { get { return _updateSpin > 0;  } }

        /// <summary>
        /// Counts nested BeginUpdate calls; each EndUpdate lowers it by one.
        /// </summary>
        int _updateSpin = 0;

        #region Modified Event

        public event EventHandler Modified;

        /// <summary>
        /// Marks the settings as modified. While updates are pending, nothing is saved or raised;
        /// EndUpdate raises the event afterwards.
        /// </summary>
        protected virtual void OnModified(EventArgs args)
        {
          _isModified = true;
          if (IsUpdating == true) return;

            if (AutoSave == true)
                Save();

            if (Modified != null)
                Modified(this, args);
        }

        public void BeginUpdate()
        {
            _updateSpin++;
        }
        #endregion

        public void EndUpdate()
        {
            // Only the outermost EndUpdate, when the count is back to 0, calls OnModified, and it
            // does so whether or not anything changed inside the batch. For example, Begin, Begin,
            // End, End raises Modified once.
            _updateSpin--;
            if (IsUpdating == false)
                OnModified(EventArgs.Empty);
        }

        public virtual void Save()
        {
            if (FullPath.Length == 0)
                throw new InvalidOperationException("FullPath property must be set");

            string parentFolder = Path.GetDirectoryName(FullPath);
            if (Directory.Exists(parentFolder) == false)
                Directory.CreateDirectory(parentFolder);

            // FileMode.Create truncates an existing file, and ReadWrite sharing lets other handles
            // open it during the write.
            using (FileStream fs = new FileStream(FullPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                using (XmlTextWriter wr = new XmlTextWriter(fs, Encoding.UTF8))
                {
                    wr.Formatting = Formatting.Indented;
                    Quanonor.PocketPC.TheLibrary.Xml.Serialization.XmlSerializer x = new Quanonor.PocketPC.TheLibrary.Xml.Serialization.XmlSerializer();
                    x.Serialize(wr, this);
                }
            }
            // Reached only when serialization did not throw, so a failed write leaves the settings
            // marked modified.
            _isModified = false;
        }

    }
}
