/*
 * Downloads one news item as JSON when the view model is constructed. It shows the item as a
 * dismissible popup unless the item was already viewed or the static IsBlocked flag is set.
 * Closing or opening the item records its id in the shared settings so it is not shown again.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Lunacy.Base;
using Lunacy.Logging;
using Lunacy.Mvvm;

namespace Elrevo.ViewModels.FUE;

public class NewsViewModel : ViewModelBase
{
    private readonly IMainSettings _settings = IoC.Get<IMainSettings>();

    private NewsData? _data;
    private bool _isVisible;

    public string? Header => _data?.Header;

    public string? Message => _data?.Message;

    public string? ButtonText => _data?.ButtonText;

    /// <summary>
    /// Static so another view model can suppress the popup; it is read only after the download
    /// completes.
    /// </summary>
    public static bool IsBlocked { get; set; }

    public ICommand CloseCommand { get; }

    public ICommand OpenCommand { get; }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            RaisePropertyChanged(nameof(IsVisible));
        }
    }

    public NewsViewModel()
    {
        CloseCommand = new RelayCommand(OnCloseCommand);
        OpenCommand = new RelayCommand(OnOpenCommand);
        GetNews();
    }

    /// <summary>
    /// Runs unawaited from the constructor. Any failure, such as a network or JSON error, is only
    /// logged and leaves the popup hidden.
    /// </summary>
    private async void GetNews()
    {
        try
        {
            var httpClient = new HttpClient();
            var data = await httpClient.GetFromJsonAsync<NewsData>(
                "https://news.example/news/get?platform=1");
            _data = data;
            // The texts are published before the visibility checks, so bindings receive the data
            // even when the popup stays hidden.
            RaisePropertyChanged(nameof(Header), nameof(Message), nameof(ButtonText));
            if (IsBlocked || _data is null || _settings.NewsViewed.Contains(_data.Id))
            {
                return;
            }

            IsVisible = true;
        }
        catch (Exception e)
        {
            Logger.Log(e);
        }
    }

    private void OnCloseCommand()
    {
        // Builds a new array with the id appended and saves on a worker thread. This relies on
        // _data having been set by a successful download.
        _settings.NewsViewed = _settings.NewsViewed.Append(_data!.Id).ToArray();
        Task.Run(() => _settings.Save());
        IsVisible = false;
    }

    private void OnOpenCommand()
    {
        Icons8Core.NavigatePath(_data!.ButtonUrl);
        // Navigates first, then records the item as viewed and hides the popup.
        OnCloseCommand();
    }
}
