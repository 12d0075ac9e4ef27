/*
 * Four logging levels ordered from Off to Debug, matching LogTester's level checks.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Targets;

namespace Debugging
{
	public enum FilterChoices
	{
		Off = 0,
		Error = 1,
		Warning = 2,
		Debug = 3,
	}
}
