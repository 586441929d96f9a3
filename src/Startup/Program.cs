using System;
using System.Windows.Forms;

namespace Startup
{
	// Contains the application entry point
	internal static class Program
	{
		// This function gets called when the application starts
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Blocks until the main window closes.
			Application.Run(new RallaRix.RallaRix());
		}
	}
}
