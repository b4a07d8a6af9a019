// Stand-in for Microsoft.WindowsCE.Forms.InputPanel of the .NET Compact Framework: the device's
// soft keyboard. There is no soft keyboard here; the panel only keeps its state.
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool _enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (EnabledChanged != null)
                        EnabledChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
