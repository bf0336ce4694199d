/*
 * Entry point that starts the WinForms message loop on an STA thread with visual styles enabled.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace LorlaTec
{
    static class Program
    {
        private static BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) 
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until MainForm closes, so the process ends when the window does.
            Application.Run(new MainForm());
        }
    }
}
