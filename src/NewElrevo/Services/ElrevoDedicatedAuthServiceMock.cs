using Lunacy.DTO;
using Lunacy.DTO.Dedicated;
using Lunacy.License;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace NewElrevo.Services
{
    public class ElrevoDedicatedAuthServiceMock : IDedicatedAuthService
    {
        public bool IsLoggedIn => false;
        


        public event EventHandler LoggedOut;
        public event EventHandler<DedicatedAuthArgs> AuthChanged;

        public bool IsConnectedAndLoggedIn { get; }

        public Task<DedicatedLoginResponse> Login(string endpoint, string email, string password, string newPassword, string appVersion,
            ApplicationType appType)
        {
            return Task.FromResult(default(DedicatedLoginResponse));
        }

        public Task<DedicatedLoginResponse> LoginAnonymous(string endpoint)
        {
            return Task.FromResult(default(DedicatedLoginResponse));
        }

        public Task<AuthResponse> Refresh(string appVersion, ApplicationType appType)
        {
            return Task.FromResult(default(AuthResponse));
        }

        public void Logout()
        {

        }

        public string Token => null;

        public DedicatedSettings Auth => null;


        public Task<DedicatedPingInfo> PingServer(string endpoint)
        {
            throw new NotSupportedException();
        }

        public string ValidateEndpoint(string source)
        {
            return "";
        }

        public Task<string> GetSsoUrl(string endpoint)
        {
            return Task.FromResult("");
        }

        public Task<DedicatedLoginResponse> LoginViaSso(string endpoint, string ssoToken, string appVersion, ApplicationType appType)
        {
            return Task.FromResult(default(DedicatedLoginResponse));
        }
    }
}
