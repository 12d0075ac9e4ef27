/*
 * Trace listener that turns each message-form TraceEvent into a coloured ListViewItem and hands it
 * to a DebugWindow. Write and WriteLine are empty, so any text the base TraceListener emits is
 * dropped; only the message overload produces rows. The row's columns are event type, local short
 * date, local short time, thread id and message text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace DebuggingTools
{
	public class WindowListener : TraceListener
	{

		private DebugWindow _debugwindow = null;

		public static string Name = "WindowListener";
		public WindowListener(DebugWindow debugwindow)
		{
			_debugwindow = debugwindow;
			Name = "WindowListener";
		}
		public override void Write(string message)
		{
		}
		public override void WriteLine(string message)
		{
		}
		public delegate void delVoidString(string message);

		public void WriteItem(ListViewItem item)
		{

			// AddItem handles thread marshalling and the window's filter, so rows may be dropped
			// there.
			_debugwindow.AddItem(item);
		}
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{

			base.TraceEvent(eventCache, source, eventType, id);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			base.TraceEvent(eventCache, source, eventType, id, format, args);

		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{

			string[] itemString = new string[5];
			itemString[0] = eventType.ToString();
            // TraceEventCache.DateTime is UTC, so it is converted to local time; the short time
            // format shows no seconds.
            itemString[1] = eventCache.DateTime.ToLocalTime().ToShortDateString();
            itemString[2] = eventCache.DateTime.ToLocalTime().ToShortTimeString();
            itemString[3] = eventCache.ThreadId;
			// Keeps only the text after the last tab: "x\ty\tHello" gives "Hello", and a message
			// without tabs is kept whole.
			itemString[4] = message.Substring(message.LastIndexOf("\t") + 1);
			ListViewItem item = new ListViewItem(itemString);

			switch (eventType)
			{
				case TraceEventType.Critical: break;
				// Only Error rows are coloured; every other type keeps the default colour.
				case TraceEventType.Error: item.ForeColor = Color.Red; break;
				case TraceEventType.Information: break;
				case TraceEventType.Resume: break;
				case TraceEventType.Start: break;
				case TraceEventType.Stop: break;
				case TraceEventType.Suspend: break;
				case TraceEventType.Transfer: break;
				case TraceEventType.Verbose: break;
				case TraceEventType.Warning: break;
				default: break;
			}
			WriteItem(item);
			base.TraceEvent(eventCache, source, eventType, id, message);

		}
	}
}
