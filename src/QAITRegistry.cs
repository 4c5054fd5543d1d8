using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.Win32;
using QAITBase;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Windows.Forms;
using Raize.CodeSiteLogging;

namespace QAITBase
{
	/// <summary>
	/// This class is responsible for reading and writing the registry for the QAIT project.
	/// </summary>
	public class QAITRegistry
	{
		#region Properties

		/// <summary>
		/// This property allows the users of this class to add their own resolver it will still use the default resolver.
		/// </summary>
		public static System.ResolveEventHandler Resolver
		{
			get
			{
				return FResolver;
			}
			set
			{
				FResolver = value;
			}
		}
		/// <summary>
		/// The field is public as well as the property, so a resolver can be set through either of
		/// them.
		/// </summary>
		public static ResolveEventHandler FResolver;

		/// <summary>
		/// Returns the path to the current root key that QAIT uses in the registry.
		/// </summary>
		/// <returns></returns>
		public static string CurrentRootKeyString()
		{
			return UrlDefault.CurrentRootKeyString();
		}

		/// <summary>
		/// Returns an array of strings that indicate which part of the registry QAIT uses.
		/// </summary>
		/// <returns></returns>
		public static string[] RootKeyStrings()
		{
			return UrlDefault.RootKeyStrings();
		}

		/// <summary>
		/// Returns the location of the registry key that contains adapter information.
		/// The value is stored by itself in case it changes in the future.
		/// </summary>
		/// <returns></returns>
		public static string CurrentAdapterKeyString()
		{
			return CurrentRootKeyString() + "\\Adapters";
		}

		/// <summary>
		/// Returns an array of strings that indicate where to look for adapter information.
		/// </summary>
		/// <returns></returns>
		public static string[] AdapterKeyStrings()
		{
			string[] Roots = RootKeyStrings();
			string[] Paths = new string[Roots.Length];

			for(int i = 0; i < Roots.Length; i++)
			{
				Paths[i] = Roots[i] +"\\Adapters";
			}

			return Paths;
		}

		/// <summary>
		/// The testing setting is used to know if the code should try to run the scripts without this applications
		/// user interface.
		/// </summary>
		public static bool Testing
		{
			get
			{
				RegistryKey AdapterKey = Registry.LocalMachine.OpenSubKey(CurrentRootKeyString());

				if ( AdapterKey == null )
				{
					return false;
				}
				else
				{
					// The flag is stored as the text "True" or "False"; a missing value falls back
					// to false, and any other text makes Convert.ToBoolean throw.
					string testing = AdapterKey.GetValue("testing", false).ToString();
					AdapterKey.Close();
					return Convert.ToBoolean(testing);
				}
			}
			set
			{
				RegistryKey AdapterKey = Registry.LocalMachine.CreateSubKey(CurrentRootKeyString());
				AdapterKey.SetValue("testing", value.ToString());
			}
		}

		/// <summary>
		/// The DebugFlag indicates whether or not QAIT is going to be put in Debug mode which means that it will start sending
		/// messages to the Debugger called CodeSite.
		/// </summary>
		public static bool DebugFlag
		{
			get
			{
				RegistryKey AdapterKey = Registry.LocalMachine.OpenSubKey(CurrentRootKeyString());

				if ( AdapterKey == null )
				{
					return false;
				}
				else
				{
					// This uses the same text form as "testing", and an unreadable value throws
					// here instead of returning false.
					string debug = AdapterKey.GetValue("debug", false).ToString();
					AdapterKey.Close();
					return Convert.ToBoolean(debug);
				}
			}
			set
			{
				RegistryKey AdapterKey = Registry.LocalMachine.CreateSubKey(CurrentRootKeyString());
				AdapterKey.SetValue("debug", value.ToString());

				// Both CodeSite destinations are switched inside one BeginUpdate/EndUpdate pair,
				// so the logging setup changes as a single update that follows the stored flag.
				CodeSite.Destination.BeginUpdate();
				CodeSite.Destination.LogFile.Active = value;
				CodeSite.Destination.Viewer.Active = value;
				CodeSite.Destination.EndUpdate();

			}
		}

		#endregion

