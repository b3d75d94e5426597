/*
 * Maps a JSON description of the icon database onto plain objects through Json.NET attributes. It
 * holds the latest revision number, an array of per-revision entries with change counts, byte size
 * and URL, and a single entry with byte size, URL and MD5 hash.
 */
using Newtonsoft.Json;

namespace Velvotro.Sync
{
    [System.Serializable]
    public class DatabaseInfo_v2
    {
        [System.Serializable]
        public class MetaInfo
        {
            [JsonProperty("bytesize")]
            public int Bytesize { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("md5")]
            public string HashMD5 { get; set; }
        }

        public class RevisionInfo
        {
            [JsonProperty("id")]
            public int ID { get; set; }

            [JsonProperty("timestamp")]
            public int Timestamp { get; set; }

            [JsonProperty("created")]
            public int CreatedCount { get; set; }

            [JsonProperty("updated")]
            public int UpdatedCount { get; set; }

            [JsonProperty("deleted")]
            public int Deleted { get; set; }

            [JsonProperty("bytesize")]
            public int Bytesize { get; set; }

            [JsonProperty("url")]
            public string Url { get; set; }
        }

        [JsonProperty("last_revision")]
        public int LastRevision { get; set; }

        /// <summary>
        /// Filled from the JSON array under "revisions", and stays null when that key is absent.
        /// </summary>
        [JsonProperty("revisions")]
        public RevisionInfo[] Revisions { get; set; }

        /// <summary>
        /// Filled from the JSON key "single", even though the property has a different name.
        /// </summary>
        [JsonProperty("single")]
        public MetaInfo Meta { get; set; }
    }
}
