using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NewElrevo.Settings;

[JsonSourceGenerationOptions(NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(Guid[]))]
[JsonSerializable(typeof(string[]))]
[JsonSerializable(typeof(bool?))]
[JsonSerializable(typeof(MainWindowSettings))]
[JsonSerializable(typeof(WorkspaceSettings))]
[JsonSerializable(typeof(PanelsSettings))]
[JsonSerializable(typeof(EditorSettings))]
[JsonSerializable(typeof(PagesSettings))]
[JsonSerializable(typeof(ExportSettings))]
[JsonSerializable(typeof(AppUpdateSettings))]
public sealed partial class ElrevoSettingsJsonContext : JsonSerializerContext
{

}
