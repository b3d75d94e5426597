/*
 * Fetches sync data over HTTP: the database description as plain JSON from a fixed endpoint, and
 * each revision's changes as gzip-compressed JSON from the URL the description lists. A revision
 * is read from a local file instead when a file named after the URL's last segment exists. The
 * changes payload is wrapped in an object before it is deserialized.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Velvotro.Core;
using Lunacy.Logging;
using Newtonsoft.Json;
using System.Net;
using Velvotro.Core.Extensions;

namespace Velvotro.Sync
{
    public class SyncRemoteStorage
    {
        public DatabaseInfo_v2 GetDescription()
        {
            try
            {
                return OnGetDescription();
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so SyncManager sees the failure and skips the update.
                Logger.Log(ex, "Sync");
                throw;
            }
        }
        private DatabaseInfo_v2 OnGetDescription()
        {
            // Reads the whole response and deserializes it; unlike revision downloads, this
            // response is not gzip-decoded.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://desktop.vectorlib.example/sync/4/list.json");
            using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                DatabaseInfo_v2 databaseInfo = JsonConvert.DeserializeObject<DatabaseInfo_v2>(sr.ReadToEnd());
                return databaseInfo;
            }
        }
        public DatabaseRevision_v2 GetRevision(string url)
        {
            string json = GetRevisionJson(url);
            DatabaseRevision_v2 revision = JsonConvert.DeserializeObject<DatabaseRevision_v2>(json);
            return revision;
        }
        private string GetRevisionJson(string url)
        {
            string json;

            // For a URL ending in "/r12.json.gz" the file name is "r12.json", resolved against the
            // current directory; such a file is read as plain, uncompressed text.
            string fileName = url.Split('/').Last().Replace(".gz", "");
            if (System.IO.File.Exists(fileName))
            {
                json = System.IO.File.OpenText(fileName).ReadToEnd();
            }
            else
            {
                json = GetRevisionJsonByUrl(url);
            }

            // The payload is only the changes value, so it is wrapped as {"changes": ...} to
            // deserialize as a DatabaseRevision_v2.
            json = "{\"changes\":" + json + "}";
            return json;
        }
        private string GetRevisionJsonByUrl(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            using (Stream responseStream = request.GetResponse().GetResponseStream())
            using (GZipStream gZipStream = new GZipStream(responseStream, CompressionMode.Decompress))
            using (StreamReader streamReader = new StreamReader(gZipStream))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
