/*
 * Wraps an icon repository for sync code. Each read or write goes straight to the repository. On
 * failure it is logged under "Sync", message first and exception second, and then rethrown
 * unchanged. When no repository is supplied, the constructor builds a default one over three local
 * files. It then blocks until the icons index is loaded, so every later call sees a loaded index.
 * The instance owns the repository and disposes it.
 */
using System;
using DTO = Velvotro.Icons.Common.Model;
using Velvotro.Repository;
using Lunacy.Logging;

namespace Velvotro.Sync
{
    public class SyncLocalStorage : IDisposable
    {
        private readonly NewIconsRepository _repository;

        public SyncLocalStorage(NewIconsRepository repo = null)
        {
            _repository = repo ?? new NewIconsRepository("FullIconsIndex.ldb", "FullIconsSearchIndex.ldb", "FullIcons.ldb");
            // Wait blocks the constructor, and a load failure surfaces here wrapped in an
            // AggregateException.
            _repository.LoadIconsIndex().Wait();
        }

        /// <summary>
        /// Returns the revision stored in the repository, the value that SaveMetaInfo writes.
        /// </summary>
        public int GetRevision()
        {
            try
            {
                return _repository.GetRevision();
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to get local database version", LogStatus.Error, "Sync", LogLevel.Error);
                Logger.Log(e, "Sync", LogLevel.Error);
                // The bare throw keeps the original stack trace for callers after the failure has
                // been logged.
                throw;
            }
        }

        /// <summary>
        /// Writes the main index and then the search index. Unlike the other methods, failures here
        /// are neither caught nor logged.
        /// </summary>
        public void SaveIconsIndex()
        {
            _repository.SaveIconsIndex();
            _repository.SaveIconsSearchIndex();
        }

        public void Add(DTO.Icon icon)
        {
            try
            {
                _repository.Add(icon);
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to add icon {icon.Id}", LogStatus.Error, "Sync", LogLevel.Error);
                Logger.Log(e, "Sync", LogLevel.Error);
                throw;
            }
        }

        public void Save(DTO.Icon icon)
        {
            try
            {
                _repository.Save(icon);
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to save icon {icon.Id}", LogStatus.Error, "Sync", LogLevel.Error);
                Logger.Log(e, "Sync", LogLevel.Error);
                throw;
            }
        }

        public DTO.Icon GetIcon(string iconID)
        {
            try
            {
                return _repository.GetIcon(iconID);
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to get icon {iconID}", LogStatus.Error, "Sync", LogLevel.Error);
                Logger.Log(e, "Sync", LogLevel.Error);
                throw;
            }
        }

        public void DeleteIcon(string iconID)
        {
            try
            {
                _repository.DeleteIcon(iconID);
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to delete icon {iconID}", LogStatus.Error, "Sync", LogLevel.Error);
                Logger.Log(e, "Sync", LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Records revisionID as the repository's current revision, which GetRevision later
        /// returns.
        /// </summary>
        public void SaveMetaInfo(int revisionID)
        {
            try
            {
                _repository.SetRevision(revisionID);
            }
            catch (Exception e)
            {
                Logger.Log($"Failure to set revision ID {revisionID}", LogStatus.Error, "Sync", LogLevel.Error);
                Logger.Log(e, "Sync", LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// This also disposes a repository that was passed into the constructor, so the caller must
        /// not use it afterwards.
        /// </summary>
        public void Dispose()
        {
            _repository.Dispose();
        }
    }
}
