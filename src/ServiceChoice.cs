using System;
using System.Drawing;
using System.Windows.Forms;

namespace QAITBase
{
	/// <summary>
	/// ServiceChoice is the screen on which the user picks one of several programs that fit a
	/// platform, service and feature.
	/// </summary>
	public class ServiceChoice : Form
	{
		private ListBox FPrograms = new ListBox();
		private CheckBox FAlwaysUse = new CheckBox();

		private ServiceChoice(ProgramCollection coll)
		{
			Text = "Choose a program";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(320, 200);

			FPrograms.SetBounds(10, 10, 300, 120);
			foreach (Program prog in coll)
			{
				FPrograms.Items.Add(prog.ProgramName + " - " + prog.Features[0].FeatureName);
			}
			FPrograms.SelectedIndex = 0;

			FAlwaysUse.Text = "Always use this";
			FAlwaysUse.SetBounds(10, 140, 300, 20);

			Button OK = new Button();
			OK.Text = "OK";
			OK.DialogResult = DialogResult.OK;
			OK.SetBounds(150, 170, 75, 23);
			AcceptButton = OK;

			Button Cancel = new Button();
			Cancel.Text = "Cancel";
			Cancel.DialogResult = DialogResult.Cancel;
			Cancel.SetBounds(235, 170, 75, 23);
			CancelButton = Cancel;

			Controls.AddRange(new Control[] { FPrograms, FAlwaysUse, OK, Cancel });
		}

		/// <summary>
		/// Shows the programs to choose from, the first one selected.
		/// </summary>
		/// <param name="coll">The programs that fit.</param>
		/// <param name="stickit">True when "always use this" was checked.</param>
		/// <param name="guid">The adapter GUID of the chosen program's first feature.</param>
		/// <param name="prog">The chosen program.</param>
		/// <returns>OK, or Cancel when the user chose nothing.</returns>
		public static DialogResult ShowServiceChoices(ProgramCollection coll, out bool stickit, out string guid, out Program prog)
		{
			using (ServiceChoice choice = new ServiceChoice(coll))
			{
				DialogResult result = choice.ShowDialog();

				stickit = choice.FAlwaysUse.Checked;
				prog = coll[choice.FPrograms.SelectedIndex];
				guid = prog.Features[0].AdapterGuid.ToString();
				return result;
			}
		}

		/// <summary>
		/// Picks the first program without showing any window.
		/// </summary>
		/// <param name="coll">The programs that fit.</param>
		/// <param name="guid">The adapter GUID of the program's first feature.</param>
		/// <param name="prog">The program.</param>
		public static void GetProgramWithoutShowing(ProgramCollection coll, out string guid, out Program prog)
		{
			prog = coll[0];
			guid = prog.Features[0].AdapterGuid.ToString();
		}
	}
}
