/*
 * Starts the Manager: the window that manages the licence, installs FFmpeg and switches the
 * language.
 */
using System;
using System.Windows.Forms;

internal static class Program {
    [STAThread]
    static void Main() {
        Application.EnableVisualStyles();
        Application.Run(new ManagerForm());
    }
}
