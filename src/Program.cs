/*
 * Runs the GUI window as the application's main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace EVTARIX.obvoDex.EVM
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new GUI());
        }
    }
}
