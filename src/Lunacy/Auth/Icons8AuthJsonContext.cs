using System.Text.Json;
using System.Text.Json.Serialization;
using Velvotro.Auth;

namespace Lunacy.Auth;

/// <summary>
/// The account and billing answers, in the web's JSON casing.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(Icons8ResponseBase))]
public sealed partial class Icons8AuthJsonContext : JsonSerializerContext;
