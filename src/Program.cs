/*
 * Starts the application: it enables visual styles, runs Form1 on the message loop and shows any
 * exception that escapes it in a message box.
 */
using System;
using System.Windows.Forms;

namespace Hi_Fi
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            catch(Exception ee)
            {
                MessageBox.Show(ee.ToString());
            }
        }
    }
}
