/*
 * Reads and writes the stored auth response through the app settings under one setting key,
 * returning the settings store's tasks directly.
 */
using System.Threading.Tasks;
using Velvotro.Auth;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Settings;
using NewElrevo.Settings;

namespace NewElrevo.Services;

public class AuthSettingsService : IAuthSettingsService
{
	private readonly IAppSettings _settings = IoC.Get<IAppSettings>();
	
	public Task<Icons8AuthResponse> GetAuth() => _settings.Get<Icons8AuthResponse>(SettingKey.Auth);

	public Task SetAuth(Icons8AuthResponse auth) => _settings.Set(SettingKey.Auth, auth);
}
