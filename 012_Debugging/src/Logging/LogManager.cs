/*
 * Process-wide registry handing out one Debugging.LogTracker per instance id, created on first
 * request. The lock makes concurrent first requests for the same id share one object; a null id
 * throws from the dictionary.
 */
using System.Collections.Generic;

namespace Logging
{
	public static class LogManager
	{
		private static Dictionary<string, Debugging.LogTracker> m_allLoggers;

		static LogManager()
		{
			m_allLoggers = new Dictionary<string, Debugging.LogTracker>();
		}

		public static Debugging.LogTracker GetLogger(string instanceid)
		{
			lock (m_allLoggers)
			{
				Debugging.LogTracker logger;

				if (!m_allLoggers.TryGetValue(instanceid, out logger))
				{
					logger = new Debugging.LogTracker();
					m_allLoggers[instanceid] = logger;
				}

				return logger;
			}
		}
	}
}
