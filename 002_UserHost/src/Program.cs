using Common.model;
using System;
using System.Windows.Forms;
using UserHost.view;

namespace UserHost
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs the main form on this STA thread; the process ends when that form closes.
            Application.Run(new UserMainForm());
        }
    }
}
