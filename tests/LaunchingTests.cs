/*
 * Checks Launch from end to end against the adapters that Registered sets up. Each test reads back
 * what the adapter's Execute wrote to the record file, and checks whether the boulder file still
 * exists afterwards.
 */
using System.IO;
using QAITBase;
using Xunit;

public class LaunchingTests : Registered
{
	[Fact]
	public void LaunchReachesTheAdapterInItsOwnDomain()
	{
		// The lower-case service comes back as Editor in the record. When false is passed, the
		// boulder file is expected to remain.
		Launching.Launch(Params("ORACLE", "editor", "Run"), false);
		Assert.Equal("EditorAdapter|ORACLE|Editor|Run|cmd", Record());
		Assert.True(File.Exists(Boulder));

		// An empty feature becomes the first one the program describes.
		Launching.Launch(Params("ORACLE", "Editor", ""));
		Assert.Equal("EditorAdapter|ORACLE|Editor|Edit|cmd", Record());
		Assert.False(File.Exists(Boulder));
	}

	[Fact]
	public void LaunchNeedsSetupWhenTheAdapterIsNotSupported()
	{
		Assert.Throws<NeedQAITSetup>(() => Launching.Launch(Params("ORACLE", "Old", "Open")));
		Assert.Equal("OldAdapter|ORACLE|Old|Open|cmd", Record());
		Assert.False(File.Exists(Boulder));
	}

	[Fact]
	public void LaunchNeedsSetupWhenTheAdapterFileIsGone()
	{
		File.Delete(RegisterCopy());

		Assert.Throws<NeedQAITSetup>(() => Launching.Launch(Params("ORACLE", "Editor", "Run")));
		Assert.False(File.Exists(RecordFile));
	}

	[Fact]
	public void LaunchWithoutAnAdapterLaunchesNothing()
	{
		// No adapter describes Nothing, so nothing is recorded. The boulder file is still expected
		// to be removed.
		Launching.Launch(Params("ORACLE", "Nothing", ""));
		Assert.False(File.Exists(RecordFile));
		Assert.False(File.Exists(Boulder));
	}
}
