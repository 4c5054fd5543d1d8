// Stand-in for the CodeSite logging library (Raize.CodeSiteLogging), which no package registry
// serves. It holds only the members QAITBase calls. The log file is real: while it is active each
// message is appended to CodeSite.log in the temporary folder. The viewer is another program, so
// while it is active messages go to standard error instead.

using System;
using System.IO;

namespace Raize.CodeSiteLogging
{
	/// <summary>
	/// The kind of a message.
	/// </summary>
	public enum CodeSiteMsgType
	{
		/// <summary>
		/// A message for information.
		/// </summary>
		Info
	}

	/// <summary>
	/// One place that messages are sent to.
	/// </summary>
	public class CodeSiteTarget
	{
		private bool FActive;

		/// <summary>
		/// Messages reach this place only while it is active.
		/// </summary>
		public bool Active
		{
			get
			{
				return FActive;
			}
			set
			{
				FActive = value;
			}
		}
	}

	/// <summary>
	/// The places that messages are sent to.
	/// </summary>
	public class CodeSiteDestination
	{
		private CodeSiteTarget FLogFile = new CodeSiteTarget();
		private CodeSiteTarget FViewer = new CodeSiteTarget();

		/// <summary>
		/// The log file, CodeSite.log in the temporary folder.
		/// </summary>
		public CodeSiteTarget LogFile
		{
			get
			{
				return FLogFile;
			}
		}

		/// <summary>
		/// The viewer; this stand-in writes to standard error in its place.
		/// </summary>
		public CodeSiteTarget Viewer
		{
			get
			{
				return FViewer;
			}
		}

		/// <summary>
		/// Starts a change of the destinations. Nothing is buffered here, so changes apply at once.
		/// </summary>
		public void BeginUpdate()
		{
		}

		/// <summary>
		/// Ends a change of the destinations.
		/// </summary>
		public void EndUpdate()
		{
		}
	}

	/// <summary>
	/// Sends log messages to the active destinations.
	/// </summary>
	public static class CodeSite
	{
		private static CodeSiteDestination FDestination = new CodeSiteDestination();

		/// <summary>
		/// Where messages are sent.
		/// </summary>
		public static CodeSiteDestination Destination
		{
			get
			{
				return FDestination;
			}
		}

		private static void Write(string kind, string text)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, kind, text);

			if (FDestination.LogFile.Active)
			{
				File.AppendAllText(Path.Combine(Path.GetTempPath(), "CodeSite.log"), line + Environment.NewLine);
			}
			if (FDestination.Viewer.Active)
			{
				Console.Error.WriteLine(line);
			}
		}

		/// <summary>
		/// Sends a message.
		/// </summary>
		public static void Send(string msg)
		{
			Write("Info", msg);
		}

		/// <summary>
		/// Sends a message with a value.
		/// </summary>
		public static void Send(string msg, object value)
		{
			Write("Info", msg + " = " + value);
		}

		/// <summary>
		/// Sends a message of the given kind with a value.
		/// </summary>
		public static void Send(CodeSiteMsgType msgType, string msg, object value)
		{
			Write(msgType.ToString(), msg + " = " + value);
		}

		/// <summary>
		/// Sends an error message.
		/// </summary>
		public static void SendError(string msg)
		{
			Write("Error", msg);
		}

		/// <summary>
		/// Sends an exception.
		/// </summary>
		public static void SendException(Exception e)
		{
			Write("Exception", e.ToString());
		}

		/// <summary>
		/// Sends a message made from a format and its arguments.
		/// </summary>
		public static void SendFmtMsg(string format, params object[] args)
		{
			Write("Info", string.Format(format, args));
		}

		/// <summary>
		/// Marks that a method is entered.
		/// </summary>
		public static void EnterMethod(string methodName)
		{
			Write("Enter", methodName);
		}

		/// <summary>
		/// Marks that a method is left.
		/// </summary>
		public static void ExitMethod(string methodName)
		{
			Write("Exit", methodName);
		}
	}
}
