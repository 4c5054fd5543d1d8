using System;
using System.IO;
using System.Threading;

namespace QAITBase
{
	/// <summary>
	/// QAITxml reads and writes the description file of the registered adapters and guards the
	/// registration database.
	/// </summary>
	public class QAITxml
	{
		/// <summary>
		/// This class is never instantiated because it only contains static methods.
		/// </summary>
		private QAITxml()
		{
		}

		/// <summary>
		/// Waits until no other thread or process uses the registration database, then holds it.
		/// </summary>
		/// <returns>The held mutex, to be handed to UnlockRegistrationDatabase.</returns>
		public static Mutex LockRegistrationDatabase()
		{
			Mutex RegDBAccessMutex = new Mutex(false, "QAITRegistrationDatabase");

			RegDBAccessMutex.WaitOne();
			return RegDBAccessMutex;
		}

		/// <summary>
		/// Lets go of the registration database.
		/// </summary>
		/// <param name="RegDBAccessMutex">The mutex from LockRegistrationDatabase.</param>
		public static void UnlockRegistrationDatabase(Mutex RegDBAccessMutex)
		{
			RegDBAccessMutex.ReleaseMutex();
			RegDBAccessMutex.Close();
		}

		private static string DescribeFileName()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QAIT", "QAITDescribe.xml");
		}

		/// <summary>
		/// Reads the description file.
		/// </summary>
		/// <returns>The description, empty when there is no file yet.</returns>
		public static AdapterDescribe ReadDescribeFromFile()
		{
			AdapterDescribe describe = new AdapterDescribe();

			if (File.Exists(DescribeFileName()))
			{
				describe.AddXML(File.ReadAllText(DescribeFileName()));
			}
			return describe;
		}

		/// <summary>
		/// Writes the description file.
		/// </summary>
		/// <param name="describe">The description of all adapters.</param>
		/// <param name="createFolder">If true, the folder of the file is created when it is missing.</param>
		public static void WriteDescribeToFile(AdapterDescribe describe, bool createFolder)
		{
			if (createFolder)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(DescribeFileName()));
			}
			File.WriteAllText(DescribeFileName(), describe.XML);
		}

		/// <summary>
		/// Returns the default feature of the program or service on the platform: the first feature it describes.
		/// </summary>
		/// <param name="platform">The platform.</param>
		/// <param name="service">The program or service.</param>
		/// <returns>The feature name, or an empty string when nothing is described.</returns>
		public static string GetDefaultFeatureForServicePlatform(string platform, string service)
		{
			ProgramCollection coll = ReadDescribeFromFile().Find(platform, service, string.Empty);

			if (coll.Count == 0)
			{
				return string.Empty;
			}
			return coll[0].Features[0].FeatureName;
		}
	}
}
