using System;
using System.Windows.Forms;

namespace LiteInterfaces
{
    /// <summary>One key event of the keyboard hook: the virtual key code and whether it is a system key.</summary>
    public class RawKeyEventArgs : EventArgs
    {
        public int VKCode { get; }
        public Keys Key => (Keys)VKCode;
        public bool IsSysKey { get; }

        public RawKeyEventArgs(int vkcode, bool issyskey)
        {
            VKCode = vkcode;
            IsSysKey = issyskey;
        }

        public override string ToString() => Key.ToString();
    }
}
