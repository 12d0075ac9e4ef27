/*
 * Declares a logging contract with warning, error and log levels, each accepting a plain object or
 * a format string with arguments.
 */
using System;

namespace LiteInterfaces.Interfaces
{
    public interface ILogger
    {
        void WriteWarning(object value);

        void WriteWarning(string format, params object[] args);

        void WriteError(object value);

        void WriteError(string format, params object[] args);

        void WriteError(Exception value);

        void WriteLog(object value);

        void WriteLog(string format, params object[] args);
    }
}
