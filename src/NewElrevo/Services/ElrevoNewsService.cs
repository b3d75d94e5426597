using Lunacy.Abstract;
using Lunacy.Base;
using Lunacy.DTO;
using Lunacy.IO;
using Lunacy.Logging;
using Lunacy.Mvvm;
using NewElrevo.Settings;
using NewElrevo.ViewModels;
using NewElrevo.ViewModels.SplashScreens;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;

namespace NewElrevo.Services
{
    public class ElrevoNewsService : INewsService
    {
        private readonly ISettingsService _settingsService = IoC.Get<ISettingsService>();

        public bool IsBlocked { get; set; }
        public NewsData Data { get; set; }

        public async void Initialize()
        {
            await IoC.Get<INetworkService>().WaitForInternetConnection();

            var httpClient = new HttpClient();
            try
            {
                var data =
                    await httpClient.GetFromJsonAsync<NewsData>(
                        "https://news-api.example/news/get?platform=3",
                        new JsonSerializerOptions() { PropertyNameCaseInsensitive = true }, CancellationToken.None);
                Data = data;
                if (IsBlocked || Data == null ||
                    _settingsService.Get<Guid[]>(ElrevoSettings.NewsViewed).Contains(Data.Id) ||
                    string.IsNullOrWhiteSpace(Data.ButtonText) || string.IsNullOrWhiteSpace(Data.Message) || string.IsNullOrWhiteSpace(Data.Header))
                    return;

                Messenger.Default.Send(new SplashScreenMessage(new NewsViewModel()));
            }
            catch (JsonException ex)
            { }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
