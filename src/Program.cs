using System;
using System.Windows.Forms;

namespace FileInspection
{
    static class Program
    {
        /// <summary>
        /// Each start runs one inspection pass: the form's Load event starts it and the pass ends
        /// the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
