/*
 * Pairs a pin number with an untyped value, as a mutable struct with public fields.
 */
using System;

namespace Resources
{
    public struct PinUpdate
    {
        public Int32 Pin;
        public Object Value;

        public PinUpdate(Int32 pin, Object value)
        {
            this.Pin = pin;
            this.Value = value;
        }
    }
}
