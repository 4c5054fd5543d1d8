/*
 * Checks QAITRegistry's registration, loading, describing and lookup against the adapters in this
 * test assembly. Each test starts from the state Registered builds. Where the expected result
 * lives in the registry or the description file, the tests read it there, and they undo any
 * registry values they add themselves.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using QAITBase;
using Xunit;

public class QAITRegistryTests : Registered
{
	[Fact]
	public void RegisterThenUnregisterAnAdapter()
	{
		string classname, path;
		Assert.True(QAITRegistry.FindClassAndPathFromGuid(EditorAdapter.Guid, out classname, out path));
		Assert.Equal(typeof(EditorAdapter).FullName, classname);
		Assert.Equal(TestDll, path);

		QAITRegistry.RegisterUnregisterAdapter(TestDll, false);
		Assert.False(QAITRegistry.FindClassAndPathFromGuid(EditorAdapter.Guid, out classname, out path));
	}

	[Fact]
	public void GetAdapterInterfaceLoadsOnlyAdapters()
	{
		AppDomain domain;
		IQAITAdapter adapter = QAITRegistry.GetAdapterInterface(typeof(EditorAdapter).FullName, TestDll, out domain);
		Assert.Equal(new Guid(EditorAdapter.Guid), adapter.GetAdaptorGUID());
		Assert.NotEqual(AppDomain.CurrentDomain, domain);
		AppDomain.Unload(domain);

		// NotAnAdapter does not implement IQAITAdapter, so null is expected. A domain is still
		// handed back, and it has to be unloaded.
		Assert.Null(QAITRegistry.GetAdapterInterface(typeof(NotAnAdapter).FullName, TestDll, out domain));
		AppDomain.Unload(domain);
	}

	[Fact]
	public void DescriptionHoldsEveryAdapterAndHidesUnlicensedOnes()
	{
		AdapterDescribe describe = QAITxml.ReadDescribeFromFile();
		Assert.True(describe.Find("ORACLE", "Editor", "Run")[0].LicensingInfo.Visible);
		// Both EditorAdapter and TwinAdapter describe Shared/Open, so two programs fit. Each of
		// them implements a licensing interface, so the second one is expected to be visible.
		Assert.Equal(2, describe.Find("ORACLE", "Shared", "Open").Count);
		Assert.True(describe.Find("ORACLE", "Shared", "Open")[1].LicensingInfo.Visible);
		// OldAdapter implements neither IQAITLicense nor IQAITLicense2, so its program is expected
		// to be hidden.
		Assert.False(describe.Find("ORACLE", "Old", "Open")[0].LicensingInfo.Visible);
		Assert.Single(describe.Find("ALL", "Browser", "Browse"));
	}

	[Fact]
	public void DescribingAgainWaitsForTheAdaptersToChange()
	{
		Assert.False(QAITRegistry.needsetup());
		string copy = RegisterCopy();
		// Registering a copy changes the registered adapters, so needsetup stays true until
		// RegisterAdapterFeatures(true) describes them again.
		Assert.True(QAITRegistry.needsetup());
		QAITRegistry.RegisterAdapterFeatures(true);
		Assert.False(QAITRegistry.needsetup());

		// Unchanged adapters are not described again, so the deleted file stays described until a full pass.
		File.Delete(copy);
		QAITRegistry.RegisterAdapterFeatures(true);
		Assert.Single(QAITxml.ReadDescribeFromFile().Find("ORACLE", "Editor", "Run"));
		QAITRegistry.RegisterAdapterFeatures();
		Assert.Empty(QAITxml.ReadDescribeFromFile().Find("ORACLE", "Editor", "Run"));
	}

	[Fact]
	public void TheNewestVersionOfAnAdapterIsDescribedAndFound()
	{
		// An older EditorAdapter under the same GUID, registered first, in a file with no version resource.
		string older = Path.GetTempFileName();
		QAITRegistry.RegisterUnregisterAdapter(TestDll, false);
		string key = QAITRegistry.CurrentAdapterKeyString() + "\\" + EditorAdapter.Guid;
		// This puts a second class and path under EditorAdapter's GUID key. The test then expects
		// TestDll, which is registered again afterwards, to be the single one described and found.
		Registry.LocalMachine.CreateSubKey(key).SetValue("Older.EditorAdapter", older);
		try
		{
			QAITRegistry.RegisterUnregisterAdapter(TestDll, true);
			QAITRegistry.RegisterAdapterFeatures();
			Assert.Single(QAITxml.ReadDescribeFromFile().Find("ORACLE", "Editor", "Run"));

			string classname, path;
			Assert.True(QAITRegistry.FindClassAndPathFromGuid(EditorAdapter.Guid, out classname, out path));
			Assert.Equal(typeof(EditorAdapter).FullName + "|" + TestDll, classname + "|" + path);
		}
		finally
		{
			Registry.LocalMachine.OpenSubKey(key, true).DeleteValue("Older.EditorAdapter");
			File.Delete(older);
		}
	}

	[Fact]
	public void FindFallsBackToDB2ThenAll()
	{
		string platform = "ORACLE", service = "Editor", feature = "Run", classname, path;
		Assert.Equal(DialogResult.OK, QAITRegistry.Find(ref platform, ref service, ref feature, out classname, out path));
		Assert.Equal(typeof(EditorAdapter).FullName, classname);

		platform = "UDB";
		service = "Monitor";
		feature = "";
		// No adapter describes UDB. Find is expected to fall back to DB2 and to rewrite the empty
		// feature to Watch, the first one Monitor describes there.
		Assert.Equal(DialogResult.OK, QAITRegistry.Find(ref platform, ref service, ref feature, out classname, out path));
		Assert.Equal("DB2|Watch", platform + "|" + feature);

		platform = "ZOS";
		service = "Browser";
		feature = "";
		// Neither ZOS nor DB2 describes Browser, so the lookup is expected to end on the ALL
		// platform.
		Assert.Equal(DialogResult.OK, QAITRegistry.Find(ref platform, ref service, ref feature, out classname, out path));
		Assert.Equal("ALL|Browse", platform + "|" + feature);
	}
}
