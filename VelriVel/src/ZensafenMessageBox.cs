using System;
using System.Windows.Forms;

namespace VelriVel
{
	/// <summary>
	/// The program's message boxes: a plain message, and a yes/no question.
	/// </summary>
	public class ZensafenMessageBox
	{
		/// <summary>
		/// Shows text under caption with an OK button; information_ picks the information icon,
		/// otherwise the error icon is shown.
		/// </summary>
		public static void ShowMessage(IWin32Window owner_, string text_, string caption_, bool information_)
		{
			MessageBox.Show(owner_, text_, caption_, MessageBoxButtons.OK,
				information_ ? MessageBoxIcon.Information : MessageBoxIcon.Error);
		}

		/// <summary>
		/// Asks a yes/no question; true when the answer is Yes.
		/// </summary>
		public static bool ShowQuestion(IWin32Window owner_, string text_, string caption_)
		{
			return MessageBox.Show(owner_, text_, caption_, MessageBoxButtons.YesNo,
				MessageBoxIcon.Question) == DialogResult.Yes;
		}
	}
}
