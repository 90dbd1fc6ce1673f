/*
 * Loads the kiosk settings, then runs the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace PelvoRa
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            kioskSettings.loadkioskSettings();
            Application.Run(new Form1());
        }
    }
}
