using System.IO;
using System.Threading;
using System.Windows.Forms;
using QAITBase;
using Xunit;

// EditorAdapter and TwinAdapter both offer Shared on ORACLE, so Find has to choose.
public class ServiceChoiceTests : Registered
{
	// Answers the choice screen once it shows: selects the last program, checks "always use this"
	// and clicks OK, or Cancel.
	static void Answer(bool ok)
	{
		new Thread(() =>
		{
			while (Application.OpenForms.Count == 0 || !Application.OpenForms[0].IsHandleCreated)
			{
				Thread.Sleep(100);
			}
			Form form = Application.OpenForms[0];
			form.Invoke((MethodInvoker) delegate
			{
				foreach (Control control in form.Controls)
				{
					if (control is ListBox)
					{
						((ListBox) control).SelectedIndex = ((ListBox) control).Items.Count - 1;
					}
					if (control is CheckBox)
					{
						((CheckBox) control).Checked = true;
					}
				}
				((Button) (ok ? form.AcceptButton : form.CancelButton)).PerformClick();
			});
		}) { IsBackground = true }.Start();
	}

	[Fact]
	public void TestingModeLaunchesTheFirstWithoutAsking()
	{
		QAITRegistry.Testing = true;
		try
		{
			Launching.Launch(Params("ORACLE", "Shared", ""));
			Assert.Equal("EditorAdapter|ORACLE|Shared|Open|cmd", Record());
		}
		finally
		{
			QAITRegistry.Testing = false;
		}
	}

	[Fact]
	public void CancelLaunchesNothing()
	{
		Answer(false);
		Launching.Launch(Params("ORACLE", "Shared", ""));
		Assert.False(File.Exists(RecordFile));
		Assert.False(File.Exists(Boulder));
	}

	[Fact]
	public void AChoiceKeptIsUsedWithoutAsking()
	{
		string platform = "ORACLE", service = "Shared", feature = "Open", classname, path;
		Answer(true);
		Assert.Equal(DialogResult.OK, QAITRegistry.Find(ref platform, ref service, ref feature, out classname, out path));
		Assert.Equal(typeof(TwinAdapter).FullName, classname);

		// In testing mode Find would otherwise take the first program without asking.
		QAITRegistry.Testing = true;
		try
		{
			Assert.Equal(DialogResult.OK, QAITRegistry.Find(ref platform, ref service, ref feature, out classname, out path));
			Assert.Equal(typeof(TwinAdapter).FullName, classname);
		}
		finally
		{
			QAITRegistry.Testing = false;
		}
	}
}
