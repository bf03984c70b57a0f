// Stand-in for UnityEngine.Debug (console log with levels, forwarded to the Application log callbacks).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static bool _inCallback;

		// The player logs an exception that escapes a script's own threads (socket callbacks) and goes on.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { LogException(e); return true; });
		}

		/// <summary>
		/// This is always true here; Unity gives false in a player that is not a development build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		static void _write(LogType type, string prefix, string message, string stack)
		{
			string line = prefix + message;
			if (type == LogType.Exception) line += Environment.NewLine + stack;
			if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
				Console.Error.WriteLine(line);
			else
				Console.WriteLine(line);
			if (_inCallback) return;
			_inCallback = true;
			try
			{
				Application._log(message, stack, type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[Exception] " + e);
			}
			finally
			{
				_inCallback = false;
			}
		}

		// the engine's form, one frame a line from the Debug call on: "UnityEngine.Debug:LogError(Object)", "Ns.Class:method(Type)"
		static string _stack()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (System.Diagnostics.StackFrame f in new System.Diagnostics.StackTrace(1).GetFrames())
			{
				System.Reflection.MethodBase m = f.GetMethod();
				if (m == null || m.DeclaringType == null) continue;
				sb.Append(m.DeclaringType.FullName).Append(':').Append(m.Name).Append('(');
				sb.Append(string.Join(", ", Array.ConvertAll(m.GetParameters(), p => p.ParameterType.Name))).Append(")\n");
			}
			return sb.ToString();
		}

		static string _str(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message) { _write(LogType.Log, "[Log] ", _str(message), ""); }
		/// <summary>
		/// The context overloads ignore context here; Unity uses it to highlight that object from
		/// the console.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { _write(LogType.Warning, "[Warning] ", _str(message), ""); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { _write(LogType.Error, "[Error] ", _str(message), _stack()); }
		public static void LogError(object message, Object context) { LogError(message); }

		public static void LogException(Exception exception)
		{
			string msg = exception.GetType().Name + ": " + exception.Message;
			_write(LogType.Exception, "[Exception] ", msg, exception.StackTrace ?? "");
		}

		public static void LogException(Exception exception, Object context) { LogException(exception); }

		/// <summary>
		/// This does nothing here; in the editor Unity pauses play mode.
		/// </summary>
		public static void Break() { }

		/// <summary>
		/// The DrawLine and DrawRay calls draw nothing here; Unity shows them in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

		internal static void _reset() { _inCallback = false; }
	}
}
