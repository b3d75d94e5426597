using System;

namespace Velvotro.Repository
{
    /// <summary>
    /// A database file could not be read: it is damaged, or points past the end of the SVG data.
    /// </summary>
    public class DatabaseCorruptedException : Exception
    {
        public DatabaseCorruptedException(string path, Exception innerException = null)
            : base($"The database file '{path}' is damaged", innerException)
        {
        }
    }
}
