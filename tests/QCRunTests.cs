/*
 * Tests QAITRegistry against the real registry and temp folder. RegisterQCRun writes a URL
 * protocol, a .qai file association with icon, and the launcher path under the machine key;
 * UnRegisterQCRun removes the class keys. RegisterMIME copies the shell extension from the
 * installer's folder only when the installer value exists, and only once. DebugFlag stores a debug
 * value and switches logging to CodeSite.log on or off. All tests share one folder.
 */
using System.IO;
using Microsoft.Win32;
using QAITBase;
using Xunit;

// The launcher's location is given the Windows way, with backslashes (MONO_IOMAP maps them), in a folder with a space.
public class QCRunTests
{
	/// <summary>
	/// Random name containing a space, created once when the class is first used and shared by
	/// every test.
	/// </summary>
	static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "QCRun " + Path.GetRandomFileName())).FullName;
	static readonly string Location = Folder.Replace('/', '\\') + "\\qcrun.exe";

	/// <summary>
	/// Gives null for a missing key instead of throwing, so asserts can compare directly.
	/// </summary>
	static object Value(RegistryKey root, string key, string name)
	{
		RegistryKey found = root.OpenSubKey(key);
		return found == null ? null : found.GetValue(name);
	}

	[Fact]
	public void RegisterQCRunThenUnregister()
	{
		QAITRegistry.RegisterQCRun(Location);
		// QCRunLocation yields only the folder, e.g. "/tmp/QCRun x" becomes "\tmp\QCRun x",
		// without "\qcrun.exe".
		Assert.Equal(Folder.Replace('/', '\\'), QAITRegistry.QCRunLocation());
		Assert.Equal("", Value(Registry.ClassesRoot, "syveto", "URL Protocol"));
		Assert.Equal("\"" + Location + "\" \"%1\"", Value(Registry.ClassesRoot, "syveto\\shell\\open\\command", ""));
		Assert.Equal("qai_auto_file", Value(Registry.ClassesRoot, ".qai", ""));
		Assert.Equal("\"" + Location + "\" -open \"%1\"", Value(Registry.ClassesRoot, "qai_auto_file\\shell\\open\\command", ""));
		Assert.Equal(Folder.Replace('/', '\\') + "\\qai.ico", Value(Registry.ClassesRoot, "qai_auto_file\\DefaultIcon", ""));
		Assert.Equal(Location, Value(Registry.LocalMachine, QAITRegistry.CurrentRootKeyString(), "QCRunLoc"));

		QAITRegistry.UnRegisterQCRun();
		Assert.Null(Registry.ClassesRoot.OpenSubKey("syveto"));
		Assert.Null(Registry.ClassesRoot.OpenSubKey(".qai"));
		Assert.Null(Registry.ClassesRoot.OpenSubKey("qai_auto_file"));
	}

	[Fact]
	public void RegisterMIMECopiesTheShellExtensionOnce()
	{
		string installed = Path.Combine(Folder, "installed");
		string source = Path.Combine(installed, "Launchpad", "shellext", "ToadMss.dll");
		string copy = Path.Combine(Folder, "ToadMss.dll");
		QAITRegistry.DebugFlag = false;

		// Without the installer's value nothing is copied.
		QAITRegistry.RegisterMIME(Location);
		Assert.False(File.Exists(copy));

		Directory.CreateDirectory(Path.GetDirectoryName(source));
		File.WriteAllText(source, "first");
		Registry.LocalMachine.CreateSubKey("Software\\Quest Software\\Quest Installer\\Installations").SetValue("Quest Central Installation Folder", installed);
		QAITRegistry.RegisterMIME(Location);
		Assert.Equal("first", File.ReadAllText(copy));
		// Copying the extension leaves DebugFlag off.
		Assert.False(QAITRegistry.DebugFlag);

		File.WriteAllText(source, "second");
		QAITRegistry.RegisterMIME(Location);
		// The changed source is ignored, so an existing copy is kept.
		Assert.Equal("first", File.ReadAllText(copy));
	}

	[Fact]
	public void DebugFlagSwitchesTheLogFile()
	{
		string log = Path.Combine(Path.GetTempPath(), "CodeSite.log");
		File.Delete(log);
		QAITRegistry.DebugFlag = true;
		try
		{
			Assert.Equal("True", Value(Registry.LocalMachine, QAITRegistry.CurrentRootKeyString(), "debug"));
			QAITRegistry.QCRunLocation();
			Assert.Contains("Trying to open SYVETO key", File.ReadAllText(log));
		}
		finally
		{
			// Reset in finally so a failed assert cannot leave logging on for later tests.
			QAITRegistry.DebugFlag = false;
		}
		File.Delete(log);
		QAITRegistry.QCRunLocation();
		Assert.False(File.Exists(log));
	}
}
