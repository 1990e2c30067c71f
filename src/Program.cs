/*
 * Starts the Windows Forms client, allowing one copy at a time. A named mutex taken at the top of
 * Main makes a second copy show a message box and exit. Otherwise the log folder is chosen and
 * published, log4net is configured from the file beside the executable, and the Login form runs
 * until the application ends. InitLoggingPath runs before XmlConfigurator.Configure so that the
 * LOGDIR property already exists when the configuration is read.
 */
using log4net;
using log4net.Config;
using log4net.Util;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace TaldeLia
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        [STAThread]
        static void Main()
        {
            // The mutex is requested as initially owned. createdNew is false when the name already
            // exists, and the using block keeps the mutex held until Application.Run returns.
            using (Mutex mutex = new Mutex(true, "TaldeLia_UniqueMutexName", out bool createdNew))
            {
                if (!createdNew)
                {
                    MessageBox.Show(
                        "TaldeLia Instance is already running...\n" +
                        "Close the Previous Instance First...",
                        "TaldeLia Instance Running..",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
                else
                {

                    InitLoggingPath();
                    XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taldelia-logs.config")));
                    log.Info("Starting application currentDirectory:" + AppDomain.CurrentDomain.BaseDirectory);
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Login());
                }
            }
        }

        /// <summary>
        /// Chooses the log folder, creates it if needed, and stores it in the log4net global
        /// property LOGDIR for the configuration to use.
        /// </summary>
        private static void InitLoggingPath()
        {
            // Detect installed ProgramData location
            string basePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // Path.Combine joins the two segments with a backslash; the base path has its trailing
            // backslash removed first so that EndsWith can match.
            string installedPath = Path.Combine("Coral", "Sanhita Windows");

            string logDir;

            // The comparison ignores case. Only a base directory ending in this segment pair uses
            // the fixed ProgramData folder; any other location gets a logs folder beside the
            // executable.
            if (basePath.EndsWith(installedPath, StringComparison.OrdinalIgnoreCase))
            {
                // Running from ProgramData 
                logDir = @"C:\ProgramData\Coral\Sanhita Windows\logs";
            }
            else
            {
                // Running from normal folder (..\..\..\)
                logDir = Path.Combine(basePath, "logs");
            }

            // Ensure folder exists
            Directory.CreateDirectory(logDir);

            // Set log4net dynamic path variable
            GlobalContext.Properties["LOGDIR"] = logDir;
        }

    }
}
