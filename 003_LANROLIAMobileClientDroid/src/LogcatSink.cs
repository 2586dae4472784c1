using Serilog.Core;
using Serilog.Events;
using System;
using System.IO;

namespace LANROLIA.MobileClient.Droid
{
	/// <summary>
	/// Writes the app's Serilog events to the phone's log (logcat), tagged with the short name of the class
	/// that logged them; an exception goes on the lines after the message.
	/// </summary>
	public class LogcatSink : ILogEventSink
	{
		private const string c_defaultTag = "LANROLIA";

		public void Emit(LogEvent logEvent)
		{
			var tag = c_defaultTag;
			if (logEvent.Properties.TryGetValue("SourceContext", out var source) && source is ScalarValue scalar && scalar.Value is string context)
			{
				// The class name only: "LANROLIA.MobileClient.Droid.MainActivity" -> "MainActivity".
				tag = context.Substring(context.LastIndexOf('.') + 1);
			}

			var writer = new StringWriter();
			logEvent.RenderMessage(writer);
			if (logEvent.Exception != null)
			{
				writer.WriteLine();
				writer.Write(logEvent.Exception);
			}
			var message = writer.ToString();

			switch (logEvent.Level)
			{
				case LogEventLevel.Verbose:
					Android.Util.Log.Verbose(tag, message);
					break;
				case LogEventLevel.Debug:
					Android.Util.Log.Debug(tag, message);
					break;
				case LogEventLevel.Information:
					Android.Util.Log.Info(tag, message);
					break;
				case LogEventLevel.Warning:
					Android.Util.Log.Warn(tag, message);
					break;
				case LogEventLevel.Error:
					Android.Util.Log.Error(tag, message);
					break;
				default:
					Android.Util.Log.Wtf(tag, message);
					break;
			}
		}
	}
}
