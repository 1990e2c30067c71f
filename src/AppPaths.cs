using log4net;
using System;
using System.IO;

namespace TaldeLia
{
    /// <summary>
    /// Where the program keeps its data (database, scratch pads): the same rule as the log folder
    /// in Program.InitLoggingPath.
    /// </summary>
    public static class AppPaths
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AppPaths));

        /// <summary>
        /// An installed copy uses the fixed ProgramData folder; a copy run from any other folder
        /// uses its own folder. The folder is created when missing, because SQLite will not.
        /// </summary>
        public static string GetAppDataRoot()
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            string installedPath = Path.Combine("Coral", "Sanhita Windows");
            string dataRoot = basePath.EndsWith(installedPath, StringComparison.OrdinalIgnoreCase)
                ? @"C:\ProgramData\Coral\Sanhita Windows"
                : basePath;
            try
            {
                Directory.CreateDirectory(dataRoot);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error creating data folder {0} Error:{1}", dataRoot, ex));
            }
            return dataRoot;
        }
    }
}
