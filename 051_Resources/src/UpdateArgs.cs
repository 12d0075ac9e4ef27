/*
 * Event data carrying one arbitrary object, which is set once when the arguments are created.
 */
using System;

namespace Resources
{
    [Serializable]
    public class UpdateArgs : System.EventArgs
    {
        public object Data { get; private set; }
        public UpdateArgs(Object data)
        {
            this.Data = data;
        }
    }
}
