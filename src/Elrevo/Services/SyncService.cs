/*
 * Synchronizes icon collections with a remote JSON HTTP API. Each public method builds a URL under
 * ApiHost, calls GetResponse with a verb and an optional JSON body, and parses the reply with
 * JToken. Errors are swallowed: methods return null, return their input, or simply return.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using Velvotro.Core;
using Lunacy.Base;
using Lunacy.Logging;
using Velvotro.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvotro.Core.Interfaces;
using Lunacy.License;

namespace Elrevo.Services
{
    public class SyncService : ISyncService
    {
        #region Constants

        private readonly DateTime _unixDateStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        #region Properties & Variables

        private readonly ILicenseService _licenseService;

        #endregion

        #region Constructor

        public SyncService()
        {
            // Resolves the license service from the IoC container at construction, so the
            // container must be configured before a SyncService is created.
            _licenseService = IoC.Get<ILicenseService>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the value as milliseconds since the Unix epoch in UTC and converts it to local
        /// time. For example, 86400000 becomes midnight on 2 January 1970 UTC, shown in local time.
        /// </summary>
        private DateTime ParseUnixDate(long ticks)
        {
            return _unixDateStart.AddMilliseconds(ticks).ToLocalTime();
        }

        #endregion

        #region Implementation of ISyncService

        public Collection[]? LoadCollections()
        {
            try
            {
                string url = Icons8Core.Urls.ApiHost;
                string responseStr = GetResponse(url);

                // Expects a top-level object with a "docs" array whose elements have "id", "name"
                // and "updatedAt". Every collection loaded here gets Revision -1.
                JToken[]? collections = JToken.Parse(responseStr).Value<JArray>("docs")!.Children().ToArray();
                return collections.Select(x => new Collection
                {
                    Id = x.Value<string>("id")!,
                    Name = x.Value<string>("name"),
                    Modified = ParseUnixDate(x.Value<long>("updatedAt")),
                    Revision = -1
                }).ToArray();
            }
            catch
            {
                // ignored
            }

            // Returns null on any network or parse failure, which callers can tell apart from an
            // empty array.
            return null;
        }

        public void LoadIconsFromCollection(Collection collection)
        {
            try
            {
                string url = $"{Icons8Core.Urls.ApiHost}/{collection.Id}?userSvgs=true";
                string responseStr = GetResponse(url);

                JToken result = JToken.Parse(responseStr);
                // Replaces collection.Icons with a new list. If anything fails, the existing Icons
                // value is left as it was.
                collection.Icons = result.Value<JArray>("icons")!.Children().Select(x => new Velvotro.Icons.Common.Model.Icon
                {
                    Id = x.Value<string>("id")!,
                    Name = x.Value<string>("name"),
                    Svg = x.Value<string>("svg")
                }).ToList();
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public void EditCollection(Collection collection)
        {
            try
            {
                string url = $"{Icons8Core.Urls.ApiHost}/{collection.Id}";
                // Sends only the name in a POST, and the reply is not used.
                string responseStr = GetResponse(url, WebRequestMethods.Http.Post,
                    JsonConvert.SerializeObject(new { name = collection.Name }));
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public void RemoveCollection(Collection collection)
        {
            try
            {
                string url = $"{Icons8Core.Urls.ApiHost}/{collection.Id}";
                // Passes DELETE as a string literal because WebRequestMethods.Http has no constant
                // for it.
                GetResponse(url, "DELETE");
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public Velvotro.Icons.Common.Model.Icon[] AddIconsToCollection(Velvotro.Icons.Common.Model.Icon[] icons, Collection collection)
        {
            try
            {
                string url = $"{Icons8Core.Urls.ApiHost}/{collection.Id}/icons";
                // The PUT body is a JSON array of {svg, name} objects, and svg falls back to SvgS
                // when Svg is null.
                string responseStr = GetResponse(url, WebRequestMethods.Http.Put,
                    JsonConvert.SerializeObject(icons.Select(x => new
                        {
                            svg = x.Svg ?? x.SvgS,
                            name = x.Name
                        })
                        .ToArray()));
                JToken result = JToken.Parse(responseStr);
                int index = 0;
                // Copies the returned ids onto the input icons by position, which relies on the
                // reply listing icons in request order. If an exception occurs midway, the ids
                // already assigned remain.
                foreach (var icon in result.Value<JArray>("icons")!.Children())
                {
                    icons[index].Id = icon.Value<string>("id");
                    index++;
                }
            }
            catch
            {
                // ignored
            }

            // Returns the same array instance it was given, with the ids filled in where the call
            // succeeded.
            return icons;
        }

        public Collection CreateCollection(Collection collection)
        {
            try
            {
                string url = Icons8Core.Urls.ApiHost;

                string body = JsonConvert.SerializeObject(new
                {
                    name = collection.Name
                });

                // A PUT to the API root creates the collection, and the reply's "id" is written
                // onto the given instance. If the call fails, Id is left unchanged.
                string responseStr = GetResponse(url, WebRequestMethods.Http.Put, body);
                JObject jObject = JObject.Parse(responseStr);
                collection.Id = jObject.Value<string>("id");
            }
            catch
            {
                // ignored
            }

            return collection;
        }

        public void RemoveIconFromCollection(Collection collection, Velvotro.Icons.Common.Model.Icon icon)
        {
            try
            {
                string url = $"{Icons8Core.Urls.ApiHost}/{collection.Id}/icons/{icon.Id}";
                GetResponse(url, "DELETE");
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public string ShareCollection(Collection collection)
        {
            try
            {
                string url = $"{Icons8Core.Urls.ApiHost}/share/{collection.Id}";
                GetResponse(url, WebRequestMethods.Http.Post);

                // The returned link is built from the collection id, not from the response body.
                return $"https://icons.example/icons/share-collections/{collection.Id}";
            }
            catch
            {
                // ignored
            }

            return null;
        }

        #endregion

        #region Service Methods

        protected string GetResponse(string url, string method = WebRequestMethods.Http.Get, string? body = null)
        {
            var request = WebRequest.Create(url);
            request.Method = method;
            request.Headers["caller"] = "<caller-app-id>";
            // Reads the token on every request using the null-forgiving operator. If Auth is null
            // this throws, and each caller's catch block absorbs the exception.
            request.Headers["Authorization"] = $"Bearer {IoC.Get<IAuthService>().Auth!.Token}";
            if (body != null)
            {
                // The content type is set before GetRequestStream, because a request's headers
                // cannot be changed once its body stream has been opened.
                request.ContentType = "application/json";
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(body);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            // For HttpWebRequest, non-success status codes throw WebException here, and that
            // exception reaches the callers' catch blocks.
            var response = request.GetResponse();
            using (var responseStream = new StreamReader(response.GetResponseStream()))
            {
                return responseStream.ReadToEnd();
            }
        }

        #endregion
    }
}
