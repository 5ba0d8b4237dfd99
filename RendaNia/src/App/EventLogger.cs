/*
 * Turns log calls at several severities into LogEvent objects and hands them to
 * EventDispatcher.Log. The Trace, Debug, Info, Warn and Error methods each choose a level string
 * from StringTable and forward to WriteEntry, which formats the text and picks the event type.
 * LogWithLevel sends its message straight to the dispatcher with an event type mapped from
 * LogLevel.
 */
using System;

namespace App{
	public class EventLogger : ITraceLogger, IDebugLogger, IInfoLogger, IErrorLogger {
		#region Constructor
		/// <summary>
		/// Set only by the second constructor, so the parameterless one leaves it false and
		/// WriteEntry keeps its first event type.
		/// </summary>
		private bool _useAlternateEventType;
		public EventLogger() { }

		public EventLogger(bool useAlternateEventType) { _useAlternateEventType = useAlternateEventType; }
		#endregion

		#region Handlers
		public void Trace(object message) {
			// The object message goes through Holder01 to become the format string, with a fresh
			// argument array sized from ConstantTable.
			WriteEntry(StringTable.Get(2684), Holder01.Invoke(message), new object[ConstantTable.GetInt(728)]);
		}

		public void Trace(string format, params object[] args) {
			WriteEntry(StringTable.Get(2684), format, args);
		}

		public void Debug(object message) {
			WriteEntry(StringTable.Get(1146), Holder01.Invoke(message), new object[ConstantTable.GetInt(732)]);
		}

		public void Debug(string format, params object[] args) {
			WriteEntry(StringTable.Get(1146), format, args);
		}

		public void Info(object message) {
			WriteEntry(StringTable.Get(2695), Holder01.Invoke(message), new object[ConstantTable.GetInt(736)]);
		}

		/// <summary>
		/// Info, Warn and Error with an exception all use format string 2710 and fill an array with
		/// the message and DefaultHolder086's result for the exception.
		/// </summary>
		public void Info(object message, Exception exception) {
			string j = StringTable.Get(2695);

			string k = StringTable.Get(2710);

			object[] d = new object[ConstantTable.GetInt(740)];
			d[ConstantTable.GetInt(744)] = message;
			d[ConstantTable.GetInt(748)] = DefaultHolder086.Invoke(exception);
			WriteEntry(j, k, d);
		}

		public void Info(string format, params object[] args) {
			WriteEntry(StringTable.Get(2695), format, args);
		}

		public void Warn(object message) {
			WriteEntry(StringTable.Get(2727), Holder01.Invoke(message), new object[ConstantTable.GetInt(752)]);
		}

		public void Warn(object message, Exception exception) {
			string j = StringTable.Get(2727);

			string k = StringTable.Get(2710);

			object[] d = new object[ConstantTable.GetInt(756)];
			d[ConstantTable.GetInt(760)] = message;
			d[ConstantTable.GetInt(764)] = DefaultHolder086.Invoke(exception);
			WriteEntry(j, k, d);
		}

		public void Warn(string format, params object[] args) {
			WriteEntry(StringTable.Get(2727), format, args);
		}

		public void Error(object message) {
			WriteEntry(StringTable.Get(2738), Holder01.Invoke(message), new object[ConstantTable.GetInt(768)]);
		}

		public void Error(object message, Exception exception) {
			string j = StringTable.Get(2738);

			string k = StringTable.Get(2710);

			object[] d = new object[ConstantTable.GetInt(772)];
			d[ConstantTable.GetInt(776)] = message;
			d[ConstantTable.GetInt(780)] = DefaultHolder086.Invoke(exception);
			WriteEntry(j, k, d);
		}

		public void Error(string format, params object[] args) {
			WriteEntry(StringTable.Get(2738), format, args);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Each enabled flag is read from ConstantTable on every access and counts as enabled when
		/// nonzero; the log methods do not check these flags.
		/// </summary>
		public bool IsTraceEnabled { get { return ConstantTable.GetInt(784) != 0; } }

		public bool IsDebugEnabled { get { return ConstantTable.GetInt(788) != 0; } }

		public bool IsInfoEnabled { get { return ConstantTable.GetInt(792) != 0; } }

		public bool IsWarnEnabled { get { return ConstantTable.GetInt(796) != 0; } }

		public bool IsErrorEnabled { get { return ConstantTable.GetInt(800) != 0; } }
		#endregion

		#region Support
		/// <summary>
		/// Formats message with args through Holder011, then combines the result and level with two
		/// StringTable pieces through InstanceHolder021.
		/// </summary>
		private void WriteEntry(string level, string message, params object[] args) {
			LogEvent.EventType d = (LogEvent.EventType) ConstantTable.GetInt(804);

			// The constructor flag changes only the event type, not the text.
			if (_useAlternateEventType) {
				d = (LogEvent.EventType) ConstantTable.GetInt(808);
			}
			EventDispatcher.Log(
				new LogEvent(InstanceHolder021.Invoke(StringTable.Get(2761), level, StringTable.Get(2778), Holder011.Invoke(message, args)), d));
		}

		/// <summary>
		/// The message is sent unformatted and without a level prefix. Information and any unlisted
		/// LogLevel share the default event type.
		/// </summary>
		public void LogWithLevel(string message, LogLevel level) {
			LogEvent.EventType d;
			LogLevel e = level;

			switch (e) {
				case LogLevel.Error:
					d = (LogEvent.EventType) ConstantTable.GetInt(812);
					break;

				case LogLevel.Warning:
					d = (LogEvent.EventType) ConstantTable.GetInt(816);
					break;

				case LogLevel.Information:
				default:
					d = (LogEvent.EventType) ConstantTable.GetInt(820);
					break;
			}
			EventDispatcher.Log(new LogEvent(message, d));
		}

		/// <summary>
		/// Both helpers pass straight through to PageCache and keep no state here.
		/// </summary>
		public string FormatMessage(string text) { return PageCache.GetPage(text); }

		public string FormatException(Exception exception) { return PageCache.DescribeError(exception); }
		#endregion
	}
}
