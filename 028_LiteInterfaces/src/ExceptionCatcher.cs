using System;

namespace LiteInterfaces
{
    /// <summary>
    /// Runs an action and swallows what it throws, so a caller can go on with the next step and
    /// tell from the result whether the action went through.
    /// </summary>
    public static class ExceptionCatcher
    {
        /// <summary>True when the action ran without throwing.</summary>
        public static bool TryCatch(Action action)
        {
            return TryCatch(action, out Exception _);
        }

        /// <summary>True when the action ran without throwing; otherwise the exception is handed back.</summary>
        public static bool TryCatch(Action action, out Exception exception)
        {
            exception = null;
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
    }
}
