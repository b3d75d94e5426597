/*
 * Maps a JSON revision, an array of per-icon changes, onto objects. Each change names an icon and
 * an action, and its "data" value comes in one of two shapes. DataConverter turns a JSON array
 * into a DataUpdate holding op, path and value entries. It turns anything else into a DataCreate
 * carrying the icon's full record. The converter only reads, so writing these types back through
 * it is not supported.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velvotro.Sync
{
    [System.Serializable]
    public class DatabaseRevision_v2
    {
        [System.Serializable]
        public class Change
        {
            [JsonProperty("icon_id")]
            public string IconID { get; set; }

            [JsonProperty("action")]
            public string Action { get; set; }

            /// <summary>
            /// The attribute sends this value through DataConverter, so Json.NET never has to
            /// construct the abstract declared type itself.
            /// </summary>
            [JsonProperty("data")]
            [JsonConverter(typeof(DataConverter))]
            public DataChange Data { get; set; }
        }

        [System.Serializable]
        public abstract class DataChange
        {
            public string JsonSource { get; set; }
        }

        [System.Serializable]
        public class DataCreate : DataChange
        {
            [System.Serializable]
            public class SvgSet
            {
                [JsonProperty("svg")]
                public string Svg { get; set; }

                /// <summary>
                /// This key contains a dot, so it is spelled out here. It sits beside "svg" inside
                /// the "files" object.
                /// </summary>
                [JsonProperty("svg.simplified")]
                public string SvgSimplified { get; set; }
            }

            [JsonProperty("id")]
            public string IconID { get; set; }

            [JsonProperty("canonical_name")]
            public string Name { get; set; }

            [JsonProperty("platform")]
            public string Platform { get; set; }

            [JsonProperty("category")]
            public string Category { get; set; }

            [JsonProperty("categories")]
            public string[] Categories { get; set; }

            [JsonProperty("subcategories")]
            public Dictionary<string, string> SubCategories { get; set; }

            [JsonProperty("created")]
            public int Created { get; set; }

            [JsonProperty("tags")]
            public string[] Tags { get; set; }

            [JsonProperty("copyright")]
            public bool Copyright { get; set; }

            [JsonProperty("files")]
            public SvgSet Svg { get; set; }

            [JsonProperty("popularity")]
            public int Popularity { get; set; }

            [JsonProperty("common_icon_id")]
            public string CommonIconID { get; set; }
        }

        [System.Serializable]
        public class DataUpdate : DataChange
        {
            [System.Serializable]
            public class Operation
            {
                [JsonProperty("op")]
                public string Type { get; set; }

                [JsonProperty("path")]
                public string Path { get; set; }

                /// <summary>
                /// Declared as object, so Json.NET stores a primitive for a scalar value and a
                /// JToken for an object or array value.
                /// </summary>
                [JsonProperty("value")]
                public object Value { get; set; }
            }

            /// <summary>
            /// Carries no JsonProperty, because only DataConverter fills it, from the array form of
            /// "data".
            /// </summary>
            public Operation[] Operations { get; set; }
        }

        private class DataConverter : JsonConverter
        {
            public override bool CanConvert(System.Type objectType) => true;

            public override object ReadJson(JsonReader reader, System.Type objectType,
                object existingValue, JsonSerializer serializer)
            {
                // Loads the whole value as a token first, so its type can be checked before the
                // target class is chosen.
                var jsonToken = JToken.Load(reader);

                // Example: "data": [{"op":"replace","path":"/tags","value":[]}] yields a
                // DataUpdate with one Operation.
                if (jsonToken.Type == JTokenType.Array)
                {
                    var ops = jsonToken.ToObject<DataUpdate.Operation[]>();
                    return new DataUpdate
                    {
                        Operations = ops
                    };

                }

                // Any token that is not an array, normally an object, is read as a DataCreate.
                return jsonToken.ToObject<DataCreate>();
            }

            /// <summary>
            /// With CanWrite false, Json.NET does not call WriteJson when serializing, so the
            /// throwing body below is not reached through the serializer.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value,
                JsonSerializer serializer)
            {
                throw new System.NotSupportedException();
            }
        }

        public int ID { get; set; }

        [JsonProperty("changes")]
        public Change[] Changes { get; set; }
    }
}
