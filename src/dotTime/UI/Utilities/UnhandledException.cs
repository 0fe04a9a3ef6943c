using System;
using System.Drawing;
using System.Windows.Forms;

namespace dotTime.UI.Utilities
{
    public static class UnhandledException
    {
        /// <summary>
        /// Tells the user of an error that the program can not recover from.
        /// </summary>
        public static void Report(Icon icon, string title, string product, string version, Exception exception)
        {
            MessageBox.Show(string.Format("{0} {1} has met an error and must close.\r\n\r\n{2}", product, version, exception.Message), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