		/// <summary>
		/// Returns true if the dll is one of the assemblies that is loaded into every adapter AppDomain.
		/// </summary>
		/// <param name="dllname">The name of the assembly.</param>
		/// <returns></returns>
		public static bool IsGacDll(string dllname)
		{
			// These names are compared without regard to case against simple assembly names only,
			// with no version or public key, so any loaded assembly with one of these names
			// matches.
			System.Collections.Generic.List<string> GacDlls = new System.Collections.Generic.List<string>();
			GacDlls.Add("QAITBase");
			GacDlls.Add("QAITBoulder");
			GacDlls.Add("QAIT");
			GacDlls.Add("Quest.QSAuth");

			foreach (string GacDll in GacDlls)
			{
				if (dllname.Equals(GacDll, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Used to create new AppDomains.
		/// </summary>
		/// <param name="classname">The class name of the adapter you want to install in the AppDomain.</param>
		/// <param name="Assemblypath">The assembly that this class is found in.</param>
		/// <param name="newdomain">Out variable to hold the AppDomain that was created.</param>
		/// <returns>A reference to newly created proxy</returns>
		public static AdapterProxy GetAdapterProxy(string classname, string Assemblypath, out AppDomain newdomain)
		{
			CodeSite.EnterMethod("GetAdapterProxy");
			
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationName = "Plugins";
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			// The extra probe entry is added to whatever PrivateBinPath the new setup starts with.
			setup.PrivateBinPath = setup.PrivateBinPath + ";c:\\";

			int ticks = Environment.TickCount;
			newdomain = AppDomain.CreateDomain(classname, null, setup); 
			CodeSite.Send(String.Format("Create Domain: {0}", Environment.TickCount - ticks));
			AdapterProxy retval = null;
		
			try
			{
				// Every assembly with a listed name that is already loaded here is loaded into the
				// new domain too, so both domains share the same definitions of the shared
				// interface types that cross the boundary.
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					AssemblyName assName = assembly.GetName();
				
					if (IsGacDll(assName.Name ))	// dll in gac is already loaded in current App Domain
					{
						CodeSite.Send("Loading Assembly name", assName.FullName);
						newdomain.Load(assName);
					}
				}				
				CodeSite.Send("Classname", classname);
				CodeSite.Send("target", Assemblypath);

				if(Resolver != null)
				{
					// The caller's resolver is attached to the new domain only, and it must exist
					// when the domain resolves an assembly, so it has to be set before this call.
					newdomain.AssemblyResolve += Resolver;
					CodeSite.Send("Resolver Set");
				}
				// AdapterLoader is created inside the new domain, so the adapter assembly is
				// loaded there and not into the launcher's domain.
				AdapterLoader handler = (AdapterLoader) newdomain.CreateInstanceAndUnwrap("QAITBase", "QAITBase.AdapterLoader") ;
				AdapterProxy Proxy = handler.GetProxy(Assemblypath, classname) ;
				if(Proxy == null)
				{
					CodeSite.SendError("Adapter is not compatible with this version of QAIT.");
				}
				else
				{
					retval = Proxy;
				}
			}
			catch(Exception e)
			{
				CodeSite.SendException(e);
			}
			finally
			{
				CodeSite.ExitMethod("GetAdapterProxy");
			}
		
			return retval;
		}
		
		/// <summary>
		/// Uses GetAdapterProxy to create an AppDomain then query the IQAITAdapter interface from the AppDomain.
		/// This is used to create instances of the QAIT interface (IQAITAdapter).
		/// </summary>
		/// <param name="classname">The class name of the adapter you want to install in the AppDomain.</param>
		/// <param name="Assemblypath">The assembly that this class is found in.</param>
		/// <param name="newdomain">Out variable to hold the AppDomain that was created.</param>
		/// <returns>A reference to newly created IQAITAdapter</returns>
		public static IQAITAdapter GetAdapterInterface(string classname, string Assemblypath, out AppDomain newdomain)
		{
			// If the class is no adapter, this returns null and the domain in newdomain is still
			// created.
			return GetAdapterProxy(classname, Assemblypath, out newdomain);
		}

		/// <summary>
		/// This constructor can never be called because the class only contains static methods.
		/// </summary>
		private QAITRegistry()
		{
		}

		#region Registration

		/// <summary>
		/// This function is intended to create a unique string based on the content of the 
		/// registration database (FilePath = Searched from, ModDate = Last Modification date of the file).
		/// </summary>
		/// <param name="AdapterKey">This is the base key that is the parent to all the registered adapters</param>
		/// <returns>A hash of the content of the registry, used to see what the last state of the Registry was.</returns>
		private static byte[] CalculateHash(RegistryKey AdapterKey)
		{
			StringBuilder strBuf = new StringBuilder(4096);

			// Subkeys and values are joined in the order the registry enumerates them, with no
			// separators. For example, "ab"+"c" and "a"+"bc" produce the same text, so different
			// contents can give the same hash.
			foreach(string GuidKey in AdapterKey.GetSubKeyNames())
			{
				RegistryKey SubKey = AdapterKey.OpenSubKey(GuidKey);

				strBuf.Append(GuidKey);

				// The stored "hash" value is read on the parent Adapters key, not on a GUID
				// subkey, so it never feeds into the hash it is compared against.
				foreach(string ValKey in SubKey.GetValueNames())
				{
					strBuf.Append(ValKey);

					var val = SubKey.GetValue(ValKey);
					if(val !=null)
					{
						strBuf.Append(val.ToString());
					}
				}
				SubKey.Close();
			}

			// UTF-16 bytes are hashed with SHA-1, giving 20 bytes, which are stored as a binary
			// "hash" value and later compared as 40 hex characters.
			byte[] b = Encoding.Unicode.GetBytes(strBuf.ToString());

			SHA1CryptoServiceProvider SHA = new SHA1CryptoServiceProvider();
			return SHA.ComputeHash(b);
		}

		/// <summary>
		/// This function will indicate whether or not the setup needs to be run because the registry has changed.
		/// </summary>
		/// <returns>A bool that indicates that a last check of the registry indicated there were changes.</returns>
		public static bool needsetup()
		{
			bool retval = false;

			foreach( string AdapterKeyStr in AdapterKeyStrings() )
			{
				RegistryKey AdapterKey = Registry.LocalMachine.OpenSubKey( AdapterKeyStr );

				if ( AdapterKey != null )
				{
					Byte[] currentHash = CalculateHash( AdapterKey );

					var storedHashValue = AdapterKey.GetValue("hash");
					// A key with no stored hash counts as unchanged, so setup runs on a fresh
					// machine only when checkHash is false.
					if (storedHashValue != null)
					{
					    byte[] storedHash = (byte[]) storedHashValue;

                        string storedHex = "";
					    string currentHex = "";

					    // Both hashes are turned into lowercase hex text so the two byte arrays
					    // can be compared as strings.
					    foreach (byte b in currentHash)
							currentHex += string.Format("{0:x2}", b);

						foreach (byte b in storedHash)
							storedHex += string.Format("{0:x2}", b);

					    retval = currentHex != storedHex;
					}
					AdapterKey.Close();
				}

				// The first changed root is enough to require setup, so the rest of the roots are
				// not checked.
				if(retval)
				{
					break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Allows an adapter to be added to the registry based on IQAITAdapter.GetAdapterGUID both the
		/// class name and the assembly path must be provided to add or update the registry.
		/// </summary>
		/// <param name="AdapterIntf">The interface to an adapter (IQAITAdapter)</param>
		/// <param name="classname">The class name of the Adpater</param>
		/// <param name="fullpath">The AssemblyPath for the Adapter</param>
		private static void RegisterAdapter(IQAITAdapter AdapterIntf, string classname, string fullpath)
		{
			CodeSite.EnterMethod("RegisterAdapter");

			try
			{
				if (AdapterIntf != null)
				{
					RegistryKey AdapterKey = Registry.LocalMachine.CreateSubKey(CurrentAdapterKeyString());

					// The GUID subkey can hold several class-name/path pairs, because each call
					// adds a value instead of replacing the subkey. FindTopAdapterForGUID later
					// picks the pair with the highest file version.
					string GUIDstr = AdapterIntf.GetAdaptorGUID().ToString();

					// Write assembly path & class name here!

					RegistryKey SubKey = AdapterKey.CreateSubKey(GUIDstr);
					// The value name is the class name and the value data is the assembly path;
					// FindClassAndPathFromGuidInternal reads them back in this same shape.
					SubKey.SetValue(classname, fullpath);
					SubKey.Close();
					AdapterKey.Close();
				}
			}
			finally
			{
				CodeSite.ExitMethod("RegisterAdapter");
			}
		}

		/// <summary>
		/// Unregisteres a particular adapter, one AdapterKey is unregistered at a time.
		/// </summary>
		/// <param name="AdapterIntf">This is the AppDomain loaded IQAITAdapter interface.</param>
		private static void UnRegisterAdapter(IQAITAdapter AdapterIntf)
		{
			CodeSite.EnterMethod("UnRegisterAdapter");
		
			try
			{
				if (AdapterIntf != null)
				{
					// Notice the True for writable.  For the DeleteSubKeyTree method.
					RegistryKey AdapterKey = Registry.LocalMachine.OpenSubKey(CurrentAdapterKeyString(), true);
					// AdapterKey is null if the Adapters key has never been created, and then there
					// is nothing to unregister.
					if (AdapterKey == null)
					{
						return;
					}
					if (AdapterKey.OpenSubKey(AdapterIntf.GetAdaptorGUID().ToString()) != null)
					{
						// The whole GUID subkey is deleted, which removes every version registered
						// under that GUID, not only the classes in this DLL.
						AdapterKey.DeleteSubKeyTree(AdapterIntf.GetAdaptorGUID().ToString());
					}
					AdapterKey.Close();
				}
			}
			finally
			{
				CodeSite.ExitMethod("UnRegisterAdapter");
			}
		}

		/// <summary>
		/// This function uses .NET Reflection to look through the DLLName for classes that implement
		/// IQAITAdapter.  For each IQAITAdapter interface found, this function creates an AppDomain with
		/// the class from the DLLName.
		/// The registry is updated with all the new information specific to each IQAITAdapter implementor.
		/// </summary>
		/// <param name="DLLName">This is the name of the DLL to scan for the new adapter</param>
		/// <param name="Register">A bool that indicates whether this is an unregistration or not.</param>
		public static void RegisterUnregisterAdapter(string DLLName, bool Register)
		{
			// A mutex held for the whole scan keeps registration from running at the same time as
			// Find or a describe pass that reads the same registry data.
			System.Threading.Mutex RegDBAccessMutex = QAITxml.LockRegistrationDatabase();

			try
			{
				RegisterUnregisterAdapterInternal(DLLName, Register);
			}
			finally
			{
                QAITxml.UnlockRegistrationDatabase(RegDBAccessMutex);
			}
		}

		/// <summary>
		/// This function uses .NET Reflection to look through the DLLName for classes that implement
		/// IQAITAdapter.  For each IQAITAdapter interface found, this function creates an AppDomain with
		/// the class from the DLLName.
		/// The registry is updated with all the new information specific to each IQAITAdapter implementor.
		/// </summary>
		/// <param name="DLLName">This is the name of the DLL to scan for the new adapter</param>
		/// <param name="Register">A bool that indicates whether this is an unregistration or not.</param>
		internal static void RegisterUnregisterAdapterInternal(string DLLName, bool Register)
		{
			CodeSite.EnterMethod("RegisterUnregisterAdapter");
			
			try
			{

				// A missing file is ignored without any log message.
				if(!File.Exists(DLLName))
				{
					return;                
				}

				// LoadFrom loads the DLL into the current domain just to enumerate its types; each
				// adapter is then run in its own domain, and this domain keeps the assembly
				// loaded.
				Assembly assembly = Assembly.LoadFrom(DLLName);

				string classname = String.Empty;

				foreach (Type type in assembly.GetTypes())
				{
					// The interface is matched by simple name, so any interface named IQAITAdapter
					// in any namespace counts.
					Type IntfType = type.GetInterface("IQAITAdapter");

					if (IntfType != null)
					{
						classname = type.FullName;
						CodeSite.Send("TypeName", type.FullName);

						AppDomain newdomain;
						IQAITAdapter AdapterIntf = GetAdapterInterface(classname, DLLName, out newdomain);

						try
						{
							if (Register)
							{
								// RegisterAdapter
								RegisterAdapter(AdapterIntf, classname, DLLName);
							}
							else // UnRegisteradapter
							{
								UnRegisterAdapter(AdapterIntf);
							}
						}
						finally
						{
							// One domain is created and unloaded for each adapter type, so a DLL with
							// several adapters is processed one type at a time.
							AppDomain.Unload(newdomain);
						}
					}
				}

				// classname stays empty only if no type implemented the interface, which is why
				// the error below is logged only in that case.
				if (classname == String.Empty)
				{
					CodeSite.SendError("No QAITBaseClass decendents found.");
				}
			}
			finally
			{
				CodeSite.ExitMethod("RegisterUnregisterAdapter");
			}
		}

		/// <summary>
		/// Describes all registered adapters and writes the result to the description file.
		/// </summary>
		public static void RegisterAdapterFeatures()
		{
			RegisterAdapterFeatures(false);
		}

		/// <summary>
		/// Describes all registered adapters and writes the result to the description file.
		/// </summary>
		/// <param name="checkHash">If true, nothing is done when the registry has not changed since the last run.</param>
		public static void RegisterAdapterFeatures(bool checkHash)
		{
			System.Threading.Mutex RegDBAccessMutex = QAITxml.LockRegistrationDatabase();

			try
			{
				RegisterAdapterFeaturesInternal(checkHash);
			}
			finally
			{
				QAITxml.UnlockRegistrationDatabase(RegDBAccessMutex);
			}
		}

		/// <summary>
		/// Finds the newest version of each registered adapter, stores the registry hash and
		/// writes the description of all adapters to the description file.
		/// </summary>
		/// <param name="checkHash">If true, nothing is done when the registry has not changed since the last run.</param>
		internal static void RegisterAdapterFeaturesInternal(bool checkHash)
		{
			CodeSite.EnterMethod("RegisterAdapterFeatures");

			try
			{
				// When checkHash is true and every stored hash still matches, the description file
				// is left as it is.
				if (checkHash && !needsetup())
				{
					return;
				}

				guidCompare comparer = new guidCompare();
				SortedList Adapters = new SortedList(comparer);

				foreach (string AdapterKeyStr in AdapterKeyStrings())
				{
					CodeSite.Send("Adapter Path", AdapterKeyStr);

					RegistryKey AdapterKey;
					try
					{
						// CreateSubKey needs write access to HKLM; if that fails the whole pass
						// stops, and no description file is written.
						AdapterKey = Registry.LocalMachine.CreateSubKey(AdapterKeyStr);
					}
					catch (Exception e)
					{
						CodeSite.SendException(e);
						return;
					}

					FindTopAdapters(Adapters, AdapterKey);
					byte[] hash = CalculateHash(AdapterKey);
					// The hash is stored right after reading each root, so the next needsetup call
					// compares against this exact state.
					AdapterKey.SetValue("hash", hash);
				}

				// One AdapterDescribe collects every adapter, and the file is written once at the
				// end.
				AdapterDescribe describe = new AdapterDescribe();

				foreach (AdapterInfo info in Adapters.Values)
				{
					int startTicks = Environment.TickCount;
					// Each adapter is described one at a time on this thread; each Describe is
					// timed only for the log.
					DescribeAdapter(new DescribeThreadHelper(describe, info.Guid, info.ClassName, info.Path));
					int endTicks = Environment.TickCount;
					CodeSite.Send(string.Format("ClassName: {0} Ticks: {1}", info.ClassName, endTicks - startTicks));
				}

				QAITxml.WriteDescribeToFile(describe, true);
			}
			finally
			{
				CodeSite.ExitMethod("RegisterAdapterFeatures");
			}
		}

		/// <summary>
		/// Collects the newest version of every adapter registered below the AdapterKey.
		/// </summary>
		/// <param name="Adapters">The list of adapters, keyed by adapter guid.</param>
		/// <param name="AdapterKey">This is the base key that is the parent to all the registered adapters</param>
		private static void FindTopAdapters(SortedList Adapters, RegistryKey AdapterKey)
		{
			string[] GuidKeys = AdapterKey.GetSubKeyNames();

			foreach (string GuidKey in GuidKeys)
			{
				FindTopAdapterForGUID(Adapters, AdapterKey, GuidKey);
			}
		}

		/// <summary>
		/// Keeps the registered class with the highest file version for the given adapter guid.
		/// </summary>
		/// <param name="Adapters">The list of adapters, keyed by adapter guid.</param>
		/// <param name="AdapterKey">This is the base key that is the parent to all the registered adapters</param>
		/// <param name="guidName">The adapter guid to look at.</param>
		private static void FindTopAdapterForGUID(SortedList Adapters, RegistryKey AdapterKey, string guidName)
		{
			RegistryKey GUIDKey = AdapterKey.OpenSubKey(guidName);
			// Only the GUID subkeys of the current root are read here; FindTopAdapters is called
			// once per root with the same shared list.
			string[] values = GUIDKey.GetValueNames();

			foreach (string classname in values)
			{
				string path = GUIDKey.GetValue(classname).ToString();

				// Paths that are empty or point to missing files are skipped, so deleted adapter
				// DLLs drop out of the describe pass on their own.
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
					// The numeric parts are used, as FileVersion text may be missing or not in dotted
					// numeric form; a file with no version resource counts as 0.0.0.0.
					Version version = new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);

					// The list is keyed by GUID and compared without regard to case, so the same
					// GUID under several roots or classes resolves to a single entry.
					if (Adapters.ContainsKey(guidName))
					{
						int index = Adapters.IndexOfKey(guidName);
						AdapterInfo info = (AdapterInfo) Adapters.GetByIndex(index);

						// Only a strictly higher version replaces the entry, so on equal versions
						// the first one found is kept.
						if (version > info.VersionNumber)
						{
							info.ClassName = classname;
							info.Path = path;
							info.VersionNumber = version;
						}
					}
					else
					{
						AdapterInfo info = new AdapterInfo(guidName, version, path, classname);
						Adapters.Add(guidName, info);
					}
				}
			}
			GUIDKey.Close();
		}

		/// <summary>
		/// Loads the adapter and adds its description to the AdapterDescribe of the helper.
		/// </summary>
		/// <param name="helper">A DescribeThreadHelper with the adapter information.</param>
		private static void DescribeAdapter(DescribeThreadHelper helper)
		{
			try
			{
				// LoadFile loads the adapter into the current domain, not a separate one, so
				// described adapters stay loaded until the process ends.
				Assembly assembly = Assembly.LoadFile(helper.Path);
				CodeSite.Send("Assembly Path", helper.Path);
				CodeSite.Send("Assembly location", assembly.Location);

				object adapterObject = assembly.CreateInstance(helper.ClassName);
				IQAITAdapter AdapterIntf = adapterObject as IQAITAdapter;

				if (AdapterIntf != null)
				{
					try
					{
						CodeSite.Send("Adapter assigned", AdapterIntf != null);
						CodeSite.Send("Describing", string.Format("Guid = {0}\nAssembly = {1}\nClass = {2}\n", helper.KeyName, helper.Path, helper.ClassName));

						string describeXML = AdapterIntf.Describe();

						// Adapters that implement neither license interface have all their
						// programs marked as not visible on the licensing screens.
						if (!(adapterObject is IQAITLicense) && !(adapterObject is IQAITLicense2))
						{
							describeXML = HideAdapterFromLicensing(describeXML);
						}

						// A failing Describe is logged and skipped, so one broken adapter does not
						// stop the others from being written.
						helper.descr.AddXML(describeXML);
					}
					catch (Exception e)
					{
						CodeSite.SendError("Error trying to describe " + helper.ClassName + " from " + helper.Path);
						CodeSite.SendException(e);
					}
				}
			}
			catch (Exception e)
			{
				CodeSite.SendError("Error trying to Load " + helper.ClassName + " from " + helper.Path);
				CodeSite.SendException(e);
			}
		}

		/// <summary>
		/// Hides all programs of the description from the licensing screens.
		/// </summary>
		/// <param name="DescribeXML">The description of an adapter.</param>
		/// <returns>The changed description.</returns>
		private static string HideAdapterFromLicensing(string DescribeXML)
		{
			AdapterDescribe describe = new AdapterDescribe();
			describe.AddXML(DescribeXML);

			// Every program on every platform is hidden; the describe XML is parsed again and
			// written back out with only this flag changed.
			foreach (Platform platform in describe.Platforms)
			{
				foreach (Program program in platform.Programs)
				{
					program.LicensingInfo.Visible = false;
				}
			}

			return describe.XML;
		}

		/// <summary>
		/// This function unregisters the QCRun system from the windows registry.
		/// </summary>
		public static void UnRegisterQCRun() 
		{
			CodeSite.EnterMethod("UnRegisterQCRun");
		
			try
			{
				RegistryKey ClassesRoot = Registry.ClassesRoot;
				// A key that is already missing is skipped, so the later keys are still deleted.
				ClassesRoot.DeleteSubKeyTree("syveto", false);
				ClassesRoot.DeleteSubKeyTree(".qai", false);
				ClassesRoot.DeleteSubKeyTree("qai_auto_file", false);
			}
			finally
			{
				CodeSite.ExitMethod("UnRegisterQCRun");
			}
		}

		/// <summary>
		/// This method should never be called explicitly, it is called by QCRun during QCRun setup.
		/// </summary>
		/// <param name="location">The location of the application.</param>
		public static void RegisterProtocolHandler(string location)
		{
			CodeSite.EnterMethod("RegisterProtocolHandler");
			
			try
			{
				RegistryKey ClassesRoot = Registry.ClassesRoot;

				CodeSite.Send("Trying to add SYVETO key");
				RegistryKey SYVETO = ClassesRoot.CreateSubKey("syveto");
				if (SYVETO != null)
				{
					CodeSite.Send("SYVETO Added, making it a URL Protocol");
					SYVETO.SetValue("URL Protocol", string.Empty);
					SYVETO.Close();
				}

				CodeSite.Send("Trying to add Command Key");
				SYVETO = ClassesRoot.CreateSubKey("syveto\\shell\\open\\command");
				
				if (SYVETO != null)
				{
					CodeSite.Send("Command Key added, setting the path");
					CodeSite.Send(CodeSiteMsgType.Info, "QCRun Location", location);
					// The path and the URL are quoted, so each reaches the launcher as one argument
					// even with spaces or quote characters in it.
					SYVETO.SetValue(string.Empty, "\"" + location + "\" \"%1\"");
					SYVETO.Close();
				}
			}
			finally
			{
				CodeSite.ExitMethod("RegisterProtocolHandler");
			}
		}

		/// <summary>
		/// MS Toad Synchronize cannot handle the full path to its DLL plug-ins.  Therefore, we need to copy it to
		/// the Launch directory so we can use it.
		/// </summary>
		/// <param name="location">The location to copy the DLL too.</param>
		private static void MoveToadMSSAdapter(string location)
		{
			// Debug logging is forced on for this method and restored in finally, so these steps
			// are always logged. Setting DebugFlag writes to HKLM and switches the CodeSite
			// destinations.
			bool oldDebugFlag = DebugFlag;
			DebugFlag = true;
			CodeSite.EnterMethod("MoveToadMSSAdapter");
			try
			{
				string newFileName = Path.Combine(location, "ToadMss.dll");
				CodeSite.Send("NewfileName", newFileName);

				// An existing copy is never overwritten, so a newer source DLL is not picked up.
				if(File.Exists(newFileName))
				{
					return;
				}

				RegistryKey LocalMachine = Registry.LocalMachine;
				RegistryKey installLocation = LocalMachine.OpenSubKey("Software\\Quest Software\\Quest Installer\\Installations");

				if(installLocation != null)
				{
					CodeSite.Send("Found Reg Key");
					var installFolder = installLocation.GetValue("Quest Central Installation Folder", null);

					if(installFolder != null)
					{
						string sourceFileName = Path.Combine(installFolder.ToString(), @"Launchpad\shellext\ToadMss.dll");
						CodeSite.Send(sourceFileName);

						if(File.Exists(sourceFileName))
						{
							// The copy happens only when both the installer key and the source
							// file exist; otherwise this step is skipped without any message.
							File.Copy(sourceFileName, newFileName);						
						}
					}
				}
			}
			finally
			{
				CodeSite.ExitMethod("MoveToadMSSAdapter");
				DebugFlag = oldDebugFlag;
			}		
		}

		/// <summary>
		/// This method should never be called explicitly, it is called by QCRun during QCRun setup.
		/// </summary>
		/// <param name="location">the location of the application</param>
		public static void RegisterMIME(string location)
		{
			CodeSite.EnterMethod("RegisterMIME");
			try
			{
				RegistryKey ClassesRoot = Registry.ClassesRoot;

				RegistryKey QAI = ClassesRoot.CreateSubKey(".qai");
				if (QAI != null)
				{
					QAI.SetValue(string.Empty, "qai_auto_file");
					QAI.Close();
				}

				QAI = ClassesRoot.CreateSubKey("qai_auto_file");
				if (QAI != null)
				{
					QAI.SetValue(string.Empty, "Example Application Integration");
					QAI.Close();
				}

				QAI = ClassesRoot.CreateSubKey("qai_auto_file\\shell\\open\\command");
				if (QAI != null)
				{
					// The launcher's path and %1 are quoted so paths that contain spaces still reach
					// the launcher as a single argument.
					QAI.SetValue(string.Empty, "\"" + location + "\" -open \"%1\"");
					QAI.Close();
				}

				QAI = ClassesRoot.CreateSubKey("qai_auto_file\\DefaultIcon");
				if (QAI != null)
				{
					// The icon is expected next to the executable. For example,
					// "C:\\App\\qcrun.exe" gives "C:\\App\\qai.ico".
					string IconPath = location.Substring(0, location.LastIndexOf("\\")+1) + "qai.ico";
					QAI.SetValue(string.Empty, IconPath);
					QAI.Close();
				}

				MoveToadMSSAdapter(Path.GetDirectoryName(location));
			}
			finally
			{
				CodeSite.ExitMethod("RegisterMIME");
			}
		}

		/// <summary>
		/// This function registers the QCRun system into the windows registry.  The reason that this function needs the location
		/// to be passed in is because this code ends up in the assembly for the executable that is using it.
		/// </summary>
		/// <param name="location"></param>
		public static void RegisterQCRun(string location) 
		{
			CodeSite.EnterMethod("RegisterQCRun");
			
			try
			{
				RegisterProtocolHandler(location);
				RegisterMIME(location);

				// The launcher location is stored under the QAIT root as well as in the protocol
				// command.
				RegistryKey QAIT = Registry.LocalMachine.CreateSubKey(CurrentRootKeyString());

				if(QAIT != null)
				{
					QAIT.SetValue("QCRunLoc", location);
				}
			}
			finally
			{
				CodeSite.ExitMethod("RegisterQCRun");
			}
		}
		#endregion
		#region QAITAdapter Search Functions

		/// <summary>
		/// Returns true if the name is found in the keynames array of strings.
		/// </summary>
		/// <param name="keynames">Array of Strings that hold the names of the keys.</param>
		/// <param name="name">This is the key name that is looked for</param>
		/// <returns></returns>
		private static bool IsStringInStringArray(string[] keynames, string name)
		{
			bool retval = false;

			foreach( string keyname in keynames )
			{
				// The comparison ignores case, because registry key names are not case sensitive.
				if ( String.Compare( keyname, name, true ) == 0 )
				{
					retval = true;
					break;
				}
			}

			return retval;
		}

		/// <summary>
		/// This is the function that goes and gets the DLLName/Classname and the platforms that match the current statement.
		/// </summary>
		/// <param name="platform"></param>
		/// <param name="service"></param>
		/// <param name="feature"></param>
		/// <param name="classname"></param>
		/// <param name="assemblypath"></param>
		/// <returns></returns>
		public static DialogResult Find(ref string platform, ref string service, ref string feature, out string classname, out string assemblypath)
		{
			System.Threading.Mutex RegDBAccessMutex = QAITxml.LockRegistrationDatabase();

			try
			{
				return FindInternal(ref platform, ref service, ref feature, out classname, out assemblypath);
			}
			finally
			{
				QAITxml.UnlockRegistrationDatabase(RegDBAccessMutex);
			}
		}

		/// <summary>
		/// This is the function that goes and gets the DLLName/Classname and the platforms that match the current statement.
		/// </summary>
		/// <param name="platform"></param>
		/// <param name="service"></param>
		/// <param name="feature"></param>
		/// <param name="classname"></param>
		/// <param name="assemblypath"></param>
		/// <returns></returns>
		internal static DialogResult FindInternal(ref string platform, ref string service, ref string feature, out string classname, out string assemblypath)
		{
			CodeSite.Send("Find Adapter", string.Format("platform = {0}\nservice = {1}\nfeature = {2}", platform, service, feature));
			// Check if user has already selected a service to use.
			var GUID = UrlDefault.GetDefaultForServiceAndFeature(platform, ref service, ref feature);
			CodeSite.Send("Default Adapter GUID", GUID);

			if (!string.IsNullOrEmpty(GUID))
			{
				CodeSite.Send("We found a default adapter, so we are going to use that.");
				CodeSite.Send("Found Adapter", string.Format("Adapter Guid = {3}\nplatform = {0}\nservice = {1}\nfeature = {2}", platform,service,feature,GUID));
			}
			else
			{
				CodeSite.Send("We didn't find a default, so we are going to find the adapter.");

				AdapterDescribe ad = QAITxml.ReadDescribeFromFile();

				ProgramCollection coll = ad.Find(platform, service, feature);

				// The fallback order is the exact platform, then "DB2" for UDB or ZOS, then "ALL".
				// The platform value is left at the last one tried, even when nothing is found.
				if (coll.Count == 0)
				{
					if (platform == "UDB" || platform == "ZOS")
					{
						platform = "DB2";
						coll = ad.Find(platform, service, feature);
					}
					if (coll.Count == 0 )
					{
						platform = "ALL";
						coll = ad.Find(platform, service, feature);
					}
				}

				CodeSite.SendFmtMsg("Found {0} programs that match.", coll.Count);

				if (coll.Count > 1)
				{
					Program prog;
					// In testing mode a program is chosen without showing any UI, so automated
					// runs never block on a dialog.
					if (Testing)
					{
						CodeSite.Send("Testing don't show choice screen.");
						ServiceChoice.GetProgramWithoutShowing(coll,out GUID, out prog);
					}
					else
					{
						CodeSite.Send("Show selection screen.");
						bool stickit;
						DialogResult result = ServiceChoice.ShowServiceChoices(coll, out stickit, out GUID, out prog);
						if (result == DialogResult.Cancel)
						{
							classname = string.Empty;
							assemblypath = string.Empty;
							return result;
						}

						if (stickit)
						{
							// The choice is saved under the platform the fallbacks ended on, which
							// may be "DB2" or "ALL" instead of what the caller passed.
							UrlDefault.WriteDefaultServiceFeature(platform, service, feature, GUID, prog.ProgramName, prog.Features[0].FeatureName);

							// Make sure the engine cache gets cleared.
							System.Diagnostics.Process.Start("syveto://resetcache.qdms.all");
						}
					}
					if (prog != null)
					{
						service = prog.ProgramName;
						// Only the first feature of the chosen program is used.
						feature = prog.Features[0].FeatureName;
					}
				}
				else
				{
					// With no match, GUID keeps the value from the default lookup, which was null
					// or empty, so the lookup below returns Abort.
					if (coll.Count == 1)
					{
						GUID = coll[0].Features[0].AdapterGuid.ToString();
						service = coll[0].ProgramName;
						feature = coll[0].Features[0].FeatureName;
					}
				}
			}
			CodeSite.Send("Found Adapter", string.Format("Adapter Guid = {3}\nplatform = {0}\nservice = {1}\nfeature = {2}", platform,service,feature,GUID));
			CodeSite.Send("Found Adapter", string.Format("Adapter Guid = {3}\nplatform = {0}\nservice = {1}\nfeature = {2}", platform,service,feature,GUID));
			if (FindClassAndPathFromGuidInternal(GUID, out classname, out assemblypath))
			{
				return DialogResult.OK;
			}
			else
			{
				return DialogResult.Abort;
			}
		}

		/// <summary>
		/// This function reads the registry using the AdapterGuid to find out what AppDomain and class name are needed to instantiate
		/// the Adapter.
		/// </summary>
		/// <param name="AdapterGuid">This is the AdapterGuid coming from IQAITAdapter.GetAdapterGUID</param>
		/// <param name="Classname">This is an out paramter that is used to get the class name that is needed to instantiate the adapter.</param>
		/// <param name="AssemblyPath">This is an ouot parameter that is used to get the path to the AppDomain that the class is found in.</param>
		/// <returns>True if AssemblyPath and Classname will successfully instantiate the IQAITAdapter.</returns>
		public static bool FindClassAndPathFromGuid( string AdapterGuid, out string Classname, out string AssemblyPath )
		{
			CodeSite.EnterMethod("FindClassAndPathFromGuid");

			try
			{
				System.Threading.Mutex RegDBAccessMutex = QAITxml.LockRegistrationDatabase();

				try
				{
                    return FindClassAndPathFromGuidInternal(AdapterGuid, out Classname, out AssemblyPath);
				}
				finally
				{
					QAITxml.UnlockRegistrationDatabase(RegDBAccessMutex);
				}

			}
			finally
			{
				CodeSite.ExitMethod("FindClassAndPathFromGuid");
			}
		}

		/// <summary>
		/// This function reads the registry using the AdapterGuid to find out what AppDomain and class name are needed to instantiate
		/// the Adapter.
		/// </summary>
		/// <param name="AdapterGuid">This is the AdapterGuid coming from IQAITAdapter.GetAdapterGUID</param>
		/// <param name="Classname">This is an out paramter that is used to get the class name that is needed to instantiate the adapter.</param>
		/// <param name="AssemblyPath">This is an ouot parameter that is used to get the path to the AppDomain that the class is found in.</param>
		/// <returns>True if AssemblyPath and Classname will successfully instantiate the IQAITAdapter.</returns>
		private static bool FindClassAndPathFromGuidInternal( string AdapterGuid, out string Classname, out string AssemblyPath )
		{
			CodeSite.EnterMethod("FindClassAndPathFromGuidInternal");
			
            try
			{
				// A null GUID passes this check, but then IsStringInStringArray finds nothing for
				// it, so the result is still false.
				if( AdapterGuid != string.Empty)
				{
					foreach (string AdapterKeyStr in AdapterKeyStrings())
					{
						RegistryKey AdapterKey = Registry.LocalMachine.OpenSubKey( AdapterKeyStr, false ); 

						if ( AdapterKey != null )
						{
							CodeSite.Send("Found Adapters Key");

							if(IsStringInStringArray(AdapterKey.GetSubKeyNames(), AdapterGuid ))
							{
								// When several versions are registered, the newest one whose file
								// exists is returned, as the describe pass lists its features.
								SortedList Adapters = new SortedList(new guidCompare());
								FindTopAdapterForGUID(Adapters, AdapterKey, AdapterGuid);
								if (Adapters.Count > 0)
								{
									AdapterInfo info = (AdapterInfo) Adapters.GetByIndex(0);
									Classname = info.ClassName;
									AssemblyPath = info.Path;
									AdapterKey.Close();
									return true;
								}

								RegistryKey GUIDKey = AdapterKey.OpenSubKey( AdapterGuid );

								string[] values = GUIDKey.GetValueNames();

								// With no file left, the first named value in the first root that has
								// the GUID is returned, so launching it asks for setup.
								foreach(string classname in values)
								{
									if(classname != string.Empty)
									{
										Classname = classname;
										CodeSite.Send("ClassName", Classname);
										// A value that is not a string gives a null path, and true
										// is still returned.
										AssemblyPath = GUIDKey.GetValue(classname) as string;
										CodeSite.Send("Assembly Path", AssemblyPath);
										GUIDKey.Close();
										AdapterKey.Close();
										return true;
									}
								}
								GUIDKey.Close();
							}
							AdapterKey.Close();
						}
					}
				}

				Classname = string.Empty;
				AssemblyPath = string.Empty;

				return false;
			}
			finally
			{
				CodeSite.ExitMethod("FindClassAndPathFromGuidInternal");
			}
		}

		/// <summary>
		/// This is used to get the location of QCRun
		/// </summary>
		/// <returns>Path to QCRun</returns>
		public static string QCRunLocation()
		{
			string location = null;
			RegistryKey ClassesRoot = Registry.ClassesRoot;

			CodeSite.Send("Trying to open SYVETO key");
			RegistryKey SYVETO = ClassesRoot.OpenSubKey("syveto\\shell\\open\\command");

			if (SYVETO != null)
			{
				location = SYVETO.GetValue(string.Empty, string.Empty).ToString();
				// The text is cut at the last backslash and the quote before the path is dropped,
				// so a command like "C:\\App\\qcrun.exe" "%1" gives C:\\App. A value with no
				// backslash makes Substring throw.
				location = location.Substring(0, location.LastIndexOf("\\")).TrimStart('"');
				SYVETO.Close();
			}

			return location;
		}
		#endregion
	}
}
