namespace Lunacy.IO;

/// <summary>
/// Reads and writes settings through the local storage and tells subscribers what changed.
/// </summary>
public sealed class SettingsService : ISettingsService
{
    private readonly ILocalSettingsStorage _storage;

    public SettingsService(ILocalSettingsStorage storage)
    {
        _storage = storage;
        // The device id is made once, on the first start, and kept from then on.
        if (Get(BaseSetting.DeviceId) == Guid.Empty)
            Set(BaseSetting.DeviceId, Guid.NewGuid());
    }

    public SettingChangedEvent SettingChanged { get; } = new();

    public T Get<T>(Setting<T> setting) => _storage.TryGet(setting, out var value) ? value : setting.DefaultValue;

    public void Set<T>(Setting<T> setting, T value)
    {
        _storage.Set(setting, value);
        SettingChanged.Raise(setting.Name);
    }

    public void Update<T>(Setting<T> setting, Func<T, T> update) => Set(setting, update(Get(setting)));
}
