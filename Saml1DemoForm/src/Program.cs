/*
 * Enables visual styles, then runs the Saml1Demo window's message loop until that window closes.
 */
using System;
using System.Windows.Forms;

namespace Saml1Demo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Saml1Demo());
        }
    }
}
