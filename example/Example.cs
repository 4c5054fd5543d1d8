using System;
using System.IO;
using QAITBase;

namespace QAITExample
{
	/// <summary>
	/// The example's own adapter: it offers the program Notes on every platform.
	/// </summary>
	public class NotesAdapter : IQAITAdapter
	{
		/// <summary>
		/// Prints what it was asked to launch.
		/// </summary>
		public ExecuteResult Execute(LaunchParams param)
		{
			Console.WriteLine("Execute received: platform {0}, program {1}, feature {2}, command line {3}", param.Platform(), param.ProgramOrService(), param.Feature(), param.Commandline());
			return ExecuteResult.Executed;
		}

		/// <summary>
		/// Returns the GUID the adapter is registered under.
		/// </summary>
		public Guid GetAdaptorGUID()
		{
			return new Guid("0e8a4b9c-5f1d-4c2e-9a7b-3d6f8e1c2b40");
		}

		/// <summary>
		/// Describes the program Notes with the features Open and Print.
		/// </summary>
		public string Describe()
		{
			return "<Describe><Platform Name=\"ALL\"><Program Name=\"Notes\">"
				+ "<Feature Name=\"Open\" AdapterGuid=\"0e8a4b9c-5f1d-4c2e-9a7b-3d6f8e1c2b40\"/>"
				+ "<Feature Name=\"Print\" AdapterGuid=\"0e8a4b9c-5f1d-4c2e-9a7b-3d6f8e1c2b40\"/>"
				+ "</Program></Platform></Describe>";
		}
	}

	/// <summary>
	/// Does the launcher's part: registers and describes its own adapter, then launches through it.
	/// Arguments: platform, program or service, feature, command line.
	/// </summary>
	public class Example
	{
		static void Main(string[] args)
		{
			string self = typeof(Example).Assembly.Location;
			QAITRegistry.RegisterUnregisterAdapter(self, true);
			QAITRegistry.RegisterAdapterFeatures();

			string boulder = Path.GetTempFileName();
			Launching.Launch(new LaunchParams(args[0], args[1], args[2], args[3], Environment.CurrentDirectory, boulder));
			Console.WriteLine("Boulder file gone: {0}", !File.Exists(boulder));

			QAITRegistry.RegisterUnregisterAdapter(self, false);
		}
	}
}
