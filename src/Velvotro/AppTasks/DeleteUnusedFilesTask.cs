/*
 * Tries to delete known cache and database files from three folders, once, after the delay given
 * to its constructor. Missing files are skipped, and each deletion or failure is logged.
 */
using System;
using System.IO;
using Velvotro.Core;

namespace Velvotro.AppTasks
{
    public class DeleteUnusedFilesTask : AppTask
    {
        public override string Name => "Delete unused files";

        /// <summary>
        /// An infinite period gives a one-shot timer.
        /// </summary>
        public DeleteUnusedFilesTask(TimeSpan waiting) : base(null, waiting, System.Threading.Timeout.InfiniteTimeSpan)
        {
        }

        public override void Execution(object parameter)
        {
            // Each call handles its own errors, so one file that cannot be deleted does not stop
            // the rest.
            DeleteFromAppDataDB("all.cache");
            DeleteFromAppDataDB("default.cblite");
            DeleteFromProgramFiles("all.cache");
            DeleteFromProgramFiles("default.cblite");
            DeleteFromRoamingDb("icons.db");
            DeleteFromRoamingDb("users.db");
        }

        private void DeleteFromRoamingDb(string fileName)
        {
            // Built from the user profile path rather than the ApplicationData special folder that
            // DeleteFromAppDataDB uses.
            var appDataRoamingFolder = $"{Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)}\\AppData\\Roaming\\Velvotro\\Db";
            Delete(Path.Combine(appDataRoamingFolder, fileName));
        }

        private void DeleteFromAppDataDB(string fileName)
        {
            Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvotro", "db", fileName));
        }

        private void DeleteFromProgramFiles(string fileName)
        {
            // Deleting under Program Files (x86) may fail without the needed rights; Delete logs
            // that and continues.
            Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Velvotro", "Resources", "Database", fileName));
        }

        private void Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    AppCore.Log.Debug("Deletion " + path);
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                AppCore.Log.Error(e, "Failed to delete " + path);
            }
        }
    }
}
