/*
 * Runs the switchboard window only in the first running instance. A named mutex, held for as long
 * as the window's message loop runs, marks that instance as running. A later start sees that the
 * mutex already exists, looks for another process with the same executable name and brings its
 * main window to the front, then exits without opening a window of its own.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using LansaRio.Properties;
using System.Runtime.InteropServices;
using System.Resources;
using GFI.Common.Win.Localization;


namespace LansaRio
{
    /// <summary>
    /// Class: Program
    /// Description: Main entry point for the application.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Force to a foreground
        /// </summary>
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// Main function of SwitchBoard.
        /// </summary>
        [STAThread]
        static private void Main()
        {
            bool bCreatedNew = true;
            // The mutex is created already owned and stays held until Application.Run returns, so
            // every start made meanwhile gets bCreatedNew false; the Global\ prefix puts the name
            // in the session-wide kernel namespace.
            using( Mutex mutex = new Mutex( true, @"Global\Examplesoft MailEssentials SwitchBoard" , out bCreatedNew ) )
            {
                if (bCreatedNew)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new SwitchBoardForm());
                }
                else
                {
                    using( Process cProcess = Process.GetCurrentProcess() )
                    {
                        // Any other process with the same process name counts as the running
                        // instance; the first one whose Id differs gets the focus and the loop
                        // stops.
                        foreach( Process other in Process.GetProcessesByName( cProcess.ProcessName ) )
                        {
                            if( other.Id != cProcess.Id )
                            {
                                SetForegroundWindow( other.MainWindowHandle );
                                break;
                            }
                        }
                    }
                }
            }

        }
    }
}
