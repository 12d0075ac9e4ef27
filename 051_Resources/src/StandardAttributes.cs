/*
 * Numbers six standard event attributes, from Source at zero to Message at five.
 */
using System;

namespace Resources
{
    public enum StandardAttributes
    {
        Source = 0,
        Time = 1,
        Type = 2,
        EventCategory = 3,
        Severity = 4,
        Message = 5
    }
}
