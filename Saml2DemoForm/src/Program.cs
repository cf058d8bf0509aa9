/*
 * Runs the Saml2Demo window on an STA thread with visual styles, returning once it closes.
 */
using System;
using System.Windows.Forms;

namespace Saml2Demo
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Saml2Demo());
		}
	}
}
