using System;
using System.Windows.Forms;

namespace LorviVio.Player
{
	static class Program
	{
		/// <summary>
		/// Single-threaded apartment, as the ActiveX browser needs.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			// An error that no window handles is told, and the Player goes on.
			Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { MessageBox.Show(e.Exception.Message, "LorviVio Player"); };
			Application.Run(new Player());
		}
	}
}
