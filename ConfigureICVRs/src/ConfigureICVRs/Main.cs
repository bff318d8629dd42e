/*
 * Runs Form1 as the main window, with visual styles, on a single-threaded apartment thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("FusionView.Tests")]

namespace ConfigureICVRs
{
	static class MainProgram
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Form1());
		}
	}
}
