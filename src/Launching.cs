#region Imports

using System;
using System.IO;
using QAITBase;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using Raize.CodeSiteLogging;

#endregion

namespace QAITBase
{
	/// <summary>
	/// Launching provides all the methods that QAIT needs to launch programs.
	/// </summary>
	public class Launching
	{
		/// <summary>
		/// LoadLibrary is imported from kernel32 dll
		/// </summary>
		[DllImport("kernel32", CharSet=CharSet.Ansi) ]
		public static extern int LoadLibrary(string lpLibFileName);

		/// <summary>
		/// FreeLibrary is imported from kernel32 dll
		/// </summary>
		[DllImport("kernel32", CharSet=CharSet.Ansi) ]
		public static extern bool FreeLibrary(int hLibModule);

		/// <summary>
		/// GetProcAddress is imported from kernel32 dll
		/// </summary>
		[DllImport("kernel32", CharSet=CharSet.Ansi) ]
		public static extern int GetProcAddress(int hModule, string lpProcName);

		/// <summary>
		/// InvokeFunc is imported from Invoke.dll
		/// </summary>
		[DllImport("Invoke", CharSet=CharSet.Ansi, EntryPoint="InvokeFunc") ]
		public static extern int InvokeFunc(int funcptr, string program, string parameter, bool checkinstalled);

		/// <summary>
		/// This class is never instantiated because the only method is static
		/// </summary>
		private Launching()
		{
		}

		/// <summary>
		/// Launches an application or script with the current parameters.
		/// </summary>
		/// <param name="param">This is the LaunchParams (QAITBase) object that contains all the information QAIT needs to launch a script/application</param>
		static public void Launch( LaunchParams    param)
		{
			// Deleting the boulder file is the default, so callers that need the file after
			// launching must use the overload and pass false.
			Launch(param, true);
		}

		/// <summary>
		/// Launches an application or script with the current parameters.
		/// </summary>
		/// <param name="param">This is the LaunchParams (QAITBase) object that contains all the information QAIT needs to launch a script/application</param>
		/// <param name="DeleteBoulder">If DeleteBoulder is true, then the boulder file specified by the LaunchParams is deleted.</param>
		static public void Launch( LaunchParams    param, bool DeleteBoulder)
		{
			try
			{
				CodeSite.Send("Feature", param.Feature());
				CodeSite.Send("Program", param.ProgramOrService());
				CodeSite.Send("Platform", param.Platform());
				CodeSite.Send("CommandLine", param.Commandline());
				CodeSite.Send("Location", param.Location());
				LaunchParams launchparams = new LaunchParams(param);

				string classname;
				string assemblypath;
			
				
				// Find may rewrite platform, service and feature in place (for example falling
				// back to "DB2" or "ALL"), so the fields of the copy are passed by ref and carry
				// the resolved values into the adapter, leaving the caller's parameters as they were.
				DialogResult result = QAITRegistry.Find(ref launchparams.FPlatform, ref launchparams.FProgramOrService, ref launchparams.FFeature, out classname, out assemblypath);

				// Only OK launches anything; Cancel from the choice screen and Abort when no
				// adapter is registered both end quietly, with the boulder file still cleaned up
				// in the finally block.
				switch (result)
				{
					case DialogResult.OK:
						LaunchViaAdapter(launchparams, classname, assemblypath);
						break;

					default:
						break;
				}
			}
			finally
			{
				// This runs even when the launch throws, such as with NeedQAITSetup, so the
				// boulder file is removed on every path when DeleteBoulder is true.
				if (DeleteBoulder)
				{
					if(    param.Boulderfile() != null
						&& param.Boulderfile() != ""
						&& File.Exists(param.Boulderfile()))
					{
						CodeSite.Send("Deleting Boulderfile " + param.Boulderfile());
						File.Delete(param.Boulderfile());
					}
				}
			}
		}

		static void LaunchViaAdapter(LaunchParams param, string classname, string assemblypath)
		{
			// An empty path means Find located no registered adapter, so nothing is launched and
			// no AppDomain is created.
			if (assemblypath != string.Empty)
			{
				if (!File.Exists(assemblypath))
				{
					throw new NeedQAITSetup(assemblypath, classname);
				}
				AppDomain setupdomain;
				IQAITAdapter AdapterIntf = QAITRegistry.GetAdapterInterface(classname, assemblypath, out setupdomain);
				try
				{
					if (AdapterIntf != null)
					{			
						// An empty feature is filled from the described default for the platform and
						// service before Execute, so the adapter always receives a feature name.
						if (param.Feature() == null || param.Feature() == string.Empty)
						{
							param.FFeature = QAITxml.GetDefaultFeatureForServicePlatform(param.Platform(), param.ProgramOrService());
						}

						CodeSite.Send("Executing using new Adapter", string.Format("Assembly = {0}\nClass = {1}\n", assemblypath, classname));
						
						ExecuteResult er = AdapterIntf.Execute(param);
						
						// Need to throw a Need QAIT setup.  Since we found the adapter, but it said it couldn't support it (usually the version is wrong)
						if (er == ExecuteResult.NotSupported)
						{
							throw new NeedQAITSetup(assemblypath, classname);
						}
					}
				}
				finally
				{
					// The AppDomain is unloaded only after Execute returns or throws, because the
					// adapter runs inside that domain and is reached through a proxy.
					AppDomain.Unload(setupdomain);
				}
			}
		}
	};
}
