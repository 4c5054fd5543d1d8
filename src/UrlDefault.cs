using System;
using Microsoft.Win32;

namespace QAITBase
{
	/// <summary>
	/// UrlDefault knows the registry roots of QAIT and keeps the adapter that the user chose to
	/// always use for a platform, service and feature.
	/// </summary>
	public class UrlDefault
	{
		/// <summary>
		/// This class is never instantiated because it only contains static methods.
		/// </summary>
		private UrlDefault()
		{
		}

		/// <summary>
		/// Returns the path of the registry key below LocalMachine that QAIT uses now.
		/// </summary>
		public static string CurrentRootKeyString()
		{
			return "Software\\QAIT";
		}

		/// <summary>
		/// Returns every registry root that QAIT reads, the current one first.
		/// </summary>
		public static string[] RootKeyStrings()
		{
			return new string[] { CurrentRootKeyString() };
		}

		/// <summary>
		/// Returns the adapter GUID kept for the platform, service and feature, and rewrites service
		/// and feature to the kept program and feature.
		/// </summary>
		/// <param name="platform">The platform.</param>
		/// <param name="service">The program or service; set to the kept program when one is kept.</param>
		/// <param name="feature">The feature; set to the kept feature when one is kept.</param>
		/// <returns>The kept adapter GUID, or an empty string when none is kept.</returns>
		public static string GetDefaultForServiceAndFeature(string platform, ref string service, ref string feature)
		{
			RegistryKey DefaultsKey = Registry.LocalMachine.OpenSubKey(CurrentRootKeyString() + "\\Defaults");

			if (DefaultsKey == null)
			{
				return string.Empty;
			}

			// The value holds the adapter GUID, the program name and the feature name.
			string[] kept = DefaultsKey.GetValue(string.Join("|", platform, service, feature)) as string[];
			DefaultsKey.Close();

			if (kept == null)
			{
				return string.Empty;
			}

			service = kept[1];
			feature = kept[2];
			return kept[0];
		}

		/// <summary>
		/// Keeps the adapter, program and feature to use from now on for the platform, service and feature.
		/// </summary>
		/// <param name="platform">The platform.</param>
		/// <param name="service">The program or service asked for.</param>
		/// <param name="feature">The feature asked for.</param>
		/// <param name="guid">The GUID of the chosen adapter.</param>
		/// <param name="programName">The chosen program.</param>
		/// <param name="featureName">The chosen feature.</param>
		public static void WriteDefaultServiceFeature(string platform, string service, string feature, string guid, string programName, string featureName)
		{
			RegistryKey DefaultsKey = Registry.LocalMachine.CreateSubKey(CurrentRootKeyString() + "\\Defaults");

			DefaultsKey.SetValue(string.Join("|", platform, service, feature), new string[] { guid, programName, featureName });
			DefaultsKey.Close();
		}
	}
}
