using System;
using System.IO;
using System.Linq;
using ProtoBuf;
using Velvotro.Core;

namespace Velvotro.Repository
{
    /// <summary>
    /// A local store kept in protobuf files. File names are relative to the database folder, and a
    /// missing file reads as an empty store.
    /// </summary>
    public abstract class NewRepositoryBase
    {
        protected readonly object Lock = new object();
        protected readonly string[] Files;

        protected NewRepositoryBase(params string[] fileNames)
        {
            var directory = Icons8Core.FileSystem.GetDataBaseDirectory().FullName;
            Files = fileNames.Select(name => Path.Combine(directory, name)).ToArray();
        }

        /// <summary>
        /// Drops the damaged files and what was read from them, so the store starts empty; the
        /// next sync fills the icon database again from the first revision.
        /// </summary>
        public void RecoverDatabase()
        {
            lock (Lock)
            {
                Unload();
                foreach (var file in Files)
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Closes the files and forgets the data read from them.
        /// </summary>
        protected abstract void Unload();

        protected static T Read<T>(string path) where T : class
        {
            if (!File.Exists(path))
                return null;

            using (var stream = File.OpenRead(path))
            {
                try
                {
                    return Serializer.Deserialize<T>(stream);
                }
                catch (Exception e)
                {
                    throw new DatabaseCorruptedException(path, e);
                }
            }
        }

        protected static void Write<T>(string path, T data)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, data);
            }
        }
    }
}
