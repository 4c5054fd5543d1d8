using System;

namespace QAITBase
{
	/// <summary>
	/// LaunchParams holds all the information QAIT needs to launch a script or application.
	/// It is handed to the adapter in the adapter's own AppDomain, so it is serializable.
	/// </summary>
	[Serializable]
	public class LaunchParams
	{
		/// <summary>
		/// The platform; public so that QAITRegistry.Find can rewrite it by ref.
		/// </summary>
		public string FPlatform;

		/// <summary>
		/// The program or service; public so that QAITRegistry.Find can rewrite it by ref.
		/// </summary>
		public string FProgramOrService;

		/// <summary>
		/// The feature; public so that QAITRegistry.Find can rewrite it by ref.
		/// </summary>
		public string FFeature;

		private string FCommandline;
		private string FLocation;
		private string FBoulderfile;

		/// <summary>
		/// Creates the parameters of one launch.
		/// </summary>
		/// <param name="platform">The platform, such as a database type.</param>
		/// <param name="programOrService">The program or service to launch.</param>
		/// <param name="feature">The feature of the program; empty for its default feature.</param>
		/// <param name="commandline">The command line handed to the program.</param>
		/// <param name="location">The location the program works on.</param>
		/// <param name="boulderfile">The boulder file of this launch, deleted after launching.</param>
		public LaunchParams(string platform, string programOrService, string feature, string commandline, string location, string boulderfile)
		{
			FPlatform = platform;
			FProgramOrService = programOrService;
			FFeature = feature;
			FCommandline = commandline;
			FLocation = location;
			FBoulderfile = boulderfile;
		}

		/// <summary>
		/// Creates a copy of other.
		/// </summary>
		/// <param name="other">The parameters to copy.</param>
		public LaunchParams(LaunchParams other)
			: this(other.FPlatform, other.FProgramOrService, other.FFeature, other.FCommandline, other.FLocation, other.FBoulderfile)
		{
		}

		/// <summary>
		/// Returns the platform.
		/// </summary>
		public string Platform()
		{
			return FPlatform;
		}

		/// <summary>
		/// Returns the program or service.
		/// </summary>
		public string ProgramOrService()
		{
			return FProgramOrService;
		}

		/// <summary>
		/// Returns the feature.
		/// </summary>
		public string Feature()
		{
			return FFeature;
		}

		/// <summary>
		/// Returns the command line.
		/// </summary>
		public string Commandline()
		{
			return FCommandline;
		}

		/// <summary>
		/// Returns the location.
		/// </summary>
		public string Location()
		{
			return FLocation;
		}

		/// <summary>
		/// Returns the path of the boulder file.
		/// </summary>
		public string Boulderfile()
		{
			return FBoulderfile;
		}
	}
}
