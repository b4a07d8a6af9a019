// Stand-in for Microsoft.WindowsCE.Forms.InputPanel of the .NET Compact Framework: the device's
// soft keyboard. There is no soft keyboard here; the panel only keeps its state.
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool _enabled;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}
