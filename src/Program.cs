/*
 * Runs the program as a single instance: Main loads the configuration first, then takes a named
 * mutex. A second launch broadcasts a registered window message that asks the running copy to show
 * itself, then exits. A first launch also scans for another process started from the same
 * executable. It then sets up the main form, the configuration listener, the CTI interface and the
 * parking lot client, and runs the message loop. NativeMethods wraps the user32 calls used for the
 * broadcast and for bringing a window to the front.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using log4net;

namespace TorneLio
{
    [ExcludeFromCodeCoverage]
    static class Program
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced for the whole of Application.Run; a
        /// mutex kept only in a local could be collected and released while the form is still open.
        /// </summary>
        private static System.Threading.Mutex mutex = null;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Scans the processes that share this process's name and returns the first one with a
        /// different Id that passes the path check below, or null when none does.
        /// </summary>
        public static System.Diagnostics.Process RunningInstance()
        {
            Process current_process = Process.GetCurrentProcess();
            log.Debug(string.Format("RunningInstance: process name '{0}' main module file name '{1}'", current_process.ProcessName, current_process.MainModule.FileName));
            Process[] processes = Process.GetProcessesByName(current_process.ProcessName);
            foreach (Process process in processes)
            {
                log.Debug(string.Format("RunningInstance: process[{0}] name = '{1}'", process.Id.ToString(), process.ProcessName));
                if (process.Id != current_process.Id)
                {
                    // This compares this assembly's path with the candidate process's main
                    // module, so only a process started from the same file matches.
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string error_data = string.Empty;

            // Configuration must load first, because CTIConfiguration.CTIInterface is read later
            // to pick the CTI interface; on failure the error text is shown and Main returns
            // before the mutex is taken.
            if (false == CTIConfiguration.SetConfig(out error_data))
            {
                MessageBox.Show(string.Format("Unable to set configuration error = {0}", error_data), "Fatal Error");
                return;
            }

            bool showMeInstanceIsNew;
            // Requests initial ownership of the mutex; showMeInstanceIsNew is false when another
            // process already created it, so this launch only signals that process.
            mutex = new System.Threading.Mutex(true, "TorneLio", out showMeInstanceIsNew);
            if (!showMeInstanceIsNew)
            {
                log.Debug("Main: process is already running retore window.");
                // notify original instance to show its window.
                NativeMethods.PostMessage(
                    (IntPtr)NativeMethods.HWND_BROADCAST,
                    NativeMethods.WM_SHOWME,
                    IntPtr.Zero,
                    IntPtr.Zero);
            }
            else
            {
                // A second check beside the mutex: if a process from the same executable is found,
                // an error is shown and Main returns without creating the form.
                if (null != RunningInstance())
                {
                    log.Fatal("Main: Error another instance of Renrodor CTI Client is already running.");
                    MessageBox.Show("Another instance of Renrodor CTI Client is already running", "Fatal Error");
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Form1 f = new Form1();
                // set global form variable
                RenrodorGlobalData.form__ = f;
                // listener for configuration application
                RenrodorAsyncListenerSocket.StartListener();
                // create CTI based on configuration setting
                log.Debug(string.Format("Main: Calling RenrodorCTIInterfaceFactory.Create(interface={0})", CTIConfiguration.CTIInterface.ToString()));
                // The interface is built from the configured CTIInterface value and stored
                // globally; when the factory returns null, the form still runs with no CTI
                // interface started.
                RenrodorGlobalData.cti_interface__ = RenrodorCTIInterfaceFactory<IRenrodorCTIInterface>.Create(CTIConfiguration.CTIInterface);
                f.StartParkinglotClient();
                if (RenrodorGlobalData.cti_interface__ != null)
                {
                    RenrodorGlobalData.cti_interface__.Start();
                }
                Application.Run(f);
            }
        }
    }

    [ExcludeFromCodeCoverage]
    internal class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;
        public const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so the
        /// new launch and the running copy agree on the message number.
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME_TORNELIO");
        // Without it Mono runs the initialiser when it compiles Main, and user32 is missing there.
        static NativeMethods() { }

        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Restores the window to its normal size and position, then asks the system to make it the
        /// foreground window.
        /// </summary>
        public static void ShowToFront(IntPtr window)
        {
            ShowWindow(window, SW_SHOWNORMAL);
            SetForegroundWindow(window);
        }
    }
}
