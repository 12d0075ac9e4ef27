/*
 * Carries a Command value and its arguments as event data; the parameterless constructor leaves
 * RequestCommand at NotSet and Arguments null, and both properties are set only inside the class.
 */
using System;

namespace Resources.InterProcess
{
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs() { }
        public CommandEventArgs(Command command, params object[] arguments) : this()
        {
            RequestCommand = command;
            Arguments = arguments;
        }

        public enum Command
        {
            /// <summary>
            /// NotSet is zero, so it is also the value of an unassigned Command.
            /// </summary>
            NotSet = 0,
            Restart,
            Stop,
            Start,
            ApplicationSettingsEdit,
            ApplicationConfigurationEdit,
            ExpertConfigurationEdit,
            InstallAsAService,
            ActivateLicense,
            RequestEaf
        }

        public enum Request
        {
            GetEaf
        }

        public Command RequestCommand { get; private set; } = Command.NotSet;
        public object[] Arguments { get; private set; }
    }
}
