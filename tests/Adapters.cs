using System;
using System.IO;
using QAITBase;
using Xunit;

// The tests share the registry and the description file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The adapters that the tests register. Each runs in an AppDomain of its own, so Execute writes
// what it received to the file named by the launch's Location, and the test reads it from there.
public class Recorder
{
	private string FGuid;
	private string FPlatforms;
	private ExecuteResult FResult;

	protected Recorder(string guid, string platforms, ExecuteResult result)
	{
		FGuid = guid;
		FPlatforms = platforms;
		FResult = result;
	}

	public ExecuteResult Execute(LaunchParams param)
	{
		File.WriteAllText(param.Location(), string.Join("|", AppDomain.CurrentDomain.FriendlyName, param.Platform(), param.ProgramOrService(), param.Feature(), param.Commandline()));
		return FResult;
	}

	public Guid GetAdaptorGUID()
	{
		return new Guid(FGuid);
	}

	public string Describe()
	{
		return "<Describe>" + FPlatforms.Replace("GUID", FGuid) + "</Describe>";
	}
}

public class EditorAdapter : Recorder, IQAITAdapter, IQAITLicense
{
	public const string Guid = "11111111-1111-1111-1111-111111111111";

	public EditorAdapter()
		: base(Guid, "<Platform Name='ORACLE'><Program Name='Editor'><Feature Name='Edit' AdapterGuid='GUID'/><Feature Name='Run' AdapterGuid='GUID'/></Program>"
			+ "<Program Name='Shared'><Feature Name='Open' AdapterGuid='GUID'/></Program></Platform>", ExecuteResult.Executed)
	{
	}
}

public class TwinAdapter : Recorder, IQAITAdapter, IQAITLicense2
{
	public TwinAdapter()
		: base("22222222-2222-2222-2222-222222222222", "<Platform Name='ORACLE'><Program Name='Shared'><Feature Name='Open' AdapterGuid='GUID'/></Program></Platform>", ExecuteResult.Executed)
	{
	}
}

public class OldAdapter : Recorder, IQAITAdapter
{
	public OldAdapter()
		: base("33333333-3333-3333-3333-333333333333", "<Platform Name='ORACLE'><Program Name='Old'><Feature Name='Open' AdapterGuid='GUID'/></Program></Platform>", ExecuteResult.NotSupported)
	{
	}
}

public class DB2Adapter : Recorder, IQAITAdapter, IQAITLicense
{
	public DB2Adapter()
		: base("44444444-4444-4444-4444-444444444444", "<Platform Name='DB2'><Program Name='Monitor'><Feature Name='Watch' AdapterGuid='GUID'/></Program></Platform>"
			+ "<Platform Name='ALL'><Program Name='Monitor'><Feature Name='Any' AdapterGuid='GUID'/></Program><Program Name='Browser'><Feature Name='Browse' AdapterGuid='GUID'/></Program></Platform>", ExecuteResult.Executed)
	{
	}
}

public class NotAnAdapter
{
}

// Each test starts with every adapter of this assembly registered and described.
public class Registered : IDisposable
{
	protected static readonly string TestDll = typeof(Registered).Assembly.Location;
	protected readonly string RecordFile = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
	protected readonly string Boulder = Path.GetTempFileName();

	public Registered()
	{
		QAITRegistry.RegisterUnregisterAdapter(TestDll, true);
		QAITRegistry.RegisterAdapterFeatures();
	}

	public void Dispose()
	{
		File.Delete(RecordFile);
		File.Delete(Boulder);
	}

	protected LaunchParams Params(string platform, string service, string feature)
	{
		return new LaunchParams(platform, service, feature, "cmd", RecordFile, Boulder);
	}

	// What the launched adapter's Execute received: its AppDomain, platform, service, feature and command line.
	protected string Record()
	{
		return File.ReadAllText(RecordFile);
	}

	// A copy of this assembly, registered in place of it.
	protected static string RegisterCopy()
	{
		string copy = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".dll");
		File.Copy(TestDll, copy);
		QAITRegistry.RegisterUnregisterAdapter(copy, true);
		return copy;
	}
}
