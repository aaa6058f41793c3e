// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the device's soft keyboard, which a
// desktop has none of: it only keeps whether the program asked for it.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        public bool Enabled;
    }
}
