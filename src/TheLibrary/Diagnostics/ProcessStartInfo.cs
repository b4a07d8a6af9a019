/*
 * Holds a file name and an argument string for starting a process, as a plain mutable pair with no
 * checks and no launching logic of its own.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Quanonor.PocketPC.TheLibrary.Diagnostics
{           
	/// <summary>
	/// Information used to start a process.
	/// </summary>
    [Obsolete]
	public class ProcessStartInfo
	{
		private string _fileName;
		private string _arguments;

		/// <summary>
		/// The shorter constructors fill missing values with empty strings; a null passed in
		/// explicitly is stored as given.
		/// </summary>
		public ProcessStartInfo() : this(string.Empty, string.Empty)
		{
		}

		public ProcessStartInfo(string fileName) : this(fileName, string.Empty)
		{
		}

		public ProcessStartInfo(string fileName, string arguments)
		{
			this._fileName = fileName;
			this._arguments = arguments;
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		public string Arguments
		{
			get { return _arguments; }
			set { _arguments = value; }
		}
	}
}
